/*
 * Publishes Velocity as the platform's displacement between Update and LateUpdate of the same
 * frame divided by Time.deltaTime, which Ball reads to carry the player.
 */
using UnityEngine;

public class Platform : MonoBehaviour
{
    private Vector3 prevPosition;
    private Transform transform;

    public Vector3 Velocity { get; private set; }

    private void Start()
    {
        transform = gameObject.transform;
        prevPosition = transform.position;
    }

    private void Update()
    {
        prevPosition = transform.position;
    }

    private void LateUpdate()
    {
        Velocity = -(prevPosition - transform.position) / Time.deltaTime;
    }
}
