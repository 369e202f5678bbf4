// Stand-in for Unity's UnityEngine.SpriteRenderer: sprite, color, flip and size.
namespace UnityEngine {
    public sealed class SpriteRenderer : Renderer {
        Sprite m_Sprite;
        Color m_Color = Color.white;
        bool m_FlipX;
        Vector2 m_Size = Vector2.one;

        /// <summary>Setting a sprite makes size the sprite's size, as Unity does in Simple draw mode.</summary>
        public Sprite sprite {
            get { return m_Sprite; }
            set {
                m_Sprite = value;
                if (value != null) m_Size = value.bounds.size;
            }
        }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public bool flipX { get { return m_FlipX; } set { m_FlipX = value; } }
        public Vector2 size { get { return m_Size; } set { m_Size = value; } }
    }
}
