// Stand-in for Unity's UnityEngine.Sprite: its texture, rects, pivot, pixels per unit, uv and bounds.
using System;

namespace UnityEngine {
    public enum SpritePackingMode { Tight = 0, Rectangle = 1 }

    public sealed class Sprite : Object {
        Texture2D m_Texture;
        Rect m_Rect = new Rect(0, 0, 100, 100);
        Vector2 m_Pivot = new Vector2(50, 50);
        float m_PixelsPerUnit = 100f;
        Vector4 m_Border;
        bool m_Packed;
        SpritePackingMode m_PackingMode = SpritePackingMode.Rectangle;

        /// <summary>A blank 100×100 placeholder, for art that no file holds.</summary>
        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, Vector4 border = default(Vector4)) {
            if (texture == null) { Debug.LogError("Sprite.Create: texture is null"); return null; }
            if (rect.xMin < 0 || rect.yMin < 0 || rect.xMax > texture.width || rect.yMax > texture.height) {
                Debug.LogError("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture.");
                return null;
            }
            return new Sprite {
                m_Texture = texture, m_Rect = rect, m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                m_PixelsPerUnit = pixelsPerUnit, m_Border = border, m_Packed = false, m_PackingMode = SpritePackingMode.Rectangle,
            };
        }

        /// <summary>The texture; a placeholder sprite gets a blank one of its own size.</summary>
        public Texture2D texture {
            get {
                if (m_Texture == null) m_Texture = new Texture2D(Math.Max(1, (int)Math.Ceiling(m_Rect.xMax)), Math.Max(1, (int)Math.Ceiling(m_Rect.yMax))) { name = name };
                return m_Texture;
            }
        }
        public Rect rect { get { return m_Rect; } }
        public Rect textureRect { get { return m_Rect; } }
        public Vector2 textureRectOffset { get { return Vector2.zero; } }
        /// <summary>In pixels from the bottom-left of the rect.</summary>
        public Vector2 pivot { get { return m_Pivot; } }
        public float pixelsPerUnit { get { return m_PixelsPerUnit; } }
        public Vector4 border { get { return m_Border; } }
        public bool packed { get { return m_Packed; } }
        public SpritePackingMode packingMode { get { return m_PackingMode; } }
        /// <summary>Local bounds in world units, centred by the pivot.</summary>
        public Bounds bounds {
            get {
                var size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0.2f);
                var center = new Vector3((m_Rect.width * 0.5f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height * 0.5f - m_Pivot.y) / m_PixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }
        /// <summary>The rect's corners in texture space (0..1), as a full-rect sprite has them.</summary>
        public Vector2[] uv {
            get {
                var t = texture;
                float w = t.width, h = t.height;
                return new[] {
                    new Vector2(m_Rect.xMin / w, m_Rect.yMax / h), new Vector2(m_Rect.xMax / w, m_Rect.yMax / h),
                    new Vector2(m_Rect.xMin / w, m_Rect.yMin / h), new Vector2(m_Rect.xMax / w, m_Rect.yMin / h),
                };
            }
        }
    }
}
