// A plain stand-in of the Unity engine, written for this project (not Unity's code).
// Assets and devices: textures, materials, sprites, fonts, text assets, renderers, lights, cameras,
// sound (AudioClip, AudioSource) and video (VideoPlayer). Nothing is drawn or decoded: the devices
// hold their settings and tell the host (Engine.Log) what they play.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class Texture : Object
    {
        protected Texture() { }
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Width and height are ignored and the texture holds no pixels, whereas Unity creates a
        /// texture of that size.
        /// </summary>
        public Texture2D(int width, int height) { }
    }

    public sealed class Shader : Object
    {
        Shader() { }
        /// <summary>
        /// Any name gives a new shader named after it; Unity's Shader.Find returns null when no
        /// shader of that name is found.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public Material(Shader shader) { name = shader != null ? shader.name : ""; }
        public void SetTexture(string propertyName, Texture value) => textures[propertyName] = value;
        public Texture GetTexture(string propertyName) => textures.TryGetValue(propertyName, out Texture t) ? t : null;
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public sealed class Sprite : Object
    {
        Sprite() { }
        /// <summary>
        /// Rect and pivot are ignored, so the sprite only takes the texture's name; in Unity they
        /// choose the part of the texture shown and the sprite's origin.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { name = texture?.name ?? "" };
    }

    public sealed class Font : Object
    {
        public Font(string name) { this.name = name; }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text ?? ""; }
        public string text { get; }
    }

    public sealed class MeshRenderer : Component
    {
        public Material material { get; set; } // plain holder: no per-renderer copy is made
        public Material sharedMaterial => material;
    }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        // The first enabled camera on an active object of the loaded scenes, or null.
        public static Camera current => Engine.cameras.Find(Shown);

        // Every enabled camera on an active object of the loaded scenes.
        public static Camera[] allCameras => Engine.cameras.FindAll(Shown).ToArray();

        static bool Shown(Camera c) => c.onState && !c.destroyed;
    }

    public sealed class AudioClip : Object
    {
        AudioClip() { }

        // The clip is named after the file.
        internal static AudioClip FromFile(string path) => new AudioClip { name = Path.GetFileNameWithoutExtension(path) };
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;

        // Playing until stopped: the stand-in plays no sound, so a clip has no length.
        internal bool playing, paused;

        public bool isPlaying => playing && !paused;

        // A disabled or inactive source plays nothing, as in Unity.
        public void Play()
        {
            if (!onState || clip == null) return;
            playing = true;
            paused = false;
            Engine.Log.Add("sound " + clip.name);
        }
        public void Pause() { if (playing) paused = true; }
        public void UnPause() { if (playing) paused = false; }
        public void Stop() => StopSilently();
        /// <summary>
        /// volumeScale is ignored here; Unity scales the shot's volume by it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (!onState || clip == null) return;
            Engine.Log.Add("sound " + clip.name);
        }

        internal void StopSilently()
        {
            playing = false;
            paused = false;
        }

        internal override void EngineEnable()
        {
            if (playOnAwake && clip != null) Play();
        }
        internal override void EngineDisable() => StopSilently();
        internal override void OnCloned() => StopSilently();
    }
}

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }

    // Prepares an existing file on a later frame; then "plays" for StandInLength seconds of scaled time.
    public sealed class VideoPlayer : Behaviour
    {
        internal const double StandInLength = 5.0;

        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        public string url { get; set; } = "";
        public VideoSource source { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public ushort controlledAudioTrackCount { get; set; }
        public bool playOnAwake { get; set; } = true;
        public Texture texture { get; private set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }

        bool preparing, playWhenPrepared;
        double time;
        int prepareFrame;
        readonly Dictionary<ushort, AudioSource> targets = new Dictionary<ushort, AudioSource>();
        readonly HashSet<ushort> enabledTracks = new HashSet<ushort>();

        public void EnableAudioTrack(ushort trackIndex, bool enabled)
        {
            if (enabled) enabledTracks.Add(trackIndex);
            else enabledTracks.Remove(trackIndex);
        }
        /// <summary>
        /// The source is only stored and no track is routed to it, while Unity sends the video's
        /// audio there when audioOutputMode is AudioSource.
        /// </summary>
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => targets[trackIndex] = source;

        public void Prepare()
        {
            if (isPrepared || preparing || !onState) return;
            preparing = true;
            prepareFrame = Time.frameCount;
        }

        public void Play()
        {
            if (!onState) return;
            if (isPrepared) isPlaying = true;
            else
            {
                playWhenPrepared = true;
                Prepare();
            }
        }

        public void Pause()
        {
            isPlaying = false;
            playWhenPrepared = false;
        }

        public void Stop()
        {
            isPlaying = false;
            preparing = false;
            playWhenPrepared = false;
            isPrepared = false;
            time = 0;
            texture = null;
        }

        internal override void EngineEnable()
        {
            if (playOnAwake && !string.IsNullOrEmpty(url)) Play();
        }
        internal override void EngineDisable() => Stop();
        internal override void OnCloned() => Stop();

        internal static void Tick()
        {
            foreach (VideoPlayer v in Engine.videos.ToArray())
                if (v.onState && !v.destroyed) v.Advance();
        }

        void Advance()
        {
            if (preparing)
            {
                if (Time.frameCount <= prepareFrame) return;
                preparing = false;
                string path = url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : url;
                // Any existing file counts as a playable video with a fixed 1280 by 720 texture;
                // Unity decodes the file and reports an error for one it cannot read.
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    isPrepared = true;
                    time = 0;
                    texture = new Texture2D(1280, 720) { name = Path.GetFileNameWithoutExtension(path) };
                    bool play = playWhenPrepared;
                    playWhenPrepared = false;
                    if (play) isPlaying = true;
                    prepareCompleted?.Invoke(this);
                }
                else
                {
                    playWhenPrepared = false;
                    errorReceived?.Invoke(this, "Cannot read file " + url);
                }
                return;
            }
            if (!isPlaying) return;
            time += Time.deltaTime;
            if (time < StandInLength) return;
            time = StandInLength;
            isPlaying = false;
            loopPointReached?.Invoke(this);
        }
    }
}
