// Stand-in for the game engine's 2D physics, plain: bodies hold their values and a fixed step moves them by
// their velocity (no gravity, no collision response); colliders are boxes, tested in their own turned and
// scaled frame, with world bounds around them; the queries run over the enabled colliders of active objects.
// Collision callbacks are the host's to send.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4 }
    public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode2D { Discrete, Continuous }

    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity;
        public RigidbodyConstraints2D constraints;
        public RigidbodyInterpolation2D interpolation;
        public CollisionDetectionMode2D collisionDetectionMode;
        public bool simulated = true;

        public float linearVelocityX { get => linearVelocity.x; set => linearVelocity.x = value; }
        public float linearVelocityY { get => linearVelocity.y; set => linearVelocity.y = value; }

        internal void Step(float dt)
        {
            if (simulated) transform.position += (Vector3)(linearVelocity * dt);
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset;
        internal abstract Vector2 LocalSize { get; }
        /// <summary>Half the box's size in world units, along its own turned axes.</summary>
        internal Vector2 HalfSize
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Vector2(Mathf.Abs(LocalSize.x * s.x), Mathf.Abs(LocalSize.y * s.y)) / 2f;
            }
        }
        /// <summary>A world point in the box's turned frame, centred on it; ToWorld takes it back.</summary>
        internal Vector2 ToLocal(Vector2 point) => Quaternion.Inverse(transform.rotation) * (Vector3)(point - ToWorld(Vector2.zero));
        internal Vector2 ToWorld(Vector2 local) => transform.TransformPoint(offset) + transform.rotation * local;
        public Bounds bounds
        {
            get
            {
                Vector2 h = HalfSize;
                Bounds b = new Bounds(ToWorld(Vector2.zero), Vector3.zero);
                for (int i = 0; i < 4; i++) b.Encapsulate(ToWorld(new Vector2(i % 2 == 0 ? -h.x : h.x, i < 2 ? -h.y : h.y)));
                return b;
            }
        }
        public bool OverlapPoint(Vector2 point)
        {
            Vector2 p = ToLocal(point), h = HalfSize;
            return Mathf.Abs(p.x) <= h.x && Mathf.Abs(p.y) <= h.y;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2 LocalSize => size;
    }

    public struct ContactPoint2D
    {
        public Vector2 point;
        public Vector2 normal;
    }

    /// <summary>What a collision callback receives; the host builds it.</summary>
    public class Collision2D
    {
        public Collider2D collider;
        public ContactPoint2D[] contacts = new ContactPoint2D[0];
        public GameObject gameObject => collider == null ? null : collider.gameObject;
        public Transform transform => collider == null ? null : collider.transform;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public Vector2 normal;
        public float distance;
        public Transform transform => collider == null ? null : collider.transform;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        static IEnumerable<Collider2D> Colliders(int layerMask) =>
            Engine.FindAll<Collider2D>(false).Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);

        public static void SyncTransforms() { }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = -1) => OverlapPointAll(point, layerMask).FirstOrDefault();
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = -1) => Colliders(layerMask).Where(c => c.OverlapPoint(point)).ToArray();

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -1) =>
            Colliders(layerMask).Where(c =>
            {
                Vector2 p = c.ToLocal(point), h = c.HalfSize;
                Vector2 nearest = c.ToWorld(new Vector2(Mathf.Clamp(p.x, -h.x, h.x), Mathf.Clamp(p.y, -h.y, h.y)));
                return Vector2.Distance(nearest, point) <= radius;
            }).ToArray();

        /// <summary>The nearest box a ray meets (slab test in the box's turned frame), with its point and face
        /// normal turned back into the world.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = -1)
        {
            RaycastHit2D best = default;
            best.distance = Mathf.Infinity;
            Vector2 d = direction.normalized;
            foreach (var c in Colliders(layerMask))
            {
                Vector2 h = c.HalfSize, o2 = c.ToLocal(origin), d2 = c.ToLocal(origin + d) - o2;
                float tMin = 0f, tMax = distance;
                Vector2 n = Vector2.zero;
                bool miss = false;
                for (int axis = 0; axis < 2 && !miss; axis++)
                {
                    float o = axis == 0 ? o2.x : o2.y, dir = axis == 0 ? d2.x : d2.y;
                    float lo = axis == 0 ? -h.x : -h.y, hi = axis == 0 ? h.x : h.y;
                    if (Mathf.Abs(dir) < 1e-8f) { miss = o < lo || o > hi; continue; }
                    float t1 = (lo - o) / dir, t2 = (hi - o) / dir;
                    float sign = -1f;
                    if (t1 > t2) { (t1, t2) = (t2, t1); sign = 1f; }
                    if (t1 > tMin) { tMin = t1; n = axis == 0 ? new Vector2(sign, 0f) : new Vector2(0f, sign); }
                    tMax = Mathf.Min(tMax, t2);
                    miss = tMin > tMax;
                }
                if (miss || tMin >= best.distance) continue;
                best = new RaycastHit2D { collider = c, point = origin + d * tMin, normal = c.transform.rotation * n, distance = tMin };
            }
            return best;
        }
    }
}
