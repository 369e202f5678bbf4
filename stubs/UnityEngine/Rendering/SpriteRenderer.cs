// Stand-in for Unity's UnityEngine.SpriteRenderer: sprite, color, flips, draw mode and size, and bounds from the sprite.
using System;

namespace UnityEngine {
    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }
    public enum SpriteTileMode { Continuous = 0, Adaptive = 1 }
    public enum SpriteMaskInteraction { None = 0, VisibleInsideMask = 1, VisibleOutsideMask = 2 }

    public sealed class SpriteRenderer : Renderer {
        Sprite m_Sprite;
        Color m_Color = Color.white;
        bool m_FlipX, m_FlipY;
        SpriteDrawMode m_DrawMode;
        Vector2 m_Size = Vector2.one;

        /// <summary>Setting a sprite in Simple mode makes size the sprite's size, as Unity does.</summary>
        public Sprite sprite {
            get { return m_Sprite; }
            set {
                m_Sprite = value;
                if (value != null && m_DrawMode == SpriteDrawMode.Simple) m_Size = value.bounds.size;
            }
        }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public bool flipX { get { return m_FlipX; } set { m_FlipX = value; } }
        public bool flipY { get { return m_FlipY; } set { m_FlipY = value; } }
        public SpriteDrawMode drawMode { get { return m_DrawMode; } set { m_DrawMode = value; } }
        public Vector2 size { get { return m_Size; } set { m_Size = value; } }
        public SpriteTileMode tileMode { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }

        /// <summary>The sprite's bounds (or, sliced and tiled, the size around the pivot), in world space.</summary>
        public override Bounds bounds {
            get {
                if (m_Sprite == null) return base.bounds;
                var local = m_Sprite.bounds;
                if (m_DrawMode != SpriteDrawMode.Simple) {
                    var scale = new Vector2(local.size.x != 0 ? m_Size.x / local.size.x : 0f, local.size.y != 0 ? m_Size.y / local.size.y : 0f);
                    local = new Bounds(new Vector3(local.center.x * scale.x, local.center.y * scale.y, 0f), new Vector3(m_Size.x, m_Size.y, local.size.z));
                }
                if (m_FlipX) local.center = new Vector3(-local.center.x, local.center.y, local.center.z);
                if (m_FlipY) local.center = new Vector3(local.center.x, -local.center.y, local.center.z);
                return WorldBounds(local, transform.localToWorldMatrix);
            }
        }
    }
}
