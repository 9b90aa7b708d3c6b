/*
 * Makes a platform shake once any collider enters its trigger, drop away after SnakeTime seconds,
 * and then reappear at its start point as its materials fade back in. OnTriggerEnter starts the
 * timer, Update shakes the cube and calls StartFalling when time runs out, and the DOTween
 * callbacks in StartFalling clear isFalling so the cycle can begin again.
 */
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;


public class FallingCube : MonoBehaviour
{
    public float SnakeTime = 3;
    public float SnakeForce = 0.1f; // Сила тряски
    public float DownRange = 100;
    public float DownSpeed = 3f;
    public float ShowUpSpeed = 2.5f;

    private Vector3 defaultPosition;
    /// <summary>
    /// Cached in Start from gameObject.transform and used by every other method; it hides the
    /// inherited transform property.
    /// </summary>
    private Transform transform;
    private Material[] materials;
    private bool isPlayerIn;
    private bool isFalling;
    private float startSnakeTime;

    private void Start()
    {
        transform = gameObject.transform;
        defaultPosition = transform.position;

        materials = GetComponentsInChildren<Renderer>()
            .Select(r => r.material)
            .ToArray();
    }

    private void Update()
    {
        //  тряска
        if (isPlayerIn && !isFalling && Time.time - startSnakeTime > SnakeTime)
        {
            StartFalling();
        }

        if (isPlayerIn)
        {
            // Each frame adds a random offset of up to SnakeForce on x and z, and the Lerp weight
            // grows with time on the cube. With SnakeTime 3, after 1.5 s the weight is
            // smoothDeltaTime * 25, so the shake strengthens until Lerp clamps the weight at 1.
            transform.position = Vector3.Lerp(defaultPosition, new Vector3(transform.position.x + GetSnakePos(), defaultPosition.y, transform.position.z + GetSnakePos()), Time.smoothDeltaTime * 50 * (Time.time - startSnakeTime) / SnakeTime);
        }
        else
        {
            transform.position = Vector3.Lerp(transform.position, defaultPosition, Time.smoothDeltaTime * 50 * 0.5f);
        }
    }

    private void OnTriggerEnter(Collider collider)
    {
        // Entries during a fall are ignored, and a second entry while the cube is shaking does not
        // restart the timer.
        if (!isPlayerIn && !isFalling)
        {
            isPlayerIn = true;
            startSnakeTime = Time.time;
        }
    }

    private void OnTriggerExit(Collider collision)
    {
        if (isPlayerIn && !isFalling)
        {
            isPlayerIn = false;
        }
    }

    // Подготовка к падению: Установка в летальную позицию и спускание в бездну
    private void StartFalling()
    {
        isFalling = true;
        isPlayerIn = false;

        transform.position = defaultPosition;

        transform.DOMoveY(defaultPosition.y - DownRange, DownSpeed).OnComplete(() =>
        {
            transform.position = defaultPosition;

            // The cube returns to its start with every material's _Cutoff set to 1, and each one
            // then tweens back to 0 over ShowUpSpeed seconds.
            foreach (var mat in materials)
                mat.SetFloat("_Cutoff", 1);

            for (int i = 1; i < materials.Length; i++)
                materials[i].DOFloat(0, "_Cutoff", ShowUpSpeed);

            // Only the first material's tween clears isFalling, which works because all the tweens
            // have the same length; the cube needs at least one renderer, or this index throws.
            materials[0].DOFloat(0, "_Cutoff", ShowUpSpeed).OnComplete(() =>
            {
                isFalling = false;
            });
        });
    }

    private float GetSnakePos()
    {
        return SnakeForce * UnityEngine.Random.Range(-1f, 1f);
    }
}
