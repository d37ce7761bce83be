using UnityEngine;

/// <summary>
/// The cannon. On the player's turn a tap fires the plain shot at that point; on the opponent's
/// turn it fires a random special shot by itself. One shot a turn.
/// </summary>
public class Shoot : MonoBehaviour
{
    [SerializeField] private Transform muzzle;
    [SerializeField] private Transform target;
    [SerializeField] private float speed = 20f;
    [SerializeField] private float spread = 1f;

    public bool interactable;
    public float time = 1;

    private bool _turn;
    private bool _loaded;

    public void Init(bool playerTurn)
    {
        _turn = playerTurn;
        _loaded = true;
    }

    private void Update()
    {
        if (interactable != _turn)
        {
            // The turn has passed, so the next shot is loaded.
            Init(interactable);
        }

        if (!_loaded || !GameManager.Instance.IsPlaying)
        {
            return;
        }

        if (!interactable)
        {
            var aim = target.position + new Vector3(Random.Range(-spread, spread), Random.Range(-spread, spread), 0);
            Fire(GameManager.Instance.GetRandomBullet(), aim);
        }
        else if (Input.GetMouseButtonUp(0))
        {
            Fire(GameDB.Instance.bullets[0], Camera.main.ScreenToWorldPoint(Input.mousePosition));
        }
    }

    private void Fire(Bullet bullet, Vector3 aim)
    {
        _loaded = false;
        bullet.transform.position = muzzle.position;
        bullet.gameObject.SetActive(true);
        bullet.GetComponent<Rigidbody>().velocity = (aim - muzzle.position).normalized * speed;
        bullet.SendMessage("Activate");
    }
}
