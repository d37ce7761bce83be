/*
 * Spins a transform around its rigidbody's direction of travel at speed degrees per second, once
 * Activate has switched it on.
 */
using UnityEngine;

public class RotateForward : MonoBehaviour
{
    [SerializeField] private Transform objToRotate;
    [SerializeField] private float speed = 10f;
    private bool _rotate;
    private Vector3 _axis;
    private Rigidbody _rb;
    
    /// <summary>
    /// _rb is assigned only here, so LateUpdate does nothing until this has run.
    /// </summary>
    private void Activate()
    {
        _rotate = true;
        _rb = GetComponent<Rigidbody>();
        _axis = Vector3.Cross(Vector3.up, _rb.velocity.normalized).normalized;
    }

    private void LateUpdate()
    {
        if (!_rotate)
        {
            return;
        }

        _axis = Vector3.Cross(Vector3.up, _rb.velocity.normalized).normalized;
        
        objToRotate.localRotation = objToRotate.localRotation * Quaternion.AngleAxis(Time.deltaTime * speed, _rb.velocity.normalized);
    }
}
