/*
 * Drives the main menu. The Menu helper sets MainMenu's private static MenuShowTime by reflection,
 * starts through Scenes.Start on a new save, may store a chosen difficulty, and runs just short of
 * the banner time. Tests then click with Program.Click and press Cancel or the camera buttons.
 * They check panel positions and states, saved settings and save data, music clips and leaderboard
 * rows. The last two tests start from levels through Play, one of them swapping the registered
 * "Menu" scene for its background variant.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Managers;
using Example;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Tests.Game;

namespace Tests
{
    public class MenuTests
    {
        /// <summary>
        /// These properties look objects up again on each use, so they find the objects of the
        /// scene loaded last.
        /// </summary>
        private static Transform Canvas { get { return GameObject.Find("Canvas").transform; } }
        private static Transform Worlds { get { return Canvas.FindChild("LevelPanel").FindChild("LevelPanels"); } }
        private static AudioSource Music { get { return GameObject.Find("MusicManager").GetComponent<AudioSource>(); } }

        private static void Menu(float bannerTime = 0, SystemLanguage language = SystemLanguage.English, bool chosen = true)
        {
            // The private static is set before the start, so a zero time skips the banner.
            typeof(MainMenu).GetField("MenuShowTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, bannerTime);
            Scenes.Start(Fresh(language));
            // With chosen false, Difficult stays as on a first start, which leads to the
            // difficulty dialog.
            if (chosen)
            {
                var settings = SaveManager.CurrentManager.GetSettings();
                settings.Difficult = SaveManager.DifficultLevel.Average;
                SaveManager.CurrentManager.SaveSettings(settings);
            }
            // A banner time of 3 runs 2.9, just before the banner ends, so a test can see the menu
            // not yet built. Without a banner it runs 0.1.
            Engine.Run(bannerTime > 0 ? bannerTime - 0.1f : 0.1f);
        }

        [Fact]
        public void FirstStartWaitsOutTheBannerThenAsksForTheDifficulty()
        {
            Menu(3, chosen: false);
            Assert.Null(Canvas.FindChild("MainMenuPanel"));
            Engine.Run(0.2f);
            Assert.NotNull(Canvas.FindChild("DifficultChose"));
            Assert.False(Canvas.FindChild("MainMenuPanel").gameObject.activeSelf);
            // Cancel while the difficulty dialog is open must write nothing containing "Exception"
            // and must leave the dialog in place.
            Assert.DoesNotContain("Exception", Game.Console(() => { Input.PressButton("Cancel"); Engine.Frame(); }));
            Assert.NotNull(Canvas.FindChild("DifficultChose"));
            Program.Click(Canvas.FindChild("DifficultChose"), "OnTime");
            Engine.Frame();
            Assert.Null(Canvas.FindChild("DifficultChose"));
            Assert.True(Canvas.FindChild("MainMenuPanel").gameObject.activeSelf);
            Assert.Equal(SaveManager.DifficultLevel.OnTime, SaveManager.CurrentManager.GetSettings().Difficult);
            var slider = Canvas.FindChild("SettingsPanel").FindChild("DifficultSlider");
            // Choosing OnTime puts the settings slider at 1, labelled "On time".
            Assert.Equal(1f, slider.GetComponent<Slider>().value);
            Assert.Equal("On time", slider.GetComponentInChildren<Text>().text);
            Assert.Equal("Menu", Music.clip.name);
        }

        [Fact]
        public void SettingsSlidersShowTheSettingsFollowTheirValuesAndSaveReachesMusicAndClicks()
        {
            Menu(language: SystemLanguage.Russian);
            var settings = Canvas.FindChild("SettingsPanel");
            var language = settings.FindChild("LanguageSlider");
            // A Russian system language puts the language slider at 1 with its Russian label;
            // music volume starts at 1.
            Assert.Equal(1f, language.GetComponent<Slider>().value);
            Assert.Equal("Русский", language.GetComponentInChildren<Text>().text);
            Assert.Equal(1f, settings.FindChild("MusicVolume").GetComponent<Slider>().value);

            settings.FindChild("SvfValue").GetComponent<Slider>().value = 0.3f;
            settings.FindChild("MusicVolume").GetComponent<Slider>().value = 0.6f;
            language.GetComponent<Slider>().value = 0;
            settings.FindChild("DifficultSlider").GetComponent<Slider>().value = 1;
            // The labels follow the slider values at once, before Save is pressed.
            Assert.Equal("English", language.GetComponentInChildren<Text>().text);
            Assert.Equal("На время", settings.FindChild("DifficultSlider").GetComponentInChildren<Text>().text);
            Program.Click(settings, "Save");
            var saved = SaveManager.CurrentManager.GetSettings();
            // The SvfValue slider is the one stored as SfxVolume. After Save the values reach the
            // music source and the MainMenu sound.
            Assert.Equal(new object[] { 0.3f, 0.6f, "English", SaveManager.DifficultLevel.OnTime },
                new object[] { saved.SfxVolume, saved.MusicVolume, saved.Language, saved.Difficult });
            Assert.Equal(0.6f, Music.volume);
            Assert.Equal(0.3f, GameObject.Find("MainMenu").GetComponent<AudioSource>().volume);
        }

        [Fact]
        public void LevelPickerLocksWhatIsNotOpenPagesWorldsAndLoadsOpenLevels()
        {
            Menu();
            // On a new save level 2 of world 0 is locked and shown with its Lock. World 1 shows
            // its Lock, and its level 1 cannot be pressed.
            Assert.False(Worlds.FindChild("0").FindChild("2").GetComponent<Button>().interactable);
            Assert.True(Worlds.FindChild("0").FindChild("2").FindChild("Lock").gameObject.activeSelf);
            Assert.True(Worlds.FindChild("1").FindChild("Lock").gameObject.activeSelf);
            Assert.False(Worlds.FindChild("1").FindChild("1").GetComponent<Button>().interactable);

            Program.Click(Canvas.FindChild("MainMenuPanel"), "Play");
            // CameraNext pages the level picker to world 1 and stores 1 in the save data's
            // Setting. CameraBack returns it to 0.
            Input.PressButton("CameraNext");
            Engine.Run(1.1f);
            Assert.False(Worlds.FindChild("0").gameObject.activeSelf);
            Assert.Equal(1, SaveManager.CurrentManager.GetSaveData().Setting);
            Input.PressButton("CameraBack");
            Engine.Run(1.1f);
            Assert.Equal(0, SaveManager.CurrentManager.GetSaveData().Setting);

            Program.Click(Worlds.FindChild("0"), "1");
            Engine.Frame();
            // Opening 0-1 also switches the music to the "Level" clip.
            Assert.Equal("0-1", SceneManager.GetActiveScene().name);
            Assert.Equal("Level", Music.clip.name);
        }

        [Theory]
        [InlineData("Settings", "SettingsPanel")]
        [InlineData("About", "AboutPanel")]
        [InlineData("Play", "LevelPanel")]
        public void BackButtonLeavesEachPanel(string button, string panel)
        {
            Menu();
            Program.Click(Canvas.FindChild("MainMenuPanel"), button);
            Engine.Run(1.1f);
            // After 1.1 the opened panel sits at anchored x 0. Cancel moves it off again and
            // brings MainMenuPanel back to 0.
            Assert.Equal(0f, ((RectTransform)Canvas.FindChild(panel)).anchoredPosition.x);
            Input.PressButton("Cancel");
            Engine.Run(1.1f);
            Assert.Equal(0f, ((RectTransform)Canvas.FindChild("MainMenuPanel")).anchoredPosition.x);
            Assert.NotEqual(0f, ((RectTransform)Canvas.FindChild(panel)).anchoredPosition.x);
        }

        [Fact]
        public void BackOnTheMainPanelOpensTheExitDialog()
        {
            Menu();
            Input.PressButton("Cancel");
            Engine.Frame();
            // The exit dialog is looked up by its name as spelled, "ClosePanle".
            Assert.NotNull(Canvas.FindChild("ClosePanle"));
            Assert.False(Canvas.FindChild("MainMenuPanel").gameObject.activeSelf);
            Program.Click(Canvas.FindChild("ClosePanle"), "No");
            Engine.Frame();
            Assert.Null(Canvas.FindChild("ClosePanle"));
            // Closing with No removes the dialog and leaves all four menu panels active.
            Assert.True(new[] { "MainMenuPanel", "SettingsPanel", "AboutPanel", "LevelPanel" }.All(p => Canvas.FindChild(p).gameObject.activeSelf));
            Input.PressButton("Cancel");
            Engine.Frame();
            // Exit is checked with no frame after the click, so it must call Application.Quit
            // straight away.
            Program.Click(Canvas.FindChild("ClosePanle"), "Exit");
            Assert.True(Application.QuitCalled);
        }

        [Fact]
        public void LinkButtonOpensItsAddressAndOpenLevelsUnlocksAll()
        {
            Menu();
            Program.Click(Canvas.FindChild("SocialPanel"), "WebSite");
            Assert.Equal("https://example.com/", Application.OpenedUrls.Last());
            Program.Click(Canvas.FindChild("MainMenuPanel"), "OpenLevels");
            // OpenLevels sets each of worlds 0 to 4 to 9 in the save data.
            Assert.True(Enumerable.Range(0, 5).All(w => SaveManager.CurrentManager.GetSaveData().OpenLevels[w] == 9));
        }

        [Fact]
        public void BackgroundModeBuildsTheMenuOverOneOfTheLastLevelsAndOpensAChosenOne()
        {
            typeof(MainMenu).GetField("MenuShowTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0f);
            Play("Menu");
            // Registering "Menu" to Scenes.Menu(true) makes the next load build the background
            // variant.
            SceneManager.Register("Menu", () => Scenes.Menu(true));
            SceneManager.LoadScene("Menu");
            Engine.Run(0.1f);
            // The background scene's build index must lie within 38 to 45. It has no player and
            // hides Score, while EventSystem and the main panel stay active.
            Assert.InRange(SceneManager.GetActiveScene().buildIndex, 38, 45);
            Assert.Null(GameObject.FindGameObjectWithTag("Player"));
            Assert.False(Canvas.FindChild("Score").gameObject.activeSelf);
            Assert.True(Canvas.FindChild("EventSystem").gameObject.activeSelf);
            Assert.True(Canvas.FindChild("MainMenuPanel").gameObject.activeSelf);

            // Opening a level from this menu must log no "Exception". It must activate the player
            // and show Score again.
            var log = Game.Console(() =>
            {
                Program.Click(Worlds.FindChild("0"), "1");
                Engine.Frame();
            });
            Assert.DoesNotContain("Exception", log);
            Assert.Equal("0-1", SceneManager.GetActiveScene().name);
            Assert.True(GameObject.FindGameObjectWithTag("Player").activeInHierarchy);
            Assert.True(Canvas.FindChild("Score").gameObject.activeSelf);
        }

        [Fact]
        public void LeadersButtonShowsTheBoardAfterLoading()
        {
            Menu();
            // Three scores go to board "Setting0", the board of world 0.
            SteamUserStats.UploadScore("Setting0", "Alice", 900);
            SteamUserStats.UploadScore("Setting0", "Player", 500);
            SteamUserStats.UploadScore("Setting0", "Bob", 100);
            Program.Click(Worlds.FindChild("0"), "Leaders");
            // The level panel hides at the click. The board appears a frame later with Loading
            // shown, and Loading is gone after 1.1.
            Assert.False(Canvas.FindChild("LevelPanel").gameObject.activeSelf);
            Engine.Frame();
            var board = Canvas.FindChild("LeaderBoardPanel").FindChild("Panel");
            Assert.True(board.FindChild("Loading").gameObject.activeSelf);
            Engine.Run(1.1f);
            Assert.False(board.FindChild("Loading").gameObject.activeSelf);
            var rows = board.FindChild("ScoresPanel").GetComponentsInChildren<RectTransform>().Where(r => r.name == "ScoreElement").ToList();
            // Rows are ranked by score as "rank: name". Only the row of the local "Player" carries
            // an Image, and the board state names world index 0 as "World 1".
            Assert.Equal(new[] { "1: Alice", "2: Player", "3: Bob" }, rows.Select(r => r.FindChild("NameLabel").GetComponent<Text>().text));
            Assert.Equal("500", rows[1].FindChild("ScoreLabel").GetComponent<Text>().text);
            Assert.NotNull(rows[1].GetComponent<Image>());
            Assert.Null(rows[0].GetComponent<Image>());
            Assert.Equal("Local: World 1", board.FindChild("BoardState").GetComponent<Text>().text);

            Program.Click(board.FindChild("Buttons"), "FriendsButton");
            Engine.Run(1.1f);
            Assert.Equal(new[] { "Local_off", "Friends_on" }, new[] { "LocalButton", "FriendsButton" }.Select(b => board.FindChild("Buttons").FindChild(b).GetComponent<Image>().sprite.name));
            // The friends board keeps the global rank, so its first row reads "2: Player".
            Assert.Equal("2: Player", board.FindChild("ScoresPanel").GetComponentInChildren<Text>().text);
            Program.Click(board.FindChild("Buttons"), "WorldButton");
            // WorldButton and LocalButton are clicked with no frame between them. After 1.1 the
            // local board again shows three rows.
            Program.Click(board.FindChild("Buttons"), "LocalButton");
            Engine.Run(1.1f);
            Assert.Equal(3, board.FindChild("ScoresPanel").GetComponentsInChildren<RectTransform>().Count(r => r.name == "ScoreElement"));
            // Closing destroys the board and shows the level panel again. Cancel must do the same
            // without writing an exception.
            Program.Click(board, "Close");
            Engine.Frame();
            Assert.Null(Canvas.FindChild("LeaderBoardPanel"));
            Assert.True(Canvas.FindChild("LevelPanel").gameObject.activeSelf);

            Program.Click(Worlds.FindChild("0"), "Leaders");
            Engine.Frame();
            Assert.DoesNotContain("Exception", Game.Console(() => { Input.PressButton("Cancel"); Engine.Frame(); }));
            Assert.Null(Canvas.FindChild("LeaderBoardPanel"));
            Assert.True(Canvas.FindChild("LevelPanel").gameObject.activeSelf);
        }

        [Fact]
        public void SavedVolumesReachEveryLevelSoundAndDestroyedOnesUnsubscribe()
        {
            Play("1-1");
            // SaveManager's private subscribersList is read by reflection to count which objects
            // get settings changes.
            var subscribers = (IList)typeof(SaveManager).GetField("subscribersList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SaveManager.CurrentManager);
            var count = subscribers.Count;
            var settings = SaveManager.CurrentManager.GetSettings();
            settings.SfxVolume = 0.5f;
            SaveManager.CurrentManager.SaveSettings(settings);
            Assert.Equal(0.5f, Player.GetComponent<AudioSource>().volume);
            // Saving an SfxVolume of 0.5 sets the player, mine and tutorial sources to 0.5, while
            // the turret gun's source reads 0.1.
            Assert.Equal(0.1f, GameObject.Find("Turret").transform.FindChild("Turel tower").GetChild(0).GetComponent<AudioSource>().volume);
            Assert.Equal(0.5f, GameObject.Find("Mine").GetComponent<AudioSource>().volume);
            Assert.Equal(0.5f, GameObject.Find("Tutorial").GetComponent<AudioSource>().volume);
            // Reloading the level must leave the count unchanged, so destroyed objects leave the
            // list as their replacements join it.
            SceneManager.LoadScene("1-1");
            Engine.Frame();
            Assert.Equal(count, subscribers.Count);
            SceneManager.LoadScene("Menu");
            Engine.Run(0.1f);
            // The count is taken only after the first Menu load, since leaving the level changes
            // it. A second Menu load must then keep it the same.
            count = subscribers.Count;
            SceneManager.LoadScene("Menu");
            Engine.Run(0.1f);
            Assert.Equal(count, subscribers.Count);
        }
    }
}
