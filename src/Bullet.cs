using UnityEngine;

/// <summary>
/// A shot kept in the scene, hidden until fired. Its object also holds a Rigidbody, a BombTrigger
/// and RotateForward.
/// </summary>
public class Bullet : MonoBehaviour
{
}
