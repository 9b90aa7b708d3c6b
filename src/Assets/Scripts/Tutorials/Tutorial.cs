/*
 * Shows a tutorial panel, optionally after a delay at start, and hides it with a close animation
 * when the player gives the input chosen in CloseStyle or when a public close method is called.
 * Opening sets opened, each close path clears it and schedules DeactivatePanel for when the close
 * clip ends, which also disables this component. While open, the tutorial panel is hidden whenever
 * menuPanel is active. A runtime AudioSource plays soundClip on open and close at the saved SFX
 * volume, kept current through a SaveManager subscription that OnDestroy removes.
 */
using System;
using Assets.Scripts.CrossPlatformInput;
using Assets.Scripts.Managers;
using UnityEngine;

namespace Assets.Scripts.Tutorials
{
	public class Tutorial : MonoBehaviour
	{
	    public enum CloseStile
		{
			None, Move, Jump, Rotation
		};

	    public CloseStile CloseStyle;

		public GameObject menuPanel;
		public GameObject tutorialPanel;
		public float timeDelay = 1.5f;

		public bool openAwake;

		private bool opened;

		[SerializeField] private AnimationClip openClip;
		[SerializeField] private AnimationClip closeClip;

		public MonoBehaviour script;

		private Animation animationComp;

        [SerializeField]
        private AudioClip soundClip;
        
        private AudioSource audioSource;

		void Start()
		{
		    audioSource = gameObject.AddComponent<AudioSource>();
		    UpdateVolume(SaveManager.CurrentManager.GetSettings());
		    SaveManager.CurrentManager.SubscribeForNewSettings(UpdateVolume);

			if (openAwake)
			{
				// Invoke finds OpenPanel by its name, so renaming that method stops the delayed
				// open without any compile error.
				Invoke("OpenPanel", timeDelay);
			}

			if (tutorialPanel != null)
			{
				animationComp = tutorialPanel.GetComponent<Animation>();
			}
		}

		void Update()
		{
		    switch (CloseStyle)
		    {
		        case CloseStile.None:
		            break;
		        case CloseStile.Move:
		            if (CustomInput.GetXAxis() != 0 || CustomInput.GetYAxis() != 0) ClosePanelImid();
		            break;
		        case CloseStile.Jump:
		            if (CustomInput.GetJumpButtonDown()) ClosePanelImid();
		            break;
		        case CloseStile.Rotation:
		            if (CustomInput.GetCameraBackButtonDown() || CustomInput.GetCameraNextButtonDown()) ClosePanelImid();
		            break;
		        default:
		            throw new ArgumentOutOfRangeException();
		    }

		    // While opened, the tutorial panel is shown only when menuPanel is inactive;
		    // tutorialPanel must be set whenever menuPanel is.
		    if (menuPanel != null && opened)
			{
				if (menuPanel.activeSelf)
				{
					tutorialPanel.SetActive(false);
				}
				else
				{
					tutorialPanel.SetActive(true);
				}
			}
		}

		private void ClosePanelImid()
		{
			if (opened)
			{
                audioSource.clip = soundClip;
                audioSource.Play();

                animationComp.clip = closeClip;
                animationComp.Play();
                Invoke("DeactivatePanel", closeClip.length);
                opened = false;

                // Set after Play has started the close animation, this leaves openClip as the
                // default clip for the next parameterless Play.
                animationComp.clip = openClip;
            }
		}

	    private void UpdateVolume(SaveManager.SettingsParameters parameters)
	    {
	        audioSource.volume = parameters.SfxVolume;
	    }

		public void OpenPanel()
		{
			if (!opened)
			{
			    tutorialPanel.SetActive(true);
				opened = true;
                
                audioSource.clip = soundClip;
                audioSource.Play();
            }
		}

		public void ClosePanelWhenTouch(bool withDestroyComponent)
		{
		    if (!opened) return;

            audioSource.clip = soundClip;
            audioSource.Play();

            animationComp.clip = closeClip;
			animationComp.Play();
			Invoke("DeactivatePanel", closeClip.length);
			opened = false;

			if (withDestroyComponent)
			{
				DestroyComponent(script);
		    }

		    animationComp.clip = openClip;
        }

		public void ClosePanel()
		{
		    audioSource.clip = soundClip;
		    audioSource.Play();

		    animationComp.clip = closeClip;
		    animationComp.Play();
		    Invoke("DeactivatePanel", closeClip.length);
		    opened = false;
		}

		private void DestroyComponent(MonoBehaviour component)
		{
			Destroy(component);
		}

		private void DeactivatePanel()
		{
		    // Turning the component off also stops Update, so CloseStyle input is no longer
		    // checked once the panel has closed.
		    enabled = false;
			tutorialPanel.SetActive(false);
		}

		void OnDestroy()
		{
		    SaveManager.CurrentManager.Unsubscribe(UpdateVolume);
		}
	}
}
