/*
 * Keeps the game's settings and the player's progress in memory and mirrors them to two files
 * under Application.persistentDataPath: Settings.json as plain JSON, and Saves as JSON passed
 * through StringUtil.Crypt. CurrentManager creates one shared instance on first access. Its
 * constructor does all the loading: it writes defaults for a missing file, and otherwise reads the
 * file, converts an older save format through PlayerSave.CreateFromOld and writes the result back.
 * Later writes go through SaveSettings and SavePlayerSaveData, which update the in-memory copy
 * first, so the getters return the new values even when a disk write fails.
 */
using Assets.Scripts.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    /// <summary>
    /// Этот класс отвечает за загрузку и сохранение игровых данных на диск устройства
    /// </summary>
    public class SaveManager
    {
        /// <summary>
        /// Backing field for CurrentManager; it stays null until the first access constructs the
        /// instance.
        /// </summary>
        private static SaveManager currentManager;
        private static object lockObject = new object();

        /// <summary>
        /// Languages are compared by their SystemLanguage enum names, so a system language such as
        /// "German" is not found here and is replaced by English.
        /// </summary>
        private static string[] SupportedLanguages = new[]
        {
            SystemLanguage.English.ToString(),
            SystemLanguage.Russian.ToString()
        };

        public static SaveManager CurrentManager
        {
            get
            {
                // The check and the creation both run under lockObject, so concurrent first
                // accesses build only one SaveManager; that first access also pays for all the
                // file reading and writing in the constructor.
                lock (lockObject)
                {
                    if (currentManager == null)
                        lock (lockObject)
                        {
                            currentManager = new SaveManager();
                        }
                    return currentManager;
                }
            }
        }

        private const bool EncryptSave = true;

        public enum DifficultLevel
        {
            Average, OnTime
        }
        [Serializable]
        public struct SettingsParameters
        {
            /// <summary>
            /// Stored form of Difficult, serialized by JsonUtility as the enum name; an empty
            /// string means no difficulty has been chosen.
            /// </summary>
            [SerializeField] string difficult;
            public float MusicVolume;
            public float SfxVolume;
            public string Language;
            public DifficultLevel? Difficult
            {
                get
                {
                    // Enum.Parse throws on a stored name that is not a DifficultLevel member;
                    // PointManager treats a null result as not OnTime.
                    return !string.IsNullOrEmpty(difficult)
                        ? (DifficultLevel)Enum.Parse(typeof(DifficultLevel), difficult)
                        : (DifficultLevel?)null;
                }
                // Assigning null stores an empty string, because ToString on an empty nullable
                // returns "", and the getter reads that back as null.
                set { difficult = value.ToString(); }
            }
       
            public bool JellyBall;
        }

        /// <summary>
        /// Callbacks that SaveSettings runs with the new settings; the list is still empty during
        /// the constructor, because nothing can subscribe before the instance exists.
        /// </summary>
        private readonly List<Action<SettingsParameters>> subscribersList = new List<Action<SettingsParameters>>();

        private SettingsParameters settingsParameters;
        private PlayerSave playerSaveData;

        public SaveManager()
        {
            // These flags stop the read step below from re-reading a file that was just written
            // with defaults.
            bool playerSaveIsNotExist = false;
            bool settingsIsNotExist = false;

            // Проверки существования файлов
            if (!File.Exists(Application.persistentDataPath + "/Settings.json"))
            {
                // Defaults for a missing settings file: Difficult is left null, and an Unknown
                // system language starts as English.
                var setting = new SettingsParameters
                {
                    JellyBall = true,
                    MusicVolume = 1,
                    SfxVolume = 1,
                    Language = Application.systemLanguage != SystemLanguage.Unknown ? Application.systemLanguage.ToString() : SystemLanguage.English.ToString()
                };
                // Any system language outside SupportedLanguages falls back to English.
                if (!SupportedLanguages.Contains(setting.Language))
                {
                    setting.Language = SystemLanguage.English.ToString();
                }
                // SaveSettings writes the file and also fills settingsParameters, so this file
                // needs no further reading.
                SaveSettings(setting);
                settingsIsNotExist = true;
            }
                
            if (!File.Exists(Application.persistentDataPath + "/Saves"))
            {
                var saveData = new PlayerSave();
                // SavePlayerSaveData encrypts and writes the fresh save and also sets
                // playerSaveData.
                SavePlayerSaveData(saveData);
                playerSaveIsNotExist = true;
            }

            // Чтение, проверка целостности, ретконверт 
            if (!settingsIsNotExist)   
                try
                {
                    string settingText = File.ReadAllText(Application.persistentDataPath + "/Settings.json");
                    settingsParameters = JsonUtility.FromJson<SettingsParameters>(settingText);
                }
                catch (Exception e)
                {
                    Debug.LogError("Error while read settings!\n" + e.Message);
                    // Any read or parse failure falls back to the same defaults as a missing file
                    // and overwrites Settings.json with them.
                    var setting = new SettingsParameters{JellyBall = true, MusicVolume = 1f, SfxVolume = 1f, Language = Application.systemLanguage != SystemLanguage.Unknown ? Application.systemLanguage.ToString() : SystemLanguage.English.ToString()};
                    if (!SupportedLanguages.Contains(setting.Language))
                    {
                        setting.Language = SystemLanguage.English.ToString();
                    }
                    SaveSettings(setting);
                }
            if (!playerSaveIsNotExist)
                try
                {
                    string saveText = File.ReadAllText(Application.persistentDataPath + "/Saves");
                    saveText = StringUtil.Decrypt(saveText);
                    // A decrypted save without the text "version" is treated as the oldest format,
                    // so CreateFromOld gets null as its source version.
                    if (!saveText.Contains("version"))
                    {
                        playerSaveData = PlayerSave.CreateFromOld(saveText, null);
                    }
                    else
                    {
                        playerSaveData = JsonUtility.FromJson<PlayerSave>(saveText);
                        // A versioned save written under a different Application.version is also
                        // rebuilt through CreateFromOld, which is passed the version stored in the
                        // save.
                        if (playerSaveData.Version != Application.version)
                        {
                            playerSaveData = PlayerSave.CreateFromOld(saveText, playerSaveData.Version);
                        }
                    }
                    // The loaded or converted save is always written back, so after each start the
                    // file holds the current format, re-encrypted.
                    SavePlayerSaveData(playerSaveData);
                }
                catch (Exception e)
                {
                    Debug.LogError("Error while read save!\n" + e.Message);
                    // The unreadable file is first copied under a name carrying a UTC timestamp,
                    // then replaced by a fresh save; progress resets, but the old data stays on
                    // disk.
                    File.Copy(Application.persistentDataPath + "/Saves", Application.persistentDataPath + "/SavesBroken(" + (DateTime.UtcNow.ToString("yy-MMM-dd hh-mm-ss")));
                    var save = new PlayerSave();
                    SavePlayerSaveData(save);
                }
        }


        #region SETTINGS

        public void SaveSettings(SettingsParameters parameters)
        {
            string json = JsonUtility.ToJson(parameters);
            // The field is set and the subscribers are notified before the write, so in-memory
            // settings change even when the file cannot be written; a write error is only logged.
            settingsParameters = parameters;

            // A subscriber must not subscribe or unsubscribe from inside its callback, because
            // changing a List during foreach throws InvalidOperationException.
            foreach (Action<SettingsParameters> subscriber in subscribersList)
            {
                subscriber(parameters);
            }

            try
            {
                File.WriteAllText(Application.persistentDataPath + "/Settings.json", json);
            }
            catch (Exception e)
            {
                Debug.Log("Error while save settings!\n" + e.Message);
            }
        }

        /// <summary>
        /// Returns a copy of the struct; changes made to it take effect only when passed back
        /// through SaveSettings.
        /// </summary>
        public SettingsParameters GetSettings()
        {
            return settingsParameters;
        }

        public void SubscribeForNewSettings(Action<SettingsParameters> method)
        {
            subscribersList.Add(method);
        }

        public void Unsubscribe(Action<SettingsParameters> method)
        {
            // List.Remove drops only the first matching delegate, so a method subscribed twice
            // needs two calls.
            subscribersList.Remove(method);
        }

        #endregion

        #region SAVEDATA


        public void SavePlayerSaveData(PlayerSave saveData)
        {
            string json = JsonUtility.ToJson(saveData);
            // Encrypted before writing, to match the StringUtil.Decrypt call in the constructor.
            json = StringUtil.Crypt(json);
            playerSaveData = saveData;
            try
            {
                File.WriteAllText(Application.persistentDataPath + "/Saves", json);
            }
            catch (Exception e)
            {
                Debug.Log("Error while save saveData!\n" + e.Message);
            }
        }

        public PlayerSave GetSaveData()
        {
            return playerSaveData;
        }

        /// <summary>
        /// Unlocks the next level after the active scene is finished. The scene name must read
        /// "&lt;setting&gt;-&lt;level&gt;"; a name that does not split or parse that way throws,
        /// and the error is only logged.
        /// </summary>
        public void OpenNewLevelAfterFinishCurrent()
        {
            try
            {
                string currentLevelName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
                string[] setting = currentLevelName.Split('-');
                int currentSettingNumber = int.Parse(setting[0]);
                int currentLevelNumber = int.Parse(setting[1]);
                var save = GetSaveData();
                var lastLevel = save.GetLastLevel();
                // Finishing the furthest level reached moves the last level forward. Example:
                // scene "1-4" with last level (1, 4): 4 >= 4, so if SettingLevelCount[1] is above
                // 4, the last level becomes (1, 5).
                if (currentSettingNumber == lastLevel.Key)
                {
                    if (currentLevelNumber >= lastLevel.Value)
                    {
                        // From level 6 on, unless this is the final setting, the last level and
                        // the current setting move to level 1 of the next setting; the check below
                        // can still run in the same call.
                        if (currentLevelNumber >= 6 && currentSettingNumber != LevelTransit.SettingLevelCount.Length - 1)
                        {
                                save.SetLastLevel(currentSettingNumber + 1, 1);
                                save.SetSetting(currentSettingNumber + 1);
                        }
                        if (currentLevelNumber < LevelTransit.SettingLevelCount[currentSettingNumber])
                            save.SetLastLevel(currentSettingNumber, currentLevelNumber + 1);
                        SavePlayerSaveData(save);
                    }
                }
                else
                {
                    // For any setting other than the last recorded one, OpenLevels holds the
                    // highest open level number, and that number only grows; a setting finished
                    // for the first time gets level + 1.
                    if (save.OpenLevels.ContainsKey(currentSettingNumber))
                    {
                        if (currentLevelNumber >= save.OpenLevels[currentSettingNumber] && currentLevelNumber < LevelTransit.SettingLevelCount[currentSettingNumber])
                        {
                            save.OpenLevels[currentSettingNumber] = currentLevelNumber + 1;
                            SavePlayerSaveData(save);
                        }
                    }
                    else
                    {
                        save.OpenLevels.Add(currentSettingNumber, currentLevelNumber + 1);
                        SavePlayerSaveData(save);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Some wrong - level name " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + Environment.NewLine + e.Message);
            }
        }

        #endregion
    }
}
