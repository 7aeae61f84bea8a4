// Stand-in for the Unity engine's physics: colliders and rigidbodies keep their settings; Physics.Raycast
// tests the ray against the world bounds of the enabled colliders on active objects in the scene.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        internal float m_Distance;

        public Vector3 point { get { return m_Point; } set { m_Point = value; } }
        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public Collider collider { get { return m_Collider; } }
        /// <summary>
        /// This always gives the collider's own transform. Unity gives the transform of the
        /// collider's attached Rigidbody when there is one.
        /// </summary>
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool Raycast(Ray ray) { RaycastHit h; return Raycast(ray, out h, float.PositiveInfinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, float maxDistance) { RaycastHit h; return Raycast(ray, out h, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) { RaycastHit h; return Raycast(ray, out h, maxDistance, layerMask); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            RaycastHit h;
            return Raycast(new Ray(origin, direction), out h, maxDistance, layerMask);
        }

        // The nearest hit within maxDistance among the colliders whose layer is in layerMask.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (RaycastHit h in Hits(ray, maxDistance, layerMask))
            {
                if (!found || h.distance < hitInfo.distance) { hitInfo = h; found = true; }
            }
            return found;
        }

        public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, float.PositiveInfinity, DefaultRaycastLayers); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) { return RaycastAll(ray, maxDistance, DefaultRaycastLayers); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            return Hits(ray, maxDistance, layerMask).ToArray();
        }

        static List<RaycastHit> Hits(Ray ray, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
            {
                Collider c = (Collider)o;
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                RaycastHit h;
                if (c.Raycast(ray, out h, maxDistance)) hits.Add(h);
            }
            return hits;
        }
    }

    public class Collider : Component
    {
        bool m_Enabled = true;

        public bool isTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        // The shape in local space, as a box.
        internal virtual Bounds LocalShape() { return new Bounds(Vector3.zero, Vector3.zero); }

        // World-space axis-aligned bounds of the shape under the transform.
        public Bounds bounds { get { return Renderer.WorldBounds(transform, LocalShape()); } }

        /// <summary>
        /// The ray is tested only against the world axis-aligned box from bounds, and the normal is
        /// taken from the nearest face of that box. So a sphere or capsule is hit anywhere on its
        /// box, corners included, and a rotated box is hit on its larger world box. Unity tests the
        /// collider's real shape and returns that surface's normal.
        /// </summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            Bounds b = bounds;
            float d;
            if (!b.IntersectRay(ray, out d) || d > maxDistance) return false;
            Vector3 p = ray.GetPoint(d);
            hitInfo.m_Collider = this;
            hitInfo.m_Distance = d;
            hitInfo.m_Point = p;
            hitInfo.m_Normal = FaceNormal(b, p, ray.direction);
            return true;
        }

        static Vector3 FaceNormal(Bounds b, Vector3 p, Vector3 dir)
        {
            Vector3 lo = b.min, hi = b.max;
            float best = float.PositiveInfinity;
            Vector3 n = -dir;
            for (int i = 0; i < 3; i++)
            {
                float dl = Mathf.Abs(p[i] - lo[i]), dh = Mathf.Abs(p[i] - hi[i]);
                if (dl < best) { best = dl; n = Vector3.zero; n[i] = -1f; }
                if (dh < best) { best = dh; n = Vector3.zero; n[i] = 1f; }
            }
            return n;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override Bounds LocalShape() { return new Bounds(center, size); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        internal override Bounds LocalShape() { return new Bounds(center, Vector3.one * (radius * 2f)); }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;   // 0 = x, 1 = y, 2 = z

        internal override Bounds LocalShape()
        {
            Vector3 size = Vector3.one * (radius * 2f);
            size[Mathf.Clamp(direction, 0, 2)] = Mathf.Max(height, radius * 2f);
            return new Bounds(center, size);
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;

        internal override Bounds LocalShape() { return sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero); }
    }

    [System.Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        public bool useGravity = true;
        public bool isKinematic;
        public bool useConeFriction;
        public RigidbodyConstraints constraints = RigidbodyConstraints.None;

        public bool freezeRotation
        {
            get { return (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; }
            set
            {
                if (value) constraints |= RigidbodyConstraints.FreezeRotation;
                else constraints &= ~RigidbodyConstraints.FreezeRotation;
            }
        }
    }
}
