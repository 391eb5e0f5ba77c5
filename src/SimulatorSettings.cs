/*
 * Holds process-wide audio, FPS-display and calibration settings. They are loaded from PlayerPrefs
 * before the first scene loads, and the stored quality level and screen mode are re-applied then.
 * Volume packs the general, music and effects levels in x, y and z.
 */
using UnityEngine;

public static class SimulatorSettings
{
    public const string GeneralVolume = "VolumeGeneral";
    public const string MusicVolume = "VolumeMusic";
    public const string EffectsVolume = "VolumeEffects";
    public const string MusicInMenu = "MusicInMenu";
    internal static ControllerCalibration Calibration { get; set; }
    public static bool ShowFps { get; set; }
    public static bool PlayMenuMusic { get; set; }
    public static Vector3 Volume { get; set; }
    /// <summary>
    /// A channel's effective volume is general times channel, e.g. 0.5 × 0.8 = 0.4.
    /// </summary>
    public static float Music => Volume.x * Volume.y;
    public static float Effects => Volume.x * Volume.z;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Load()
    {
        Calibration = ControllerCalibration.Load();
        // Missing keys default to menu music on and all volumes at 1.
        PlayMenuMusic = PlayerPrefs.GetInt(MusicInMenu, 1) == 1;
        ShowFps = PlayerPrefs.GetInt("ShowFps") == 1;
        Volume = new Vector3(
            PlayerPrefs.GetFloat(GeneralVolume, 1),
            PlayerPrefs.GetFloat(MusicVolume, 1),
            PlayerPrefs.GetFloat(EffectsVolume, 1));

        // The clamp keeps a stored index within the configured quality levels.
        QualitySettings.SetQualityLevel(Mathf.Clamp(
            PlayerPrefs.GetInt("QualityIndex", QualitySettings.GetQualityLevel()), 0,
            QualitySettings.names.Length - 1));
        int width = PlayerPrefs.GetInt("ResolutionWidtch", Screen.width);
        int height = PlayerPrefs.GetInt("ResolutionHeight", Screen.height);
        bool fullscreen = PlayerPrefs.GetInt("Fullscreen", Screen.fullScreen ? 1 : 0) == 1;
        int refreshRate = PlayerPrefs.GetInt("RefreshRate");
        // SetResolution runs only when the stored size is positive and differs from the current
        // mode; the refresh rate counts only in fullscreen, and only when one was stored.
        if (width > 0 && height > 0 && (width != Screen.width || height != Screen.height ||
            fullscreen != Screen.fullScreen ||
            (fullscreen && refreshRate > 0 && refreshRate != Screen.currentResolution.refreshRate)))
            Screen.SetResolution(width, height, fullscreen, refreshRate);
    }
}
