// A plain stand-in of the Unity engine, written for this project (not Unity's code).
// The host-facing class Engine (start, scenes, prefabs, frames, input, log) with the world it runs,
// plus Input/KeyCode and SceneManager/Scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal const int PrefabOwner = -1, KeptOwner = -2;

        sealed class SceneEntry
        {
            internal string name;
            internal Action build;
        }

        // World. Lists are in creation order; destroyed entries are dropped at the end of a frame.
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        internal static readonly List<Camera> cameras = new List<Camera>();
        internal static readonly List<Video.VideoPlayer> videos = new List<Video.VideoPlayer>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> pendingDestroys = new List<Object>();
        static readonly List<SceneEntry> sceneList = new List<SceneEntry>();
        static bool needCompact;
        internal static int suspend; // > 0: new scripts wait for their Awake (scene build, Instantiate)
        internal static int activeHandle = 1, activeIndex = -1;
        static int lastHandle = 1;
        static int pendingLoad = -1;

        // Input state.
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static readonly List<string> Log = new List<string>();
        public static bool QuitRequested { get; internal set; }
        public static float FrameTime { get; } = 0.02f;

        public static void Reset(string persistentDataPath)
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects.Clear();
            scripts.Clear();
            cameras.Clear();
            videos.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            sceneList.Clear();
            PhysicsWorld.Clear();
            needCompact = false;
            suspend = 0;
            activeHandle = ++lastHandle;
            activeIndex = -1;
            pendingLoad = -1;
            Time.ResetClock();
            held.Clear();
            down.Clear();
            up.Clear();
            axes.Clear();
            Log.Clear();
            errors.Clear();
            QuitRequested = false;
            Screen.ResetDefaults();
            QualitySettings.ResetDefaults();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Application.targetFrameRate = -1;
            Application.persistentDataPath = persistentDataPath;
            SceneManager.ClearHandlers();
            EventSystems.EventSystem.current = null;
            Resources.ClearCache();
            PlayerPrefs.Load(Path.Combine(persistentDataPath, "prefs.txt"));
        }

        public static void RegisterScene(string name, Action build) =>
            sceneList.Add(new SceneEntry { name = name, build = build });

        public static void Start(Assembly scripts, int firstScene = 0)
        {
            var early = new List<MethodInfo>();
            var before = new List<MethodInfo>();
            foreach (Type type in scripts.GetTypes())
            {
                foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attribute = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (attribute == null || m.GetParameters().Length != 0) continue;
                    switch (attribute.loadType)
                    {
                        case RuntimeInitializeLoadType.BeforeSceneLoad: before.Add(m); break;
                        default: early.Add(m); break;
                    }
                }
            }
            // Methods marked AfterSceneLoad run here, before the BeforeSceneLoad ones and before
            // the first scene is built. Unity runs AfterSceneLoad methods after the first scene
            // has loaded and its Awake calls are done.
            foreach (MethodInfo m in early) RunInit(m);
            foreach (MethodInfo m in before) RunInit(m);
            LoadNow(firstScene);
            ThrowErrors();
        }

        static void RunInit(MethodInfo m)
        {
            try { m.Invoke(null, null); }
            catch (TargetInvocationException e) { Report(m.DeclaringType.Name + "." + m.Name, e.InnerException); }
        }

        public static GameObject CreatePrefab(string name)
        {
            var go = new GameObject(name);
            SetOwner(go, PrefabOwner);
            return go;
        }

        public static void SetKey(KeyCode key, bool isHeld)
        {
            if (isHeld)
            {
                if (held.Add(key)) down.Add(key);
            }
            else if (held.Remove(key)) up.Add(key);
        }

        public static void SetAxis(string name, float value) => axes[name] = value;

        public static IEnumerable<GameObject> SceneObjects()
        {
            var result = new List<GameObject>();
            foreach (GameObject go in objects)
                if (!go.destroyed && go.owner != PrefabOwner) result.Add(go);
            return result;
        }

        // Unity's isPlaying is false for a paused source as for a stopped one; the host tells them apart.
        public static bool IsPaused(AudioSource source) => source.paused;

        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1e-4));
            Exception first = null;
            int failed = 0;
            for (int i = 0; i < frames; i++)
            {
                try { Frame(); }
                catch (Exception e)
                {
                    first ??= e;
                    failed++;
                }
            }
            if (failed > 1) Console.Error.WriteLine(failed + " frames had script exceptions; the first is thrown");
            if (first != null) ExceptionDispatchInfo.Capture(first).Throw();
        }

        public static void Frame()
        {
            Time.BeginFrame(FrameTime);
            RunStarts();
            float step = Time.fixedDeltaTime;
            while (step > 0 && Time.fixedClock + step <= Time.clock + 1e-7)
            {
                Time.fixedClock += step;
                Time.inFixedStep = true;
                try
                {
                    Dispatch(MsgKind.FixedUpdate);
                    PhysicsWorld.Step(step);
                }
                finally { Time.inFixedStep = false; }
            }
            Dispatch(MsgKind.Update);
            ResumeCoroutines(false);
            Video.VideoPlayer.Tick();
            Dispatch(MsgKind.LateUpdate);
            ResumeCoroutines(true);
            // Destroys asked for while destroying wait for the next frame.
            Object[] destroys = pendingDestroys.ToArray();
            pendingDestroys.Clear();
            foreach (Object target in destroys)
                DestroyNow(target);
            if (pendingLoad >= 0)
            {
                int index = pendingLoad;
                pendingLoad = -1;
                LoadNow(index);
            }
            Compact();
            down.Clear();
            up.Clear();
            ThrowErrors();
        }

        // ---- scenes ----

        internal static Scene ActiveScene() =>
            new Scene(activeIndex, activeIndex >= 0 && activeIndex < sceneList.Count ? sceneList[activeIndex].name : "");

        internal static int SceneIndex(string name)
        {
            for (int i = 0; i < sceneList.Count; i++)
                if (sceneList[i].name == name || Path.GetFileNameWithoutExtension(name) == sceneList[i].name) return i;
            return -1;
        }

        internal static void RequestLoad(int index)
        {
            if (index < 0 || index >= sceneList.Count)
            {
                Debug.LogWarning("Scene " + index + " couldn't be loaded: it is not registered");
                return;
            }
            pendingLoad = index;
        }

        static void LoadNow(int index)
        {
            if (index < 0 || index >= sceneList.Count)
                throw new ArgumentOutOfRangeException(nameof(index), "no scene registered at build index " + index);
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.owner != PrefabOwner && go.owner != KeptOwner && go.transform.parentField == null)
                    DestroyNow(go);
            pendingDestroys.RemoveAll(p => p.destroyed);
            Compact();
            activeIndex = index;
            activeHandle = ++lastHandle;
            suspend++;
            try { sceneList[index].build?.Invoke(); }
            finally { suspend--; }
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.owner == activeHandle) RefreshObject(go);
            SceneManager.Raise(ActiveScene());
            Log.Add("scene " + sceneList[index].name);
            Compact();
        }

        // ---- objects ----

        internal static void RegisterObject(GameObject go)
        {
            go.owner = activeHandle;
            objects.Add(go);
        }

        internal static void SetOwner(GameObject go, int owner)
        {
            bool toOrFromPrefab = (go.owner == PrefabOwner) != (owner == PrefabOwner);
            SetOwnerTree(go.transform, owner);
            if (toOrFromPrefab)
            {
                PhysicsWorld.dirty = true;
                RefreshTree(go);
            }
        }

        static void SetOwnerTree(Transform t, int owner)
        {
            t.go.owner = owner;
            foreach (Transform child in t.children) SetOwnerTree(child, owner);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour m)
            {
                m.messages = GetMessages(m.GetType());
                scripts.Add(m);
            }
            if (c is Collider || c is Rigidbody) PhysicsWorld.Register(c);
            if (c is Camera cam) cameras.Add(cam);
            if (c is Video.VideoPlayer v) videos.Add(v);
            if (c is Behaviour b) RefreshBehaviour(b);
        }

        internal static void RefreshTree(GameObject go)
        {
            RefreshObject(go);
            Transform t = go.transform;
            if (t.children.Count == 0) return;
            foreach (Transform child in t.children.ToArray())
                if (!child.destroyed && child.parentField == t) RefreshTree(child.go);
        }

        internal static void RefreshObject(GameObject go)
        {
            List<Component> list = go.components;
            if (list.Count == 1) return;
            foreach (Component c in list.ToArray())
                if (c is Behaviour b) RefreshBehaviour(b);
        }

        // Brings one Behaviour's Awake/OnEnable/OnDisable up to date with its object's state.
        internal static void RefreshBehaviour(Behaviour b)
        {
            if (b.destroyed) return;
            if (!b.awakened)
            {
                if (suspend > 0 || !IsActive(b)) return;
                b.awakened = true;
                if (b is MonoBehaviour m) Call(m, MsgKind.Awake, null);
                if (b.destroyed) return;
            }
            bool on = b.enabledField && IsActive(b);
            if (on == b.onState) return;
            b.onState = on;
            if (on)
            {
                b.EngineEnable();
                if (b is MonoBehaviour m) Call(m, MsgKind.OnEnable, null);
            }
            else
            {
                b.EngineDisable();
                if (b is MonoBehaviour m)
                {
                    Call(m, MsgKind.OnDisable, null);
                    // Deactivation and destruction stop coroutines; disabling the script does not.
                    if (m.dying || m.go.dying || !m.go.activeInHierarchy) StopCoroutines(m);
                }
            }
        }

        static bool IsActive(Behaviour b) =>
            !b.dying && !b.go.dying && b.go.owner != PrefabOwner && b.go.activeInHierarchy;

        internal static void ScheduleDestroy(Object obj) => pendingDestroys.Add(obj);

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    SetDying(go.transform);
                    RefreshTree(go);
                    Transform t = go.transform;
                    t.parentField?.children.Remove(t);
                    t.parentField = null;
                    FinishDestroy(t);
                    break;
                case Transform _:
                    Debug.LogWarning("Destroying a Transform is not allowed; destroy its GameObject");
                    return;
                case Component c:
                    c.dying = true;
                    if (c is Behaviour b) RefreshBehaviour(b);
                    c.go.components.Remove(c);
                    Retire(c);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
            PhysicsWorld.dirty = true;
            needCompact = true;
        }

        static void SetDying(Transform t)
        {
            t.go.dying = true;
            foreach (Transform child in t.children) SetDying(child);
        }

        static void FinishDestroy(Transform t)
        {
            t.go.destroyed = true;
            foreach (Component c in t.go.components) Retire(c);
            foreach (Transform child in t.children) FinishDestroy(child);
        }

        static void Retire(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour m) StopCoroutines(m);
            if (c is AudioSource a) a.StopSilently();
        }

        static void Compact()
        {
            if (!needCompact) return;
            needCompact = false;
            objects.RemoveAll(o => o.destroyed);
            scripts.RemoveAll(s => s.destroyed);
            cameras.RemoveAll(c => c.destroyed);
            videos.RemoveAll(v => v.destroyed);
            coroutines.RemoveAll(c => c.done);
            PhysicsWorld.Compact();
        }

        internal static List<T> FindAll<T>(bool includeInactive, bool firstOnly) where T : Object
        {
            var result = new List<T>();
            foreach (GameObject go in objects)
            {
                if (go.destroyed || go.owner == PrefabOwner) continue;
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T g) result.Add(g);
                foreach (Component c in go.components)
                    if (c is T t) result.Add(t);
                if (firstOnly && result.Count > 0) break;
            }
            return result;
        }

        internal static GameObject FindByName(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            foreach (GameObject go in objects)
                if (!go.destroyed && go.owner != PrefabOwner && go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent)
        {
            if (original is null || original.destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) throw new NotSupportedException("Instantiate copies GameObjects and Components only");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            suspend++;
            try
            {
                var added = new List<Component>();
                copy = CopyTree(source, map, added);
                copy.name = source.name + "(Clone)";
                foreach (var pair in map)
                    if (pair.Key is Component c && !(c is Transform))
                    {
                        CopyFields(c, (Component)pair.Value, map);
                        ((Component)pair.Value).OnCloned();
                    }
                foreach (Component c in added) ComponentAdded(c);
                Transform t = copy.transform;
                if (parent != null) t.SetParent(parent, false); // keeps the original's local values
                else
                {
                    t.localPosition = source.transform.position;
                    t.localRotation = source.transform.rotation;
                }
            }
            finally { suspend--; }
            RefreshTree(copy);
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, List<Component> added)
        {
            var go = new GameObject(source.name);
            go.tag = source.tag;
            go.activeSelfField = source.activeSelfField;
            Transform st = source.transform;
            if (st is RectTransform sr)
            {
                var r = go.AddComponent<RectTransform>();
                r.anchorMin = sr.anchorMin;
                r.anchorMax = sr.anchorMax;
                r.pivot = sr.pivot;
                r.offsetMin = sr.offsetMin;
                r.offsetMax = sr.offsetMax;
            }
            Transform tt = go.transform;
            tt.lpos = st.lpos;
            tt.lrot = st.lrot;
            map[source] = go;
            map[st] = tt;
            for (int i = 1; i < source.components.Count; i++)
            {
                Component sc = source.components[i];
                var c = (Component)Activator.CreateInstance(sc.GetType(), true);
                c.go = go;
                go.components.Add(c);
                map[sc] = c;
                added.Add(c);
            }
            foreach (Transform child in st.children)
            {
                GameObject cc = CopyTree(child.go, map, added);
                cc.transform.parentField = tt;
                tt.children.Add(cc.transform);
            }
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            // Copies every instance field, private or public, serialized or not. Unity's
            // Instantiate copies only serialized fields, so a private field without SerializeField
            // keeps its initial value in a Unity copy but gets the source's value here.
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(to, MapValue(f.GetValue(from), map));
            if (from is Behaviour b) ((Behaviour)to).enabledField = b.enabledField;
        }

        // References into the copied tree go to the copies; arrays and lists are copied; the rest is shared.
        static object MapValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object m) ? m : o;
                case Array a:
                    if (a.Rank != 1 || a.GetType().GetElementType().IsValueType) return a.Clone();
                    var copy = (Array)a.Clone();
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(MapValue(copy.GetValue(i), map), i);
                    return copy;
                case Events.UnityEventBase e: return e.Copy();
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) newList.Add(MapValue(item, map));
                    return newList;
                // Any other reference, such as a plain serializable class or a dictionary, is
                // shared by source and copy here. Unity's Instantiate gives the copy its own
                // instance of a serializable class field.
                default: return value;
            }
        }

        // ---- messages ----

        internal enum MsgKind
        {
            Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable,
            OnTriggerEnter, OnTriggerStay, OnTriggerExit, OnCollisionEnter, Count
        }

        internal sealed class Messages
        {
            internal readonly MethodInfo[] methods = new MethodInfo[(int)MsgKind.Count];
            internal readonly bool[] withArgument = new bool[(int)MsgKind.Count];
        }

        static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static Messages GetMessages(Type type)
        {
            if (messageCache.TryGetValue(type, out Messages found)) return found;
            var result = new Messages();
            for (int k = 0; k < (int)MsgKind.Count; k++)
            {
                var kind = (MsgKind)k;
                Type argument = kind == MsgKind.OnCollisionEnter ? typeof(Collision)
                    : kind >= MsgKind.OnTriggerEnter ? typeof(Collider) : null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo m = argument == null ? null : t.GetMethod(kind.ToString(), AnyInstance, null, new[] { argument }, null);
                    bool withArgument = m != null;
                    if (m == null) m = t.GetMethod(kind.ToString(), AnyInstance, null, Type.EmptyTypes, null);
                    if (m == null) continue;
                    result.methods[k] = m;
                    result.withArgument[k] = withArgument;
                    break;
                }
            }
            messageCache[type] = result;
            return result;
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(AnyInstance))
                    if (m.Name == name && m.GetParameters().Length <= 1) return m;
            return null;
        }

        internal static void Call(MonoBehaviour s, MsgKind kind, object argument)
        {
            MethodInfo m = s.messages.methods[(int)kind];
            if (m == null) return;
            try
            {
                m.Invoke(s, s.messages.withArgument[(int)kind] ? new[] { argument } : null);
            }
            catch (TargetInvocationException e)
            {
                Report(s.GetType().Name + "." + m.Name, e.InnerException);
            }
        }

        // A script's exception does not stop the frame (Unity logs it and goes on). The first one
        // is thrown to the host when the frame (or Start) is over; later ones go to stderr.
        static readonly List<Exception> errors = new List<Exception>();

        internal static void Report(string where, Exception e)
        {
            if (errors.Count > 0) Console.Error.WriteLine("Also an exception in " + where + ": " + e.GetType().Name + ": " + e.Message);
            errors.Add(e);
        }

        static void ThrowErrors()
        {
            if (errors.Count == 0) return;
            Exception first = errors[0];
            errors.Clear();
            ExceptionDispatchInfo.Capture(first).Throw();
        }

        static void RunStarts()
        {
            for (int i = 0; i < scripts.Count; i++)
            {
                MonoBehaviour s = scripts[i];
                if (s.started || !s.onState || s.destroyed) continue;
                s.started = true;
                Call(s, MsgKind.Start, null);
            }
        }

        static void Dispatch(MsgKind kind)
        {
            int n = scripts.Count;
            for (int i = 0; i < n; i++)
            {
                MonoBehaviour s = scripts[i];
                if (s.started && s.onState && !s.destroyed && s.messages.methods[(int)kind] != null)
                    Call(s, kind, null);
            }
        }

        // Sends a physics message to every running script on the object.
        internal static void Send(GameObject go, MsgKind kind, object argument)
        {
            if (go.destroyed) return;
            List<Component> list = go.components;
            for (int i = 0; i < list.Count; i++)
                if (list[i] is MonoBehaviour s && s.onState && !s.destroyed && s.messages.methods[(int)kind] != null)
                    Call(s, kind, argument);
        }

        // ---- coroutines ----

        internal const int WaitFrame = 0, WaitSeconds = 1, WaitEndOfFrame = 2;

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (owner.destroyed || owner.go.owner == PrefabOwner || !owner.go.activeInHierarchy)
            {
                Debug.LogWarning("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e)
            {
                co.done = true;
                Report(co.owner.GetType().Name + " coroutine", e);
                return;
            }
            if (!more)
            {
                co.done = true;
                return;
            }
            co.yieldFrame = Time.frameCount;
            switch (co.routine.Current)
            {
                case WaitForSeconds w:
                    co.wait = WaitSeconds;
                    co.resumeTime = Time.clock + w.seconds;
                    break;
                case WaitForEndOfFrame _:
                    co.wait = WaitEndOfFrame;
                    break;
                default:
                    co.wait = WaitFrame;
                    break;
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            int n = coroutines.Count;
            for (int i = 0; i < n; i++)
            {
                Coroutine c = coroutines[i];
                if (c.done) continue;
                bool ready;
                if (endOfFrame) ready = c.wait == WaitEndOfFrame;
                else if (c.wait == WaitFrame) ready = Time.frameCount > c.yieldFrame;
                else ready = c.wait == WaitSeconds && Time.frameCount > c.yieldFrame && Time.clock + 1e-6 >= c.resumeTime;
                if (ready) Step(c);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines)
                if (ReferenceEquals(c.owner, owner) && !c.done)
                {
                    c.done = true;
                    needCompact = true;
                }
        }

        // ---- input ----

        internal static bool KeyHeld(KeyCode key) => held.Contains(key);
        internal static bool KeyDown(KeyCode key) => down.Contains(key);
        internal static bool KeyUp(KeyCode key) => up.Contains(key);
        internal static float Axis(string name) => axes.TryGetValue(name, out float v) ? v : 0f;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => Engine.KeyHeld(key);
        public static bool GetKeyDown(KeyCode key) => Engine.KeyDown(key);
        public static bool GetKeyUp(KeyCode key) => Engine.KeyUp(key);
        public static bool GetKeyDown(string name) => Engine.KeyDown(KeyFromName(name));
        /// <summary>
        /// An axis that was never set gives 0 here; Unity throws an ArgumentException for an axis
        /// that is not set up in the Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) => Engine.Axis(axisName);

        // Unity's key names of the letters: "a" to "z".
        static KeyCode KeyFromName(string name)
        {
            string n = name ?? "";
            // Only the single letters a to z are known here. Unity's key names also cover digits,
            // "space", the arrows, modifiers and more, and all of these throw here.
            if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z') return KeyCode.A + (n[0] - 'a');
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(int buildIndex, string name)
        {
            this.buildIndex = buildIndex;
            this.name = name;
        }
        public int buildIndex { get; }
        public string name { get; }
    }

    public static class SceneManager
    {
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => Engine.ActiveScene();

        // Both take effect at the end of the frame.
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestLoad(sceneBuildIndex);
        public static void LoadScene(string sceneName)
        {
            int index = Engine.SceneIndex(sceneName);
            if (index < 0) Debug.LogWarning("Scene '" + sceneName + "' couldn't be loaded: it is not registered");
            else Engine.RequestLoad(index);
        }

        internal static void Raise(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        internal static void ClearHandlers() => sceneLoaded = null;
    }
}
