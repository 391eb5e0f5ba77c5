// A plain stand-in of the Unity engine, written for this project (not Unity's code).
// Objects: Object, GameObject, Component, Transform, RectTransform, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        internal readonly int id = ++lastId;
        internal bool destroyed;
        internal bool dying; // being destroyed right now: counts as inactive
        string objectName = "";

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) => objectName = value;

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = x is null || x.destroyed, yNull = y is null || y.destroyed;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            Engine.ScheduleDestroy(obj);
        }

        // Only root objects (or components on root objects) are kept, as in Unity.
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects: " + go.name);
                return;
            }
            Engine.SetOwner(go, Engine.KeptOwner);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            (T)Engine.Clone(original, parent);

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            List<T> all = Engine.FindAll<T>(includeInactive, true);
            return all.Count > 0 ? all[0] : null;
        }
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            Engine.FindAll<T>(includeInactive, false).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal int owner;
        string tagField = "Untagged";

        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var t = new Transform();
            t.go = this;
            this.components.Add(t);
            Engine.RegisterObject(this);
            if (components != null)
                foreach (Type type in components)
                    AddComponent(type);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is taken as a tag and null becomes Untagged; Unity throws when the tag is not
        /// defined in its tag list.
        /// </summary>
        public string tag { get => tagField; set => tagField = value ?? "Untagged"; }
        /// <summary>
        /// A plain string comparison: an undefined tag simply gives false here, while Unity logs an
        /// error for it.
        /// </summary>
        public bool CompareTag(string tag) => tagField == tag;
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parentField)
                    if (!t.go.activeSelfField) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (destroyed || activeSelfField == value) return;
            activeSelfField = value;
            PhysicsWorld.dirty = true;
            Engine.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (destroyed) throw new InvalidOperationException("AddComponent on a destroyed GameObject");
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform))
                    ReplaceTransform(new RectTransform());
                return transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        // Puts a RectTransform in place of the plain Transform, keeping pose, parent and children.
        void ReplaceTransform(Transform next)
        {
            Transform old = transform;
            next.go = this;
            next.lpos = old.lpos;
            next.lrot = old.lrot;
            next.parentField = old.parentField;
            if (old.parentField != null)
                old.parentField.children[old.parentField.children.IndexOf(old)] = next;
            next.children.AddRange(old.children);
            foreach (Transform child in next.children)
            {
                child.parentField = next;
                child.MarkDirty();
            }
            components[0] = next;
            old.destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t) return t;
            return default;
        }
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        // Active objects of the loaded scenes only.
        public static GameObject Find(string name) => Engine.FindByName(name);
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        internal override string GetName() => go != null ? go.name : base.GetName();
        internal override void SetName(string value) { if (go != null) go.name = value; else base.SetName(value); }
        public string tag { get => go.tag; set => go.tag = value; }
        public T GetComponent<T>() => go.GetComponent<T>();

        // Engine hooks: after Instantiate copied the fields; when the component turns on/off.
        internal virtual void OnCloned() { }
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;
        internal bool awakened;  // Awake was called (or, for engine types, would have been)
        internal bool onState;   // OnEnable was the last of OnEnable/OnDisable
        internal bool started;

        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                Engine.RefreshBehaviour(this);
            }
        }

        internal virtual void EngineEnable() { }
        internal virtual void EngineDisable() { }
    }

    public class MonoBehaviour : Behaviour
    {
        internal Engine.Messages messages;

        public Coroutine StartCoroutine(string methodName)
        {
            var method = Engine.FindMethod(GetType(), methodName);
            if (method == null)
            {
                Debug.LogWarning("Coroutine '" + methodName + "' couldn't be started");
                return null;
            }
            return Engine.StartCoroutine(this, method.Invoke(this, null) as IEnumerator);
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int wait;           // Engine.WaitFrame / WaitSeconds / WaitEndOfFrame
        internal int yieldFrame;
        internal double resumeTime;
        internal bool done;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class Transform : Component
    {
        internal Vector3 lpos;
        internal Quaternion lrot = Quaternion.identity;
        internal Transform parentField;
        internal readonly List<Transform> children = new List<Transform>();
        // World pose cache: valid while !dirty. version grows each time the world pose may change.
        internal bool dirty = true;
        internal int version;
        Vector3 wpos;
        Quaternion wrot = Quaternion.identity;

        internal Transform() { }

        internal void MarkDirty()
        {
            if (dirty) return;
            dirty = true;
            version++;
            for (int i = 0; i < children.Count; i++) children[i].MarkDirty();
        }

        void Clean()
        {
            if (!dirty) return;
            if (parentField == null)
            {
                wpos = lpos;
                wrot = lrot;
            }
            else
            {
                parentField.Clean();
                // Only position and rotation are combined, since there is no scale here; Unity's
                // world pose also applies the parents' scale.
                wrot = parentField.wrot * lrot;
                wpos = parentField.wrot * lpos + parentField.wpos;
            }
            dirty = false;
        }

        public Vector3 localPosition { get => lpos; set { lpos = value; MarkDirty(); } }
        public Quaternion localRotation { get => lrot; set { lrot = value.normalized; MarkDirty(); } }
        public Vector3 localEulerAngles { get => lrot.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get { Clean(); return wpos; }
            set
            {
                if (parentField == null) localPosition = value;
                else localPosition = Quaternion.Inverse(parentField.rotation) * (value - parentField.position);
            }
        }
        public Quaternion rotation
        {
            get { Clean(); return wrot; }
            set
            {
                if (parentField == null) localRotation = value;
                else localRotation = Quaternion.Inverse(parentField.rotation) * value;
            }
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        public Transform parent { get => parentField; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count)
                throw new IndexOutOfRangeException("Transform child out of bounds");
            return children[index];
        }

        // A child by name.
        public Transform Find(string n)
        {
            // Only a direct child with exactly this name matches; Unity's Transform.Find also
            // takes a path such as a/b to reach deeper children.
            foreach (Transform c in children)
                if (c.go.name == n) return c;
            return null;
        }

        internal bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.parentField)
                if (t == other) return true;
            return false;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p is object && p.destroyed) p = null;
            if (ReferenceEquals(p, parentField)) return;
            if (p != null && p.IsChildOf(this))
            {
                Debug.LogWarning("SetParent: a transform cannot become a child of its own child");
                return;
            }
            Vector3 wp = position;
            Quaternion wr = rotation;
            parentField?.children.Remove(this);
            parentField = p;
            p?.children.Add(this);
            MarkDirtyForce();
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
            }
            if (p != null && p.go.owner != go.owner) Engine.SetOwner(go, p.go.owner);
            PhysicsWorld.dirty = true;
            Engine.RefreshTree(go);
        }

        void MarkDirtyForce()
        {
            if (dirty)
            {
                version++;
                for (int i = 0; i < children.Count; i++) children[i].MarkDirty();
            }
            else MarkDirty();
        }

        // Self space: rotation = rotation * Euler(x, y, z).
        public void Rotate(float xAngle, float yAngle, float zAngle) =>
            localRotation = lrot * Quaternion.Euler(xAngle, yAngle, zAngle);

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo)
        {
            if (relativeTo == Space.Self) position = position + rotation * translation;
            else position = position + translation;
        }
    }

    // UI rectangle: plain holders (no layout).
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 offsetMin, offsetMax;

        internal RectTransform() { }
    }
}
