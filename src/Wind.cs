/*
 * Blows in gusts: after a random wait between MinStartTime and MaxStartTime it plays the
 * particles, fades the sound up and back down, and enables its trigger for one particle duration,
 * then repeats. While enabled, OnTriggerStay pushes rigidbodies along the object's forward and
 * marks a Ball so a fall before its next landing reports ResetAfterWind.
 */
using System.Collections;
using Assets.Scripts.Managers;
using Assets.Scripts.Player;
using DG.Tweening;
using UnityEngine;

public class Wind : MonoBehaviour
{
    private ParticleSystem particle;
    public float MinStartTime = 5f;
    public float MaxStartTime = 8f;

    public float Force = 8f;

    private Collider collider;
    private AudioSource audioSource;

    private float maxVolume;
    private float minVolume;

    private Rigidbody reactRigidbody;
    private int rigidbodyId;

    private void Start()
    {
        particle = GetComponent<ParticleSystem>();
        particle.Stop(true);
        collider = GetComponent<Collider>();
        collider.enabled = false;
        audioSource = GetComponent<AudioSource>();

        maxVolume = SaveManager.CurrentManager.GetSettings().SfxVolume / 2;
        // Only when both start times are about zero, so gusts follow with no wait, does the sound
        // fall to half of maxVolume instead of silence: SfxVolume 1 gives 0.5 and 0.25.
        minVolume = (Mathf.Abs(MinStartTime - MaxStartTime) <= 0.001 && MaxStartTime <= 0.001)
            ? maxVolume/2
            : 0;
        audioSource.volume = minVolume;
        audioSource.Stop();

        SaveManager.CurrentManager.SubscribeForNewSettings(UpdateSettings);
        StartCoroutine(StartCircles());
    }

    private IEnumerator StartCircles()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(MinStartTime, MaxStartTime));

            particle.Play(true);
            audioSource.Play();
            audioSource.DOFade(maxVolume, particle.duration / 2f).OnComplete(() =>
            {
                audioSource.DOFade(minVolume, particle.duration / 2f);
            });
            collider.enabled = true;

            yield return new WaitForSeconds(particle.duration);

            collider.enabled = false;
            audioSource.Pause();
            // Pause keeps the playback position, so the next gust resumes the clip; past two
            // thirds of its length it is stopped so the next Play starts from the beginning.
            if (audioSource.time >= audioSource.clip.length * 2f / 3f)
            {
                audioSource.Stop();
            }
        }
    }

    private void OnTriggerStay(Collider collider)
    {
        if (rigidbodyId != collider.gameObject.GetInstanceID())
        {
            reactRigidbody = collider.GetComponent<Rigidbody>();
        }

        // A collider with no Rigidbody of its own gets no push.
        if (reactRigidbody == null) return;

        // A continuous force each physics step, so the push grows with the time spent in the
        // trigger.
        reactRigidbody.AddForce(transform.forward * Force);

        var ball = reactRigidbody.GetComponent<Ball>();
        if (ball != null && ball.FallAfter != AchivementManager.Instance.ResetAfterWind)
        {
            ball.FallAfter = AchivementManager.Instance.ResetAfterWind;
        }
    }

    private void UpdateSettings(SaveManager.SettingsParameters settingsParameters)
    {
        maxVolume = settingsParameters.SfxVolume/2f;
        minVolume = (Mathf.Abs(MinStartTime - MaxStartTime) <= 0.001 && MaxStartTime <= 0.001)
            ? maxVolume / 2
            : 0;
    }

    private void OnDestroy()
    {
        SaveManager.CurrentManager.Unsubscribe(UpdateSettings);
    }
}
