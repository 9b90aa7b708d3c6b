/*
 * Tests for how SaveManager stores settings and player progress, run against a simulated game.
 * They cover default settings chosen by system language, recovery from broken settings, the order
 * of subscriber calls and file writes, the encrypted save round trip, migration of old saves,
 * setting aside unreadable saves, and level unlocking after a finish. Each test starts from
 * Game.Fresh or Game.Play. Most then restart so that state is reloaded from disk before the
 * assertions, using the Finish and Restart helpers at the end.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class SaveTests
    {
        /// <summary>
        /// A Russian system language keeps Russian, while German falls back to English. Difficult
        /// stays null until the player picks one.
        /// </summary>
        [Theory]
        [InlineData(SystemLanguage.Russian, "Russian")]
        [InlineData(SystemLanguage.German, "English")]
        public void FirstStartWritesDefaultSettings(SystemLanguage system, string language)
        {
            var folder = Game.Fresh(system);
            var settings = SaveManager.CurrentManager.GetSettings();
            Assert.Equal(language, settings.Language);
            Assert.Equal(1f, settings.MusicVolume);
            Assert.Equal(1f, settings.SfxVolume);
            Assert.True(settings.JellyBall);
            Assert.Null(settings.Difficult);
            // The defaults must also be written to Settings.json in the folder that Game.Fresh
            // returns, not just held in memory.
            Assert.Contains("\"" + language + "\"", File.ReadAllText(folder + "/Settings.json"));
        }

        [Fact]
        public void BrokenSettingsAreReplacedByDefaults()
        {
            var folder = Game.Fresh();
            // The JSON is cut off, so after the restart the 0.5 is ignored. The default of 1 must
            // appear both in memory and in the rewritten file.
            File.WriteAllText(folder + "/Settings.json", "{\"MusicVolume\": 0.5, broken");
            Game.Restart();
            Assert.Equal(1f, SaveManager.CurrentManager.GetSettings().MusicVolume);
            Assert.Equal(1f, JsonUtility.FromJson<SaveManager.SettingsParameters>(File.ReadAllText(folder + "/Settings.json")).MusicVolume);
        }

        [Fact]
        public void SavedSettingsReachSubscribersThenTheFile()
        {
            var folder = Game.Fresh();
            string seenInFile = null;
            float seen = 0;
            // The callback records the volume it receives and the file contents at the moment it
            // is called.
            SaveManager.CurrentManager.SubscribeForNewSettings(p =>
            {
                seen = p.SfxVolume;
                seenInFile = File.ReadAllText(folder + "/Settings.json");
            });
            var settings = SaveManager.CurrentManager.GetSettings();
            settings.SfxVolume = 0.25f;
            settings.Difficult = SaveManager.DifficultLevel.OnTime;
            SaveManager.CurrentManager.SaveSettings(settings);
            Assert.Equal(0.25f, seen);
            // The file has no 0.25 yet when the callback runs, so subscribers are called before
            // the write. The check after the restart shows the write still happens.
            Assert.DoesNotContain("0.25", seenInFile);
            Restart();
            Assert.Equal(SaveManager.DifficultLevel.OnTime, SaveManager.CurrentManager.GetSettings().Difficult);
        }

        [Fact]
        public void SaveIsEncryptedAndReadBackOnTheNextStart()
        {
            var folder = Game.Fresh();
            var save = SaveManager.CurrentManager.GetSaveData();
            save.ChangeScore("0-1", 300);
            SaveManager.CurrentManager.SavePlayerSaveData(save);
            // The level key must not appear in the raw file text, which shows the file is not
            // stored as plain JSON.
            Assert.DoesNotContain("0-1", File.ReadAllText(folder + "/Saves"));
            Restart();
            Assert.Equal(300, SaveManager.CurrentManager.GetSaveData().Scores["0-1"]);
            // World 0 has level 1 open even though only a score was saved.
            Assert.Equal(1, SaveManager.CurrentManager.GetSaveData().OpenLevels[0]);
        }

        /// <summary>
        /// Two old formats must both be migrated: one with an older version string and one with no
        /// version at all. The expected last level (1, 3) matches the final entries of openSettings
        /// and openLevels.
        /// </summary>
        [Theory]
        [InlineData("{\"version\":\"0.9\",\"openSettings\":[0,1],\"openLevels\":[9,3],\"scoreLevels\":[\"1-2\"],\"scoreValues\":[70]}")]
        [InlineData("{\"openSettings\":[0,1],\"openLevels\":[9,3],\"scoreLevels\":[\"1-2\"],\"scoreValues\":[70]}")]
        public void OldSaveIsMigratedAndRewritten(string oldSave)
        {
            var folder = Game.Fresh();
            File.WriteAllText(folder + "/Saves", StringUtil.Crypt(oldSave));
            Restart();
            var save = SaveManager.CurrentManager.GetSaveData();
            Assert.Equal(Application.version, save.Version);
            Assert.Equal(new KeyValuePair<int, int>(1, 3), save.GetLastLevel());
            Assert.Equal(70, save.Scores["1-2"]);
            Assert.Contains("\"version\":\"" + Application.version + "\"", StringUtil.Decrypt(File.ReadAllText(folder + "/Saves")));
        }

        [Fact]
        public void UnreadableSaveIsSetAsideAndReplaced()
        {
            var folder = Game.Fresh();
            // Unencrypted text cannot be decrypted. It must be kept in one file named
            // SavesBroken(...) and replaced by a fresh encrypted save.
            File.WriteAllText(folder + "/Saves", "{\"version\":\"plain text\"}");
            // Game.Console captures the log output produced while the action runs.
            var log = Game.Console(Restart);
            Assert.Contains("Error while read save", log);
            var broken = Directory.GetFiles(folder, "SavesBroken(*").Single();
            Assert.Equal("{\"version\":\"plain text\"}", File.ReadAllText(broken));
            Assert.Empty(SaveManager.CurrentManager.GetSaveData().Scores);
            Assert.Contains("openLevels", StringUtil.Decrypt(File.ReadAllText(folder + "/Saves")));
        }

        [Fact]
        public void FinishingOpensTheNextLevel()
        {
            Game.Play("0-1");
            SaveManager.CurrentManager.OpenNewLevelAfterFinishCurrent();
            Restart();
            Assert.Equal(2, SaveManager.CurrentManager.GetSaveData().OpenLevels[0]);
        }

        [Fact]
        public void LevelSixOfTheFurthestWorldOpensTheNextWorldAndOthersOnlyRise()
        {
            Game.Play("0-6");
            var manager = SaveManager.CurrentManager;
            manager.OpenNewLevelAfterFinishCurrent();
            // The same save object is checked after each Finish, so the manager is expected to
            // update it in place. Finishing 0-3 leaves 7, finishing 0-7 raises it to 8, and
            // finishing 1-1 raises world 1 to 2.
            var save = manager.GetSaveData();
            Assert.Equal(7, save.OpenLevels[0]);
            Assert.Equal(1, save.OpenLevels[1]);
            Assert.Equal(1, save.Setting);

            Finish("0-3");
            Assert.Equal(7, save.OpenLevels[0]);
            Finish("0-7");
            Assert.Equal(8, save.OpenLevels[0]);
            Finish("1-1");
            Assert.Equal(2, save.OpenLevels[1]);
        }

        [Fact]
        public void LastLevelsOpenNothingFurther()
        {
            Game.Play("4-9");
            var save = SaveManager.CurrentManager.GetSaveData();
            // With (4, 9) as the last level, finishing neither goes past 9 nor creates a world 5.
            save.SetLastLevel(4, 9);
            SaveManager.CurrentManager.OpenNewLevelAfterFinishCurrent();
            Assert.Equal(9, save.OpenLevels[4]);
            Assert.False(save.OpenLevels.ContainsKey(5));
        }

        [Fact]
        public void SceneNameThatIsNotWorldLevelIsLogged()
        {
            // The name Menu does not follow the world-level pattern, so the manager logs an error
            // and leaves progress unchanged.
            Game.Play("Menu");
            var log = Game.Console(SaveManager.CurrentManager.OpenNewLevelAfterFinishCurrent);
            Assert.Contains("Some wrong - level name Menu", log);
            Assert.Equal(1, SaveManager.CurrentManager.GetSaveData().OpenLevels[0]);
        }

        /// <summary>
        /// Runs one engine frame after loading, so the new scene is current before the manager
        /// reads its name.
        /// </summary>
        private static void Finish(string level)
        {
            SceneManager.LoadScene(level);
            Engine.Frame();
            SaveManager.CurrentManager.OpenNewLevelAfterFinishCurrent();
        }

        /// <summary>
        /// Restarts the game, then calls GetSettings on the new manager instance before the test
        /// reads anything from it.
        /// </summary>
        private static void Restart()
        {
            Game.Restart();
            SaveManager.CurrentManager.GetSettings();
        }
    }
}
