/*
 * Drives the game's main menu: after a delay it either builds the menu over the current scene's
 * canvas or keeps itself alive across a scene load and builds the menu over a randomly chosen
 * playable level used as a moving background. Panels stored under this object are moved onto the
 * canvas and slid in and out with DOTween, while menuState records which screen is showing so the
 * back button and the level-browsing buttons act on the right panel. Settings, unlocked levels,
 * scores and the last viewed level panel are read from and written back through SaveManager.
 * Choosing a level loads it and destroys this menu object.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using Assets.Scripts.Audio;
using Assets.Scripts.CrossPlatformInput;
using Assets.Scripts.Managers;
using Assets.Scripts.UI;
using Assets.Scripts.Utilities;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Slider = UnityEngine.UI.Slider;

public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// Slider values map to these members by declaration order, so 0 is English and 1 is Russian;
    /// the Description text is what the language slider's label shows.
    /// </summary>
    private enum Language
    {
        [Description("English")]
		English,
		[Description("Русский")]
		Russian,
    }

    /// <summary>
    /// The screen currently in front; Update and ReactToBackButton branch on it, and every
    /// show/hide method and panel callback must keep it in step with what is visible.
    /// </summary>
    private enum State
    {
        Main,
        Settings,
        About,
        Levels,
        Leaders,
		SelectDifficult,
    }

    [SerializeField] private bool showPlayLevelAsBackground;
    [SerializeField] private AudioClip clickClip;
    /// <summary>
    /// Static, so the value survives scene loads: the first menu waits 3 seconds, then the
    /// coroutine sets it to 0 and any later menu in the same session appears at once.
    /// </summary>
    private static float MenuShowTime = 3f;
    private Transform cameraTransform;
	private Canvas canvasObj;
	private RectTransform mainMenuTransform;
	private RectTransform settingsMenuTransform;
	private RectTransform aboutMenuTransform;
	private RectTransform levelMenuTransform;
	private RectTransform levelPanelsTransform;
    private Slider sfxValue;
    private Slider musicValue;
    private Slider langSlider;
    private Slider difficultSlider;
    private int currentLevel;

	private AudioSource audioSource;

	/// <summary>
	/// Stays false until the menu is built, which keeps Update from handling the back button while
	/// canvasObj is still unset.
	/// </summary>
	private bool isLoadingEnd = false;

	private State menuState;

	#region MonoBehaviour

    private void Start()
    {
        // Only tweens created after this run on unscaled time, so the menu slides still play if
        // Time.timeScale is 0.
        DOTween.defaultTimeScaleIndependent = true;
        Cursor.visible = true;
        Application.targetFrameRate = 90;
	    Screen.orientation = ScreenOrientation.AutoRotation;

        MusicManager.Instance.PlayMenuMusic();
        
	    // The click source must exist before the UpdateVolume call below, otherwise the initial
	    // SFX volume would not be applied to it.
	    audioSource = gameObject.AddComponent<AudioSource>();
		audioSource.loop = false;

        StartCoroutine(LoadMenuAfterShowBanners());

        UpdateVolume(SaveManager.CurrentManager.GetSettings());
	    // Later settings changes reach UpdateVolume through this subscription, which OnDestroy
	    // removes.
	    SaveManager.CurrentManager.SubscribeForNewSettings(UpdateVolume);
	}

    private void Update()
    {
        if (cameraTransform != null) {
            // The target is always 15 degrees of yaw ahead of the current rotation and the step is
            // 15 degrees per second, so the camera turns steadily at about 15 degrees per second
            // without ever arriving.
            cameraTransform.rotation = Quaternion.RotateTowards(cameraTransform.rotation, Quaternion.Euler(cameraTransform.rotation.eulerAngles + new Vector3(0f, 15f, 0f)), 15f * Time.smoothDeltaTime);
        }

        // ExitGame names its dialog "ClosePanle"; while that child is on the canvas the back press
        // is left to the dialog instead of opening another one.
        if (isLoadingEnd && CustomInput.GetCancelButtonDown() && canvasObj.transform.FindChild("ClosePanle") == null)
        {
            ReactToBackButton();
        }

        // Left/right camera buttons page through setting panels only while the level list is in
        // front.
        if (menuState == State.Levels)
        {
            if (CustomInput.GetCameraBackButtonDown())
            {
                NextLevel(false);
            }
            else if (CustomInput.GetCameraNextButtonDown())
            {
                NextLevel(true);
            }
        }
    }
    #endregion

    private IEnumerator LoadMenuAfterShowBanners()
    {
        yield return new WaitForSeconds(MenuShowTime);
        MenuShowTime = 0f;

        if (showPlayLevelAsBackground)
        {
            // Keeping this object is what lets OnLevelWasLoaded run in the loaded level and build
            // the menu there.
            DontDestroyOnLoad(gameObject);

            // The int overload of Random.Range excludes the maximum, so this picks one of the last
            // eight level numbers; with AllLevelCount = 20 the result is 13 to 20.
            int levelForShow = UnityEngine.Random.Range(LevelTransit.AllLevelCount - 7, LevelTransit.AllLevelCount + 1);
            LevelTransit.Instance.LoadLevel(levelForShow, false);
        }
        else
        {
            canvasObj = GameObject.Find("Canvas").GetComponent<Canvas>();
            ShowMenu();
        }

        isLoadingEnd = true;
    }
    
	/// <summary>
	/// Runs in the background-level path: scene 0 is skipped, otherwise the player's parent object
	/// and every canvas child except EventSystem are hidden so only the menu and the level scenery
	/// remain, and the main camera starts rotating in Update.
	/// </summary>
	private void OnLevelWasLoaded(int level)
    {
        if (level == 0)
        {
            return;
        }

        var player = GameObject.FindGameObjectWithTag("Player");
        player.transform.parent.gameObject.SetActive(false);

        canvasObj = GameObject.Find("Canvas").GetComponent<Canvas>();

        for (var i = 0; i < canvasObj.transform.childCount; i++)
        {
            var child = canvasObj.transform.GetChild(i);
            if (!child.name.Equals("EventSystem"))
            {
                child.gameObject.SetActive(false);
            }
        }

        ShowMenu();
        cameraTransform = Camera.main.transform;
    }

    private void OnDestroy()
    {
        SaveManager.CurrentManager.Unsubscribe(UpdateVolume);
    }

    private void UpdateVolume(SaveManager.SettingsParameters parameters)
    {
        if (audioSource != null)
        {
            audioSource.volume = parameters.SfxVolume;
        }
    }

    private void ShowMenu()
    {
        // Each panel lives under this object until the menu is shown; it is reparented to the
        // canvas and its scale reset so it lays out in canvas units.
        var socialPanel = (RectTransform)transform.FindChild("SocialPanel").transform;
		socialPanel.SetParent(canvasObj.transform);
		socialPanel.localScale = Vector3.one;
	    socialPanel.anchoredPosition = new Vector2(0f, 600f);
        socialPanel.gameObject.SetActive(true);
        socialPanel.FindChild("Version").GetComponent<Text>().text = "v" + Application.version;

        mainMenuTransform = (RectTransform)transform.FindChild("MainMenuPanel").transform;
	    mainMenuTransform.SetParent(canvasObj.transform);
	    mainMenuTransform.localScale = Vector3.one;
        mainMenuTransform.anchoredPosition = Vector3.zero;
	    mainMenuTransform.gameObject.SetActive(true);

		settingsMenuTransform = (RectTransform)transform.FindChild("SettingsPanel").transform;
	    settingsMenuTransform.SetParent(canvasObj.transform);
	    settingsMenuTransform.localScale = Vector3.one;
	    // Settings and About wait one canvas width off to the left and Levels one width off to the
	    // right; the Show methods slide them from these spots and back to them.
	    settingsMenuTransform.anchoredPosition = new Vector3(-((RectTransform)canvasObj.transform).sizeDelta.x, 0);
	    settingsMenuTransform.gameObject.SetActive(true);

	    aboutMenuTransform = (RectTransform)transform.FindChild("AboutPanel").transform;
	    aboutMenuTransform.SetParent(canvasObj.transform);
	    aboutMenuTransform.localScale = Vector3.one;
	    aboutMenuTransform.anchoredPosition = new Vector3(-((RectTransform)canvasObj.transform).sizeDelta.x, 0);
	    aboutMenuTransform.gameObject.SetActive(true);

        levelMenuTransform = (RectTransform)transform.FindChild("LevelPanel").transform;
	    levelMenuTransform.SetParent(canvasObj.transform);
	    levelMenuTransform.localScale = Vector3.one;
	    levelMenuTransform.anchoredPosition = new Vector3(((RectTransform)canvasObj.transform).sizeDelta.x, 0);
        levelMenuTransform.gameObject.SetActive(true);

	    levelPanelsTransform = (RectTransform) levelMenuTransform.FindChild("LevelPanels");

		var settings = SaveManager.CurrentManager.GetSettings();
        sfxValue = settingsMenuTransform.FindChild("SvfValue").gameObject.GetComponent<Slider>();
	    musicValue = settingsMenuTransform.FindChild("MusicVolume").gameObject.GetComponent<Slider>();
        langSlider = settingsMenuTransform.FindChild("LanguageSlider").gameObject.GetComponent<Slider>();
	    difficultSlider = settingsMenuTransform.FindChild("DifficultSlider").gameObject.GetComponent<Slider>();
        sfxValue.value = settings.SfxVolume;
        musicValue.value = settings.MusicVolume;
	    // The saved language is stored as an enum name, so Enum.Parse turns "Russian" into 1 for
	    // the slider.
	    langSlider.value = (int)Enum.Parse(typeof(Language), settings.Language);

        // Refresh the label by hand, since setting the value here does not go through the slider's
        // inspector-wired handler.
        LangSliderChangeValue();
        LoadPointsAndLockLevels();

		// No saved difficulty means a first run: the main panel is hidden and the chooser prefab
		// shown; its callback restores the main panel, returns to State.Main and loads the chosen
		// difficulty into the slider.
		if (SaveManager.CurrentManager.GetSettings().Difficult == null)
		{
		    menuState = State.SelectDifficult;
			mainMenuTransform.gameObject.SetActive(false);

            var selectDifficult = Instantiate(Resources.Load<GameObject>("UI/Prefabs/DifficultChose"));
            var selectDifficultRectTransform = selectDifficult.GetComponent<RectTransform>();
            selectDifficultRectTransform.SetParent(canvasObj.transform);
            selectDifficultRectTransform.localScale = Vector3.one;
            selectDifficultRectTransform.anchoredPosition = new Vector2(0, 56);
		    var selectDifficultPanel = selectDifficult.GetComponent<SelectDifficultPanel>();
            selectDifficultPanel.StartWork(() =>
            {
			    mainMenuTransform.gameObject.SetActive(true);
                menuState = State.Main;
                difficultSlider.value = (int)Enum.Parse(typeof(SaveManager.DifficultLevel), SaveManager.CurrentManager.GetSettings().Difficult.ToString());
                DifficultSliderChangeValue();
            });
		}
		else
		{
            difficultSlider.value = (int)Enum.Parse(typeof(SaveManager.DifficultLevel), settings.Difficult.ToString());
			DifficultSliderChangeValue();
		}
    }

    /// <summary>
    /// Every child of LevelPanels is one setting, named by its integer number. The Leaders button
    /// opens a leaderboard for that setting, level buttons with integer names up to the saved open
    /// point load "setting-level", the rest get locked, and a setting missing from OpenLevels is
    /// locked as a whole.
    /// </summary>
    private void LoadPointsAndLockLevels()
    {
        var save = SaveManager.CurrentManager.GetSaveData();
        for (int i = 0; i < levelPanelsTransform.childCount; i++)
        {
            var panel = levelPanelsTransform.GetChild(i);
            // panel is declared inside the loop, so each listener below captures its own panel and
            // its own name.
            var settingNumber = int.Parse(panel.name);

            panel.transform.FindChild("Leaders").GetComponent<Button>().onClick.AddListener(() =>
            {
                var contentLeaderBoard = Instantiate(Resources.Load<GameObject>("UI/Prefabs/Leadeboard/LeaderBoardPanel"));
			    var contentLeaderBoardRectTransform = contentLeaderBoard.GetComponent<RectTransform>();
                contentLeaderBoardRectTransform.SetParent(canvasObj.transform);
                contentLeaderBoardRectTransform.localScale = Vector3.one;
                contentLeaderBoardRectTransform.anchoredPosition = new Vector2(0, 56);
                
                var leaderBoard = contentLeaderBoard.GetComponent<LeaderBoard>(); 
			    leaderBoard.SettingName = panel.name;
                leaderBoard.SetCloseAction(() =>
                {
                    levelMenuTransform.gameObject.SetActive(true);
                    menuState = State.Levels;
                });
                levelMenuTransform.gameObject.SetActive(false);
                
                menuState = State.Leaders;
            });

            if (save.OpenLevels.ContainsKey(settingNumber))
            {
                // Scores are keyed "setting-level"; the part before '-' picks this setting, so for
                // panel "2" the keys "2-1" and "2-4" are summed.
                var totalScore = save.Scores.Where(t => t.Key.Split('-')[0] == panel.name).Sum(p => p.Value);
                panel.transform.FindChild("Score").GetComponent<Text>().text = totalScore.ToString();

                var openLevelPoint = save.OpenLevels[settingNumber];
                var buttons = panel.GetComponentsInChildren<Button>(true).Where(b=>!string.Equals(b.name,"Leaders")).ToArray();
                foreach (var button in buttons)
                {
                    int levelNumber;
                    // Buttons whose names are not integers are left as they are, neither wired nor
                    // locked.
                    if (int.TryParse(button.name, out levelNumber))
                    {
                        // Example: with an open point of 3, buttons 1 to 3 get a load listener and
                        // button 4 is disabled with its Lock child shown.
                        if (levelNumber <= openLevelPoint)
                        {
                            button.onClick.AddListener(() => 
                            {
                                Cursor.visible = false;
                                LoadLevel(panel.name + "-" + button.name);
                            });
                        }
                        else
                        {
                            button.interactable = false;
                            button.transform.FindChild("Lock").gameObject.SetActive(true);
                        }
                    }
                }
            }
            else
            {
                var buttons = panel.GetComponentsInChildren<Button>(true).Where(b => !string.Equals(b.name, "Leaders")).ToArray();
                foreach (var button in buttons)
                {
                    button.interactable = false;
                }
                panel.FindChild("Lock").gameObject.SetActive(true);
            }
        }

        // The saved setting is used as a child index, so the menu reopens on the panel last
        // viewed.
        currentLevel = save.Setting;
        var currentActiveLevel = levelPanelsTransform.GetChild(currentLevel);
        currentActiveLevel.gameObject.SetActive(true);
    }
    /// <summary>
    /// currentActiveLevel is the panel index before the move and the field currentLevel already
    /// holds the new one. Moving forward the new panel enters from the right while the old one
    /// leaves to the left; moving back is mirrored. The old panel is deactivated when its slide
    /// ends.
    /// </summary>
    private void ShowLevelPanel(int currentActiveLevel, bool nextLevel)
    {
        var currActive = (RectTransform)levelPanelsTransform.GetChild(currentActiveLevel);
        var newActive = (RectTransform)levelPanelsTransform.GetChild(currentLevel);
        if (nextLevel)
        {
            newActive.anchoredPosition = new Vector3(((RectTransform)canvasObj.transform).sizeDelta.x, 0);
            newActive.gameObject.SetActive(true);

            // DOKill stops a slide still running from an earlier quick press so two tweens do not
            // fight over the same panel.
            newActive.DOKill();
            newActive.DOAnchorPos(new Vector2(0, 0), 1, false);

            currActive.DOKill();
            currActive.DOAnchorPos(new Vector2(-((RectTransform) canvasObj.transform).sizeDelta.x, 0), 1, false).OnComplete(() => 
                {
                    currActive.gameObject.SetActive(false);
                });
        }
        else
        {
            newActive.anchoredPosition = new Vector3(-((RectTransform)canvasObj.transform).sizeDelta.x, 0);
            newActive.gameObject.SetActive(true);

            newActive.DOKill();
            newActive.DOAnchorPos(new Vector2(0, 0), 1, false);

            currActive.DOKill();
            currActive.DOAnchorPos(new Vector2(((RectTransform)canvasObj.transform).sizeDelta.x, 0), 1, false).OnComplete(() =>
            {
                currActive.gameObject.SetActive(false);
            });
        }

        var save = SaveManager.CurrentManager.GetSaveData();
        // Storing the new index makes LoadPointsAndLockLevels open on this panel next time.
        save.SetSetting(currentLevel);
        SaveManager.CurrentManager.SavePlayerSaveData(save);
    }

	#region ButtonsActions

	private void PlaySound()
	{
		audioSource.clip = clickClip;
		audioSource.Play();
	}

	/// <summary>
	/// Срабатывает нажатие кнопки назад
	/// </summary>
	private void ReactToBackButton() {
        // The leaderboard closes itself on back, and the difficulty chooser waits for a choice.
        switch (menuState)
        {
            case State.Main:
                ExitGame();
                break;
            case State.Settings:
                ShowSettings(false);
                break;
            case State.About:
                ShowAbout(false);
                break;
            case State.Levels:
                ShowLevels(false);
                break;
            case State.Leaders:
            case State.SelectDifficult:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Нажатие кнопки открытия трека с настройками
    /// </summary>
    public void ShowSettings(bool show)
    {
        PlaySound();
        if (show)
        {
            // Opening Settings pushes the main panel off to the right while Settings comes in from
            // its left-hand spot; closing reverses both in 1 second.
            mainMenuTransform.DOAnchorPosX(canvasObj.transform.GetComponent<RectTransform>().sizeDelta.x, 1, false);
            settingsMenuTransform.DOAnchorPosX(0, 1, false);
            menuState = State.Settings;

        }
        else
        {
            settingsMenuTransform.DOAnchorPosX(-((RectTransform)canvasObj.transform).sizeDelta.x, 1, false);
            mainMenuTransform.DOAnchorPosX(0, 1, false);
            menuState = State.Main;
        }
    }

    /// <summary>
    /// Нажатие кнопки открытия списка уровней
    /// </summary>
    public void ShowLevels(bool show)
    {
        PlaySound();
        if (show)
        {
            // The level list comes in from the right, so the main panel leaves to the left,
            // opposite to Settings and About.
            mainMenuTransform.DOAnchorPosX(-((RectTransform)canvasObj.transform).sizeDelta.x, 1, false);
            levelMenuTransform.DOAnchorPosX(0, 1, false);
            menuState = State.Levels;

        }
        else
        {
            levelMenuTransform.DOAnchorPosX(((RectTransform)canvasObj.transform).sizeDelta.x, 1, false);
            mainMenuTransform.DOAnchorPosX(0, 1, false);
            menuState = State.Main;
        }
    }

    /// <summary>
    /// Нажатие кнопки открытия информации об игре и разработчике
    /// </summary>
    public void ShowAbout(bool show)
    {
        PlaySound();
        if (show)
        {
            mainMenuTransform.DOAnchorPosX(canvasObj.transform.GetComponent<RectTransform>().sizeDelta.x, 1, false);
            aboutMenuTransform.DOAnchorPosX(0, 1, false);
            menuState = State.About;

        }
        else
        {

            aboutMenuTransform.DOAnchorPosX(-((RectTransform)canvasObj.transform).sizeDelta.x, 1, false);
            mainMenuTransform.DOAnchorPosX(0, 1, false);
            menuState = State.Main;
        }
    }

    /// <summary>
    /// Нажатие кнопки сохранения настроек
    /// </summary>
    public void SaveSettings()
    {
        PlaySound();
        // The new settings are built from the slider positions alone; JellyBall is always saved as
        // true and the language is stored as the enum name for the slider index.
        var setting = new SaveManager.SettingsParameters
		{
			SfxVolume = sfxValue.value,
		    MusicVolume = musicValue.value,
		    JellyBall = true,
		    Language = ((Language) Convert.ToInt32(langSlider.value)).ToString(),
		    Difficult = (SaveManager.DifficultLevel) Convert.ToInt32(difficultSlider.value)
		};

        SaveManager.CurrentManager.SaveSettings(setting);
        ShowSettings(false);
    }

    /// <summary>
    /// Нажатие кнопки выбора уровня
    /// </summary>
    public void NextLevel(bool next)
    {
        PlaySound();
        // Index 4 is the last panel reached going forward. The post-increment passes the old
        // index: from 2 this calls ShowLevelPanel(2, true) and leaves currentLevel at 3.
        if (next && currentLevel < 4)
        {
            ShowLevelPanel(currentLevel++, true);
        }
        else if (currentLevel > 0 && !next)
        {
            ShowLevelPanel(currentLevel--, false);
        }
    }

    /// <summary>
    /// Нажатие кнопки выбора уровня
    /// </summary>
    public void LoadLevel(string levelName)
    {
        PlaySound();
		// Level music starts before the load, and the menu object is destroyed afterwards because
		// it may have been kept with DontDestroyOnLoad.
		MusicManager.Instance.PlayLevelMusic();
        LevelTransit.Instance.LoadLevel(levelName, true);
        Destroy(gameObject);
    }

    /// <summary>
    /// Изменился слайдер
    /// </summary>
    public void LangSliderChangeValue()
    {
	    langSlider.GetComponentInChildren<Text>().text = ((Language) Convert.ToInt32(langSlider.value)).GetEnumMemberDescription();
    }

	/// <summary>
	/// Изменился слайдер
	/// </summary>
	public void DifficultSliderChangeValue()
	{
	    // The difficulty enum name is the key looked up in Translator for the label text.
	    difficultSlider.GetComponentInChildren<Text>().text = Translator.GetString(((SaveManager.DifficultLevel)Convert.ToInt32(difficultSlider.value)).ToString());
	}

    public void OpenUrl(Button button)
    {
        // The button's name is the Translator key whose result is opened as the URL.
        Application.OpenURL(Translator.GetString(button.name));
    }

	/// <summary>
	/// Нажата кнопка закрытия
	/// </summary>
	public void ExitGame()
	{
	    var panel = Instantiate(Resources.Load<GameObject>("UI/Prefabs/ClosePanel"), Vector3.zero, Quaternion.identity);
		// Update looks for a canvas child with exactly this name to suppress the back button while
		// the dialog is up.
		panel.name = "ClosePanle";
	    panel.transform.SetParent(canvasObj.transform);
        var rect = panel.GetComponent<RectTransform>();
		rect.localScale = Vector3.one;
	    rect.anchoredPosition = Vector3.zero;

		// menuState stays Main while the dialog is open; choosing "no" only makes the four panels
		// visible again.
		mainMenuTransform.gameObject.SetActive(false);
		settingsMenuTransform.gameObject.SetActive(false);
	    aboutMenuTransform.gameObject.SetActive(false);
	    levelMenuTransform.gameObject.SetActive(false);

		panel.GetComponent<ClosePanel>().SetNoCallback(() =>
		{
			mainMenuTransform.gameObject.SetActive(true);
			settingsMenuTransform.gameObject.SetActive(true);
			aboutMenuTransform.gameObject.SetActive(true);
			levelMenuTransform.gameObject.SetActive(true);
		});
	}
    #endregion

    /// <summary>
    /// Sets every setting's open point to its full level count from LevelTransit.SettingLevelCount,
    /// adding missing entries, and saves. Only the save data changes here; the level buttons
    /// already built keep their lock state until the menu is built again.
    /// </summary>
    public void OpenLevels()
    {
        var save = SaveManager.CurrentManager.GetSaveData();

        for (int i = 0; i < LevelTransit.SettingLevelCount.Length; i++)
        {
            if (!save.OpenLevels.ContainsKey(i))
            {
                save.OpenLevels.Add(i, LevelTransit.SettingLevelCount[i]);
            }
            else
            {
                save.OpenLevels[i] = LevelTransit.SettingLevelCount[i];
            }
        }

        SaveManager.CurrentManager.SavePlayerSaveData(save);
    }
}
