/*
 * Runs the game end to end from the command line: it makes the save folder, has Scenes build and
 * load the menu, then clicks named buttons through the menu, level 0-1 and its finish panel while
 * holding the vertical axis, printing what each step shows. The Engine.Run and Engine.Frame calls
 * between steps let the scripts act on a click before the next lookup. It ends by reading back the
 * save and the world 0 leaderboard.
 */
using System;
using System.IO;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Steamwork.NET;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The start: plays the host and the game from the menu. Arguments: the save folder (a fresh
    /// temporary one if none) and the difficulty for the first start's chooser (Average or OnTime).
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Without an argument each run gets a new folder named by a GUID in "N" form (32 hex
            // digits), so the save starts empty.
            var folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "jelly-ball-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Scenes.Start(folder);
            Engine.Run(3.5f);
            var canvas = GameObject.Find("Canvas").transform;
            // The filter keeps active direct children that have a RectTransform, so the
            // EventSystem, which Scenes.Canvas makes with a plain Transform, is left out.
            Console.WriteLine("Menu panels shown: " + string.Join(", ", Enumerable.Range(0, canvas.childCount)
                .Select(canvas.GetChild).Where(p => p.gameObject.activeSelf && p.GetComponent<RectTransform>() != null).Select(p => p.name)));
            if (canvas.FindChild("DifficultChose") != null)
            {
                // The second argument must be a SaveManager.DifficultLevel name, since
                // Scenes.DifficultChose makes one button per name.
                Click(canvas.FindChild("DifficultChose"), args.Length > 1 ? args[1] : "Average");
                Engine.Frame();
            }
            Console.WriteLine("Difficulty: " + canvas.FindChild("SettingsPanel").FindChild("DifficultSlider").GetComponentInChildren<Text>().text);

            Click(canvas.FindChild("MainMenuPanel"), "Play");
            Engine.Run(1.5f);
            Click(canvas.FindChild("LevelPanel").FindChild("LevelPanels").FindChild("0"), "1");
            Engine.Run(0.5f);
            Console.WriteLine("Level: " + SceneManager.GetActiveScene().name);

            // "Up" rolls the ball away from the camera: through the coins into the finish.
            var hud = GameObject.Find("Canvas").transform;
            var finish = hud.FindChild("NextLevelPanel");
            var coinShown = false;
            Input.SetAxis("Vertical", 1);
            // Stops on the first frame the finish panel is active, or after 1500 frames.
            for (int frame = 0; frame < 1500 && !finish.gameObject.activeSelf; frame++)
            {
                Engine.Frame();
                // coinShown makes this print only once.
                if (!coinShown && Label(hud, "Score") != "0")
                {
                    coinShown = true;
                    Console.WriteLine("HUD after the coin: score " + Label(hud, "Score") + ", time " + Label(hud, "Time"));
                }
            }
            Input.SetAxis("Vertical", 0);
            Console.WriteLine("Finish panel: score " + Label(finish, "Score") + ", time " + Label(finish, "Time"));

            // NextLevel loads the scene after this one's build index, or the menu after the last
            // level.
            Click(finish, "NextLevel");
            Engine.Run(0.5f);
            Console.WriteLine("Next level: " + SceneManager.GetActiveScene().name);

            var save = SaveManager.CurrentManager.GetSaveData();
            // The indexer needs a 0-1 entry in Scores; without one it throws KeyNotFoundException.
            Console.WriteLine("Saved best score of 0-1: " + save.Scores["0-1"]);
            Console.WriteLine("Open levels: " + string.Join(", ", save.OpenLevels.Select(p => "world " + p.Key + " up to " + p.Value)));
            SteamController.Instance.RequestScores("0", SteamController.ScoreRequestPattern.Top);
            Engine.Frame();
            var records = SteamController.Instance.GetDownloaded();
            Console.WriteLine("Leaderboard, world 0: " + (records.Length == 0 ? "no rows (nothing better was uploaded this run)"
                : string.Join("; ", records.Select(r => r.Rank + ": " + r.Name + " " + r.Value))));
        }

        public static void Click(Transform parent, string button)
        {
            parent.FindChild(button).GetComponent<Button>().Click();
        }

        private static string Label(Transform parent, string text)
        {
            return parent.FindChild(text).GetComponent<Text>().text;
        }
    }
}
