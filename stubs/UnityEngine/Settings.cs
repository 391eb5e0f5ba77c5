// A plain stand-in of the Unity engine, written for this project (not Unity's code).
// Settings and services: Time, PlayerPrefs, Application, Screen, QualitySettings, Cursor, Debug,
// Resources, Gizmos.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        internal static double clock, fixedClock, unscaledClock; // seconds since the start
        internal static bool inFixedStep;
        static float delta, unscaledDelta;
        static float scale = 1f;

        // Inside FixedUpdate and the physics messages, time and deltaTime are the fixed step's, as in Unity.
        public static float time => (float)(inFixedStep ? fixedClock : clock);
        public static float deltaTime => inFixedStep ? fixedDeltaTime : delta;
        /// <summary>
        /// This starts at 0.01 s here. A new Unity project defaults to 0.02 s.
        /// </summary>
        public static float fixedDeltaTime { get; set; } = 0.01f;
        public static float unscaledDeltaTime => unscaledDelta;
        public static float timeScale
        {
            get => scale;
            set => scale = value < 0 ? 0 : value;
        }
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float frameTime)
        {
            frameCount++;
            unscaledDelta = frameTime;
            delta = frameTime * scale;
            unscaledClock += frameTime;
            clock += delta;
        }

        internal static void ResetClock()
        {
            clock = fixedClock = unscaledClock = 0;
            delta = unscaledDelta = 0;
            scale = 1f;
            fixedDeltaTime = 0.01f;
            frameCount = 0;
            inFixedStep = false;
        }
    }

    // Kept in memory; file <persistentDataPath>/prefs.txt, one entry a line: "i|f|s <key>\t<value>",
    // key and value with \\ \t \n \r escaped; floats in invariant "R" form.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static string file;

        static void EnsureLoaded()
        {
            if (file == null) Load(Path.Combine(Application.persistentDataPath, "prefs.txt"));
        }

        internal static void Load(string path)
        {
            file = path;
            values.Clear();
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                int tab = line.IndexOf('\t');
                if (line.Length < 3 || line[1] != ' ' || tab < 0) continue;
                string key = Unescape(line.Substring(2, tab - 2));
                string text = Unescape(line.Substring(tab + 1));
                switch (line[0])
                {
                    case 'i':
                        if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) values[key] = i;
                        break;
                    case 'f':
                        if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) values[key] = f;
                        break;
                    case 's':
                        values[key] = text;
                        break;
                }
            }
        }

        public static void Save()
        {
            EnsureLoaded();
            var sb = new StringBuilder();
            foreach (var pair in values)
            {
                switch (pair.Value)
                {
                    case int i: sb.Append("i ").Append(Escape(pair.Key)).Append('\t').Append(i.ToString(CultureInfo.InvariantCulture)); break;
                    case float f: sb.Append("f ").Append(Escape(pair.Key)).Append('\t').Append(f.ToString("R", CultureInfo.InvariantCulture)); break;
                    default: sb.Append("s ").Append(Escape(pair.Key)).Append('\t').Append(Escape((string)pair.Value)); break;
                }
                sb.Append('\n');
            }
            string dir = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            string temp = file + ".tmp";
            File.WriteAllText(temp, sb.ToString(), new UTF8Encoding(false));
            File.Move(temp, file, true);
        }

        static string Escape(string s) =>
            s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        static string Unescape(string s)
        {
            if (s.IndexOf('\\') < 0) return s;
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c != '\\' || i + 1 >= s.Length) { sb.Append(c); continue; }
                char n = s[++i];
                sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
            }
            return sb.ToString();
        }

        // As in Unity, a key holds one type; reading it as another type gives the default.
        public static int GetInt(string key, int defaultValue = 0)
        {
            EnsureLoaded();
            return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        }
        public static float GetFloat(string key, float defaultValue = 0f)
        {
            EnsureLoaded();
            return values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        }
        public static string GetString(string key, string defaultValue = "")
        {
            EnsureLoaded();
            return values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        }
        public static void SetInt(string key, int value) { EnsureLoaded(); values[key] = value; }
        public static void SetFloat(string key, float value) { EnsureLoaded(); values[key] = value; }
        public static void SetString(string key, string value) { EnsureLoaded(); values[key] = value ?? ""; }
    }

    public static class Application
    {
        static string persistent;
        public static int targetFrameRate { get; set; } = -1;
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string persistentDataPath
        {
            get => persistent ?? Path.Combine(AppContext.BaseDirectory, "PersistentData");
            internal set => persistent = value;
        }

        /// <summary>
        /// This only logs the address. Unity opens it with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) => Engine.Log.Add("url " + url);

        public static void Quit()
        {
            Engine.Log.Add("quit");
            Engine.QuitRequested = true;
            PlayerPrefs.Save();
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
    }

    public static class Screen
    {
        /// <summary>
        /// This is a fixed list of three modes. Unity reports the modes the display supports.
        /// </summary>
        static readonly Resolution[] modes =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        static int refresh = 60;

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static Resolution[] resolutions => (Resolution[])modes.Clone();
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = refresh };

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            // The change takes effect at once here, so width and height give the new size right
            // away. Unity applies the switch only when the current frame ends.
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
            if (preferredRefreshRate > 0) refresh = preferredRefreshRate;
        }

        internal static void ResetDefaults()
        {
            width = 1920;
            height = 1080;
            fullScreen = true;
            refresh = 60;
        }
    }

    public static class QualitySettings
    {
        static int level = 2;
        /// <summary>
        /// These are four fixed names. Unity returns the levels set up in the project's quality
        /// settings.
        /// </summary>
        public static string[] names => new[] { "Low", "Medium", "High", "Ultra" };
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
        /// <summary>
        /// The second argument is ignored.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = Mathf.Clamp(index, 0, 3);
        internal static void ResetDefaults() => level = 2;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    // Silent unless STANDIN_DEBUG=1 is in the environment; then to stderr (stdout is the host's).
    public static class Debug
    {
        static readonly bool On = Environment.GetEnvironmentVariable("STANDIN_DEBUG") == "1";
        public static void Log(object message) { if (On) Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { if (On) Console.Error.WriteLine("warning: " + message); }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        // Resources/<path>.* beside the program; only sounds are loaded (as AudioClip), else null.
        public static T Load<T>(string path) where T : Object
        {
            if (!typeof(T).IsAssignableFrom(typeof(AudioClip))) return null;
            if (!cache.TryGetValue(path, out Object found))
            {
                string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
                string dir = Path.GetDirectoryName(full), stem = Path.GetFileName(full);
                if (Directory.Exists(dir))
                    foreach (string candidate in Directory.GetFiles(dir, stem + ".*"))
                    {
                        if (candidate.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                        found = AudioClip.FromFile(candidate);
                        break;
                    }
                cache[path] = found;
            }
            return found as T;
        }

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            string key = "builtin:" + path;
            if (!cache.TryGetValue(key, out Object found))
            {
                // Only fonts are made, each named after the path's file stem. Any other type gives
                // null, where Unity returns its built-in asset.
                if (typeof(T) == typeof(Font)) found = new Font(Path.GetFileNameWithoutExtension(path));
                cache[key] = found;
            }
            return found as T;
        }

        internal static void ClearCache() => cache.Clear();
    }

    // Editor drawing only: never called in play, kept so OnDrawGizmos compiles.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
