/*
 * Arms on any trigger entry, flickers its second material for ReactSpeed seconds, then pushes
 * rigidbodies on layer 10 outward, plays an effect and sound, and runs Respawn to fade the mine
 * out, wait and fade it back. isReact and isReloading gate the cycle, so new entries are ignored
 * until the fade-in completes. Balls caught in a blast get a landing callback a second later.
 */
using UnityEngine;
using System.Collections;

using DG.Tweening;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Player;

public class Mine : MonoBehaviour
{
    [Range(0, 100)]
    public float ReactSpeed = 5;
    public float Radius = 5;
    public float Strenght = 5;
    public float Reload = 5;

    private bool isReact;
    private bool isReloading;
    private float reactTime;
    private float reactChangeKoef;
    private float realReload;
    private Material mainMaterial;
    private Material reactMaterial;
    private Collider physicCollider;
    private GameObject effect;
    private AudioSource audioSource;

    private void Start()
    {
        mainMaterial = transform.GetChild(0).GetComponent<Renderer>().material;
        reactMaterial = transform.GetChild(0).GetComponent<Renderer>().materials[1];
        effect = transform.GetChild(1).gameObject;
        effect.SetActive(false);

        physicCollider = GetComponents<Collider>().FirstOrDefault(c => !c.isTrigger);
        // Base of the flicker's exponential phase; ReactSpeed 5 gives 125.
        reactChangeKoef = ReactSpeed * 25;
        // Respawn waits realReload and then fades in over 2.5 seconds, so the whole reload takes
        // Reload seconds; 5 gives a 2.5 second wait.
        realReload = Reload - 2.5f;

        audioSource = GetComponent<AudioSource>();
        audioSource.volume = SaveManager.CurrentManager.GetSettings().SfxVolume;
        SaveManager.CurrentManager.SubscribeForNewSettings(UpdateSettings);
    }

    private void FixedUpdate()
    {
        if (isReact)
        {
            // The sine's argument grows from 1 to reactChangeKoef over ReactSpeed seconds, so the
            // green channel swings between 0 and 1, red to yellow, ever faster.
            reactMaterial.color = new Color(1, (1 - (Mathf.Sin(Mathf.Pow(reactChangeKoef, (Time.time - reactTime) / ReactSpeed)) * 0.5f + 0.5f)), 0);
            if (Time.time - reactTime > ReactSpeed)
            {
                effect.SetActive(true);
                audioSource.Play();

                // OverlapSphere can report colliders whose transform lies outside the sphere,
                // hence the distance check below.
                var collides = Physics.OverlapSphere(transform.position, Radius, 1 << 10);
                foreach (var collide in collides)
                {
                    var colliderRigidbody = collide.GetComponent<Rigidbody>();
                    if (colliderRigidbody != null)
                    {
                        var direction = collide.transform.position - transform.position;
                        var distance = direction.magnitude;

                        if (distance <= Radius)
                        {
                            // Direction is not normalized, so the impulse is Strenght times
                            // distance times (Radius - distance), largest at half the radius:
                            // Radius 5, Strenght 5 and distance 2 give 30.
                            colliderRigidbody.AddForce(direction * Strenght * (Radius - distance), ForceMode.Impulse);

                            var ball = colliderRigidbody.GetComponent<Ball>();
                            if (ball != null)
                            {
                                StartCoroutine(SetCallback(ball));
                            }
                        }
                    }
                }

                // Respawn clears isReact before its first yield, so the blast does not repeat next
                // step.
                StartCoroutine(Respawn());
            }
        }
    }

    private IEnumerator Respawn()
    {
        physicCollider.enabled = false;
        isReact = false;
        isReloading = true;

        reactMaterial.DOFloat(1, "_Cutoff", 1.5f);
        mainMaterial.DOFloat(1, "_Cutoff", 1.5f);

        yield return new WaitForSeconds(realReload);

        reactMaterial.DOFloat(0, "_Cutoff", 2.5f);
        reactMaterial.color = Color.red;

        mainMaterial.DOFloat(0, "_Cutoff", 2.5f).OnComplete(() =>
            {
                isReloading = false;
                physicCollider.enabled = true;
                effect.SetActive(false);
            });
    }

    private IEnumerator SetCallback(Ball ball)
    {
        yield return new WaitForSeconds(1);
        // Assigned after one second, so grounded contacts within that second do not fire it; Ball
        // runs and clears it on the next one.
        ball.CollisionEnter = AchivementManager.Instance.CollisionAfterMine;
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (!isReloading && !isReact)
        {
            isReact = true;
            reactTime = Time.time;
        }
    }

    private void UpdateSettings(SaveManager.SettingsParameters settingsParameters)
    {
        audioSource.volume = settingsParameters.SfxVolume;
    }

    private void OnDestroy()
    {
        SaveManager.CurrentManager.Unsubscribe(UpdateSettings);
    }
}
