using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    /// <summary>
    /// The player's progress: the highest playable level of each open world, the best score of each
    /// level and the world panel shown last. The dictionaries are kept in lists for JsonUtility.
    /// </summary>
    [Serializable]
    public class PlayerSave : ISerializationCallbackReceiver
    {
        [SerializeField] private string version;
        [SerializeField] private int setting;
        [SerializeField] private List<int> openSettings = new List<int>();
        [SerializeField] private List<int> openLevels = new List<int>();
        [SerializeField] private List<string> scoreLevels = new List<string>();
        [SerializeField] private List<int> scoreValues = new List<int>();

        public string Version { get { return version; } }

        public int Setting { get { return setting; } }

        /// <summary>World number to the highest playable level in it.</summary>
        public Dictionary<int, int> OpenLevels { get; private set; }

        /// <summary>Level name ("world-level") to its best score.</summary>
        public Dictionary<string, int> Scores { get; private set; }

        /// <summary>A new save: world 0 open at level 1.</summary>
        public PlayerSave()
        {
            version = Application.version;
            OpenLevels = new Dictionary<int, int> { { 0, 1 } };
            Scores = new Dictionary<string, int>();
        }

        /// <summary>
        /// Reads a save of another version, or of none, keeping what it holds under the current
        /// names, and marks it with the running version.
        /// </summary>
        public static PlayerSave CreateFromOld(string text, string oldVersion)
        {
            var save = JsonUtility.FromJson<PlayerSave>(text);
            if (save.OpenLevels.Count == 0)
                save.OpenLevels.Add(0, 1);
            save.version = Application.version;
            return save;
        }

        /// <summary>The furthest open world and its highest playable level.</summary>
        public KeyValuePair<int, int> GetLastLevel()
        {
            var lastSetting = OpenLevels.Keys.Max();
            return new KeyValuePair<int, int>(lastSetting, OpenLevels[lastSetting]);
        }

        /// <summary>Opens the level; an open level is never lowered.</summary>
        public void SetLastLevel(int settingNumber, int levelNumber)
        {
            if (!OpenLevels.ContainsKey(settingNumber) || OpenLevels[settingNumber] < levelNumber)
                OpenLevels[settingNumber] = levelNumber;
        }

        public void SetSetting(int settingNumber)
        {
            setting = settingNumber;
        }

        public void ChangeScore(string levelName, int score)
        {
            Scores[levelName] = score;
        }

        public void OnBeforeSerialize()
        {
            openSettings = OpenLevels.Keys.ToList();
            openLevels = OpenLevels.Values.ToList();
            scoreLevels = Scores.Keys.ToList();
            scoreValues = Scores.Values.ToList();
        }

        public void OnAfterDeserialize()
        {
            OpenLevels = openSettings.Zip(openLevels, (s, l) => new { s, l }).ToDictionary(p => p.s, p => p.l);
            Scores = scoreLevels.Zip(scoreValues, (n, v) => new { n, v }).ToDictionary(p => p.n, p => p.v);
        }
    }
}
