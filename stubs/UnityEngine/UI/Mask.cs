// Stand-in for Unity's UnityEngine.UI.Mask and RectMask2D: whether the mask graphic shows, and the 2D mask's padding; nothing is clipped.
namespace UnityEngine.UI {
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class Mask : EventSystems.UIBehaviour {
        [SerializeField] bool m_ShowMaskGraphic = true;
        protected Mask() { }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public bool showMaskGraphic { get { return m_ShowMaskGraphic; } set { m_ShowMaskGraphic = value; } }
        public Graphic graphic { get { return GetComponent<Graphic>(); } }
        public virtual bool MaskEnabled() { return IsActive() && graphic != null; }
        [System.Obsolete("Not used anymore.")] public virtual void OnSiblingGraphicEnabledDisabled() { }
        /// <summary>
        /// This always returns true, while Unity's Mask accepts only points inside its rect.
        /// </summary>
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return true; }
        /// <summary>
        /// The material comes back unchanged, with none of the stencil material that Unity builds.
        /// </summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) { return baseMaterial; }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : EventSystems.UIBehaviour {
        [SerializeField] Vector4 m_Padding;
        [SerializeField] Vector2Int m_Softness;
        protected RectMask2D() { }
        public Vector4 padding { get { return m_Padding; } set { m_Padding = value; } }
        public Vector2Int softness { get { return m_Softness; } set { m_Softness = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Rect canvasRect { get { var rt = rectTransform; return rt != null ? rt.rect : new Rect(); } }
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return true; }
        public virtual void PerformClipping() { }
        public void AddClippable(MaskableGraphic clippable) { }
        public void RemoveClippable(MaskableGraphic clippable) { }
    }
}
