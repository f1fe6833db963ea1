// Stand-in for Unity's physics: Collider and its shapes, Collider2D/BoxCollider2D, Rigidbody,
// RigidbodyConstraints, and Physics queries. Colliders hold their shapes and report world bounds;
// nothing moves bodies. Raycasts hit the active, enabled colliders by their world bounds (box,
// sphere and capsule alike); the other queries hit nothing. Each frame's physics step sends
// OnTriggerEnter/OnTriggerExit as colliders' bounds begin or cease to overlap.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public bool isTrigger { get; set; }

        /// <summary>The world-space box around the collider.</summary>
        public Bounds bounds
        {
            get { return WorldBounds(); }
        }

        internal virtual Bounds WorldBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }

        /// <summary>The world box around a local box of this object.</summary>
        internal Bounds BoxBounds(Vector3 center, Vector3 size)
        {
            var result = new Bounds(transform.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                result.Encapsulate(transform.TransformPoint(center + new Vector3(corner.x * size.x, corner.y * size.y, corner.z * size.z)));
            }
            return result;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds WorldBounds()
        {
            return BoxBounds(center, size);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        internal override Bounds WorldBounds()
        {
            Vector3 scale = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
            return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
        }
    }

    /// <summary>A capsule standing along the object's local Y axis.</summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        public float height { get; set; } = 2f;

        internal override Bounds WorldBounds()
        {
            return BoxBounds(center, new Vector3(2f * radius, Math.Max(height, 2f * radius), 2f * radius));
        }
    }

    public class Collider2D : Behaviour
    {
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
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
    }

    public class Rigidbody : Component
    {
        public bool useGravity { get; set; } = true;

        public bool isKinematic { get; set; }

        public RigidbodyConstraints constraints { get; set; }

        /// <summary>Nothing simulates bodies here, so every body is at rest.</summary>
        public bool IsSleeping()
        {
            return true;
        }
    }

    /// <summary>Queries of the scene's colliders: rays meet their world bounds; the other queries
    /// find nothing.</summary>
    public static class Physics
    {
        /// <summary>Every layer but Ignore Raycast.</summary>
        public const int DefaultRaycastLayers = ~(1 << 2);

        private static HashSet<(Collider self, Collider other)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>The physics step's trigger messages: where a trigger and another collider, one
        /// of them on a Rigidbody (its own or a parent's) and not both on the same, begin to overlap
        /// by their world bounds, the scripts on each one's object get OnTriggerEnter with the
        /// other; when they cease to, OnTriggerExit, unless one was disabled or destroyed.</summary>
        internal static void SendTriggers()
        {
            Collider[] colliders = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToArray();
            Rigidbody[] bodies = colliders.Select(c => c.GetComponentInParent<Rigidbody>()).ToArray();
            Bounds[] bounds = colliders.Select(c => c.bounds).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Length; i++)
                for (int j = 0; bodies[i] != null && j < colliders.Length; j++)
                    if (bodies[j] != bodies[i] && (colliders[i].isTrigger || colliders[j].isTrigger) && bounds[i].Intersects(bounds[j]))
                    {
                        now.Add((colliders[i], colliders[j]));
                        now.Add((colliders[j], colliders[i]));
                    }
            var live = new HashSet<Collider>(colliders);
            var left = touching.Where(pair => !now.Contains(pair) && live.Contains(pair.self) && live.Contains(pair.other)).ToArray();
            var entered = now.Where(pair => !touching.Contains(pair)).ToArray();
            touching = now;
            foreach (var (self, other) in left)
                Send(self, "OnTriggerExit", other);
            foreach (var (self, other) in entered)
                Send(self, "OnTriggerEnter", other);
        }

        private static void Send(Collider self, string message, Collider other)
        {
            foreach (MonoBehaviour behaviour in self.GetComponents<MonoBehaviour>())
                if (behaviour && behaviour.awoken)
                    EngineHost.Scene.CallMessage(behaviour, message, other);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            RaycastHit[] hits = RaycastAll(ray);
            hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray)
        {
            return RaycastAll(ray, float.PositiveInfinity, DefaultRaycastLayers);
        }

        /// <summary>The colliders the ray enters within maxDistance, nearest first; a collider
        /// around the ray's origin is not hit.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (!collider.enabled || !collider.gameObject.activeInHierarchy || (layerMask & (1 << collider.gameObject.layer)) == 0)
                    continue;
                Bounds bounds = collider.bounds;
                float[] origins = { ray.origin.x, ray.origin.y, ray.origin.z }, directions = { ray.direction.x, ray.direction.y, ray.direction.z },
                    mins = { bounds.min.x, bounds.min.y, bounds.min.z }, maxs = { bounds.max.x, bounds.max.y, bounds.max.z };
                float near = 0f, far = maxDistance;
                int axis = -1;
                for (int i = 0; i < 3 && near <= far; i++)
                {
                    float origin = origins[i], direction = directions[i], min = mins[i], max = maxs[i];
                    if (Math.Abs(direction) < 1e-8f)
                    {
                        if (origin < min || origin > max)
                            near = float.PositiveInfinity;
                        continue;
                    }
                    float t1 = (min - origin) / direction, t2 = (max - origin) / direction;
                    if (Math.Min(t1, t2) > near)
                    {
                        near = Math.Min(t1, t2);
                        axis = i;
                    }
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (axis < 0 || near > far)
                    continue;
                float side = directions[axis] > 0 ? -1f : 1f;
                var normal = new Vector3(axis == 0 ? side : 0f, axis == 1 ? side : 0f, axis == 2 ? side : 0f);
                hits.Add(new RaycastHit { point = ray.GetPoint(near), normal = normal, distance = near, collider = collider });
            }
            return hits.OrderBy(hit => hit.distance).ToArray();
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return RaycastAll(new Ray(origin, direction), maxDistance, layerMask);
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance)
        {
            return 0;
        }

        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction)
        {
            return new RaycastHit[0];
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return new Collider[0];
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents)
        {
            return new Collider[0];
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation)
        {
            return new Collider[0];
        }

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results)
        {
            return 0;
        }
    }
}
