// Stand-in for Unity's UnityEngine.UI.Image: the sprite and override sprite, image type, fill settings and aspect; SetNativeSize sizes the rect to the sprite.
namespace UnityEngine.UI {
    public class Image : MaskableGraphic, ILayoutElement {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginHorizontal { Left, Right }
        public enum OriginVertical { Bottom, Top }
        public enum Origin90 { BottomLeft, TopLeft, TopRight, BottomRight }
        public enum Origin180 { Bottom, Left, Top, Right }
        public enum Origin360 { Bottom, Right, Top, Left }

        [SerializeField] Sprite m_Sprite;
        [System.NonSerialized] Sprite m_OverrideSprite;
        [SerializeField] Type m_Type = Type.Simple;
        [SerializeField] bool m_PreserveAspect;
        [SerializeField] bool m_FillCenter = true;
        [SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
        [Range(0, 1)] [SerializeField] float m_FillAmount = 1.0f;
        [SerializeField] bool m_FillClockwise = true;
        [SerializeField] int m_FillOrigin;
        [SerializeField] bool m_UseSpriteMesh;
        [SerializeField] float m_PixelsPerUnitMultiplier = 1.0f;
        float m_AlphaHitTestMinimumThreshold;

        protected Image() { }

        public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite != value) { m_Sprite = value; SetAllDirty(); } } }
        /// <summary>Shown in place of the sprite while set (Selectable's sprite swap uses it).</summary>
        public Sprite overrideSprite { get { return activeSprite; } set { if (m_OverrideSprite != value) { m_OverrideSprite = value; SetAllDirty(); } } }
        Sprite activeSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; } }

        public Type type { get { return m_Type; } set { if (m_Type != value) { m_Type = value; SetVerticesDirty(); } } }
        public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; } }
        public bool fillCenter { get { return m_FillCenter; } set { m_FillCenter = value; } }
        public FillMethod fillMethod { get { return m_FillMethod; } set { if (m_FillMethod != value) { m_FillMethod = value; m_FillOrigin = 0; } } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
        public bool fillClockwise { get { return m_FillClockwise; } set { m_FillClockwise = value; } }
        public int fillOrigin { get { return m_FillOrigin; } set { m_FillOrigin = value; } }
        public bool useSpriteMesh { get { return m_UseSpriteMesh; } set { m_UseSpriteMesh = value; } }
        public float pixelsPerUnitMultiplier { get { return m_PixelsPerUnitMultiplier; } set { m_PixelsPerUnitMultiplier = Mathf.Max(0.01f, value); } }
        public float alphaHitTestMinimumThreshold { get { return m_AlphaHitTestMinimumThreshold; } set { m_AlphaHitTestMinimumThreshold = value; } }
        [System.Obsolete("eventAlphaThreshold has been deprecated. Use eventMinimumAlphaThreshold instead (UnityUpgradable) -> alphaHitTestMinimumThreshold")]
        public float eventAlphaThreshold { get { return 1 - alphaHitTestMinimumThreshold; } set { alphaHitTestMinimumThreshold = 1 - value; } }

        public bool hasBorder { get { var s = activeSprite; return s != null && s.border.sqrMagnitude > 0f; } }
        public float pixelsPerUnit {
            get {
                float spritePixelsPerUnit = 100;
                var s = activeSprite;
                if (s != null) spritePixelsPerUnit = s.pixelsPerUnit;
                var c = canvas;
                float referencePixelsPerUnit = c != null ? c.referencePixelsPerUnit : 100;
                return spritePixelsPerUnit / referencePixelsPerUnit;
            }
        }
        public override Texture mainTexture { get { var s = activeSprite; return s != null ? s.texture : null; } }

        /// <summary>Sizes the rect to the sprite's pixel size.</summary>
        public override void SetNativeSize() {
            var s = activeSprite;
            var rt = rectTransform;
            if (s == null || rt == null) return;
            float ppu = pixelsPerUnit;
            var size = s.rect.size / (ppu > 0 ? ppu : 1f);
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = size;
            SetAllDirty();
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0; } }
        /// <summary>
        /// Uses the full sprite size whatever the image type; Unity uses the sprite's border size
        /// for sliced and tiled images.
        /// </summary>
        public virtual float preferredWidth { get { var s = activeSprite; return s == null ? 0 : s.rect.size.x / pixelsPerUnit; } }
        public virtual float flexibleWidth { get { return -1; } }
        public virtual float minHeight { get { return 0; } }
        public virtual float preferredHeight { get { var s = activeSprite; return s == null ? 0 : s.rect.size.y / pixelsPerUnit; } }
        public virtual float flexibleHeight { get { return -1; } }
        public virtual int layoutPriority { get { return 0; } }
        /// <summary>
        /// Always true here; Unity rejects points where the sprite's alpha is below
        /// alphaHitTestMinimumThreshold.
        /// </summary>
        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) { return true; }
        public virtual void OnBeforeSerialize() { }
        /// <summary>
        /// Empty here; Unity clamps the fill amount and fill origin after loading.
        /// </summary>
        public virtual void OnAfterDeserialize() { }
    }
}
