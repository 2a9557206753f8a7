/*
 * Spins the object about a vertical axis through its starting position at speed degrees per
 * second.
 */
using UnityEngine;

public class Rotator : MonoBehaviour
{
    public float speed = 20f;

    private Vector3 pivot = Vector3.zero;

    void Awake()
    {
        pivot = transform.position;
    }

    void Update()
    {
        transform.RotateAround(pivot, Vector3.up, speed * Time.deltaTime);
    }
}
