// Stand-in for the Unity engine: only the members the game calls (physics queries on bounding boxes).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4,
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        public Transform transform => collider?.transform;
    }

    public class ControllerColliderHit
    {
        public Collider collider { get; internal set; }
        public CharacterController controller { get; internal set; }
        public GameObject gameObject => collider?.gameObject;
        public Transform transform => collider?.transform;
        public Vector3 point { get; internal set; }
        public Vector3 moveDirection { get; internal set; }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        private static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore)
            {
                ignored.Add((a, b));
                ignored.Add((b, a));
            }
            else
            {
                ignored.Remove((a, b));
                ignored.Remove((b, a));
            }
        }

        public static bool GetIgnoreCollision(Collider a, Collider b) => ignored.Contains((a, b));

        internal static void ClearIgnored() => ignored.Clear();

        internal static List<Collider> Colliders(int layerMask)
        {
            return Engine.scene
                .Where(g => !g.destroyed && g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0)
                .SelectMany(g => g.components.OfType<Collider>())
                .Where(c => c.enabled && !c.isTrigger)
                .ToList();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            RaycastHit[] hits = Cast(origin, direction, maxDistance, layerMask, 0);
            hit = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            return Cast(origin, direction, maxDistance, layerMask, 0);
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = -1)
        {
            return Raycast(start, end - start, out _, (end - start).magnitude, layerMask);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            RaycastHit[] hits = Cast(origin, direction, maxDistance, layerMask, radius);
            hit = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = -1)
        {
            float length = (end - start).magnitude;
            if (radius <= 0)
            {
                return Raycast(start, end - start, out _, length, layerMask);
            }
            int steps = Math.Max(1, (int)Math.Ceiling(length / (radius / 2)));
            List<Bounds> all = Colliders(layerMask).Select(c => c.bounds).ToList();
            for (int i = 0; i <= steps; i++)
            {
                Vector3 p = Vector3.Lerp(start, end, i / (float)steps);
                if (all.Any(b => b.SqrDistance(p) <= radius * radius))
                {
                    return true;
                }
            }
            return false;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
        {
            return Colliders(layerMask).Where(c => c.bounds.SqrDistance(position) <= radius * radius).ToArray();
        }

        private static RaycastHit[] Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, float radius)
        {
            Vector3 dir = direction.normalized;
            var hits = new List<RaycastHit>();
            if (dir.sqrMagnitude == 0)
            {
                return hits.ToArray();
            }
            foreach (Collider c in Colliders(layerMask))
            {
                Bounds original = c.bounds;
                Bounds b = original;
                b.extents += new Vector3(radius, radius, radius);
                if (b.Contains(origin) || !b.IntersectRay(origin, dir, out float distance) || distance > maxDistance)
                {
                    continue;
                }
                Vector3 p = origin + dir * distance;
                hits.Add(new RaycastHit
                {
                    point = radius > 0 ? original.ClosestPoint(p) : p,
                    normal = FaceNormal(b, p),
                    distance = distance,
                    collider = c,
                });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        private static Vector3 FaceNormal(Bounds b, Vector3 p)
        {
            Vector3 rel = p - b.center;
            int axis = 0;
            float best = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float gap = Math.Abs(Math.Abs(rel[i]) - b.extents[i]);
                if (gap < best)
                {
                    best = gap;
                    axis = i;
                }
            }
            float s = rel[axis] >= 0 ? 1 : -1;
            return axis == 0 ? new Vector3(s, 0, 0) : axis == 1 ? new Vector3(0, s, 0) : new Vector3(0, 0, s);
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public abstract Bounds bounds { get; }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t is not null; t = t.parent)
                {
                    Rigidbody body = t.GetComponent<Rigidbody>();
                    if (body is not null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        internal static Bounds BoxBounds(Transform t, Vector3 center, Vector3 size)
        {
            Quaternion q = t.rotation;
            Vector3 c = t.position + q * center;
            Vector3 h = size * 0.5f;
            var b = new Bounds(c, Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z);
                b.Encapsulate(c + q * corner);
            }
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds => BoxBounds(transform, center, size);

        internal override void Configure(string[] args)
        {
            if (args.Length >= 3)
            {
                size = new Vector3(Resources.Number(args[0]), Resources.Number(args[1]), Resources.Number(args[2]));
            }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        public override Bounds bounds => new Bounds(transform.position + transform.rotation * center, Vector3.one * (2 * radius));

        internal override void Configure(string[] args)
        {
            if (args.Length >= 1)
            {
                radius = Resources.Number(args[0]);
            }
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2;
        public int direction { get; set; } = 1;

        public override Bounds bounds
        {
            get
            {
                float d = 2 * radius;
                float h = Math.Max(height, d);
                Vector3 size = direction == 0 ? new Vector3(h, d, d) : direction == 2 ? new Vector3(d, d, h) : new Vector3(d, h, d);
                return BoxBounds(transform, center, size);
            }
        }

        internal override void Configure(string[] args)
        {
            if (args.Length >= 2)
            {
                radius = Resources.Number(args[0]);
                height = Resources.Number(args[1]);
            }
            if (args.Length >= 3)
            {
                center = new Vector3(0, Resources.Number(args[2]), 0);
            }
        }
    }

    // Deviation from the engine: here a CharacterController is a CapsuleCollider,
    // so GetComponent<CapsuleCollider>() finds it.
    public class CharacterController : CapsuleCollider
    {
        public CollisionFlags Move(Vector3 motion)
        {
            transform.position += motion;
            Bounds own = bounds;
            Transform myRoot = transform.root;
            Collider[] mine = GetComponents<Collider>();
            CollisionFlags flags = CollisionFlags.None;
            foreach (Collider other in Physics.Colliders(-1))
            {
                if (ReferenceEquals(other, this) || ReferenceEquals(other.transform.root, myRoot)
                    || mine.Any(c => Physics.GetIgnoreCollision(c, other)))
                {
                    continue;
                }
                Bounds ob = other.bounds;
                if (!ob.Intersects(own))
                {
                    continue;
                }
                flags |= ob.max.y <= own.center.y ? CollisionFlags.Below : CollisionFlags.Sides;
                var hit = new ControllerColliderHit
                {
                    collider = other,
                    controller = this,
                    point = ob.ClosestPoint(own.center),
                    moveDirection = motion.normalized,
                };
                foreach (MonoBehaviour b in GetComponents<MonoBehaviour>())
                {
                    if (b.enabled && !b.destroyed)
                    {
                        Engine.Call(b, "OnControllerColliderHit", hit);
                    }
                }
            }
            return flags;
        }
    }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
    }
}
