using Assets.Scripts.Managers;
using UnityEngine;

namespace Assets.Scripts.Player
{
    /// <summary>
    /// The ball's sounds, at the settings' effects volume: landing, respawn and the coin and time
    /// pickups. The clips are set in the inspector.
    /// </summary>
    public class BallSound : MonoBehaviour
    {
        [SerializeField] private AudioClip landClip;
        [SerializeField] private AudioClip respawnClip;
        [SerializeField] private AudioClip pointClip;
        [SerializeField] private AudioClip timeClip;

        private AudioSource audioSource;
        private bool isGrounded;

        /// <summary>Set every physics step; the landing sound plays when the ball touches ground again.</summary>
        public bool IsGrounded
        {
            get { return isGrounded; }
            set
            {
                if (value && !isGrounded)
                    Play(landClip);
                isGrounded = value;
            }
        }

        private void Start()
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            UpdateVolume(SaveManager.CurrentManager.GetSettings());
            SaveManager.CurrentManager.SubscribeForNewSettings(UpdateVolume);
        }

        public void Respawn()
        {
            Play(respawnClip);
        }

        public void Point()
        {
            Play(pointClip);
        }

        public void Time()
        {
            Play(timeClip);
        }

        private void Play(AudioClip clip)
        {
            audioSource.clip = clip;
            audioSource.Play();
        }

        private void UpdateVolume(SaveManager.SettingsParameters parameters)
        {
            audioSource.volume = parameters.SfxVolume;
        }

        private void OnDestroy()
        {
            SaveManager.CurrentManager.Unsubscribe(UpdateVolume);
        }
    }
}
