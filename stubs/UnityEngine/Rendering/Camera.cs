// Stand-in for Unity's UnityEngine.Camera: its projection settings, Camera.main, and the conversions between world, viewport and screen points by a plain projection from its transform and the Screen size.
using System;
using UnityEngine.StandIn;

namespace UnityEngine {
    public sealed class Camera : Behaviour {
        float m_FieldOfView = 60f;
        bool m_Orthographic;
        float m_OrthographicSize = 5f;
        float m_NearClipPlane = 0.3f;
        Rect m_Rect = new Rect(0f, 0f, 1f, 1f);

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main {
            get {
                foreach (var go in Engine.SceneObjects())
                    if (go.CompareTag("MainCamera") && go.activeInHierarchy)
                        foreach (var c in go.GetComponents<Camera>())
                            if (c.enabled) return c;
                return null;
            }
        }

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        /// <summary>The viewport rect, in 0..1 of the screen.</summary>
        public Rect rect { get { return m_Rect; } set { m_Rect = value; } }
        public Rect pixelRect {
            get { return new Rect(m_Rect.x * Screen.width, m_Rect.y * Screen.height, m_Rect.width * Screen.width, m_Rect.height * Screen.height); }
            set { m_Rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
        }
        /// <summary>Width over height of its pixel rect.</summary>
        public float aspect { get { var r = pixelRect; return r.height > 0 ? r.width / r.height : 1f; } }

        // ---- projection: camera space is x right, y up, z forward (the distance in front) ----
        float HalfHeightAt(float z) { return m_Orthographic ? m_OrthographicSize : z * (float)Math.Tan(m_FieldOfView * 0.5f * Math.PI / 180.0); }
        Vector3 ToCamera(Vector3 world) { return Quaternion.Inverse(transform.rotation) * (world - transform.position); }
        Vector3 FromCamera(Vector3 local) { return transform.position + transform.rotation * local; }

        public Vector3 WorldToViewportPoint(Vector3 position) {
            var p = ToCamera(position);
            float hh = HalfHeightAt(p.z), hw = hh * aspect;
            if (hh == 0f) return new Vector3(0.5f, 0.5f, p.z);
            return new Vector3((p.x / hw + 1f) * 0.5f, (p.y / hh + 1f) * 0.5f, p.z);
        }
        /// <summary>The world point at viewport (x, y) and z world units in front of the camera.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position) {
            float hh = HalfHeightAt(position.z), hw = hh * aspect;
            return FromCamera(new Vector3((position.x * 2f - 1f) * hw, (position.y * 2f - 1f) * hh, position.z));
        }
        public Vector3 ScreenToViewportPoint(Vector3 position) {
            var r = pixelRect;
            return new Vector3(r.width != 0 ? (position.x - r.x) / r.width : 0f, r.height != 0 ? (position.y - r.y) / r.height : 0f, position.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 position) {
            var r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }
        /// <summary>Pixels from the bottom-left of the screen; z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
        /// <summary>From the near plane through the point: along the view for a perspective camera, straight forward for an orthographic one.</summary>
        public Ray ViewportPointToRay(Vector3 position) {
            var origin = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
            if (m_Orthographic) return new Ray(origin, transform.rotation * Vector3.forward);
            var far = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane + 1f));
            return new Ray(origin, far - origin);
        }
        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
    }
}
