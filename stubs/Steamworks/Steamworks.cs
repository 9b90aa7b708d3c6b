// Stand-in for the Steam client and its service (namespace Steamworks), not the real client: it
// keeps in memory the leaderboards (each user's best score, ranked), achievements and stats, and
// answers downloads on a later callback pump. Its user has no friends. A test or the host part may
// upload other users' scores.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public enum LeaderboardRange { Global, AroundUser, Friends }

    public struct LeaderboardEntry
    {
        public int GlobalRank;
        public string UserName;
        public int Score;
    }

    public static class SteamAPI
    {
        internal static readonly List<Action> pending = new List<Action>();

        /// <summary>Answers the requests made before this pump.</summary>
        public static void RunCallbacks()
        {
            var ready = pending.ToList();
            pending.Clear();
            ready.ForEach(answer => answer());
        }
    }

    public static class SteamFriends
    {
        public static string PersonaName = "Player";

        public static string GetPersonaName() { return PersonaName; }
    }

    public static class SteamUserStats
    {
        private static readonly Dictionary<string, Dictionary<string, int>> boards = new Dictionary<string, Dictionary<string, int>>();
        public static readonly HashSet<string> Achievements = new HashSet<string>();
        public static readonly Dictionary<string, float> Stats = new Dictionary<string, float>();

        /// <summary>Finds or creates the board by name and keeps the user's best score on it.</summary>
        public static void UploadScore(string board, string user, int score)
        {
            if (!boards.ContainsKey(board)) boards[board] = new Dictionary<string, int>();
            if (!boards[board].TryGetValue(user, out var best) || best < score) boards[board][user] = score;
        }

        /// <summary>Top ten, the user with four ranks either side, or the user alone for friends.</summary>
        public static void DownloadScores(string board, LeaderboardRange range, Action<LeaderboardEntry[]> done)
        {
            SteamAPI.pending.Add(() =>
            {
                var user = SteamFriends.GetPersonaName();
                var ranked = (boards.TryGetValue(board, out var scores) ? scores : new Dictionary<string, int>())
                    .OrderByDescending(s => s.Value)
                    .Select((s, i) => new LeaderboardEntry { GlobalRank = i + 1, UserName = s.Key, Score = s.Value })
                    .ToList();
                var own = ranked.FindIndex(e => e.UserName == user);
                var entries = range == LeaderboardRange.Global ? ranked.Take(10)
                    : range == LeaderboardRange.Friends ? ranked.Where(e => e.UserName == user)
                    : own < 0 ? ranked.Take(0) : ranked.Skip(Math.Max(0, own - 4)).Take(9);
                done(entries.ToArray());
            });
        }

        public static void SetAchievement(string name) { Achievements.Add(name); }

        public static void SetStat(string name, float value) { Stats[name] = value; }
    }
}
