// Stand-in for Unity's UnityEngine.Collider and BoxCollider: enabled, isTrigger, the box's center and size, and its world bounds from the transform; no physics is simulated.

namespace UnityEngine {
    public class Collider : Component {
        bool m_Enabled = true;
        bool m_IsTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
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
            hitInfo = new RaycastHit { m_Point = point, m_Distance = distance, m_Collider = this };
            return true;
        }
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
