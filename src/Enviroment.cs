using UnityEngine;

public class Enviroment : MonoBehaviour
{
    public float lightValue = 1;
    [SerializeField] private Color fogColor;
    [SerializeField] private float fogDensity;
    [SerializeField] private Material[] materials;

    public void SetFog()
    {
        RenderSettings.fog = true;
        RenderSettings.fogColor = fogColor;
        RenderSettings.fogDensity = fogDensity;
    }

    /// <summary>
    /// The array itself, so a caller's changes show here.
    /// </summary>
    public Material[] GetEnvMaterials()
    {
        return materials;
    }
}
