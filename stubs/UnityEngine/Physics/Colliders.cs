// Stand-in of the Unity engine's colliders (Collider, BoxCollider, SphereCollider, MeshCollider), PhysicMaterial and Bounds, written from the game's calls.
using System;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        /// <summary>Grows the box to hold the point.</summary>
        public void Encapsulate(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            lo = new Vector3(Mathf.Min(lo.x, point.x), Mathf.Min(lo.y, point.y), Mathf.Min(lo.z, point.z));
            hi = new Vector3(Mathf.Max(hi.x, point.x), Mathf.Max(hi.y, point.y), Mathf.Max(hi.z, point.z));
            center = (lo + hi) * 0.5f;
            extents = (hi - lo) * 0.5f;
        }

        /// <summary>The point of the box closest to the given one (the point itself when inside).</summary>
        public Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            return new Vector3(Mathf.Clamp(point.x, lo.x, hi.x), Mathf.Clamp(point.y, lo.y, hi.y), Mathf.Clamp(point.z, lo.z, hi.z));
        }

        public override string ToString() => "Center: " + center + ", Extents: " + extents;
    }

    public class PhysicMaterial : Object
    {
        public float dynamicFriction = 0.6f;

        public PhysicMaterial(string name) { this.name = name; }
    }

    public class Collider : Component
    {
        bool enabledFlag = true;
        public bool isTrigger;
        PhysicMaterial shared;
        /// <summary>The instance `material` made for this collider; a copy of the collider does not
        /// own it.</summary>
        [NonSerialized] PhysicMaterial owned;

        public bool enabled { get => enabledFlag; set => enabledFlag = value; }

        public PhysicMaterial sharedMaterial
        {
            get => shared;
            set { shared = value; owned = null; }
        }

        /// <summary>The collider's own material: on first access a copy of the shared one (or of
        /// the default material), like the engine.</summary>
        public PhysicMaterial material
        {
            get
            {
                if (owned == null || shared != owned)
                {
                    var copy = new PhysicMaterial((shared != null ? shared.name : "Default") + " (Instance)");
                    if (shared != null) copy.dynamicFriction = shared.dynamicFriction;
                    shared = owned = copy;
                }
                return owned;
            }
            set { shared = owned = value; }
        }

        /// <summary>The Rigidbody on this object or the nearest parent that has one.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.GetComponent<Rigidbody>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        /// <summary>The world-space box around the collider.</summary>
        public Bounds bounds => WorldBounds();

        /// <summary>The world box around the collider's local box (turned and scaled with its
        /// object).</summary>
        internal virtual Bounds WorldBounds()
        {
            LocalBox(out Vector3 c, out Vector3 s);
            Vector3 min = Vector3.one * float.PositiveInfinity, max = Vector3.one * float.NegativeInfinity;
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                Vector3 p = transform.TransformPoint(c + Vector3.Scale(corner, s));
                min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>The collider's box in its object's space: a unit box unless the shape says
        /// otherwise.</summary>
        internal virtual void LocalBox(out Vector3 center, out Vector3 size)
        {
            center = Vector3.zero;
            size = Vector3.one;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override void LocalBox(out Vector3 center, out Vector3 size)
        {
            center = this.center;
            size = this.size;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        /// <summary>A sphere stays a sphere: its radius grows with the largest scale of its
        /// object.</summary>
        internal override Bounds WorldBounds()
        {
            float scale = Mathf.Max(transform.TransformVector(Vector3.right).magnitude,
                Mathf.Max(transform.TransformVector(Vector3.up).magnitude, transform.TransformVector(Vector3.forward).magnitude));
            return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * radius * scale));
        }
    }

    public class MeshCollider : Collider { }
}
