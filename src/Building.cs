using System.Linq;
using UnityEngine;

/// <summary>
/// A building made of parts. Each part knocked out gives its share of maxScore to the shooter.
/// </summary>
public class Building : MonoBehaviour
{
    public int maxScore;
    [SerializeField] private Renderer[] parts;

    public bool IsDestroyed => parts.All(part => !part.gameObject.activeSelf);

    public void SetEnvMaterial(Material[] materials)
    {
        for (int i = 0; i < parts.Length; i++)
        {
            parts[i].material = materials[i % materials.Length];
        }
    }

    public void Explode(Vector3 point, float radius)
    {
        foreach (var part in parts)
        {
            if (part.gameObject.activeSelf && Vector3.Distance(part.transform.position, point) <= radius)
            {
                part.gameObject.SetActive(false);
                GameManager.Instance.activePlayer.AddScore(maxScore / parts.Length);
            }
        }
    }
}
