/*
 * Runs the main menu scene. The public show methods, called from buttons, swap which page groups
 * are active. The drone, map, season, weather and tool dropdowns are written to PlayerPrefs keys,
 * and then the scene named for the chosen map is loaded. A load call starts a fade-in of the
 * loading page, and Update turns that into the scene load four seconds later. Audio settings are
 * kept in three layers: the slider and toggle values, the applied values in SimulatorSettings, and
 * the saved copy in savedVolume/savedMenuMusic plus PlayerPrefs. The top-level page switches and
 * Exit call CloseSettingsPanels first, so an open settings panel drops its pending changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;  

public class MainMenuController : MonoBehaviour
{
    [SerializeField] GameObject[] flyPage;
    [SerializeField] GameObject[] settingsPage;
    [SerializeField] GameObject[] infPage;
    [SerializeField] GameObject[] profilePage;
    public GameObject calibratePage;
    public GameObject graphicsSettings;
    public GameObject audioSettings;
    public GameObject controllerSettings;
    public GameObject freeFlightPage;
    public GameObject missionFlightPage1;
    public GameObject missionFlightPage2;
    public GameObject loadingPage;
    public GameObject loadingLogo;
    /// <summary>
    /// Time.time when a load began; Update loads the scene once more than four seconds have passed
    /// since it.
    /// </summary>
    float startLoadingTime;
    /// <summary>
    /// Fade level of the loading page and logo, starting at 0 when the menu loads and raised by 1.5
    /// per second while a load is pending.
    /// </summary>
    float loadingPagesAlpha = 0;
    /// <summary>
    /// Set by both the free-flight and the mission loads; while true, Update fades the loading page
    /// in and counts down to the scene load.
    /// </summary>
    bool loadFreeFlight = false;
    [SerializeField] Dropdown droneSelectDropdown;
    [SerializeField] Dropdown mapSelectDropdown;
    [SerializeField] Dropdown seasonSelectDropdown;
    [SerializeField] Dropdown configSelectDropdown;
    [SerializeField] Dropdown weatherSelectDropdown;
    [SerializeField] Texture[] loadPageTexture;
    [SerializeField] string[] scenesName;
    [SerializeField] GameObject[] propellers;


    public GameObject dronePreview;
    [SerializeField] Sprite[] dronePreviewSprites;

    [SerializeField] GameObject eye1;
    [SerializeField] GameObject eye2;
    [SerializeField] Text keyText;
    /// <summary>
    /// keyText shows this value only while showActivationKey is true; otherwise a fixed mask is
    /// shown.
    /// </summary>
    string activationKey;
    bool showActivationKey;
    [SerializeField] Button applyAudioButton;
    [SerializeField] Button saveAudioButton;
    [SerializeField] Toggle musicInMenuToggle;
    bool savedMenuMusic;
    [SerializeField] ControllerCalibrate calibration;
    /// <summary>
    /// Last saved volume triple (x general, y music, z effects), paired with savedMenuMusic;
    /// ResetAudioSettings reverts to it and the Save button compares against it.
    /// </summary>
    Vector3 savedVolume;
    Slider generalVolume, musicVolume, effectsVolume;
    public GameObject volumeSliderGeneral, volumeSliderMusic, volumeSliderEffects;
    /// <summary>
    /// Maps a drone dropdown position to a drone id, e.g. option 2 gives id 3, so id 2 is never
    /// offered; dronePreviewSprites is indexed by id and needs entries up to index 5.
    /// </summary>
    static readonly int[] SelectableDroneIds = { 0, 1, 3, 4, 5 };
    int SelectedDroneId => SelectableDroneIds[droneSelectDropdown.value];

    private void Start()
    {
        Application.targetFrameRate = 30;
        Cursor.lockState = CursorLockMode.None;
        // Whatever SimulatorSettings holds when the menu starts becomes the saved baseline for the
        // audio panel.
        savedVolume = SimulatorSettings.Volume;
        savedMenuMusic = SimulatorSettings.PlayMenuMusic;
        generalVolume = volumeSliderGeneral.GetComponent<Slider>();
        musicVolume = volumeSliderMusic.GetComponent<Slider>();
        effectsVolume = volumeSliderEffects.GetComponent<Slider>();
        // A slider or toggle change only re-evaluates whether Apply and Save are enabled; nothing
        // reaches SimulatorSettings until ApplyAudioSettings runs.
        generalVolume.onValueChanged.AddListener(delegate { RefreshAudioButtons(); });
        musicVolume.onValueChanged.AddListener(delegate { RefreshAudioButtons(); });
        effectsVolume.onValueChanged.AddListener(delegate { RefreshAudioButtons(); });
        musicInMenuToggle.onValueChanged.AddListener(delegate { RefreshAudioButtons(); });
        // Must follow the slider lookups above, since it writes the saved values into the sliders
        // and then refreshes the buttons.
        ResetAudioSettings();
        RefreshDropdownLabels();
        // The stored key starts masked.
        SetActivationKey(PlayerPrefs.GetString("ActivationKey"));
        Cursor.visible = true;
        // Restores normal time flow so the Time.deltaTime-driven fade and propeller spin advance.
        Time.timeScale = 1;
    }

    void Update()
    {
        if (loadFreeFlight)
        {
            // At 30 fps each frame adds about 0.05, so the page is fully opaque after roughly 20
            // frames (two thirds of a second); the last step may push alpha slightly past 1.
            if (loadingPagesAlpha < 1)
                loadingPagesAlpha += Time.deltaTime * 1.5f;
            loadingPage.GetComponent<RawImage>().color = new Color(1, 1, 1, loadingPagesAlpha);
            loadingLogo.GetComponent<Image>().color = new Color(1, 1, 1, loadingPagesAlpha);
        }

        // Clearing loadFreeFlight keeps this block from running twice; the map dropdown value
        // picks the scene, e.g. value 3 loads scenesName[3].
        if (Time.time-startLoadingTime > 4 && loadFreeFlight)
        {
            // Keeps the loading page from being destroyed along with the menu scene.
            DontDestroyOnLoad(loadingPage);
            loadFreeFlight = false;
            SceneManager.LoadScene(scenesName[mapSelectDropdown.value]);
        }

        // Spins the first four propellers at 40 degrees per second about local z, so propellers
        // must hold at least four entries.
        for (int i = 0; i < 4; ++i)
            propellers[i].transform.Rotate(0, 0, -40 * Time.deltaTime);

        
    }

    /// <summary>
    /// Shows the fly page group and hides the settings, info and profile groups and the free-flight
    /// and mission sub-pages; the three sibling methods below follow the same pattern for their own
    /// group.
    /// </summary>
    public void showFly()
    {
        CloseSettingsPanels();
        freeFlightPage.SetActive(false);
        missionFlightPage1.SetActive(false);
        missionFlightPage2.SetActive(false);
        for (int i = 0; i < flyPage.Length; ++i)
            flyPage[i].SetActive(true);
        for (int i = 0; i < settingsPage.Length; ++i)
            settingsPage[i].SetActive(false);
        for (int i = 0; i < infPage.Length; ++i)
            infPage[i].SetActive(false);
        for (int i = 0; i < profilePage.Length; ++i)
            profilePage[i].SetActive(false);
    }
    public void showSettings()
    {
        CloseSettingsPanels();
        freeFlightPage.SetActive(false);
        missionFlightPage1.SetActive(false);
        missionFlightPage2.SetActive(false);
        for (int i = 0; i < flyPage.Length; ++i)
            flyPage[i].SetActive(false);
        for (int i = 0; i < settingsPage.Length; ++i)
            settingsPage[i].SetActive(true);
        for (int i = 0; i < infPage.Length; ++i)
            infPage[i].SetActive(false);
        for (int i = 0; i < profilePage.Length; ++i)
            profilePage[i].SetActive(false);
    }
    public void showInf()
    {
        CloseSettingsPanels();
        freeFlightPage.SetActive(false);
        missionFlightPage1.SetActive(false);
        missionFlightPage2.SetActive(false);
        for (int i = 0; i < flyPage.Length; ++i)
            flyPage[i].SetActive(false);
        for (int i = 0; i < settingsPage.Length; ++i)
            settingsPage[i].SetActive(false);
        for (int i = 0; i < infPage.Length; ++i)
            infPage[i].SetActive(true);
        for (int i = 0; i < profilePage.Length; ++i)
            profilePage[i].SetActive(false);
    }
    public void showProfile()
    {
        CloseSettingsPanels();
        freeFlightPage.SetActive(false);
        missionFlightPage1.SetActive(false);
        missionFlightPage2.SetActive(false);
        for (int i = 0; i < flyPage.Length; ++i)
            flyPage[i].SetActive(false);
        for (int i = 0; i < settingsPage.Length; ++i)
            settingsPage[i].SetActive(false);
        for (int i = 0; i < infPage.Length; ++i)
            infPage[i].SetActive(false);
        for (int i = 0; i < profilePage.Length; ++i)
            profilePage[i].SetActive(true);
    }

    /// <summary>
    /// optionIndex is a drone dropdown position, translated through SelectableDroneIds before it
    /// indexes the preview sprites; the tool list resets to its first entry.
    /// </summary>
    public void configDropdownUpdate(int optionIndex)
    {
        int droneId = SelectableDroneIds[optionIndex];
        dronePreview.GetComponent<Image>().sprite = dronePreviewSprites[droneId];
        UpdateConfigLabels(droneId, 0);
    }

    /// <summary>
    /// Builds the tool list for a drone id: every drone gets one entry, id 1 gets two more, and id
    /// 4 relabels the single entry. selected is clamped into range, e.g. selected 2 on drone 0
    /// gives Min(2, 0) = 0; SetValueWithoutNotify keeps the dropdown's change listeners from
    /// firing.
    /// </summary>
    void UpdateConfigLabels(int droneId, int selected)
    {
        System.Collections.Generic.List<string> options = new System.Collections.Generic.List<string> { SimulatorUi.Localize("Без инструмента", "No tool") };
        if (droneId == 1)
        {
            options.Add(SimulatorUi.Localize("Скребок для кабеля", "Cable scraper"));
            options.Add(SimulatorUi.Localize("Ударник", "Impact tool"));
        }
        else if (droneId == 4)
            options[0] = SimulatorUi.Localize("Подвесной шар", "Suspended ball");

        configSelectDropdown.ClearOptions();
        configSelectDropdown.AddOptions(options);
        configSelectDropdown.SetValueWithoutNotify(Mathf.Min(selected, options.Count - 1));
        configSelectDropdown.RefreshShownValue();
    }

    public void switchLanguage()
    {
        // Flips the stored language between 0 and 1, where Localize treats 1 as English; every
        // TextTranslator, inactive ones included, then refreshes, and the dropdown labels built in
        // code are rewritten.
        PlayerPrefs.SetInt("language", 1 - TextTranslator.Language);
        foreach (TextTranslator item in FindObjectsOfType<TextTranslator>(true))
            item.Refresh();
        RefreshDropdownLabels();
    }

    /// <summary>
    /// Rewrites option texts in place rather than rebuilding the lists, so current selections
    /// survive a language change; only as many options as both arrays share are touched, and the
    /// tool list is rebuilt with its current selection kept.
    /// </summary>
    void RefreshDropdownLabels()
    {
        string[] maps = TextTranslator.Language == 1
            ? new[] { "Railway", "Power line in the forest", "Gym", "Hangar" }
            : new[] { "ЖД перегон", "ЛЭП в лесу", "Спортзал", "Ангар" };
        for (int i = 0; i < Mathf.Min(maps.Length, mapSelectDropdown.options.Count); ++i)
            mapSelectDropdown.options[i].text = maps[i];
        mapSelectDropdown.RefreshShownValue();
        SetDropdownLabels(seasonSelectDropdown, SimulatorUi.Localize("Лето", "Summer"), SimulatorUi.Localize("Зима", "Winter"), SimulatorUi.Localize("Осень", "Autumn"));
        SetDropdownLabels(weatherSelectDropdown, SimulatorUi.Localize("Ясно", "Clear"), SimulatorUi.Localize("Осадки", "Precipitation"));
        UpdateConfigLabels(SelectedDroneId, configSelectDropdown.value);
    }

    static void SetDropdownLabels(Dropdown dropdown, params string[] labels)
    {
        for (int i = 0; i < Mathf.Min(labels.Length, dropdown.options.Count); ++i)
            dropdown.options[i].text = labels[i];
        dropdown.RefreshShownValue();
    }

    public void Exit()
    {
        CloseSettingsPanels();
        Application.Quit();
    }
    /// <summary>
    /// Opens one settings panel in place of the settings page group; CloseSettingsPanels first
    /// discards whatever another panel had pending.
    /// </summary>
    public void showGraphicSettings()
    {
        CloseSettingsPanels();
        graphicsSettings.SetActive(true);
        for (int i = 0; i < settingsPage.Length; ++i)
            settingsPage[i].SetActive(false);
    }
    public void showAudioSettings()
    {
        CloseSettingsPanels();
        audioSettings.SetActive(true);
        for (int i = 0; i < settingsPage.Length; ++i)
            settingsPage[i].SetActive(false);
    }
    public void showControllerSettings()
    {
        CloseSettingsPanels();
        controllerSettings.SetActive(true);
        for (int i = 0; i < settingsPage.Length; ++i)
            settingsPage[i].SetActive(false);
    }

    /// <summary>
    /// Opens the free-flight sub-page over the fly page group; unlike the top-level switches, this
    /// does not close settings panels.
    /// </summary>
    public void showFreeFlightPage()
    {
        freeFlightPage.SetActive(true);
        for (int i = 0; i < flyPage.Length; ++i)
            flyPage[i].SetActive(false);
    }

    public void showMissionFlightPage()
    {
        missionFlightPage1.SetActive(true);
        missionFlightPage2.SetActive(true);
        for (int i = 0; i < flyPage.Length; ++i)
            flyPage[i].SetActive(false);
    }

    /// <summary>
    /// DroneIndex receives the drone id rather than the dropdown position, while season, weather
    /// and tool store raw dropdown positions and MissionID is written as 0. The season also picks
    /// the loading texture, and Update performs the actual scene load.
    /// </summary>
    public void loadFreeFlightMap()
    {
        PlayerPrefs.SetInt("chekpoint", 0);
        PlayerPrefs.SetInt("DroneIndex", SelectedDroneId);
        PlayerPrefs.SetInt("SeasonIndex", seasonSelectDropdown.value);
        PlayerPrefs.SetInt("WeatherIndex", weatherSelectDropdown.value);
        PlayerPrefs.SetInt("ConfigIndex", configSelectDropdown.value);
        PlayerPrefs.SetInt("MissionID", 0);
        Cursor.lockState = CursorLockMode.Locked;

        loadingPage.GetComponent<RawImage>().texture = loadPageTexture[seasonSelectDropdown.value];
        loadingPage.SetActive(true);
        startLoadingTime = Time.time;
        SimulatorAudio.FadeOutMenuMusic();
        loadFreeFlight = true;
    }

    /// <summary>
    /// Mission ids up to 3, negative ones included, use map 0 with every option 0. Ids 4 and 5 use
    /// map 1: 4 gives season 1, weather 0, drone 1, and 5 gives season 2, weather 1, drone 0.
    /// Higher ids use map 3. Setting mapSelectDropdown.value is how the map reaches the scene load
    /// in Update.
    /// </summary>
    public void loadMissonFlightMap(int missionId)
    {
        PlayerPrefs.SetInt("chekpoint", 0);
        if (missionId <= 3)
        {
            PlayerPrefs.SetInt("MissionID", missionId);
            PlayerPrefs.SetInt("SeasonIndex", 0);
            PlayerPrefs.SetInt("WeatherIndex", 0);
            PlayerPrefs.SetInt("DroneIndex", 0);
            PlayerPrefs.SetInt("ConfigIndex", 0);
            mapSelectDropdown.value = 0;
        }
        else if (missionId>3 && missionId <= 5)
        {
            PlayerPrefs.SetInt("MissionID", missionId);
            PlayerPrefs.SetInt("ConfigIndex", 0);
            mapSelectDropdown.value = 1;
            switch (missionId)
            {
                case 4:
                    PlayerPrefs.SetInt("SeasonIndex", 1);
                    PlayerPrefs.SetInt("WeatherIndex", 0);
                    PlayerPrefs.SetInt("DroneIndex", 1);
                    break;
                case 5:
                    PlayerPrefs.SetInt("SeasonIndex", 2);
                    PlayerPrefs.SetInt("WeatherIndex", 1);
                    PlayerPrefs.SetInt("DroneIndex", 0);
                    break;
            }
        }
        else
        {
            PlayerPrefs.SetInt("MissionID", missionId);
            PlayerPrefs.SetInt("SeasonIndex", 0);
            PlayerPrefs.SetInt("WeatherIndex", 0);
            PlayerPrefs.SetInt("DroneIndex", 0);
            PlayerPrefs.SetInt("ConfigIndex", 0);
            mapSelectDropdown.value = 3;
        }
        Cursor.lockState = CursorLockMode.Locked;

        // Missions always show the first loading texture, whatever the season.
        loadingPage.GetComponent<RawImage>().texture = loadPageTexture[0];
        loadingPage.SetActive(true);
        startLoadingTime = Time.time;
        SimulatorAudio.FadeOutMenuMusic();
        // Reuses the same fade-and-countdown path as free flight.
        loadFreeFlight = true;
    }

    /// <summary>
    /// Replaces the shown key and masks it again.
    /// </summary>
    internal void SetActivationKey(string key)
    {
        activationKey = key;
        showActivationKey = false;
        RefreshActivationKey();
    }

    public void showHideKey()
    {
        showActivationKey = !showActivationKey;
        RefreshActivationKey();
    }

    /// <summary>
    /// eye1 is shown while the key is visible, eye2 while it is masked.
    /// </summary>
    void RefreshActivationKey()
    {
        eye1.SetActive(showActivationKey);
        eye2.SetActive(!showActivationKey);
        keyText.text = showActivationKey ? activationKey : "• • • • • • • • • • • •";
    }

    /// <summary>
    /// Each open settings panel throws away its unapplied and unsaved edits before it is hidden:
    /// graphics reverts through QualitySettingsScript, audio through ResetAudioSettings, and the
    /// controller panel through the calibration component.
    /// </summary>
    void CloseSettingsPanels()
    {
        if (graphicsSettings.activeSelf)
        {
            graphicsSettings.GetComponent<QualitySettingsScript>().DiscardUnsaved();
            graphicsSettings.SetActive(false);
        }
        if (audioSettings.activeSelf)
        {
            ResetAudioSettings();
            audioSettings.SetActive(false);
        }
        if (controllerSettings.activeSelf)
        {
            calibration.DiscardUnsaved();
            controllerSettings.SetActive(false);
        }
    }

    /// <summary>
    /// Packs the slider values in the same x/y/z order as SimulatorSettings.Volume.
    /// </summary>
    Vector3 ReadAudioSettings() => new Vector3(generalVolume.value, musicVolume.value, effectsVolume.value);

    /// <summary>
    /// Apply is enabled while the controls differ from the applied values. Save is enabled only
    /// once everything is applied and the applied values differ from the saved ones, so persisting
    /// always takes two steps.
    /// </summary>
    void RefreshAudioButtons()
    {
        bool hasUnapplied = HasUnappliedAudio();
        applyAudioButton.interactable = hasUnapplied;
        saveAudioButton.interactable = !hasUnapplied && HasUnsavedAudio();
    }

    bool HasUnappliedAudio() =>
        ReadAudioSettings() != SimulatorSettings.Volume || musicInMenuToggle.isOn != SimulatorSettings.PlayMenuMusic;

    bool HasUnsavedAudio() => SimulatorSettings.Volume != savedVolume || SimulatorSettings.PlayMenuMusic != savedMenuMusic;

    /// <summary>
    /// Reverts the applied audio to the saved baseline and moves the controls back without firing
    /// their listeners, then refreshes the buttons by hand.
    /// </summary>
    void ResetAudioSettings()
    {
        SimulatorSettings.Volume = savedVolume;
        SimulatorSettings.PlayMenuMusic = savedMenuMusic;
        musicInMenuToggle.SetIsOnWithoutNotify(savedMenuMusic);
        generalVolume.SetValueWithoutNotify(savedVolume.x);
        musicVolume.SetValueWithoutNotify(savedVolume.y);
        effectsVolume.SetValueWithoutNotify(savedVolume.z);
        RefreshAudioButtons();
    }

    /// <summary>
    /// Pushes the control values into SimulatorSettings without touching PlayerPrefs;
    /// SaveAudioSettings does that.
    /// </summary>
    public void ApplyAudioSettings()
    {
        SimulatorSettings.Volume = ReadAudioSettings();
        SimulatorSettings.PlayMenuMusic = musicInMenuToggle.isOn;
        RefreshAudioButtons();
    }

    /// <summary>
    /// Repeats the Save button's condition, so a call while it is disabled does nothing. Otherwise
    /// it writes the applied values under the SimulatorSettings keys, which SimulatorSettings.Load
    /// reads at startup.
    /// </summary>
    public void SaveAudioSettings()
    {
        if (HasUnappliedAudio() || !HasUnsavedAudio()) return;
        savedVolume = SimulatorSettings.Volume;
        savedMenuMusic = SimulatorSettings.PlayMenuMusic;
        PlayerPrefs.SetFloat(SimulatorSettings.GeneralVolume, savedVolume.x);
        PlayerPrefs.SetFloat(SimulatorSettings.MusicVolume, savedVolume.y);
        PlayerPrefs.SetFloat(SimulatorSettings.EffectsVolume, savedVolume.z);
        PlayerPrefs.SetInt(SimulatorSettings.MusicInMenu, savedMenuMusic ? 1 : 0);
        PlayerPrefs.Save();
        RefreshAudioButtons();
    }

    public void OpenSupport()
    {
        Application.OpenURL("https://bridefen.example/contacts/");
    }
    public void goToVkGroup()
    {
        Application.OpenURL("https://bridefen.example");
    }

    /// <summary>
    /// Needs a UserGuideWindow component on the same GameObject.
    /// </summary>
    public void goToStartGuide()
    {
        GetComponent<UserGuideWindow>().Open();
    }

    public void OpenControllerVideoGuide()
    {
        GetComponent<UserGuideWindow>().OpenControllerVideo();
    }
}
