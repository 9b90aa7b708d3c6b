/*
 * Shows Steam leaderboard scores for the board named by SettingName in a local, friends or world
 * view. Start finds child UI elements by fixed paths and loads the current view; the Set...State
 * methods swap button sprites, relabel the board and restart the GetScore coroutine, which
 * requests records and polls until they arrive. The cancel button or ClosePanel runs the optional
 * close action and destroys the board.
 */
using System;
using System.Collections;
using Assets.Scripts.CrossPlatformInput;
using Assets.Scripts.Steamwork.NET;
using Assets.Scripts.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class LeaderBoard : MonoBehaviour
    {
	    enum BoardState
	    {
		    Local, Friends, World
	    }

        /// <summary>
        /// Used as the Steam leaderboard key and, parsed as an integer, as an index into
        /// LevelTransit.SettingsNames, so it must hold a digit string such as the default "0".
        /// </summary>
        public string SettingName = "0";
        
        private BoardState currentState;
		private Action closeAction;

	    private GameObject loadingIcon;
        private Transform leaderPanel;
        private Transform buttonsContainer;
        private Text leaderBoardLabel;

        // Use this for initialization
        void Start ()
        {
            loadingIcon = transform.FindChild("Panel").FindChild("Loading").gameObject;
            leaderPanel = transform.FindChild("Panel").FindChild("ScoresPanel");
            buttonsContainer = transform.FindChild("Panel").FindChild("Buttons");
            leaderBoardLabel = transform.FindChild("Panel").FindChild("BoardState").GetComponent<Text>();

			// With no earlier change, currentState is Local, its default, so the local view loads.
			switch (currentState)
	        {
				case BoardState.Local:
					SetLocalState();
					break;
				case BoardState.Friends:
					SetFriendsState();
					break;
				case BoardState.World:
					SetWorldState();
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
        }
		
		void Update () 
        {
			if (CustomInput.GetCancelButtonDown())
				ClosePanel();
        }

		public void SetCloseAction(Action action)
	    {
			closeAction = action;
		}

		public void ClosePanel()
		{
			if (closeAction != null)
				closeAction.Invoke();

		    Destroy(gameObject);
		}

	    public void SetLocalState()
	    {
		    ChangeButtonImageAndLoadScore(BoardState.Local);
	    }

	    public void SetFriendsState()
	    {
		    ChangeButtonImageAndLoadScore(BoardState.Friends);
	    }

	    public void SetWorldState()
	    {
		    ChangeButtonImageAndLoadScore(BoardState.World);
	    }
        
	    private void ChangeButtonImageAndLoadScore(BoardState state)
	    {
		    //change image
		    Image btnImage = buttonsContainer.FindChild(currentState + "Button").GetComponent<Image>();
		    // Button sprites come in pairs whose names differ by "on" and "off"; the old view's
		    // button is turned off and the new one on, so on the first call, where both are the
		    // same button, it ends on.
		    btnImage.sprite =
			    Resources.Load<Sprite>("UI/Textures/LeaderBoard/" + btnImage.sprite.name.Replace("on", "off"));

		    btnImage = buttonsContainer.FindChild(state + "Button").GetComponent<Image>();
		    btnImage.sprite =
			    Resources.Load<Sprite>("UI/Textures/LeaderBoard/" + btnImage.sprite.name.Replace("off", "on"));

		    //change state
		    currentState = state;
			leaderBoardLabel.text = Translator.GetString(currentState.ToString()) + ": " +
									Translator.GetString(LevelTransit.SettingsNames[int.Parse(SettingName)]);
			// Stops a poll still running for the previous view so its records cannot fill the
			// panel after this view's request.
			StopAllCoroutines();
			StartCoroutine(GetScore());
	    }

		private IEnumerator GetScore()
	    {
            for (int i = 0; i < leaderPanel.childCount; i++)
            {
                // Destroy takes effect at frame end, so childCount stays fixed and indexing by i
                // reaches every old row.
                Destroy(leaderPanel.GetChild(i).gameObject);
            }

		    loadingIcon.SetActive(true);

			// Local asks for entries around the player, Friends for friends' entries and World for
			// the top entries.
			switch (currentState)
			{
				case BoardState.Local:
					SteamController.Instance.RequestScores(SettingName, SteamController.ScoreRequestPattern.Around);
					break;
				case BoardState.Friends:
					SteamController.Instance.RequestScores(SettingName, SteamController.ScoreRequestPattern.Friends);
					break;
				case BoardState.World:
					SteamController.Instance.RequestScores(SettingName, SteamController.ScoreRequestPattern.Top);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			SteamController.LeaderBoardRecord[] records = SteamController.Instance.GetDownloaded();

			// GetDownloaded returns null until the request completes, so it is polled every half
			// second.
			while (records == null)
			{
				records = SteamController.Instance.GetDownloaded();
				yield return new WaitForSeconds(0.5f);
			}

		    loadingIcon.SetActive(false);

		    foreach (SteamController.LeaderBoardRecord record in records)
		    {
                GameObject recordObj =
                    Instantiate(Resources.Load<GameObject>("UI/Prefabs/Leadeboard/ScoreElement"), Vector3.zero, Quaternion.identity);
                RectTransform recordTransform = recordObj.GetComponent<RectTransform>();
                recordTransform.SetParent(leaderPanel);
                recordTransform.localScale = Vector3.one;
			    recordTransform.FindChild("NameLabel").GetComponent<Text>().text = record.Rank + ": " + record.Name;
			    recordTransform.FindChild("ScoreLabel").GetComponent<Text>().text = record.Value.ToString();
			    // Rows whose name equals the current Steam user name get a translucent white
			    // background as a highlight.
			    if (record.Name == SteamController.Instance.GetUserName())
			    {
			        recordObj.AddComponent<Image>().color = new Color(1, 1, 1, 0.3f);
			    }
			}
		}
	}
}
