using Assets.Scripts.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Scripts.Player
{
    /// <summary>
    /// The level's HUD on its Canvas: the score and time texts, and the finish panel whose buttons
    /// go on to the next level (the menu after the last) or back to the menu.
    /// </summary>
    public class BallInterfaceController
    {
        private readonly Text scoreText;
        private readonly Text timeText;
        private readonly Transform nextLevelPanel;

        public BallInterfaceController()
        {
            var canvas = GameObject.Find("Canvas").transform;
            scoreText = canvas.FindChild("Score").GetComponent<Text>();
            timeText = canvas.FindChild("Time").GetComponent<Text>();
            nextLevelPanel = canvas.FindChild("NextLevelPanel");

            var nextLevel = SceneManager.GetActiveScene().buildIndex + 1;
            nextLevelPanel.FindChild("NextLevel").GetComponent<Button>().onClick.AddListener(() =>
                LevelTransit.Instance.LoadLevel(nextLevel <= LevelTransit.AllLevelCount ? nextLevel : 0, true));
            nextLevelPanel.FindChild("Menu").GetComponent<Button>().onClick.AddListener(() =>
                LevelTransit.Instance.LoadLevel(0, false));
        }

        public void UpdateScore(int points, int time)
        {
            scoreText.text = points.ToString();
            timeText.text = time.ToString();
        }

        public void ShowNextLevelPanel(int points, int time)
        {
            nextLevelPanel.FindChild("Score").GetComponent<Text>().text = points.ToString();
            nextLevelPanel.FindChild("Time").GetComponent<Text>().text = time.ToString();
            nextLevelPanel.gameObject.SetActive(true);
            Cursor.visible = true;
        }
    }
}
