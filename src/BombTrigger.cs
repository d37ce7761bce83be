using System;
using UnityEngine;

public class BombTrigger : MonoBehaviour
{
    public static Action Exploded;
    public static Vector3 collisionPoint;

    [SerializeField] private float radius = 1f;

    private void OnTriggerEnter(Collider other)
    {
        collisionPoint = transform.position;
        // Invoked before the building scores, so SwitchTurn has recorded the shooter.
        Exploded?.Invoke();
        var building = other.GetComponentInParent<Building>();
        if (building)
        {
            building.Explode(collisionPoint, radius);
        }
        gameObject.SetActive(false);
    }
}
