// Stand-in for Unity's UnityEngine.UI.RawImage: the texture and its UV rect; SetNativeSize sizes the rect to the texture.
namespace UnityEngine.UI {
    public class RawImage : MaskableGraphic {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        protected RawImage() { }

        /// <summary>
        /// With no texture set this gives null, where Unity falls back to the material's main
        /// texture or a white texture.
        /// </summary>
        public override Texture mainTexture { get { return m_Texture; } }
        public Texture texture { get { return m_Texture; } set { if (m_Texture != value) { m_Texture = value; SetVerticesDirty(); SetMaterialDirty(); } } }
        public Rect uvRect { get { return m_UVRect; } set { if (m_UVRect != value) { m_UVRect = value; SetVerticesDirty(); } } }

        public override void SetNativeSize() {
            var tex = mainTexture;
            var rt = rectTransform;
            if (tex == null || rt == null) return;
            int w = Mathf.RoundToInt(tex.width * uvRect.width);
            int h = Mathf.RoundToInt(tex.height * uvRect.height);
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(w, h);
        }
    }
}
