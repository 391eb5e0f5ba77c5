/*
 * Builds the main menu scene in code from bare GameObjects. Build first makes an event system and
 * one canvas object that carries the menu and user-guide scripts. It then fills that canvas with
 * labelled controls grouped under page objects. The helpers layer on one another: Ui makes the
 * object, Label adds a Text (and a TextTranslator when there is English text), and Button, Choice,
 * Switch and Volume add their control to that same object. So every control is its own label.
 * Pages other than the tab bar start inactive, and the closing Set chains pair each name with an
 * object built above.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The main menu (scene 0) from plain objects: only the objects and fields its scripts use. Every
/// control carries its own label, so a control's object name is what a command names and what
/// `show` prints beside the label. Labels that the scripts localize carry a TextTranslator
/// (Russian first, the default language).
/// </summary>
internal static class MenuScene
{
    /// <summary>
    /// Shared by every helper that makes a Text; Build assigns it before the first Label call, and
    /// any label made while it is still unset gets a null font.
    /// </summary>
    static Font font;

    internal static void Build()
    {
        // Loaded before anything else, since every control below goes through Label and reads this
        // field.
        font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        new GameObject("EventSystem", typeof(EventSystem));
        GameObject menuObject = Ui("Menu", null);
        Canvas canvas = menuObject.AddComponent<Canvas>();
        // The menu and guide scripts sit on the canvas object itself, so every page below is a
        // child of the same transform as the scripts.
        var menu = menuObject.AddComponent<MainMenuController>();
        var guide = menuObject.AddComponent<UserGuideWindow>();
        Transform root = menuObject.transform;

        // Always on screen: the title, the tabs, the language switch and Exit.
        Label(root, "Menu title", "Симулятор дронов", "Drone simulator");
        Button(root, "Fly", "Полёт", "Fly", menu.showFly);
        Button(root, "Settings", "Настройки", "Settings", menu.showSettings);
        Button(root, "Info", "Информация", "Info", menu.showInf);
        Button(root, "Profile", "Профиль", "Profile", menu.showProfile);
        Button(root, "Language", "Язык: русский", "Language: English", menu.switchLanguage);
        Button(root, "Exit", "Выход", "Exit", menu.Exit);
        Transform menuDrone = Ui("Menu drone", root).transform;
        // Four objects named Propeller 1 to 4 under the menu drone, handed to the menu as one
        // array at the end.
        var propellers = new GameObject[4];
        for (int i = 0; i < propellers.Length; i++)
            propellers[i] = Ui("Propeller " + (i + 1), menuDrone);

        // Fly tab, and the pages it opens.
        Transform fly = Ui("Fly page", root).transform;
        Button(fly, "Free flight", "Свободный полёт", "Free flight", menu.showFreeFlightPage);
        Button(fly, "Missions", "Миссии", "Missions", menu.showMissionFlightPage);

        Transform free = Ui("Free flight page", root, false).transform;
        Label(free, "Free flight title", "Свободный полёт", "Free flight");
        // Drone names are names, not translated; the other labels are set by the menu's Start.
        Dropdown drone = Choice(free, "Drone", "Strekoza", "Pauk", "Muha", "PaukBall", "Shmel");
        // Only the drone choice gets a listener here; the other dropdowns reach the menu only
        // through the fields set at the end.
        drone.onValueChanged.AddListener(menu.configDropdownUpdate);
        // The four maps are in the same order as the four scene names set at the end (Railway,
        // Forest, Gym, Hangar), so option i and scene name i describe the same map.
        Dropdown map = Choice(free, "Map", "ЖД перегон", "ЛЭП в лесу", "Спортзал", "Ангар");
        // The three seasons are in the same order as the three loading textures set at the end:
        // Summer, Winter, Autumn.
        Dropdown season = Choice(free, "Season", "Лето", "Зима", "Осень");
        Dropdown weather = Choice(free, "Weather", "Ясно", "Осадки");
        Dropdown tool = Choice(free, "Tool", "Без инструмента");
        // Each preview is a 4 by 4 sprite named after a drone; the preview image starts on the
        // first one, Strekoza, which is also the drone dropdown's first option.
        Sprite[] previews = Array.ConvertAll(new[] { "Strekoza", "Pauk", "Mobula", "Muha", "PaukBall", "Shmel" }, Picture);
        GameObject preview = Ui("Drone preview", free);
        preview.AddComponent<Image>().sprite = previews[0];
        Button(free, "Start", "Начать полёт", "Start flight", menu.loadFreeFlightMap);

        Transform missions1 = Ui("Missions page 1", root, false).transform;
        Transform missions2 = Ui("Missions page 2", root, false).transform;
        Label(missions1, "Missions title", "Миссии", "Missions");
        // Row id - 1 holds the Russian and then the English label of mission id.
        string[,] missions =
        {
            { "Взлёт и посадка", "Take-off and landing" }, { "Осмотр участка провода", "Cable section check" },
            { "Осмотр провода", "Cable inspection" }, { "Очистка проводов ото льда", "Cable de-icing" },
            { "Осмотр пролёта ЛЭП", "Power line span check" }, { "Обучение", "Start guide" }
        };
        for (int id = 1; id <= 6; id++)
        {
            // A C# for loop shares one variable across all iterations, so lambdas capturing id
            // would all see 7 once the loop ends; the copy gives each closure its own value, so
            // Mission 4 calls loadMissonFlightMap(4).
            int mission = id;
            // Missions 1 to 3 go on page 1 and 4 to 6 on page 2; both pages start hidden.
            Button(id <= 3 ? missions1 : missions2, "Mission " + id, missions[id - 1, 0], missions[id - 1, 1],
                () => menu.loadMissonFlightMap(mission));
        }

        // Settings tab: three buttons, each opening its panel in the tab's place.
        Transform settings = Ui("Settings page", root, false).transform;
        Button(settings, "Graphics", "Графика", "Graphics", menu.showGraphicSettings);
        Button(settings, "Audio", "Звук", "Audio", menu.showAudioSettings);
        Button(settings, "Controller", "Пульт", "Controller", menu.showControllerSettings);

        GameObject graphics = Ui("Graphics settings", root, false);
        Transform g = graphics.transform;
        Label(g, "Graphics title", "Настройки графики", "Graphics settings");
        // The script is added before its controls, so the Apply and Save buttons in the chain
        // below can bind its ApplySettings and saveSettings methods.
        var quality = graphics.AddComponent<QualitySettingsScript>();
        // The Quality options come from QualitySettings.names; Resolution is built with no
        // options, so its caption starts empty.
        quality.Set("quality", Choice(g, "Quality", QualitySettings.names))
            .Set("resolutionList", Choice(g, "Resolution"))
            .Set("fullScreenToggle", Switch(g, "Full screen", "Полноэкранный режим", "Full screen"))
            .Set("showFpsToggle", Switch(g, "Show FPS", "Показывать FPS", "Show FPS"))
            .Set("applyButton", Button(g, "Apply graphics", "Применить", "Apply", quality.ApplySettings))
            .Set("saveButton", Button(g, "Save graphics", "Сохранить", "Save", quality.saveSettings));

        GameObject audio = Ui("Audio settings", root, false);
        Transform a = audio.transform;
        Label(a, "Audio title", "Настройки звука", "Audio settings");
        // Each volume control is a Text with a 0 to 1 Slider on the same object.
        GameObject general = Volume(a, "General volume", "Общая громкость", "General volume");
        GameObject music = Volume(a, "Music volume", "Музыка", "Music");
        GameObject effects = Volume(a, "Effects volume", "Эффекты", "Effects");
        Toggle musicInMenu = Switch(a, "Music in menu", "Музыка в меню", "Music in menu");
        Button applyAudio = Button(a, "Apply audio", "Применить", "Apply", menu.ApplyAudioSettings);
        Button saveAudio = Button(a, "Save audio", "Сохранить", "Save", menu.SaveAudioSettings);

        GameObject controller = Ui("Controller settings", root, false);
        Transform c = controller.transform;
        Label(c, "Controller title", "Настройки пульта", "Controller settings");
        // The four channel texts under Channels start empty and get no translator.
        GameObject channels = Ui("Channels", c);
        // The calibration script writes these every frame, in the current language.
        Text[] channelTexts = Array.ConvertAll(new[] { "Throttle", "Yaw", "Pitch", "Roll" }, name => Label(channels.transform, name, ""));
        var calibration = controller.AddComponent<ControllerCalibrate>();
        // With no English text, no TextTranslator is added, so after its first Russian text this
        // label is left to the calibration script, which receives it as calibrateLabel.
        Button calibrate = Button(c, "Calibrate", "Калибровать", null, calibration.ToggleCalibration);
        calibration.Set("channelTexts", channelTexts)
            .Set("calibrateLabel", calibrate.GetComponent<Text>())
            .Set("applyButton", Button(c, "Apply controller", "Применить", "Apply", calibration.ApplyCalibration))
            .Set("saveButton", Button(c, "Save controller", "Сохранить", "Save", calibration.SaveCalibration));
        Button(c, "Controller video", "Видеоинструкция", "Video instructions", menu.OpenControllerVideoGuide);

        // Info tab: a page that scrolls with the mouse wheel.
        Transform info = Ui("Info page", root, false).transform;
        Label(info, "Info title", "Информация", "Information");
        GameObject content = Ui("Info content", info);
        content.AddComponent<ScrollMooving>().Set("maxy", 1200f);
        Label(content.transform, "About",
            "Тренажёр операторов дронов, которые садятся на провода и обслуживают линии: свободный полёт на четырёх картах и шесть учебных миссий.",
            "A trainer for operators of drones that land on cables and service the lines: free flight on four maps and six training missions.");
        Button(content.transform, "User guide", "Руководство пользователя", "User guide", menu.goToStartGuide);
        Button(content.transform, "Support", "Техподдержка", "Support", menu.OpenSupport);
        Button(content.transform, "Community", "Сообщество", "Community", menu.goToVkGroup);

        // Profile tab: the activation key, masked until shown.
        Transform profile = Ui("Profile page", root, false).transform;
        Label(profile, "Profile title", "Профиль", "Profile");
        Label(profile, "Key title", "Ключ активации", "Activation key");
        // Starts empty and untranslated; the menu receives it as keyText.
        Text key = Label(profile, "Key", "");
        Transform showKey = Button(profile, "Show key", "Показать ключ", "Show key", menu.showHideKey).transform;
        // Two images under the show-key button, handed to the menu as eye1 and eye2.
        GameObject eyeOpen = Ui("Eye open", showKey), eyeShut = Ui("Eye shut", showKey);
        eyeOpen.AddComponent<Image>();
        eyeShut.AddComponent<Image>();

        // Over the other pages (the canvas's last child) while the map loads.
        GameObject loading = Ui("Loading page", root);
        loading.AddComponent<RawImage>();
        GameObject logo = Ui("Loading logo", loading.transform);
        logo.AddComponent<Image>();
        // Starts hidden like the other pages, after its image and logo are in place.
        loading.SetActive(false);

        // The tab pages are passed as one-element arrays, while the settings panels and flight
        // pages are passed as single objects.
        menu.Set("flyPage", new[] { fly.gameObject }).Set("settingsPage", new[] { settings.gameObject })
            .Set("infPage", new[] { info.gameObject }).Set("profilePage", new[] { profile.gameObject })
            .Set("graphicsSettings", graphics).Set("audioSettings", audio)
            .Set("controllerSettings", controller).Set("freeFlightPage", free.gameObject)
            .Set("missionFlightPage1", missions1.gameObject).Set("missionFlightPage2", missions2.gameObject)
            .Set("loadingPage", loading).Set("loadingLogo", logo)
            .Set("droneSelectDropdown", drone).Set("mapSelectDropdown", map).Set("seasonSelectDropdown", season)
            .Set("configSelectDropdown", tool).Set("weatherSelectDropdown", weather)
            .Set("loadPageTexture", Array.ConvertAll(new[] { "Summer", "Winter", "Autumn" }, LoadingPicture))
            .Set("scenesName", new[] { "Railway", "Forest", "Gym", "Hangar" }).Set("propellers", propellers)
            .Set("dronePreview", preview).Set("dronePreviewSprites", previews)
            .Set("eye1", eyeOpen).Set("eye2", eyeShut).Set("keyText", key)
            .Set("applyAudioButton", applyAudio).Set("saveAudioButton", saveAudio)
            .Set("musicInMenuToggle", musicInMenu).Set("calibration", calibration)
            .Set("volumeSliderGeneral", general).Set("volumeSliderMusic", music).Set("volumeSliderEffects", effects);
        // File.ReadAllText throws when Guide/ru.txt or Guide/en.txt is missing under the app's
        // base directory, which stops Build here, after the menu's fields are already set.
        guide.Set("russianGuide", Guide("ru.txt")).Set("englishGuide", Guide("en.txt"))
            .Set("menuCanvas", canvas).Set("menuFont", font).Set("closeButtonSprite", Picture("Close"));
    }

    /// <summary>A UI object (with a RectTransform) under parent, or at the scene root.</summary>
    static GameObject Ui(string name, Transform parent, bool active = true)
    {
        // Made with a RectTransform so that it is a UI element. SetParent with false keeps the new
        // object's local values instead of adjusting them to keep its world position.
        var result = new GameObject(name, typeof(RectTransform));
        if (parent != null)
            result.transform.SetParent(parent, false);
        // A page switched off here is already inactive when its children are created under it.
        if (!active)
            result.SetActive(false);
        return result;
    }

    /// <summary>A text; with an English version it is translated by the stored language.</summary>
    static Text Label(Transform parent, string name, string russian, string english = null)
    {
        // The Russian text is shown at once. The translator gets both strings in the order Russian
        // then English, so index 0 is the default language.
        Text text = Ui(name, parent).AddComponent<Text>();
        text.font = font;
        text.text = russian;
        if (english != null)
            text.gameObject.AddComponent<TextTranslator>().Set("textObj", text).Set("text", new[] { russian, english });
        return text;
    }

    /// <summary>
    /// Every button is a Label with a Button on the same object, so its object name and the
    /// GetComponent&lt;Text&gt;() of the button are its label.
    /// </summary>
    static Button Button(Transform parent, string name, string russian, string english, Action onClick)
    {
        var button = Label(parent, name, russian, english).gameObject.AddComponent<Button>();
        // A plain Action cannot be passed where UnityAction is expected, so the listener is a
        // lambda that calls onClick when the button is clicked.
        button.onClick.AddListener(() => onClick());
        return button;
    }

    /// <summary>A dropdown whose own text is its caption, the chosen option.</summary>
    static Dropdown Choice(Transform parent, string name, params string[] options)
    {
        // The caption is untranslated and starts empty; RefreshShownValue then writes option 0
        // into it, so a dropdown with options shows its first one from the start.
        Text caption = Label(parent, name, "");
        var dropdown = caption.gameObject.AddComponent<Dropdown>();
        dropdown.captionText = caption;
        dropdown.AddOptions(new List<string>(options));
        dropdown.RefreshShownValue();
        return dropdown;
    }

    /// <summary>
    /// A toggle is its own label in the same way, with the translator when English text is given.
    /// </summary>
    static Toggle Switch(Transform parent, string name, string russian, string english) =>
        Label(parent, name, russian, english).gameObject.AddComponent<Toggle>();

    /// <summary>A 0..1 volume slider; the menu finds its Slider on the object.</summary>
    static GameObject Volume(Transform parent, string name, string russian, string english)
    {
        var slider = Label(parent, name, russian, english).gameObject.AddComponent<Slider>();
        slider.minValue = 0;
        slider.maxValue = 1;
        return slider.gameObject;
    }

    static TextAsset Guide(string file) => new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Guide", file)));

    /// <summary>
    /// A new 4 by 4 texture whose name tells the seasons apart, e.g. "Loading Winter".
    /// </summary>
    static Texture2D LoadingPicture(string season) => new Texture2D(4, 4) { name = "Loading " + season };

    static Sprite Picture(string name)
    {
        // Wraps a whole new 4 by 4 texture, pivot at the centre; the name set below is what tells
        // one sprite from another.
        Sprite sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }
}
