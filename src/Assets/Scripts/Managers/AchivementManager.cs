using Assets.Scripts.Steamwork.NET;

namespace Assets.Scripts.Managers
{
    /// <summary>
    /// Achievements and level stats, reported to Steam through SteamController. ResetAfterWind and
    /// CollisionAfterMine are handed to the ball as callbacks.
    /// </summary>
    public class AchivementManager
    {
        private static AchivementManager instance;

        public static AchivementManager Instance
        {
            get { return instance ?? (instance = new AchivementManager()); }
        }

        /// <summary>Every coin of the level collected.</summary>
        public void CollectPoint(string levelName)
        {
            SteamController.Instance.SetAchievement("ALL_POINTS_" + levelName);
        }

        public void EndLevel(string levelName, float seconds)
        {
            SteamController.Instance.SetAchievement("FINISH_" + levelName);
            SteamController.Instance.SetStat("TIME_" + levelName, seconds);
        }

        public void ResetByLazer()
        {
            SteamController.Instance.SetAchievement("LASER_RESET");
        }

        public void Fall()
        {
            SteamController.Instance.SetAchievement("FALL");
        }

        public void ResetAfterWind()
        {
            SteamController.Instance.SetAchievement("WIND_FALL");
        }

        public void CollisionAfterMine()
        {
            SteamController.Instance.SetAchievement("MINE_LANDING");
        }
    }
}
