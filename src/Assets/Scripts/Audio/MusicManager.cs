/*
 * Keeps one looping AudioSource on a GameObject that survives scene loads, made on first use of
 * Instance, and switches its clip between the menu and level tracks loaded from Resources. Its
 * volume takes the music volume of the current settings and of each later settings change, until
 * the object is destroyed.
 */
using Assets.Scripts.Managers;
using UnityEngine;

namespace Assets.Scripts.Audio
{
    /// <summary>
    /// The one music player, kept across scenes: menu music in the menu, level music in the levels,
    /// at the settings' music volume.
    /// </summary>
    public class MusicManager : MonoBehaviour
    {
        private static MusicManager instance;

        private AudioSource audioSource;

        public static MusicManager Instance
        {
            get
            {
                // Made only on first access; the instance is then reused.
                if (instance == null)
                {
                    var player = new GameObject("MusicManager");
                    DontDestroyOnLoad(player);
                    instance = player.AddComponent<MusicManager>();
                    instance.audioSource = player.AddComponent<AudioSource>();
                    instance.audioSource.loop = true;
                    instance.UpdateVolume(SaveManager.CurrentManager.GetSettings());
                    SaveManager.CurrentManager.SubscribeForNewSettings(instance.UpdateVolume);
                }
                return instance;
            }
        }

        public void PlayMenuMusic()
        {
            Play("Music/Menu");
        }

        public void PlayLevelMusic()
        {
            Play("Music/Level");
        }

        private void Play(string clipPath)
        {
            audioSource.clip = Resources.Load<AudioClip>(clipPath);
            audioSource.Play();
        }

        private void UpdateVolume(SaveManager.SettingsParameters parameters)
        {
            audioSource.volume = parameters.MusicVolume;
        }

        private void OnDestroy()
        {
            // Unsubscribing stops later settings changes from reaching this destroyed object.
            SaveManager.CurrentManager.Unsubscribe(UpdateVolume);
        }
    }
}
