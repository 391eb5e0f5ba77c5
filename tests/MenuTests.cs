/*
 * Tests each main-menu behaviour end to end by scripting clicks, value changes, axis input, key
 * presses and waits through Sim, then checking scene objects, PlayerPrefs, SimulatorSettings and
 * the text Sim.Do returns. Sim.Do reports what happened, such as "name: text" labels and "scene",
 * "sound", "url" and "quit" events, so tests can assert on that text. Each test builds its own Sim
 * in a using block so it is disposed at the end, and Sim.Restart starts the menu again so tests
 * can check that saved settings come back.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The main menu's jobs (M1–M15), driven through the host's menu scene.</summary>
public class MenuTests
{
    /// <summary>
    /// Includes inactive objects, so the source is found even when stopped. Single throws unless
    /// exactly one source plays the MenuMusic clip.
    /// </summary>
    static AudioSource Music() =>
        Object.FindObjectsOfType<AudioSource>(true).Single(source => source.clip != null && source.clip.name == "MenuMusic");

    /// <summary>
    /// Throws if the object has no Button component.
    /// </summary>
    static bool Interactable(string button) => Sim.Obj(button).GetComponent<Button>().interactable;

    [Fact]
    public void M1_TabsAndPagesShowOneGroupAtATime()
    {
        using var sim = new Sim();
        // The Settings tab opens on the graphics group in Russian, the default language, and the
        // Fly page is hidden.
        Assert.Contains("Graphics: Графика", sim.Do("click Settings"));
        Assert.False(Sim.Obj("Fly page").activeSelf);
        // Each tab shows its own page and hides the others, so at most one page group is active.
        Assert.Contains("Mission 6: Обучение", sim.Do("click Fly", "click Missions"));
        Assert.False(Sim.Obj("Fly page").activeSelf);
        sim.Do("click Info");
        Assert.True(Sim.Obj("Info page").activeSelf);
        Assert.False(Sim.Obj("Missions page 1").activeSelf);
        sim.Do("click Profile");
        Assert.True(Sim.Obj("Profile page").activeSelf);
        Assert.False(Sim.Obj("Info page").activeSelf);
        Assert.Contains("Free flight title: Свободный полёт", sim.Do("click Fly", "click Free flight"));
    }

    [Fact]
    public void M2_DroneChoiceShowsItsPictureAndTools()
    {
        // The tool list changes with the chosen drone, so the drone must be set before the tool.
        using var sim = new Sim();
        sim.Do("click Free flight", "set Drone Pauk");
        var tool = Sim.Obj("Tool").GetComponent<Dropdown>();
        Assert.Equal("Pauk", Sim.Obj("Drone preview").GetComponent<Image>().sprite.name);
        Assert.Equal(new[] { "Без инструмента", "Скребок для кабеля", "Ударник" }, tool.options.Select(o => o.text));
        sim.Do("set Tool 2", "set Drone PaukBall");
        // Option 3 is drone id 4: its single option is renamed and the choice falls back to it.
        Assert.Equal("PaukBall", Sim.Obj("Drone preview").GetComponent<Image>().sprite.name);
        Assert.Equal(new[] { "Подвесной шар" }, tool.options.Select(o => o.text));
        // The earlier choice of tool 2 does not fit the new list, so the value resets to 0.
        Assert.Equal(0, tool.value);
    }

    [Fact]
    public void M3_LanguageSwitchRelabelsTextsAndDropdowns()
    {
        using var sim = new Sim();
        // One Language click switches the menu to English and a second switches it back to
        // Russian.
        string english = sim.Do("click Language");
        Assert.Contains("Settings: Settings", english);
        // Dropdown options are relabelled as well as plain texts.
        Assert.Equal("Railway", Sim.Obj("Map").GetComponent<Dropdown>().options[0].text);
        Assert.Equal("Winter", Sim.Obj("Season").GetComponent<Dropdown>().options[1].text);
        // Hidden pages are relabelled too.
        Assert.Equal("Graphics", Sim.Text("Graphics"));
        Assert.Contains("Settings: Настройки", sim.Do("click Language"));
        Assert.Equal("ЛЭП в лесу", Sim.Obj("Map").GetComponent<Dropdown>().options[1].text);
    }

    [Fact]
    public void M4_M13_GraphicsApplySaveAndDiscardFollowTheTwoStepRule()
    {
        using var sim = new Sim();
        sim.Do("click Settings", "click Graphics");
        // Apply becomes usable only after a change, and Save only after Apply; saving turns Save
        // off again.
        Assert.False(Interactable("Apply graphics"));
        sim.Do("set Quality 0", "set Show FPS on");
        Assert.True(Interactable("Apply graphics"));
        Assert.False(Interactable("Save graphics"));
        sim.Do("click Apply graphics");
        Assert.Equal(0, QualitySettings.GetQualityLevel());
        Assert.True(SimulatorSettings.ShowFps);
        Assert.True(Interactable("Save graphics"));
        sim.Do("click Save graphics");
        Assert.False(Interactable("Save graphics"));

        // Applied but not saved: leaving the panel returns to the saved settings.
        sim.Do("click Graphics", "set Quality 3", "click Apply graphics", "click Fly");
        // The unsaved quality 3 is undone when the panel is left, so the saved level 0 is back.
        Assert.Equal(0, QualitySettings.GetQualityLevel());

        sim.Restart();
        Assert.Equal(0, QualitySettings.GetQualityLevel());
        Assert.True(SimulatorSettings.ShowFps);
    }

    [Fact]
    public void M5_M13_M14_AudioSettingsApplyAtOnceAndSaveForTheNextStart()
    {
        using var sim = new Sim();
        Assert.True(Music().isPlaying);
        sim.Do("click Settings", "click Audio", "set Music volume 0.5");
        // Moving the slider alone changes nothing until Apply is clicked.
        Assert.Equal(1f, Music().volume);
        Assert.False(Interactable("Save audio"));
        sim.Do("click Apply audio");
        Assert.Equal(0.5f, Music().volume, 3);
        sim.Do("set Music in menu off", "click Apply audio");
        // Turning menu music off and applying stops playback at once.
        Assert.False(Music().isPlaying);
        // Leaving without saving brings back the saved values, and the music with them.
        sim.Do("click Fly");
        Assert.True(Music().isPlaying);
        Assert.Equal(1f, Music().volume);

        sim.Do("click Settings", "click Audio", "set General volume 0.4", "click Apply audio", "click Save audio");
        sim.Restart();
        // Volume.x holds the general volume; after a restart the saved 0.4 reaches the setting,
        // the slider and the music.
        Assert.Equal(0.4f, SimulatorSettings.Volume.x, 3);
        Assert.Equal(0.4f, Sim.Obj("General volume").GetComponent<Slider>().value, 3);
        Assert.Equal(0.4f, Music().volume, 3);
    }

    [Fact]
    public void M6_CalibrationChangesWhatTheDroneReadsAfterApplyAndSurvivesSave()
    {
        using var sim = new Sim();
        // The first Calibrate click starts recording and the second ends it. Throttle moves from
        // -0.5 to 0.5 during the run.
        sim.Do("click Settings", "click Controller", "click Calibrate",
            "axis Throttle -0.5", "axis Throttle 0.5", "axis Throttle 0", "click Calibrate", "axis Throttle 0.5");
        // Recorded but not applied: the drone still reads the old range.
        Assert.Equal(0.25f, SimulatorSettings.Calibration.ReadAxis(0), 3);
        Assert.False(Interactable("Save controller"));
        sim.Do("click Apply controller");
        // After Apply, a raw throttle of 0.5 reads 0.5, where the old range gave 0.25.
        Assert.Equal(0.5f, SimulatorSettings.Calibration.ReadAxis(0), 3);
        // Yaw did not move in the run, so it keeps its range.
        sim.Do("axis Yaw 0.5");
        Assert.Equal(0.25f, SimulatorSettings.Calibration.ReadAxis(1), 3);
        sim.Do("click Save controller");

        sim.Restart();
        sim.Do("axis Throttle 0.5");
        Assert.Equal(0.5f, SimulatorSettings.Calibration.ReadAxis(0), 3);
        // A run applied and left unsaved is undone by leaving the panel.
        sim.Do("click Settings", "click Controller", "click Calibrate", "axis Throttle -1", "axis Throttle 1",
            "click Calibrate", "click Apply controller", "axis Throttle 0.5", "click Fly");
        // The run to ±1 was applied but not saved, so leaving restores the saved range and 0.5
        // still reads 0.5.
        Assert.Equal(0.5f, SimulatorSettings.Calibration.ReadAxis(0), 3);
    }

    [Fact]
    public void M7_FreeFlightStoresTheChoicesFadesAndLoadsTheMapAfterFourSeconds()
    {
        using var sim = new Sim();
        // Drone Pauk is index 1, and Map 3 loads the Hangar scene.
        sim.Do("click Free flight", "set Drone Pauk", "set Map 3", "set Season 1", "set Weather 1", "set Tool 1", "click Start");
        Assert.True(Sim.Obj("Loading page").activeSelf);
        // The tool choice is stored as ConfigIndex, and free flight stores MissionID 0.
        Assert.Equal(new[] { 1, 1, 1, 1, 0 }, new[] { "DroneIndex", "SeasonIndex", "WeatherIndex", "ConfigIndex", "MissionID" }.Select(key => PlayerPrefs.GetInt(key)));
        // After one second no scene has loaded, but the loading page is already fully opaque.
        Assert.DoesNotContain("scene", sim.Do("wait 1"));
        Assert.True(Sim.Obj("Loading page").GetComponent<RawImage>().color.a >= 1f);
        // The total wait is 4.1 seconds, just past the four-second delay, so the Hangar scene
        // loads with the chosen Pauk drone.
        Assert.Contains("scene Hangar", sim.Do("wait 3.1"));
        Assert.NotNull(Sim.Find<DroneControllerPauk>());
    }

    [Theory]
    [InlineData(2, "Railway", 0)]
    [InlineData(4, "Forest", 1)]
    [InlineData(6, "Hangar", 0)]
    public void M8_MissionPresetsLoadTheMissionsMapWithItsDrone(int mission, string map, int drone)
    {
        // Each mission fixes its own map and drone, whatever the free-flight choices are. The
        // 4.2-second wait covers the fade.
        using var sim = new Sim();
        sim.Do("click Missions", "click Mission " + mission);
        Assert.Contains("scene " + map, sim.Do("wait 4.2"));
        Assert.Equal(mission, PlayerPrefs.GetInt("MissionID"));
        Assert.Equal(drone, PlayerPrefs.GetInt("DroneIndex"));
    }

    [Fact]
    public void M9_UserGuideShowsTheTextInTheCurrentLanguageAndClosesWithEsc()
    {
        using var sim = new Sim();
        sim.Do("click Info", "click User guide");
        // The guide text is read from Guide/ru.txt under the test's base directory, and the text
        // shown must equal the whole file.
        Assert.Equal(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Guide", "ru.txt")), Sim.Text("Guide Text"));
        sim.Do("key Escape");
        Assert.False(Sim.Obj("User Guide Window").activeSelf);
        // After a language switch, reopening the guide shows the English title and text.
        sim.Do("click Language", "click User guide");
        Assert.True(Sim.Obj("User Guide Window").activeSelf);
        Assert.Equal("User Guide", Sim.Text("Title"));
        Assert.StartsWith("USER GUIDE", Sim.Text("Guide Text").ToUpperInvariant());
        sim.Do("click Close");
        Assert.False(Sim.Obj("User Guide Window").activeSelf);
    }

    [Fact]
    public void M10_M14_ControllerVideoPlaysPausesAndReplaysWhileTheMusicWaits()
    {
        using var sim = new Sim();
        // While the video plays the button reads "Пауза" and the menu music is paused.
        sim.Do("click Settings", "click Controller", "click Controller video", "wait 0.1");
        var playback = Sim.Obj("Playback").transform.GetChild(0).GetComponent<Text>();
        Assert.Equal("Пауза", playback.text);
        Assert.False(Music().isPlaying);
        // Pausing the video lets the music play again, and the label offers to play.
        sim.Do("click Playback");
        Assert.Equal("Воспроизвести", playback.text);
        Assert.True(Music().isPlaying);
        // After playback resumes and the 5.5-second wait, the label offers a restart, so the video
        // has reached its end.
        sim.Do("click Playback", "wait 5.5");
        Assert.Equal("С начала", playback.text);
        sim.Do("click Playback", "wait 0.1");
        Assert.Equal("Пауза", playback.text);
    }

    [Fact]
    public void M10_AMissingVideoFileIsReported()
    {
        string video = Path.Combine(Application.streamingAssetsPath, "controller-calibration.webm");
        // The video is moved aside and put back in finally, so later tests find it even if an
        // assertion fails. The Sim is disposed at the end of the try block, before the file is
        // restored.
        File.Move(video, video + ".away");
        try
        {
            using var sim = new Sim();
            sim.Do("click Settings", "click Controller", "click Controller video");
            Assert.Equal("Файл видеоинструкции отсутствует.", Sim.Text("Video Status"));
            // With no file, a status message is shown and Playback cannot be used.
            Assert.False(Sim.Obj("Playback").GetComponent<Button>().interactable);
        }
        finally
        {
            File.Move(video + ".away", video);
        }
    }

    [Fact]
    public void M11_ProfileShowsTheStoredKeyOnlyAfterTheEye()
    {
        // The Sim starts the Menu scene with ActivationKey already stored.
        using var sim = new Sim("Menu", ("ActivationKey", "ABCD-1234"));
        sim.Do("click Profile");
        // The mask always shows twelve bullets, more than the nine characters of the key, so the
        // mask does not reveal the key's length.
        Assert.Equal("• • • • • • • • • • • •", Sim.Text("Key"));
        Assert.Contains("Key: ABCD-1234", sim.Do("click Show key"));
        Assert.True(Sim.Obj("Eye open").activeSelf);
        // A second click on the eye hides the key again and closes the eye icon.
        sim.Do("click Show key");
        Assert.Equal("• • • • • • • • • • • •", Sim.Text("Key"));
        Assert.False(Sim.Obj("Eye open").activeSelf);
    }

    [Fact]
    public void M12_SupportAndCommunityOpenTheirLinksAndExitQuits()
    {
        using var sim = new Sim();
        // Support and Community each report a url event with their address.
        Assert.Contains("url https://bridefen.example/contacts/", sim.Do("click Info", "click Support"));
        Assert.Contains("url https://bridefen.example", sim.Do("click Community"));
        Assert.Contains("quit", sim.Do("click Exit"));
        // Exit sets Engine.QuitRequested, which the test checks besides the quit event.
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void M14_MenuMusicFadesOutWhenAMapLoadsAndButtonsClick()
    {
        using var sim = new Sim();
        Assert.Contains("sound Click", sim.Do("click Free flight", "click Start"));
        sim.Do("wait 0.5");
        // Half a second into the fade the music is partly faded: louder than 0.01 but softer than
        // 0.9.
        Assert.InRange(Music().volume, 0.01f, 0.9f);
        sim.Do("wait 3.6");
        // By 4.1 seconds the fade has ended and the music has stopped.
        Assert.False(Music().isPlaying);
    }

    [Fact]
    public void M15_TheInfoPageScrollsWithTheWheelWithinItsLength()
    {
        using var sim = new Sim();
        // The wheel axis keeps its value until it is set again. Holding -1 for 0.2 seconds scrolls
        // the content to 1200.
        sim.Do("click Info", "axis Mouse ScrollWheel -1", "wait 0.2");
        Assert.Equal(1200f, Sim.Obj("Info content").transform.localPosition.y);
        sim.Do("axis Mouse ScrollWheel 0.5");
        // Setting the axis to 0.5 moves the content back by 150, from 1200 to 1050.
        Assert.Equal(1050f, Sim.Obj("Info content").transform.localPosition.y);
        sim.Do("axis Mouse ScrollWheel 0", "click Fly", "click Info");
        // The axis is set to 0 first so the page stops scrolling. Leaving the page and reopening
        // it puts the content back at the top, 0.
        Assert.Equal(0f, Sim.Obj("Info content").transform.localPosition.y);
    }
}
