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
        Below = 4,
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;

        public Transform transform => collider?.transform;
    }

    public class ControllerColliderHit
    {
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        internal static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        internal static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();

        /// <summary>
        /// Unity's version also takes an ignore flag that can turn collision back on; in this stub
        /// a pair, once added, stays ignored for good.
        /// </summary>
        public static void IgnoreLayerCollision(int a, int b)
        {
            ignoredLayers.Add((a, b));
            ignoredLayers.Add((b, a));
        }

        public static void IgnoreCollision(Collider a, Collider b)
        {
            ignored.Add((a, b));
            ignored.Add((b, a));
        }

        internal static List<Collider> Colliders(int layerMask) => Engine.scene
            .Where(g => !g.destroyed && g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0)
            .SelectMany(g => g.components.OfType<Collider>())
            .Where(c => c.enabled)
            .ToList();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            RaycastHit[] hits = RaycastAll(origin, direction, maxDistance, layerMask);
            hit = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        /// <summary>
        /// Unity tests each collider's real shape and returns hits in no set order; this stub tests
        /// axis-aligned bounds only and sorts hits nearest first.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            Vector3 dir = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (Collider c in dir.sqrMagnitude == 0 ? new List<Collider>() : Colliders(layerMask))
            {
                Bounds b = c.bounds;
                if (b.Contains(origin) || !b.IntersectRay(origin, dir, out float distance) || distance > maxDistance)
                {
                    continue;
                }
                hits.Add(new RaycastHit { point = origin + dir * distance, distance = distance, collider = c });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = -1) => Raycast(start, end - start, out _, (end - start).magnitude, layerMask);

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

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1) => Colliders(layerMask).Where(c => c.bounds.SqrDistance(position) <= radius * radius).ToArray();
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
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

        /// <summary>
        /// Unity's collider bounds include the transform's scale; this stub ignores scale.
        /// </summary>
        internal static Bounds BoxBounds(Transform t, Vector3 center, Vector3 size)
        {
            Quaternion q = t.rotation;
            Vector3 c = t.position + q * center;
            Vector3 h = size * 0.5f;
            var b = new Bounds(c, Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                b.Encapsulate(c + q * new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z));
            }
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds => BoxBounds(transform, Vector3.zero, size);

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
        /// <summary>
        /// Unity sizes a sphere's bounds by its radius and scale; this stub always gives a unit
        /// cube at the position.
        /// </summary>
        public override Bounds bounds => new Bounds(transform.position, Vector3.one);
    }

    public class CapsuleCollider : Collider
    {
        private Vector3 center;

        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2;

        public override Bounds bounds => BoxBounds(transform, center, new Vector3(2 * radius, Math.Max(height, 2 * radius), 2 * radius));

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
        /// <summary>
        /// Unity's Move sweeps the capsule and stops or slides at obstacles; this stub moves by the
        /// full motion first, only reports overlaps afterwards, and never reports a hit above.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            transform.position += motion;
            Bounds own = bounds;
            Transform myRoot = transform.root;
            Collider[] mine = gameObject.GetComponents<Collider>();
            CollisionFlags flags = CollisionFlags.None;
            foreach (Collider other in Physics.Colliders(-1))
            {
                Bounds ob = other.bounds;
                if (ReferenceEquals(other, this) || ReferenceEquals(other.transform.root, myRoot)
                    || mine.Any(c => Physics.ignored.Contains((c, other))) || !ob.Intersects(own)
                    || Physics.ignoredLayers.Contains((gameObject.layer, other.gameObject.layer)))
                {
                    continue;
                }
                flags |= ob.max.y <= own.center.y ? CollisionFlags.Below : CollisionFlags.Sides;
                var hit = new ControllerColliderHit { collider = other };
                foreach (MonoBehaviour b in gameObject.GetComponents<MonoBehaviour>())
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

    /// <summary>
    /// No simulation runs in this stub: unlike Unity, velocity and gravity never move the body.
    /// </summary>
    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
    }
}
