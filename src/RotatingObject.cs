using UnityEngine;

/// <summary>
/// Turns its own transform about an axis at a steady speed.
/// </summary>
public class RotatingObject : MonoBehaviour
{
    [SerializeField] private Vector3 axis = Vector3.up;
    [SerializeField] private float speed = 30f;

    private void Update()
    {
        // speed is in degrees per second.
        transform.Rotate(axis, speed * Time.deltaTime);
    }
}
