// Stand-in for Unity's UnityEngine.Collider and BoxCollider: enabled, isTrigger, the box's center and size, and its world bounds from the transform; no physics is simulated.
using System;

namespace UnityEngine {
    public class Collider : Component {
        bool m_Enabled = true;
        bool m_IsTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public float contactOffset { get; set; } = 0.01f;
        /// <summary>The shape's box in world space; empty (at the origin) when the collider is disabled or its object inactive, as in Unity.</summary>
        public Bounds bounds {
            get {
                if (!m_Enabled || gameObject == null || !gameObject.activeInHierarchy) return new Bounds(Vector3.zero, Vector3.zero);
                return WorldBounds;
            }
        }
        internal virtual Bounds WorldBounds { get { return new Bounds(transform.position, Vector3.zero); } }

        /// <summary>The ray against this collider's bounds; a ray that starts inside does not hit it, as in Unity.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
            hitInfo = default(RaycastHit);
            if (!m_Enabled || !gameObject.activeInHierarchy) return false;
            var b = WorldBounds;
            if (b.Contains(ray.origin) || !b.IntersectRay(ray, out float distance) || distance > maxDistance) return false;
            var point = ray.GetPoint(distance);
            hitInfo = new RaycastHit { m_Point = point, m_Normal = FaceNormal(b, point), m_Distance = distance, m_Collider = this };
            return true;
        }
        static Vector3 FaceNormal(Bounds b, Vector3 p) {
            Vector3 min = b.min, max = b.max;
            var best = Vector3.up; float bestDist = float.MaxValue;
            for (int axis = 0; axis < 3; axis++) {
                float toMin = Math.Abs(p[axis] - min[axis]), toMax = Math.Abs(p[axis] - max[axis]);
                if (toMin < bestDist) { bestDist = toMin; best = Vector3.zero; best[axis] = -1f; }
                if (toMax < bestDist) { bestDist = toMax; best = Vector3.zero; best[axis] = 1f; }
            }
            return best;
        }
        public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }
        public Vector3 ClosestPoint(Vector3 position) { return bounds.ClosestPoint(position); }
    }

    public class BoxCollider : Collider {
        Vector3 m_Center;
        Vector3 m_Size = Vector3.one;

        /// <summary>In the object's local space.</summary>
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }
        internal override Bounds WorldBounds { get { return Renderer.WorldBounds(new Bounds(m_Center, m_Size), transform.localToWorldMatrix); } }
    }
}
