using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Sounds of the simulator: one-shot effects at the effects volume, the button click, the
/// mission-complete sound and the menu music. It starts itself before the first scene loads.
/// </summary>
public static class SimulatorAudio
{
    /// <summary>
    /// Each value names its clip, Resources/Audio/&lt;name&gt;.
    /// </summary>
    public enum Sound
    {
        CableContact,
        Crash,
        MotorsOn,
        MotorsOff,
        CollisionSoft,
        CollisionHard,
        Progress,
        Click,
        MissionComplete
    }

    private const string MenuMusicClip = "MenuMusic";
    private const int MenuSceneIndex = 0;
    // Seconds from full volume to silence; the map loads 4 s after the button.
    private const float FadeSeconds = 1.5f;

    private static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
    private static AudioPlayer player;

    /// <summary>
    /// Plays the sound once on source, or on the shared 2D source when there is none.
    /// </summary>
    public static void Play(Sound sound, AudioSource source = null)
    {
        AudioClip clip = LoadClip(sound.ToString());
        if (clip == null) return;
        if (source == null)
            source = GetPlayer().effects;
        source.PlayOneShot(clip, SimulatorSettings.Effects);
    }

    public static void BindButton(Button button)
    {
        button.onClick.AddListener(() => Play(Sound.Click));
    }

    /// <summary>
    /// Time.timeScale is 0 here, so nothing below depends on scaled time.
    /// </summary>
    public static void ShowMissionResults(GameObject endMissionMenu)
    {
        endMissionMenu.SetActive(true);
        Play(Sound.MissionComplete);
    }

    /// <summary>
    /// The menu music pauses while the guide video plays and resumes after it.
    /// </summary>
    public static void SetGuideVideoPlaying(bool playing)
    {
        AudioPlayer audio = GetPlayer();
        audio.guideVideoPlaying = playing;
        audio.Follow();
    }

    /// <summary>
    /// Fades the menu music to silence; loading the menu scene again brings it back.
    /// </summary>
    public static void FadeOutMenuMusic()
    {
        GetPlayer().fading = true;
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Init()
    {
        clips.Clear();
        // Made now, so the menu music is ready when the first scene loads.
        GetPlayer();
        // Removed first so that a second start does not subscribe twice.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        AudioPlayer audio = GetPlayer();
        audio.inMenu = scene.buildIndex == MenuSceneIndex;
        audio.fading = false;
        audio.fadeVolume = 1f;
        audio.guideVideoPlaying = false;
        if (audio.inMenu)
        {
            // Inactive buttons too, so that hidden pages click as well.
            foreach (Button button in Object.FindObjectsOfType<Button>(true))
                BindButton(button);
        }
        audio.Follow();
    }

    /// <summary>
    /// Clips are loaded once; a missing clip stays null and plays nothing.
    /// </summary>
    private static AudioClip LoadClip(string name)
    {
        if (!clips.TryGetValue(name, out AudioClip clip))
        {
            clip = Resources.Load<AudioClip>("Audio/" + name);
            clips[name] = clip;
        }
        return clip;
    }

    /// <summary>
    /// The object that survives scene loads, made again if it is gone.
    /// </summary>
    private static AudioPlayer GetPlayer()
    {
        if (player == null)
        {
            GameObject carrier = new GameObject("Simulator Audio");
            Object.DontDestroyOnLoad(carrier);
            player = carrier.AddComponent<AudioPlayer>();
            player.effects = carrier.AddComponent<AudioSource>();
            player.effects.playOnAwake = false;
            player.music = carrier.AddComponent<AudioSource>();
            player.music.playOnAwake = false;
            player.music.loop = true;
            player.music.clip = LoadClip(MenuMusicClip);
        }
        return player;
    }

    /// <summary>
    /// Holds the two 2D sources and makes the menu music follow the settings every frame.
    /// </summary>
    private sealed class AudioPlayer : MonoBehaviour
    {
        internal AudioSource effects;
        internal AudioSource music;
        internal bool inMenu;
        internal bool guideVideoPlaying;
        internal bool fading;
        internal float fadeVolume = 1f;
        private bool started;// Play был вызван (играет или на паузе)
        private bool paused;

        private void Update()
        {
            // Unscaled, so the fade runs whatever Time.timeScale is.
            if (fading)
                fadeVolume = Mathf.Max(0f, fadeVolume - Time.unscaledDeltaTime / FadeSeconds);
            Follow();
        }

        internal void Follow()
        {
            // Read every frame, so the audio panel's Apply acts at once.
            music.volume = SimulatorSettings.Music * fadeVolume;
            bool wanted = inMenu && SimulatorSettings.PlayMenuMusic && fadeVolume > 0f;
            if (!wanted)
            {
                if (started)
                    music.Stop();
                started = false;
                paused = false;
            }
            else if (guideVideoPlaying)
            {
                if (started && !paused)
                {
                    music.Pause();
                    paused = true;
                }
            }
            else if (!started)
            {
                music.Play();
                started = true;
            }
            else if (paused)
            {
                music.UnPause();
                paused = false;
            }
        }
    }
}
