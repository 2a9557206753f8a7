// Stand-in for the Unity engine: colliders (box, sphere) as axis-aligned world shapes, Rigidbody settings (held, not simulated), raycasts and trigger enter/exit messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2,
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126,
    }

    public enum CollisionDetectionMode
    {
        Discrete = 0,
        Continuous = 1,
        ContinuousDynamic = 2,
        ContinuousSpeculative = 3,
    }

    /// <summary>Holds the settings scripts give it; there is no physics simulation.</summary>
    public class Rigidbody : Component
    {
        /// <summary>
        /// This stub only stores these settings and velocity; Unity's physics step applies them and
        /// moves the body by its velocity.
        /// </summary>
        public float mass { get; set; } = 1f;
        public float drag { get; set; } = 0f;
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; } = RigidbodyConstraints.None;
        public CollisionDetectionMode collisionDetectionMode { get; set; } = CollisionDetectionMode.Discrete;
        public Vector3 velocity { get; set; } = Vector3.zero;
    }

    /// <summary>
    /// A collider's world shape is axis-aligned: the centre goes through the transform, the
    /// extents are scaled by |lossyScale| but not rotated.
    /// </summary>
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>World axis-aligned box enclosing the shape.</summary>
        internal abstract void WorldBox(out Vector3 min, out Vector3 max);

        /// <summary>Entry distance of a ray (unit direction) into the shape; false when it misses or starts inside.</summary>
        internal abstract bool RayEntry(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal);

        internal static Vector3 AbsScale(Transform t)
        {
            Vector3 s = t.lossyScale;
            return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override void WorldBox(out Vector3 min, out Vector3 max)
        {
            Vector3 c = transform.TransformPoint(center);
            Vector3 s = AbsScale(transform);
            Vector3 sz = size;
            // Extents are scaled but never rotated, so a rotated box is tested as its unrotated
            // size around the moved centre, while Unity's BoxCollider turns with its transform.
            // For example, size (2, 1, 1) under lossyScale (-3, 1, 1) gives half-extents (3, 0.5,
            // 0.5).
            Vector3 e = new Vector3(Math.Abs(sz.x) * s.x, Math.Abs(sz.y) * s.y, Math.Abs(sz.z) * s.z) * 0.5f;
            min = c - e;
            max = c + e;
        }

        internal override bool RayEntry(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            WorldBox(out Vector3 min, out Vector3 max);
            return Physics.RayBox(origin, dir, min, max, out distance, out normal);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        internal Vector3 WorldCenter => transform.TransformPoint(center);

        internal float WorldRadius
        {
            get
            {
                Vector3 s = AbsScale(transform);
                return Math.Abs(radius) * Math.Max(s.x, Math.Max(s.y, s.z));
            }
        }

        internal override void WorldBox(out Vector3 min, out Vector3 max)
        {
            Vector3 c = WorldCenter;
            float r = WorldRadius;
            Vector3 e = new Vector3(r, r, r);
            min = c - e;
            max = c + e;
        }

        internal override bool RayEntry(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 c = WorldCenter;
            float r = WorldRadius;
            Vector3 m = origin - c;
            float cc = Vector3.Dot(m, m) - r * r;
            if (cc < 0f) return false;                       // starts inside
            float b = Vector3.Dot(m, dir);
            if (b > 0f) return false;                        // outside and pointing away
            float disc = b * b - cc;
            if (disc < 0f) return false;
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0f) t = 0f;
            distance = t;
            Vector3 p = origin + dir * t;
            normal = r > 0f ? (p - c) / r : -dir;
            return true;
        }
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform { get; internal set; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        /// <summary>
        /// Always the collider's own transform; Unity gives the transform of the attached Rigidbody
        /// when there is one.
        /// </summary>
        public Transform transform => collider != null ? collider.transform : null;
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Vector3 normal { get; set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2); // everything but the Ignore Raycast layer

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction, out _);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        }

        /// <summary>Nearest hit among enabled colliders on active objects whose layer is in the mask.</summary>
        static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask,
            QueryTriggerInteraction query, out RaycastHit hitInfo)
        {
            hitInfo = default;
            float len = direction.magnitude;
            if (!(len > 1e-12f) || maxDistance < 0f) return false;
            Vector3 dir = direction / len;
            bool found = false;
            float best = 0f;
            foreach (Collider col in Engine.Live<Collider>())
            {
                if (col == null || !col.enabled) continue;
                if (((1 << col.gameObject.layer) & layerMask) == 0) continue;
                if (col.isTrigger && query == QueryTriggerInteraction.Ignore) continue;
                if (!col.RayEntry(origin, dir, out float d, out Vector3 n)) continue;
                if (d > maxDistance) continue;
                if (found && d >= best) continue;
                found = true;
                best = d;
                hitInfo = new RaycastHit { collider = col, distance = d, point = origin + dir * d, normal = n };
            }
            return found;
        }

        /// <summary>Slab test of a ray (unit dir) against an axis-aligned box; a ray starting inside misses.</summary>
        internal static bool RayBox(Vector3 origin, Vector3 dir, Vector3 min, Vector3 max, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float o = i == 0 ? origin.x : i == 1 ? origin.y : origin.z;
                float d = i == 0 ? dir.x : i == 1 ? dir.y : dir.z;
                float lo = i == 0 ? min.x : i == 1 ? min.y : min.z;
                float hi = i == 0 ? max.x : i == 1 ? max.y : max.z;
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                float near = Math.Min(t1, t2), far = Math.Max(t1, t2);
                if (near > tmin) { tmin = near; axis = i; sign = d > 0f ? -1f : 1f; }
                if (far < tmax) tmax = far;
                if (tmin > tmax) return false;
            }
            if (axis < 0 || tmin < 0f) return false; // starts inside (or the box is behind)
            distance = tmin;
            normal = axis == 0 ? new Vector3(sign, 0f, 0f) : axis == 1 ? new Vector3(0f, sign, 0f) : new Vector3(0f, 0f, sign);
            return true;
        }

        // ---- triggers ----

        readonly struct Pair : IEquatable<Pair>
        {
            public readonly Collider A, B;
            public Pair(Collider a, Collider b) { A = a; B = b; }
            public bool Equals(Pair o) => ReferenceEquals(A, o.A) && ReferenceEquals(B, o.B);
            public override bool Equals(object obj) => obj is Pair p && Equals(p);
            public override int GetHashCode() =>
                System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(A) * 31 +
                System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(B);
        }

        static readonly List<Pair> overlapping = new List<Pair>();

        /// <summary>
        /// Called by Core once a frame: pairs of enabled colliders on different objects, at least one
        /// a trigger, that start overlapping get OnTriggerEnter on both objects, pairs that stop get
        /// OnTriggerExit. Pairs whose collider was disabled, deactivated or destroyed are dropped
        /// without a message.
        /// </summary>
        internal static void UpdateTriggers()
        {
            var live = new List<Collider>();
            foreach (Collider c in Engine.Live<Collider>())
                if (c != null && c.enabled) live.Add(c);
            var liveSet = new HashSet<Collider>(live, ReferenceEqualityComparer.Instance);

            var now = new List<Pair>();
            var nowSet = new HashSet<Pair>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    // Unlike Unity, no Rigidbody is needed on either object and the layer
                    // collision matrix is not consulted: any two overlapping enabled colliders
                    // with a trigger among them form a pair.
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (ReferenceEquals(a.gameObject, b.gameObject)) continue;
                    if (!Overlap(a, b)) continue;
                    var p = new Pair(a, b);
                    now.Add(p);
                    nowSet.Add(p);
                }
            }

            var exits = new List<Pair>();
            var kept = new HashSet<Pair>();
            foreach (Pair p in overlapping)
            {
                if (nowSet.Contains(p)) { kept.Add(p); continue; }
                bool stillValid = liveSet.Contains(p.A) && liveSet.Contains(p.B) && (p.A.isTrigger || p.B.isTrigger);
                if (stillValid) exits.Add(p); // both still there, no longer touching
            }
            var enters = new List<Pair>();
            foreach (Pair p in now)
                if (!kept.Contains(p)) enters.Add(p);

            overlapping.Clear();
            overlapping.AddRange(now);

            foreach (Pair p in exits)
            {
                // Only enter and exit messages are sent; Unity also sends OnTriggerStay each
                // physics step while a pair keeps touching.
                Engine.SendToScripts(p.A.gameObject, "OnTriggerExit", p.B);
                Engine.SendToScripts(p.B.gameObject, "OnTriggerExit", p.A);
            }
            foreach (Pair p in enters)
            {
                Engine.SendToScripts(p.A.gameObject, "OnTriggerEnter", p.B);
                Engine.SendToScripts(p.B.gameObject, "OnTriggerEnter", p.A);
            }
        }

        static bool Overlap(Collider a, Collider b)
        {
            if (a is SphereCollider sa && b is SphereCollider sb)
            {
                float r = sa.WorldRadius + sb.WorldRadius;
                return (sa.WorldCenter - sb.WorldCenter).sqrMagnitude <= r * r;
            }
            if (a is SphereCollider s1) return SphereBox(s1, b);
            if (b is SphereCollider s2) return SphereBox(s2, a);
            a.WorldBox(out Vector3 amin, out Vector3 amax);
            b.WorldBox(out Vector3 bmin, out Vector3 bmax);
            return amin.x <= bmax.x && bmin.x <= amax.x
                && amin.y <= bmax.y && bmin.y <= amax.y
                && amin.z <= bmax.z && bmin.z <= amax.z;
        }

        static bool SphereBox(SphereCollider s, Collider box)
        {
            box.WorldBox(out Vector3 min, out Vector3 max);
            Vector3 c = s.WorldCenter;
            float r = s.WorldRadius;
            Vector3 q = new Vector3(Math.Clamp(c.x, min.x, max.x), Math.Clamp(c.y, min.y, max.y), Math.Clamp(c.z, min.z, max.z));
            return (c - q).sqrMagnitude <= r * r;
        }
    }
}
