/*
 * Destroys its own object on the cancel button or a HidePanel call, after running the action set
 * by SetNoCallback; ExitGame quits the application.
 */
using System;
using Assets.Scripts.CrossPlatformInput;
using UnityEngine;

namespace Assets.Scripts.UI
{
    public class ClosePanel : MonoBehaviour
    {
	    private Action closePanelAction;

		void Update ()
		{
			if (CustomInput.GetCancelButtonDown())
			{
				HidePanel();
			}
		}

	    public void SetNoCallback(Action closeAction)
	    {
			closePanelAction = closeAction;
		}

		public void ExitGame()
		{
			Application.Quit();
		}

		public void HidePanel()
		{
		    closePanelAction.Invoke();
			Destroy(gameObject);
		}
	}
}
