/*
 * Plays through level behaviour: camera-relative rolling, spin damping and jumping, the moving
 * platform, finishing with its saves, achievements and leaderboard, time pickups and timeouts,
 * fall resets, the TV, the level banner and tutorial hints. Input comes through Input.SetAxis and
 * Input.PressButton, and UI clicks through Example.Program.Click. Results are read back from
 * SaveManager.CurrentManager, PointManager's static counters and SteamUserStats.
 */
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Player;
using Assets.Scripts.Steamwork.NET;
using Assets.Scripts.Tutorials;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Assets.Scripts.Managers.SaveManager;
using static Tests.Game;

namespace Tests
{
    public class LevelTests
    {
        /// <summary>
        /// Looked up again on each use, so it stays current after SceneManager.LoadScene replaces
        /// the scene.
        /// </summary>
        private static Transform Canvas { get { return GameObject.Find("Canvas").transform; } }

        [Fact]
        public void EachCameraModeRollsUpAwayFromTheCamera()
        {
            Game.Play("1-1");
            var camera = Camera.main.GetComponent<PlayerCamera>();
            // One expected angular velocity per camera mode. Each entry is the previous one turned
            // a quarter turn about y, as the camera steps around the ball.
            var torques = new[] { new Vector3(0, 0, 5), new Vector3(-5, 0, 0), new Vector3(0, 0, -5), new Vector3(5, 0, 0) };
            for (int mode = 0; mode < 4; mode++)
            {
                Assert.Equal((CameraMode)mode, camera.CurrentMode);
                // Zeroing both velocities first means the one frame with Vertical at 1 is the only
                // thing that moves the ball.
                Body.velocity = Body.angularVelocity = Vector3.zero;
                Input.SetAxis("Vertical", 1);
                Engine.Frame();
                Input.SetAxis("Vertical", 0);
                Near(torques[mode], Body.angularVelocity);
                var away = Player.transform.position - camera.transform.position;
                // A dot product above 0.99 keeps the velocity within about eight degrees of the
                // flat direction from the camera to the ball.
                Assert.True(Vector3.Dot(Body.velocity.normalized, new Vector3(away.x, 0, away.z).normalized) > 0.99f);
                Input.PressButton("CameraNext");
                Engine.Frame();
            }
            // Four CameraNext presses wrap back to mode 0, Back. One CameraBack from there goes to
            // Left.
            Assert.Equal(CameraMode.Back, camera.CurrentMode);
            Input.PressButton("CameraBack");
            Engine.Frame();
            Assert.Equal(CameraMode.Left, camera.CurrentMode);
        }

        [Fact]
        public void SpinDampsWithoutInputAndJumpWorksOnlyFromTheGround()
        {
            Game.Play("1-1");
            Body.angularVelocity = new Vector3(4, 0, 0);
            Engine.Frame();
            // One frame without input takes a spin of 4 down to 3.2, so each frame keeps 0.8 of
            // it.
            Near(new Vector3(3.2f, 0, 0), Body.angularVelocity);
            Input.PressButton("Jump");
            Engine.Frame();
            // Jump from the ground sets the vertical velocity to exactly 3.
            Assert.Equal(3f, Body.velocity.y);

            Body.velocity = Vector3.zero;
            // Five units up, the frame before the press lets the ball leave the ground, so the
            // later Jump must leave the vertical velocity at 0.
            Player.transform.position += new Vector3(0, 5, 0);
            Engine.Frame();
            Input.PressButton("Jump");
            Engine.Frame();
            Assert.Equal(0f, Body.velocity.y);
        }

        [Fact]
        public void MovingPlatformCarriesTheBall()
        {
            Game.Play("1-1");
            var platform = GameObject.FindGameObjectWithTag("Platform");
            Player.transform.position = Example.Scenes.PlatformPlace;
            var start = Player.transform.position.x;
            Engine.Run(0.5f);
            // The platform reports (2, 0, 0) and the ball matches its x speed to three decimals.
            // In 0.5 that gives about 1 unit, so more than 0.9 is required.
            Near(new Vector3(2, 0, 0), platform.GetComponent<Platform>().Velocity);
            Assert.Equal(2f, Body.velocity.x, 3);
            Assert.True(Player.transform.position.x - start > 0.9f);
        }

        [Fact]
        public void RollingThroughTheCoinsIntoTheFinishSavesAndShowsThePanel()
        {
            Game.Play("1-1");
            var finish = Canvas.FindChild("NextLevelPanel");
            Input.SetAxis("Vertical", 1);
            // Vertical is held for up to 1000 frames until the finish panel opens. Rolling
            // straight on must gather all 100 points on the way.
            for (int i = 0; i < 1000 && !finish.gameObject.activeSelf; i++)
                Engine.Frame();
            Input.SetAxis("Vertical", 0);
            Assert.Equal(100f, PointManager.pointCount);
            // After 2.6 no "Point"-tagged objects may remain.
            Engine.Run(2.6f);
            Assert.Empty(GameObject.FindGameObjectsWithTag("Point"));

            var save = SaveManager.CurrentManager.GetSaveData();
            Assert.Equal(100, save.Scores["1-1"]);
            // Finishing 1-1 sets world 1's entry in OpenLevels to 2.
            Assert.Equal(2, save.OpenLevels[1]);
            Assert.Equal("100", finish.FindChild("Score").GetComponent<Text>().text);
            Assert.Equal("0", finish.FindChild("Time").GetComponent<Text>().text);
            Assert.Contains("FINISH_1-1", SteamUserStats.Achievements);
            Assert.Contains("ALL_POINTS_1-1", SteamUserStats.Achievements);
            Assert.InRange(SteamUserStats.Stats["TIME_1-1"], 1f, 20f);
            // Scores for board "1" are fetched from the top; after one frame the row named
            // "Player" must hold the 100 just earned.
            SteamController.Instance.RequestScores("1", SteamController.ScoreRequestPattern.Top);
            Engine.Frame();
            Assert.Equal(100, SteamController.Instance.GetDownloaded().Single(r => r.Name == "Player").Value);

            Example.Program.Click(finish, "NextLevel");
            Engine.Frame();
            Assert.Equal("1-2", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void LowerScoreKeepsTheBestAndMenuButtonLoadsTheMenu()
        {
            Game.Play("1-1", DifficultLevel.OnTime);
            var save = SaveManager.CurrentManager.GetSaveData();
            // A higher score is stored before finishing. Reaching (-12, 0.5, 0) must not lower it
            // to this run's result.
            save.ChangeScore("1-1", 5000);
            Player.transform.position = new Vector3(-12, 0.5f, 0);
            Engine.Frame();
            Assert.Equal(5000, save.Scores["1-1"]);
            Example.Program.Click(Canvas.FindChild("NextLevelPanel"), "Menu");
            Engine.Frame();
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        }

        [Theory]
        [InlineData("1-1", DifficultLevel.OnTime, 30, true)]
        [InlineData("1-1", DifficultLevel.Average, 630, false)]
        [InlineData("0-4", DifficultLevel.Average, 30, true)]
        public void TimePickupsCountOnlyWhenTimed(string level, DifficultLevel difficult, float time, bool timed)
        {
            Game.Play(level, difficult);
            // The starting time is within 0.1 below each row's value: 30 in OnTime, 630 for
            // Average on 1-1, and 30 on 0-4 even on Average. A "Time"-tagged pickup exists only in
            // the timed rows.
            Assert.InRange(PointManager.timeCount, time - 0.1f, time);
            Assert.Equal(timed, GameObject.FindGameObjectWithTag("Time") != null);
            // Moving to (-4.5, 0.5, 0) adds 2 to the count in timed rows and nothing otherwise.
            Player.transform.position = new Vector3(-4.5f, 0.5f, 0);
            Engine.Frame();
            Assert.InRange(PointManager.timeCount, time - 0.1f + (timed ? 2 : 0), time + (timed ? 2 : 0));
        }

        [Fact]
        public void TimerRunningOutResetsTheBallAndTheCoins()
        {
            Game.Play("0-4");
            // At (-3, 0.5, 0), 3 units of time yield 50 points and leave one coin. Then 28 more,
            // 31 in all, run past the 30 seconds of 0-4.
            Player.transform.position = new Vector3(-3, 0.5f, 0);
            Engine.Run(3);
            Assert.Equal(50f, PointManager.pointCount);
            Assert.Single(GameObject.FindGameObjectsWithTag("Point"));
            Engine.Run(28);
            Near(Vector3.zero, Player.transform.localPosition);
            Assert.Equal(0f, PointManager.pointCount);
            // After the timeout the ball is back at its origin, the points are 0, and both coins
            // have their colliders enabled again.
            Assert.Equal(2, GameObject.FindGameObjectsWithTag("Point").Count(p => p.GetComponent<Collider>().enabled));
        }

        [Fact]
        public void EveryThirdTimeoutAddsFiveSecondsUpToTwenty()
        {
            Game.Play("0-4");
            var points = Player.GetComponent<PointManager>();
            // Select is lazy, so the fifteen Reset(true) calls run while Assert.Equal enumerates
            // the sequence.
            var added = Enumerable.Range(0, 15).Select(_ =>
            {
                points.Reset(true);
                return PointManager.timeCount - 30;
            });
            // Every third call adds 5 more: calls 3, 6, 9 and 12 reach 5, 10, 15 and 20. Call 15
            // would reach 25 but stays at the cap of 20.
            Assert.Equal(new float[] { 0, 0, 5, 5, 5, 10, 10, 10, 15, 15, 15, 20, 20, 20, 20 }, added);
        }

        [Fact]
        public void FallAreaResetsTheBall()
        {
            Game.Play("1-1");
            // A height of -30 lies in the fall area. One frame is enough to reset the ball and
            // record FALL.
            Player.transform.position = new Vector3(0, -30, 0);
            Engine.Frame();
            Near(Vector3.zero, Player.transform.localPosition);
            Assert.Contains("FALL", SteamUserStats.Achievements);
        }

        [Theory]
        [InlineData(DifficultLevel.OnTime, "29")]
        [InlineData(DifficultLevel.Average, "0")]
        public void TvShowsTheTimeLeftInOnTimeAndTheScoreOtherwise(DifficultLevel difficult, string shown)
        {
            // After 1 unit of time OnTime shows 29, that is 30 minus 1. Average shows the score,
            // still 0.
            Game.Play("1-1", difficult);
            Engine.Run(1);
            Assert.Equal(shown, GameObject.Find("TV").transform.FindChild("Score").GetComponent<TextMesh>().text);
        }

        [Fact]
        public void TvLooksForAMissingPlayerOnceMore()
        {
            Game.Play("1-1");
            var player = GameObject.Find("PlayerRoot");
            // Deactivating PlayerRoot hides the player from tag searches. A TV made now finds no
            // player and shows an empty text.
            player.SetActive(false);
            var text = Example.Scenes.Tv(Vector3.zero).transform.FindChild("Score").GetComponent<TextMesh>();
            Engine.Frame();
            Assert.Equal("", text.text);
            player.SetActive(true);
            // Within 4 units after the player comes back the TV must show the score, so it
            // searches again.
            Engine.Run(4);
            Assert.Equal("0", text.text);
        }

        [Fact]
        public void BannerShowsTheTranslatedTitleInTheWorldsColourThenHides()
        {
            Game.Play("2-5");
            var banner = GameObject.Find("LevelBanner");
            Assert.Equal("Level 2-5", banner.GetComponentInChildren<Text>().text);
            // World 2 uses yellow, (1, 1, 0). The banner is hidden after 3.
            Assert.Equal(new Color(1, 1, 0), banner.GetComponent<Image>().color);
            Engine.Run(3);
            Assert.False(banner.activeSelf);
            var settings = SaveManager.CurrentManager.GetSettings();
            // Changing Language to "Russian" and loading the level again must show the title in
            // Russian.
            settings.Language = "Russian";
            SaveManager.CurrentManager.SaveSettings(settings);
            SceneManager.LoadScene("2-5");
            Engine.Frame();
            Assert.Equal("Уровень 2-5", GameObject.Find("LevelBanner").GetComponentInChildren<Text>().text);
        }

        [Theory]
        [InlineData(Tutorial.CloseStile.Move, "Horizontal")]
        [InlineData(Tutorial.CloseStile.Jump, "Jump")]
        [InlineData(Tutorial.CloseStile.Rotation, "CameraNext")]
        [InlineData(Tutorial.CloseStile.None, null)]
        public void HintOpensAfterItsDelayAndClosesOnItsInputOrTouch(Tutorial.CloseStile style, string input)
        {
            Game.Play("1-1");
            var tutorial = GameObject.Find("Tutorial").GetComponent<Tutorial>();
            // CloseStyle is set before the panel opens. The panel must open between 1.4 and 1.6.
            tutorial.CloseStyle = style;
            Engine.Run(1.4f);
            Assert.False(tutorial.tutorialPanel.activeSelf);
            Engine.Run(0.2f);
            Assert.True(tutorial.tutorialPanel.activeSelf);
            // Move closes on the Horizontal axis, Jump and Rotation on their buttons. None takes
            // only a click on the panel itself.
            if (style == Tutorial.CloseStile.Move) Input.SetAxis(input, 1);
            else if (input != null) Input.PressButton(input);
            else tutorial.tutorialPanel.GetComponent<Button>().Click();
            Engine.Frame();
            // The axis is cleared at once so it does not keep moving the ball through the
            // remaining run.
            Input.SetAxis("Horizontal", 0);
            Assert.True(tutorial.tutorialPanel.GetComponent<Animation>().IsPlaying("HintClose"));
            Assert.True(tutorial.GetComponent<AudioSource>().isPlaying);
            // The close animation and sound start in the same frame. Within 0.5 the panel is off
            // and the Tutorial component disabled.
            Engine.Run(0.5f);
            Assert.False(tutorial.tutorialPanel.activeSelf);
            Assert.False(tutorial.enabled);
        }
    }
}
