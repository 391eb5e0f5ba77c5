/*
 * Runs the graphics settings panel with three layers: the field values, the applied settings
 * pushed to the engine, and the saved settings in PlayerPrefs. Awake builds the resolution list
 * and records the starting state as both applied and saved. Apply changes only the parts of the
 * engine state that differ. DiscardUnsaved reverts both the engine and the fields to the saved
 * state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QualitySettingsScript : MonoBehaviour
{   
    [SerializeField] private Dropdown quality;
    [SerializeField] private Dropdown resolutionList;
    [SerializeField] private Toggle showFpsToggle;
    [SerializeField] private Toggle fullScreenToggle;
    [SerializeField] private Button applyButton;
    [SerializeField] private Button saveButton;

    private readonly List<Resolution> resolutions = new List<Resolution>();
    private GraphicsSettings applied;
    private GraphicsSettings saved;

    private void Awake()
    {
        // If the current window size and refresh rate match no listed mode, an entry for them is
        // appended, so the dropdown always has an index for the starting state; FindLastIndex
        // picks the last of any duplicate matches.
        resolutions.AddRange(Screen.resolutions);
        int width = Screen.width, height = Screen.height;
        int current = Screen.currentResolution.refreshRate;
        int index = resolutions.FindLastIndex(item =>
            item.width == width && item.height == height && item.refreshRate == current);
        if (index < 0)
        {
            index = resolutions.Count;
            resolutions.Add(new Resolution { width = width, height = height, refreshRate = current });
        }

        var labels = new List<string>();
        foreach (var resolution in resolutions)
            labels.Add($"{resolution.width} × {resolution.height} · {resolution.refreshRate} Hz");

        // GraphicsSettings is a struct, so applied and saved hold independent copies.
        applied = saved = new GraphicsSettings
        {
            Quality = QualitySettings.GetQualityLevel(),
            ResolutionIndex = index,
            Fullscreen = Screen.fullScreen,
            ShowFps = SimulatorSettings.ShowFps
        };
        resolutionList.ClearOptions();
        resolutionList.AddOptions(labels);
        quality.onValueChanged.AddListener(_ => RefreshButtons());
        resolutionList.onValueChanged.AddListener(_ => RefreshButtons());
        fullScreenToggle.onValueChanged.AddListener(_ => RefreshButtons());
        showFpsToggle.onValueChanged.AddListener(_ => RefreshButtons());
        ResetFields();
    }

    private GraphicsSettings ReadFields() => new GraphicsSettings
    {
        Quality = quality.value,
        ResolutionIndex = resolutionList.value,
        Fullscreen = fullScreenToggle.isOn,
        ShowFps = showFpsToggle.isOn
    };

    public void ApplySettings()
    {
        Apply(ReadFields());
        RefreshButtons();
    }

    /// <summary>
    /// Saving needs the fields to match applied and applied to differ from saved. Width, height and
    /// refresh rate are stored alongside the index so SimulatorSettings.Load can restore the mode
    /// without this list.
    /// </summary>
    public void saveSettings()
    {
        if (!ReadFields().Matches(applied) || applied.Matches(saved)) return;

        Resolution resolution = resolutions[applied.ResolutionIndex];
        PlayerPrefs.SetInt("QualityIndex", applied.Quality);
        PlayerPrefs.SetInt("ResolutionIndex", applied.ResolutionIndex);
        PlayerPrefs.SetInt("ResolutionWidtch", resolution.width);
        PlayerPrefs.SetInt("ResolutionHeight", resolution.height);
        PlayerPrefs.SetInt("RefreshRate", resolution.refreshRate);
        PlayerPrefs.SetInt("Fullscreen", applied.Fullscreen ? 1 : 0);
        PlayerPrefs.SetInt("ShowFps", applied.ShowFps ? 1 : 0);
        PlayerPrefs.Save();
        saved = applied;
        RefreshButtons();
    }

    public void DiscardUnsaved()
    {
        Apply(saved);
        ResetFields();
    }

    /// <summary>
    /// Quality is set only when its level differs, and SetResolution runs only when the resolution
    /// index or fullscreen changed, so toggling ShowFps alone leaves the display untouched.
    /// </summary>
    private void Apply(GraphicsSettings next)
    {
        if (next.Quality != applied.Quality)
            QualitySettings.SetQualityLevel(next.Quality);
        if (!next.SameDisplay(applied))
        {
            Resolution resolution = resolutions[next.ResolutionIndex];
            Screen.SetResolution(resolution.width, resolution.height, next.Fullscreen, resolution.refreshRate);
        }
        SimulatorSettings.ShowFps = next.ShowFps;
        applied = next;
    }

    /// <summary>
    /// Fields are taken from saved, not applied.
    /// </summary>
    private void ResetFields()
    {
        resolutionList.SetValueWithoutNotify(saved.ResolutionIndex);
        quality.SetValueWithoutNotify(saved.Quality);
        fullScreenToggle.SetIsOnWithoutNotify(saved.Fullscreen);
        showFpsToggle.SetIsOnWithoutNotify(saved.ShowFps);
        RefreshButtons();
    }

    private void RefreshButtons()
    {
        bool hasUnapplied = !ReadFields().Matches(applied);
        applyButton.interactable = hasUnapplied;
        saveButton.interactable = !hasUnapplied && !applied.Matches(saved);
    }

    /// <summary>
    /// Matches compares all four fields; SameDisplay compares only the two that require
    /// Screen.SetResolution.
    /// </summary>
    private struct GraphicsSettings
    {
        public int Quality;
        public int ResolutionIndex;
        public bool Fullscreen;
        public bool ShowFps;

        public bool SameDisplay(GraphicsSettings other) =>
            ResolutionIndex == other.ResolutionIndex && Fullscreen == other.Fullscreen;

        public bool Matches(GraphicsSettings other) =>
            SameDisplay(other) && Quality == other.Quality && ShowFps == other.ShowFps;
    }
}
