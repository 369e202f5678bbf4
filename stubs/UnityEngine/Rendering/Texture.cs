// Stand-in for Unity's UnityEngine.Texture and Texture2D: size and a real pixel array (blank until set).
using System;

namespace UnityEngine {
    public class Texture : Object {
        protected int m_Width, m_Height;
        protected Texture() { }
        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
    }

    public class Texture2D : Texture {
        Color[] pixels;

        /// <summary>A blank placeholder, for art that no file holds.</summary>
        Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) {
            m_Width = Math.Max(0, width); m_Height = Math.Max(0, height);
        }

        public override int width { get { return m_Width; } set { throw new NotSupportedException("Texture2D width is read-only."); } }
        public override int height { get { return m_Height; } set { throw new NotSupportedException("Texture2D height is read-only."); } }

        Color[] Pixels { get { return pixels ?? (pixels = new Color[m_Width * m_Height]); } }

        /// <summary>Row by row from the bottom row, as Unity orders them.</summary>
        public Color[] GetPixels() { return (Color[])Pixels.Clone(); }
        public void SetPixels(Color[] colors) {
            if (colors == null || colors.Length < m_Width * m_Height) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, Pixels, m_Width * m_Height);
        }
        /// <summary>Nothing is uploaded: the pixels are already what the texture holds.</summary>
        public void Apply() { }
    }
}
