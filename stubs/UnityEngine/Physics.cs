// A plain stand-in of the Unity engine, written for this project (not Unity's code).
// Physics, plain: Rigidbody, BoxCollider, SphereCollider, Collision and the step the frame loop runs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public bool useGravity { get; set; } = true;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; } // held only
        public Vector3 centerOfMass { get; set; } // held only: bodies never turn by themselves
        public Vector3 worldCenterOfMass => transform.position + transform.rotation * centerOfMass;

        internal Vector3 force;  // world-space sum of this step's forces
        internal int index = -1; // place in the step's body list

        // Turned by the body's rotation at the time of the call.
        public void AddRelativeForce(Vector3 f) => force += transform.rotation * f;
        public void AddRelativeForce(float x, float y, float z) => AddRelativeForce(new Vector3(x, y, z));

        internal override void OnCloned()
        {
            force = Vector3.zero;
            index = -1;
        }
    }

    // World axis-aligned box of the collider (a BoxCollider's box is turned by the object's
    // rotation and its bounding box taken). No scale.
    public abstract class Collider : Component
    {
        bool enabledField = true;
        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                PhysicsWorld.dirty = true;
            }
        }
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => PhysicsWorld.FindBody(this);

        internal Rigidbody body;               // cached for the step
        internal Vector3 min, max;             // cached bounds
        internal int boundsVersion = -1, boundsSettings = -1;
        internal Transform boundsTransform;
        internal int settings;                 // grows when center/size/radius change

        internal bool Live => !destroyed && enabledField && !go.dying && go.owner != Engine.PrefabOwner && go.activeInHierarchy;

        internal void UpdateBounds()
        {
            Transform t = transform;
            if (boundsTransform == t && !t.dirty && boundsVersion == t.version && boundsSettings == settings) return;
            Compute(t.position, t.rotation);
            boundsTransform = t;
            boundsVersion = t.version;
            boundsSettings = settings;
        }

        internal abstract void Compute(Vector3 position, Quaternion rotation);

        internal override void OnCloned()
        {
            boundsTransform = null;
            body = null;
        }
    }

    public sealed class BoxCollider : Collider
    {
        Vector3 centerField, sizeField = Vector3.one;
        public Vector3 center { get => centerField; set { centerField = value; settings++; } }
        public Vector3 size { get => sizeField; set { sizeField = value; settings++; } }

        internal override void Compute(Vector3 p, Quaternion q)
        {
            Vector3 c = p + q * centerField;
            Vector3 h = sizeField * 0.5f;
            // Rows of the rotation matrix, absolute values: extents of the turned box.
            float x = q.x, y = q.y, z = q.z, w = q.w;
            float r00 = 1 - 2 * (y * y + z * z), r01 = 2 * (x * y - w * z), r02 = 2 * (x * z + w * y);
            float r10 = 2 * (x * y + w * z), r11 = 1 - 2 * (x * x + z * z), r12 = 2 * (y * z - w * x);
            float r20 = 2 * (x * z - w * y), r21 = 2 * (y * z + w * x), r22 = 1 - 2 * (x * x + y * y);
            var e = new Vector3(
                Math.Abs(r00) * h.x + Math.Abs(r01) * h.y + Math.Abs(r02) * h.z,
                Math.Abs(r10) * h.x + Math.Abs(r11) * h.y + Math.Abs(r12) * h.z,
                Math.Abs(r20) * h.x + Math.Abs(r21) * h.y + Math.Abs(r22) * h.z);
            min = c - e;
            max = c + e;
        }
    }

    public sealed class SphereCollider : Collider
    {
        Vector3 centerField;
        float radiusField = 0.5f;
        public Vector3 center { get => centerField; set { centerField = value; settings++; } }
        public float radius { get => radiusField; set { radiusField = value; settings++; } }

        /// <summary>
        /// The sphere takes part in contacts only through this box. Overlap and push-out therefore
        /// treat it as a cube with sides twice the radius, unlike Unity, which tests the true
        /// sphere.
        /// </summary>
        internal override void Compute(Vector3 p, Quaternion q)
        {
            Vector3 c = p + q * centerField;
            var e = new Vector3(radiusField, radiusField, radiusField);
            min = c - e;
            max = c + e;
        }
    }

    public class Collision
    {
        internal Collision(Collider other, Vector3 relativeVelocity)
        {
            collider = other;
            rigidbody = other.body;
            this.relativeVelocity = relativeVelocity;
        }
        readonly Rigidbody rigidbody;
        public Collider collider { get; }
        public Vector3 relativeVelocity { get; }
        // The other's rigidbody object when it has one, else the other collider's object.
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
    }

    internal static class PhysicsWorld
    {
        /// <summary>
        /// This value is fixed here, and it always pulls along world y. Unity's Physics.gravity can
        /// be changed at run time.
        /// </summary>
        internal const float Gravity = -9.81f;
        // A pair that touched keeps touching while its boxes are apart by less than this (m), so a
        // body resting on the ground stays in one contact.
        internal const float ContactTolerance = 0.005f;

        sealed class Pair
        {
            internal Collider a, b;
            internal bool trigger;
            internal int lastStep;
        }

        /// <summary>
        /// Only solid contacts that begin are reported. Unity also sends OnCollisionStay and
        /// OnCollisionExit, but here a touching solid pair gets no further message after its enter.
        /// </summary>
        enum EventKind { TriggerEnter, TriggerStay, TriggerExit, CollisionEnter }

        struct Event
        {
            internal EventKind kind;
            internal Collider a, b;
            internal Vector3 relativeVelocity;
        }

        internal static bool dirty = true;
        static readonly List<Collider> colliders = new List<Collider>();
        static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static readonly List<Collider> live = new List<Collider>();
        static readonly List<Rigidbody> liveBodies = new List<Rigidbody>();
        static readonly List<List<Collider>> bodyColliders = new List<List<Collider>>();
        static readonly Dictionary<long, Pair> pairs = new Dictionary<long, Pair>();
        static readonly List<Event> events = new List<Event>();
        static readonly List<long> stale = new List<long>();
        static int stepNumber;

        internal static void Register(Component c)
        {
            if (c is Collider collider) colliders.Add(collider);
            else if (c is Rigidbody rb) bodies.Add(rb);
            dirty = true;
        }

        internal static void Compact()
        {
            colliders.RemoveAll(c => c.destroyed);
            bodies.RemoveAll(b => b.destroyed);
            dirty = true;
        }

        internal static void Clear()
        {
            colliders.Clear();
            bodies.Clear();
            live.Clear();
            liveBodies.Clear();
            bodyColliders.Clear();
            pairs.Clear();
            events.Clear();
            dirty = true;
        }

        internal static Rigidbody FindBody(Collider c)
        {
            if (c.destroyed) return null;
            for (Transform t = c.transform; t != null; t = t.parentField)
            {
                var rb = t.go.GetComponent<Rigidbody>();
                if (rb != null) return rb;
            }
            return null;
        }

        static void Rebuild()
        {
            dirty = false;
            liveBodies.Clear();
            bodyColliders.Clear();
            foreach (Rigidbody rb in bodies)
            {
                rb.index = -1;
                if (rb.destroyed || rb.go.dying || rb.go.owner == Engine.PrefabOwner || !rb.go.activeInHierarchy) continue;
                rb.index = liveBodies.Count;
                liveBodies.Add(rb);
                bodyColliders.Add(new List<Collider>());
            }
            live.Clear();
            foreach (Collider c in colliders)
            {
                if (!c.Live) continue;
                c.body = FindBody(c);
                if (c.body != null && c.body.index < 0) c.body = null;
                live.Add(c);
                if (c.body != null) bodyColliders[c.body.index].Add(c);
            }
        }

        internal static void Step(float dt)
        {
            if (dirty) Rebuild();
            stepNumber++;

            for (int i = 0; i < liveBodies.Count; i++)
            {
                Rigidbody b = liveBodies[i];
                if (!b.destroyed)
                {
                    Vector3 v = b.velocity;
                    if (b.useGravity) v.y += Gravity * dt;
                    if (b.mass > 0) v += b.force * (dt / b.mass);
                    v *= 1f / (1f + b.drag * dt);
                    b.velocity = v;
                    if (v.x != 0 || v.y != 0 || v.z != 0) b.transform.position += v * dt;
                }
                b.force = Vector3.zero;
            }

            events.Clear();
            for (int i = 0; i < live.Count; i++) live[i].UpdateBounds();
            for (int bi = 0; bi < liveBodies.Count; bi++)
            {
                Rigidbody body = liveBodies[bi];
                List<Collider> own = bodyColliders[bi];
                for (int k = 0; k < own.Count; k++)
                {
                    Collider c = own[k];
                    for (int j = 0; j < live.Count; j++)
                    {
                        Collider d = live[j];
                        Rigidbody other = d.body;
                        if (ReferenceEquals(other, body) || (other is object && other.index < bi)) continue;
                        float dx = Math.Min(c.max.x - d.min.x, d.max.x - c.min.x);
                        if (dx <= -ContactTolerance) continue;
                        float dy = Math.Min(c.max.y - d.min.y, d.max.y - c.min.y);
                        if (dy <= -ContactTolerance) continue;
                        float dz = Math.Min(c.max.z - d.min.z, d.max.z - c.min.z);
                        if (dz <= -ContactTolerance) continue;
                        Touch(body, c, d, dx, dy, dz);
                    }
                }
            }

            stale.Clear();
            foreach (var entry in pairs)
                if (entry.Value.lastStep != stepNumber) stale.Add(entry.Key);
            foreach (long key in stale)
            {
                Pair p = pairs[key];
                pairs.Remove(key);
                // Unity skips the exit when a side was disabled or deactivated.
                if (p.trigger && p.a.Live && p.b.Live)
                    events.Add(new Event { kind = EventKind.TriggerExit, a = p.a, b = p.b });
            }

            foreach (Event e in events.ToArray()) Deliver(e);
        }

        static void Touch(Rigidbody body, Collider c, Collider d, float dx, float dy, float dz)
        {
            long key = c.id < d.id ? ((long)c.id << 32) | (uint)d.id : ((long)d.id << 32) | (uint)c.id;
            pairs.TryGetValue(key, out Pair p);
            bool inside = dx > 0 && dy > 0 && dz > 0;
            if (p == null && !inside) return;
            bool trigger = c.isTrigger || d.isTrigger;
            if (p == null)
            {
                p = new Pair { a = c, b = d, trigger = trigger };
                pairs[key] = p;
                if (trigger) events.Add(new Event { kind = EventKind.TriggerEnter, a = c, b = d });
                else
                {
                    Vector3 otherVelocity = d.body != null ? d.body.velocity : Vector3.zero;
                    events.Add(new Event { kind = EventKind.CollisionEnter, a = c, b = d, relativeVelocity = body.velocity - otherVelocity });
                }
            }
            else if (p.trigger) events.Add(new Event { kind = EventKind.TriggerStay, a = p.a, b = p.b });
            p.lastStep = stepNumber;
            if (!trigger && inside) PushOut(body, c, d, dx, dy, dz);
        }

        // Moves the body (half each when both have one) out along the axis of least overlap and
        // takes away its speed into the other collider on that axis.
        static void PushOut(Rigidbody body, Collider c, Collider d, float dx, float dy, float dz)
        {
            int axis = dx <= dy && dx <= dz ? 0 : dy <= dz ? 1 : 2;
            float depth = axis == 0 ? dx : axis == 1 ? dy : dz;
            float sign = d.max[axis] - c.min[axis] < c.max[axis] - d.min[axis] ? 1f : -1f;
            Rigidbody other = d.body;
            float share = other != null ? 0.5f : 1f;
            Vector3 n = Vector3.zero;
            n[axis] = sign;
            Shift(body, n, depth * share, axis);
            if (other != null) Shift(other, -n, depth * share, axis);
        }

        static void Shift(Rigidbody b, Vector3 n, float distance, int axis)
        {
            b.transform.position += n * distance;
            Vector3 v = b.velocity;
            // Only the speed into the contact is removed. There is no bounce and no friction along
            // the surface, unlike Unity's solver, which applies the colliders' physic materials.
            if (v[axis] * n[axis] < 0)
            {
                v[axis] = 0;
                b.velocity = v;
            }
            List<Collider> own = bodyColliders[b.index];
            for (int i = 0; i < own.Count; i++) own[i].UpdateBounds();
        }

        static void Deliver(Event e)
        {
            switch (e.kind)
            {
                case EventKind.TriggerEnter:
                    Engine.Send(e.a.go, Engine.MsgKind.OnTriggerEnter, e.b);
                    Engine.Send(e.b.go, Engine.MsgKind.OnTriggerEnter, e.a);
                    break;
                case EventKind.TriggerStay:
                    Engine.Send(e.a.go, Engine.MsgKind.OnTriggerStay, e.b);
                    Engine.Send(e.b.go, Engine.MsgKind.OnTriggerStay, e.a);
                    break;
                case EventKind.TriggerExit:
                    Engine.Send(e.a.go, Engine.MsgKind.OnTriggerExit, e.b);
                    Engine.Send(e.b.go, Engine.MsgKind.OnTriggerExit, e.a);
                    break;
                case EventKind.CollisionEnter:
                    SendCollision(e.a, new Collision(e.b, e.relativeVelocity));
                    SendCollision(e.b, new Collision(e.a, -e.relativeVelocity));
                    break;
            }
        }

        // To the collider's object and, for a child collider, to its rigidbody's object as well.
        static void SendCollision(Collider to, Collision collision)
        {
            Engine.Send(to.go, Engine.MsgKind.OnCollisionEnter, collision);
            if (to.body != null && to.body.go != to.go)
                Engine.Send(to.body.go, Engine.MsgKind.OnCollisionEnter, collision);
        }
    }
}
