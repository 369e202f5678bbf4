// Stand-in for Unity's UnityEngine.UI.Graphic and MaskableGraphic, and UnityEngine.CanvasRenderer: colour, material, raycast target and the renderer's tint; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine {
    /// <summary>Keeps the tint and alpha that a Graphic's cross-fades set.</summary>
    [DisallowMultipleComponent]
    public sealed class CanvasRenderer : Component {
        Color m_Color = Color.white;
        bool m_Cull;
        public bool cull { get { return m_Cull; } set { m_Cull = value; } }
        public bool hasMoved { get { return false; } }
        public int absoluteDepth { get { return 0; } }
        public int materialCount { get; set; }
        public void SetColor(Color color) { m_Color = color; }
        public Color GetColor() { return m_Color; }
        public void SetAlpha(float alpha) { m_Color.a = alpha; }
        public float GetAlpha() { return m_Color.a; }
        public float GetInheritedAlpha() {
            float alpha = m_Color.a;
            foreach (var g in gameObject.GetComponentsInParent<CanvasGroup>()) {
                alpha *= g.alpha;
                if (g.ignoreParentGroups) break;
            }
            return alpha;
        }
        /// <summary>
        /// The material, texture and clear calls keep nothing in this stub; Unity hands them to the
        /// native renderer that draws the mesh.
        /// </summary>
        public void SetMaterial(Material material, int index) { }
        public void SetMaterial(Material material, Texture texture) { }
        public void SetTexture(Texture texture) { }
        public void Clear() { }
    }
}

namespace UnityEngine.UI {
    [DisallowMultipleComponent]
    [RequireComponent(typeof(CanvasRenderer))]
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour {
        static Material s_DefaultUI;
        protected static Material s_WhiteTexture;

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        protected Graphic() { }

        public static Material defaultGraphicMaterial { get { return s_DefaultUI ?? (s_DefaultUI = StandIn.UIDefaults.NewMaterial("Default UI Material")); } }
        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }

        public virtual Color color { get { return m_Color; } set { if (m_Color != value) { m_Color = value; SetVerticesDirty(); } } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        /// <summary>The material set, or the default UI material when none is.</summary>
        public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { if (m_Material != value) { m_Material = value; SetMaterialDirty(); } } }
        public virtual Material materialForRendering { get { return material; } }
        /// <summary>
        /// Null in this stub; Unity's base Graphic returns a white texture.
        /// </summary>
        public virtual Texture mainTexture { get { return null; } }

        public int depth { get { return -1; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
        public CanvasRenderer canvasRenderer { get { var r = GetComponent<CanvasRenderer>(); return r != null ? r : gameObject.AddComponent<CanvasRenderer>(); } }

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        /// <summary>
        /// The dirty marks do nothing here; Unity queues a layout or graphic rebuild for the next
        /// canvas update.
        /// </summary>
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void Rebuild(CanvasUpdate update) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public virtual void SetNativeSize() { }
        public virtual void OnCullingChanged() { }
        /// <summary>
        /// Ignores the point and camera, unlike Unity, which also checks the raycast filters on the
        /// object and its parents and the canvas groups.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) { return isActiveAndEnabled; }
        /// <summary>
        /// Returns the point as given; Unity snaps it to whole pixels when the canvas is pixel
        /// perfect.
        /// </summary>
        public Vector2 PixelAdjustPoint(Vector2 point) { return point; }
        public Rect GetPixelAdjustedRect() { return rectTransform != null ? rectTransform.rect : new Rect(); }

        /// <summary>The fade completes at once: the renderer's tint is the target colour.</summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true); }
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB) {
            if (!useRGB && !useAlpha) return;
            var r = canvasRenderer;
            var current = r.GetColor();
            var target = targetColor;
            if (!useRGB) { target.r = current.r; target.g = current.g; target.b = current.b; }
            if (!useAlpha) target.a = current.a;
            r.SetColor(target);
        }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { canvasRenderer.SetAlpha(alpha); }

        protected override void OnEnable() {
            base.OnEnable();
            Canvas.SyncRootOf(transform);
            SetAllDirty();
        }
    }

    public abstract class MaskableGraphic : Graphic {
        [SerializeField] bool m_Maskable = true;
        [System.NonSerialized] protected bool m_ShouldRecalculateStencil = true;
        [System.NonSerialized] protected int m_StencilValue;
        [System.NonSerialized] protected bool m_IncludeForMasking;

        [System.Serializable] public class CullStateChangedEvent : Events.UnityEvent<bool> { }
        [SerializeField] CullStateChangedEvent m_OnCullStateChanged = new CullStateChangedEvent();
        public CullStateChangedEvent onCullStateChanged { get { return m_OnCullStateChanged; } set { m_OnCullStateChanged = value; } }

        public bool maskable { get { return m_Maskable; } set { m_Maskable = value; } }
        public bool isMaskingGraphic { get; set; }
        public virtual Material GetModifiedMaterial(Material baseMaterial) { return baseMaterial; }
        public virtual void RecalculateClipping() { }
        public virtual void RecalculateMasking() { }
        public virtual void SetClipRect(Rect clipRect, bool validRect) { }
        public virtual void Cull(Rect clipRect, bool validRect) { }
    }

    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }
}

namespace UnityEngine.StandIn {
    static class UIDefaults {
        internal static Material NewMaterial(string name) { return new Material(Shader.Find("UI/Default")) { name = name }; }
    }
}
