/*
 * Wraps Steam's leaderboards, achievements and stats behind one lazily created component. The
 * first read of Instance builds it on a new object kept across scene loads, and its Update pumps
 * SteamAPI callbacks every frame. A score request clears the stored records, and the download
 * callback, run by a later pump, fills them again. Callers therefore poll GetDownloaded until it
 * is no longer null. Each world has its own board, named from the world's setting name.
 */
using System.Linq;
using Steamworks;
using UnityEngine;

namespace Assets.Scripts.Steamwork.NET
{
    /// <summary>
    /// The game's one door to Steam: a leaderboard a world, achievements and stats. Steam answers
    /// downloads through callbacks, pumped once a frame.
    /// </summary>
    public class SteamController : MonoBehaviour
    {
        public enum ScoreRequestPattern
        {
            Around, Friends, Top
        }

        public class LeaderBoardRecord
        {
            public int Rank;
            public string Name;
            public int Value;
        }

        private static SteamController instance;

        private LeaderBoardRecord[] downloaded;

        public static SteamController Instance
        {
            get
            {
                // Unity's == is true for a destroyed component, so a destroyed controller is
                // replaced by a new one here.
                if (instance == null)
                {
                    var controller = new GameObject("SteamController");
                    DontDestroyOnLoad(controller);
                    instance = controller.AddComponent<SteamController>();
                }
                return instance;
            }
        }

        private void Update()
        {
            SteamAPI.RunCallbacks();
        }

        /// <summary>Uploads the world's total; the board keeps the player's best.</summary>
        public void SaveResult(string settingName, int total)
        {
            SteamUserStats.UploadScore(BoardName(settingName), GetUserName(), total);
        }

        /// <summary>Starts a download; GetDownloaded stays null until it arrives.</summary>
        public void RequestScores(string settingName, ScoreRequestPattern pattern)
        {
            // Cleared first so that a poll between the request and its answer sees null, not the
            // previous board's records.
            downloaded = null;
            // Top maps to the global range and Friends to the friends range; any other value,
            // Around included, asks for the entries around the user.
            var range = pattern == ScoreRequestPattern.Top ? LeaderboardRange.Global
                : pattern == ScoreRequestPattern.Friends ? LeaderboardRange.Friends
                : LeaderboardRange.AroundUser;
            // Rank takes GlobalRank, so the Friends and Around lists keep their global ranks
            // rather than counting 1, 2, 3.
            SteamUserStats.DownloadScores(BoardName(settingName), range, entries =>
                downloaded = entries.Select(e => new LeaderBoardRecord { Rank = e.GlobalRank, Name = e.UserName, Value = e.Score }).ToArray());
        }

        public LeaderBoardRecord[] GetDownloaded()
        {
            return downloaded;
        }

        public string GetUserName()
        {
            return SteamFriends.GetPersonaName();
        }

        public void SetAchievement(string achievementName)
        {
            SteamUserStats.SetAchievement(achievementName);
        }

        public void SetStat(string statName, float value)
        {
            SteamUserStats.SetStat(statName, value);
        }

        private static string BoardName(string settingName)
        {
            // A world named "0" uses the board "Setting0".
            return "Setting" + settingName;
        }
    }
}
