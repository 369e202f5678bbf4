// Stand-in for Unity's UnityEngine.Canvas, RenderMode and CanvasGroup, and UnityEngine.UI.CanvasScaler and GraphicRaycaster (which hits the object the finger is on): sorting, camera, scale factor and group alpha/interactable/blocksRaycasts as state; a screen-space root canvas's rect is the screen divided by its scale factor.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine {
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }
    [Flags] public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour {
        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases willRenderCanvases;
        public static event WillRenderCanvases preWillRenderCanvases;

        RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        float m_ScaleFactor = 1f;
        Camera m_Camera;
        bool m_OverrideSorting;
        int m_SortingOrder;

        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; SyncRoot(); } }
        public bool isRootCanvas { get { return FindParentCanvas() == null; } }
        public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }
        /// <summary>Set by a CanvasScaler on a root canvas; a nested canvas has its root's.</summary>
        public float scaleFactor {
            get { var root = rootCanvas; return root == this || root == null ? m_ScaleFactor : root.scaleFactor; }
            set { m_ScaleFactor = value; SyncRoot(); }
        }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public bool overridePixelPerfect { get; set; }
        public bool pixelPerfect { get; set; }
        public float planeDistance { get; set; } = 100f;
        /// <summary>
        /// Always 0 in this stub; Unity reports the order in which the canvas is actually rendered.
        /// </summary>
        public int renderOrder { get { return 0; } }
        public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public int targetDisplay { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        /// <summary>
        /// Always 0 here, whatever sortingLayerID holds; Unity gives the value computed from the
        /// sorting layer.
        /// </summary>
        public int cachedSortingLayerValue { get { return 0; } }
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        public float normalizedSortingGridSize { get; set; } = 0.1f;
        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
        /// <summary>The topmost canvas above (or this one).</summary>
        public Canvas rootCanvas {
            get {
                var c = this;
                for (var p = c.FindParentCanvas(); p != null; p = p.FindParentCanvas()) c = p;
                return c;
            }
        }

        Canvas FindParentCanvas() {
            for (var t = transform.parent; t != null; t = t.parent) {
                var c = t.GetComponent<Canvas>();
                if (c != null && c.enabled) return c;
            }
            return null;
        }

        public static void ForceUpdateCanvases() {
            preWillRenderCanvases?.Invoke();
            willRenderCanvases?.Invoke();
        }
        public static Material GetDefaultCanvasMaterial() { return UI.Graphic.defaultGraphicMaterial; }
        /// <summary>
        /// Returns the plain default UI material here; Unity returns a separate material that
        /// supports ETC1 textures with alpha.
        /// </summary>
        public static Material GetETC1SupportedCanvasMaterial() { return UI.Graphic.defaultGraphicMaterial; }

        /// <summary>Unity drives a screen-space root canvas's rect: the screen's size divided by the scale factor, centred.</summary>
        internal void SyncRoot() {
            if (gameObject == null || m_RenderMode == RenderMode.WorldSpace || !isRootCanvas) return;
            var rt = transform as RectTransform;
            if (rt == null) return;
            float scale = m_ScaleFactor > 0 ? m_ScaleFactor : 1f;
            var size = new Vector2(Screen.width / scale, Screen.height / scale);
            if (rt.sizeDelta != size || rt.anchorMin != Vector2.zero || rt.anchorMax != Vector2.zero || rt.pivot != new Vector2(0.5f, 0.5f)) {
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.zero;
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.sizeDelta = size;
                rt.anchoredPosition = size * 0.5f;
            }
            // Its transform too: an overlay canvas has one world unit a screen pixel, a camera canvas
            // fills the camera's view at planeDistance.
            Vector3 position; Quaternion rotation; float worldScale;
            var cam = m_RenderMode == RenderMode.ScreenSpaceCamera ? m_Camera : null;
            if (cam != null) {
                float distance = planeDistance;
                float halfHeight = cam.orthographic ? cam.orthographicSize : distance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
                position = cam.transform.position + cam.transform.rotation * new Vector3(0, 0, distance);
                rotation = cam.transform.rotation;
                worldScale = size.y > 0 ? 2f * halfHeight / size.y : 1f;
            } else {
                position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
                rotation = Quaternion.identity;
                worldScale = scale;
            }
            if (rt.position != position) rt.position = position;
            if (rt.rotation != rotation) rt.rotation = rotation;
            var lossy = rt.parent != null ? rt.parent.lossyScale : Vector3.one;
            var local = new Vector3(lossy.x != 0 ? worldScale / lossy.x : worldScale, lossy.y != 0 ? worldScale / lossy.y : worldScale, lossy.z != 0 ? worldScale / lossy.z : worldScale);
            if (rt.localScale != local) rt.localScale = local;
        }
        /// <summary>Brings the rect of the root canvas above a UI object up to date.</summary>
        internal static void SyncRootOf(Transform t) {
            Canvas found = null;
            for (; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null && c.enabled) found = c; }
            if (found != null) found.SyncRoot();
        }
    }

    /// <summary>Alpha, interactable and blocksRaycasts for the objects below it, up to a group that ignores its parents.</summary>
    public sealed class CanvasGroup : Behaviour {
        float m_Alpha = 1f;
        bool m_Interactable = true;
        bool m_BlocksRaycasts = true;
        bool m_IgnoreParentGroups;
        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
        public bool ignoreParentGroups { get { return m_IgnoreParentGroups; } set { m_IgnoreParentGroups = value; } }
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return m_BlocksRaycasts; }

        /// <summary>False if an enabled group on the object or above it (up to one that ignores its parents) is not interactable.</summary>
        internal static bool GroupsAllowInteraction(Transform t) { return Allow(t, g => g.interactable); }
        /// <summary>False if an enabled group on the object or above it (up to one that ignores its parents) does not block raycasts.</summary>
        internal static bool GroupsAllowRaycasts(Transform t) { return Allow(t, g => g.blocksRaycasts); }
        static bool Allow(Transform t, Func<CanvasGroup, bool> test) {
            for (; t != null; t = t.parent) {
                bool stop = false;
                foreach (var g in t.GetComponents<CanvasGroup>()) {
                    if (!g.enabled) continue;
                    if (!test(g)) return false;
                    if (g.ignoreParentGroups) stop = true;
                }
                if (stop) return true;
            }
            return true;
        }
    }
}

namespace UnityEngine.UI {
    [RequireComponent(typeof(Canvas))]
    [DisallowMultipleComponent]
    public class CanvasScaler : UIBehaviour {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public enum Unit { Centimeters, Millimeters, Inches, Points, Picas }

        [SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] protected float m_ReferencePixelsPerUnit = 100;
        [SerializeField] protected float m_ScaleFactor = 1;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [Range(0, 1)] [SerializeField] protected float m_MatchWidthOrHeight;
        [SerializeField] protected Unit m_PhysicalUnit = Unit.Points;
        [SerializeField] protected float m_FallbackScreenDPI = 96;
        [SerializeField] protected float m_DefaultSpriteDPI = 96;
        [SerializeField] protected float m_DynamicPixelsPerUnit = 1;

        protected CanvasScaler() { }

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
        public float referencePixelsPerUnit { get { return m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Mathf.Max(0.01f, value); } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
        public ScreenMatchMode screenMatchMode { get { return m_ScreenMatchMode; } set { m_ScreenMatchMode = value; } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }
        public Unit physicalUnit { get { return m_PhysicalUnit; } set { m_PhysicalUnit = value; } }
        public float fallbackScreenDPI { get { return m_FallbackScreenDPI; } set { m_FallbackScreenDPI = value; } }
        public float defaultSpriteDPI { get { return m_DefaultSpriteDPI; } set { m_DefaultSpriteDPI = Mathf.Max(1, value); } }
        public float dynamicPixelsPerUnit { get { return m_DynamicPixelsPerUnit; } set { m_DynamicPixelsPerUnit = value; } }

        protected override void OnEnable() { base.OnEnable(); Handle(); }
        protected override void OnDisable() {
            var canvas = GetComponent<Canvas>();
            if (canvas != null) { canvas.scaleFactor = 1; canvas.referencePixelsPerUnit = 100; }
            base.OnDisable();
        }
        protected virtual void Update() { Handle(); }

        /// <summary>Sets the canvas's scale factor from the screen, as Unity's scaler does.</summary>
        protected virtual void Handle() {
            var canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas) return;
            if (canvas.renderMode == RenderMode.WorldSpace) { canvas.scaleFactor = m_DynamicPixelsPerUnit; canvas.referencePixelsPerUnit = m_ReferencePixelsPerUnit; return; }
            float scale;
            switch (m_UiScaleMode) {
                case ScaleMode.ScaleWithScreenSize: {
                    var screenSize = new Vector2(Screen.width, Screen.height);
                    float rx = m_ReferenceResolution.x > 0 ? screenSize.x / m_ReferenceResolution.x : 1, ry = m_ReferenceResolution.y > 0 ? screenSize.y / m_ReferenceResolution.y : 1;
                    switch (m_ScreenMatchMode) {
                        case ScreenMatchMode.Expand: scale = Mathf.Min(rx, ry); break;
                        case ScreenMatchMode.Shrink: scale = Mathf.Max(rx, ry); break;
                        default: scale = Mathf.Pow(2, Mathf.Lerp(Mathf.Log(rx, 2), Mathf.Log(ry, 2), m_MatchWidthOrHeight)); break;
                    }
                    break;
                }
                case ScaleMode.ConstantPhysicalSize: {
                    float dpi = Screen.dpi > 0 ? Screen.dpi : m_FallbackScreenDPI;
                    float target = 1;
                    switch (m_PhysicalUnit) {
                        case Unit.Centimeters: target = 2.54f; break;
                        case Unit.Millimeters: target = 25.4f; break;
                        case Unit.Inches: target = 1; break;
                        case Unit.Points: target = 72; break;
                        case Unit.Picas: target = 6; break;
                    }
                    scale = dpi / target;
                    break;
                }
                default: scale = m_ScaleFactor; break;
            }
            if (canvas.scaleFactor != scale) canvas.scaleFactor = scale;
            else canvas.SyncRoot();
            // In constant-physical-size mode Unity sets the reference pixels per unit to this
            // value times the target DPI over defaultSpriteDPI; this stub always passes it
            // unscaled, so defaultSpriteDPI has no effect.
            canvas.referencePixelsPerUnit = m_ReferencePixelsPerUnit;
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster {
        public enum BlockingObjects { None = 0, TwoD = 1, ThreeD = 2, All = 3 }
        [SerializeField] bool m_IgnoreReversedGraphics = true;
        [SerializeField] BlockingObjects m_BlockingObjects = BlockingObjects.None;
        [SerializeField] protected LayerMask m_BlockingMask = -1;
        protected GraphicRaycaster() { }
        public bool ignoreReversedGraphics { get { return m_IgnoreReversedGraphics; } set { m_IgnoreReversedGraphics = value; } }
        public BlockingObjects blockingObjects { get { return m_BlockingObjects; } set { m_BlockingObjects = value; } }
        public override int sortOrderPriority { get { var c = GetComponent<Canvas>(); return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.sortingOrder : base.sortOrderPriority; } }
        public override int renderOrderPriority { get { var c = GetComponent<Canvas>(); return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.rootCanvas.renderOrder : base.renderOrderPriority; } }
        /// <summary>The stand-in hits the object the finger is on, which the pointer's raycast names.</summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) {
            // Unlike Unity, which tests every graphic of this canvas against the pointer's
            // position, this stub adds only the pointer's current raycast, so
            // ignoreReversedGraphics, blockingObjects and m_BlockingMask never change the result.
            if (eventData.pointerCurrentRaycast.gameObject != null) resultAppendList.Add(eventData.pointerCurrentRaycast);
        }
        public override Camera eventCamera {
            get {
                var c = GetComponent<Canvas>();
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null)) return null;
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }
    }
}
