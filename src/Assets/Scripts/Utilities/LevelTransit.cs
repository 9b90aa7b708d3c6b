using System.Linq;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Utilities
{
    /// <summary>
    /// The levels and their loading. Build index 0 is the menu scene and index i the i-th level in
    /// "world-level" order, so index 1 is "0-1" and index 10 is "1-1".
    /// </summary>
    public class LevelTransit
    {
        public static readonly int[] SettingLevelCount = { 9, 9, 9, 9, 9 };

        /// <summary>One translator key a world.</summary>
        public static readonly string[] SettingsNames = { "Setting0", "Setting1", "Setting2", "Setting3", "Setting4" };

        public static readonly int AllLevelCount = SettingLevelCount.Sum();

        private static LevelTransit instance;

        public static LevelTransit Instance
        {
            get { return instance ?? (instance = new LevelTransit()); }
        }

        /// <summary>byPlayer is true when the player starts the level, false for the menu's background level.</summary>
        public void LoadLevel(string levelName, bool byPlayer)
        {
            SceneManager.LoadScene(levelName);
        }

        public void LoadLevel(int levelIndex, bool byPlayer)
        {
            SceneManager.LoadScene(levelIndex);
        }

        public string GetCurrentLevelName()
        {
            return SceneManager.GetActiveScene().name;
        }
    }
}
