// Stand-in for the engine's physics, kept plain: a Rigidbody keeps what is set on it and forces move
// nothing; rays are tested against box colliders; Collision and ContactPoint are made by the host.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Answers ray queries by walking Host.Scene: Physics collects enabled BoxColliders on active
    /// objects whose layer bit is in the mask. Each box tests the ray in its own local space, so
    /// its transform's rotation and scale apply.
    /// </summary>
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal bool Contains(Vector3 point)
        {
            Vector3 p = transform.InverseTransformPoint(point) - center;
            return Mathf.Abs(p.x) <= size.x / 2 && Mathf.Abs(p.y) <= size.y / 2 && Mathf.Abs(p.z) <= size.z / 2;
        }

        /// <summary>Where a ray from outside the box first meets it, as a distance along the ray.</summary>
        internal bool Intersect(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0; normal = Vector3.zero;
            Vector3 o = transform.InverseTransformPoint(origin) - center;
            Vector3 d = transform.InverseTransformPoint(origin + direction) - center - o;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, half = { size.x / 2, size.y / 2, size.z / 2 };
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axis = -1; float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(ds[i]) < 1E-9f)
                {
                    if (Mathf.Abs(os[i]) > half[i]) return false;
                    continue;
                }
                float t1 = (-half[i] - os[i]) / ds[i], t2 = (half[i] - os[i]) / ds[i];
                float near = Mathf.Min(t1, t2), far = Mathf.Max(t1, t2);
                if (near > tMin) { tMin = near; axis = i; sign = ds[i] > 0 ? -1 : 1; }
                if (far < tMax) tMax = far;
            }
            if (tMin > tMax || tMin < 0 || axis < 0) return false;
            distance = tMin;
            Vector3 local = axis == 0 ? new Vector3(sign, 0, 0) : axis == 1 ? new Vector3(0, sign, 0) : new Vector3(0, 0, sign);
            normal = transform.TransformDirection(local);
            return true;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        static IEnumerable<RaycastHit> Hits(Vector3 origin, Vector3 direction, float distance, int layerMask)
        {
            direction = direction.normalized;
            foreach (BoxCollider box in Host.Scene.Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0)
                .SelectMany(g => g.components).OfType<BoxCollider>().Where(c => c.enabled).ToArray())
                if (box.Intersect(origin, direction, out float d, out Vector3 n) && d <= distance)
                    yield return new RaycastHit { point = origin + direction * d, normal = n, distance = d, collider = box };
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = Hits(origin, direction, distance, layerMask).OrderBy(h => h.distance).FirstOrDefault();
            return hitInfo.collider != null;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layerMask = DefaultRaycastLayers) =>
            Hits(origin, direction, distance, layerMask).ToArray();
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool isKinematic;
        public float mass = 1f;
        public Vector3 centerOfMass;

        /// <summary>
        /// Returns the velocity as set and ignores angularVelocity, whereas Unity adds the spin's
        /// contribution at that point.
        /// </summary>
        public Vector3 GetPointVelocity(Vector3 worldPoint) => velocity;
        public void AddForceAtPosition(Vector3 force, Vector3 position) { }
        public void AddRelativeTorque(Vector3 torque) { }
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }

    /// <summary>Made by the host to send OnCollisionEnter.</summary>
    public class Collision
    {
        public Vector3 relativeVelocity;
        public GameObject gameObject;
        public ContactPoint[] contacts = new ContactPoint[0];
    }
}
