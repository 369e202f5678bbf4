// Stand-in for Unity's UnityEngine.Texture and Texture2D: size, sampling settings and a real pixel array (blank until set).
using System;

namespace UnityEngine {
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, ETC_RGB4 = 34, ETC2_RGBA8 = 47 }

    public class Texture : Object {
        protected int m_Width, m_Height;
        protected Texture() { }
        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public Vector2 texelSize { get { return new Vector2(m_Width > 0 ? 1f / m_Width : 0f, m_Height > 0 ? 1f / m_Height : 0f); } }
    }

    public class Texture2D : Texture {
        Color[] pixels;
        TextureFormat formatValue = TextureFormat.RGBA32;
        bool mipmap = true;

        /// <summary>A blank placeholder, for art that no file holds.</summary>
        Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) {
            m_Width = Math.Max(0, width); m_Height = Math.Max(0, height);
            formatValue = textureFormat; mipmap = mipChain;
        }

        public TextureFormat format { get { return formatValue; } }
        public int mipmapCount { get { return mipmap ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(m_Width, m_Height)), 2)) : 1; } }
        public bool isReadable { get { return true; } }
        public override int width { get { return m_Width; } set { throw new NotSupportedException("Texture2D width is read-only; use Resize."); } }
        public override int height { get { return m_Height; } set { throw new NotSupportedException("Texture2D height is read-only; use Resize."); } }
        public static Texture2D whiteTexture { get { var t = new Texture2D(4, 4) { name = "UnityWhite" }; t.SetPixels(Fill(16, Color.white)); return t; } }
        public static Texture2D blackTexture { get { var t = new Texture2D(4, 4) { name = "UnityBlack" }; t.SetPixels(Fill(16, Color.black)); return t; } }

        static Color[] Fill(int n, Color c) { var a = new Color[n]; for (int i = 0; i < n; i++) a[i] = c; return a; }
        Color[] Pixels { get { return pixels ?? (pixels = new Color[m_Width * m_Height]); } }

        public Color GetPixel(int x, int y) {
            if (m_Width == 0 || m_Height == 0) return Color.clear;
            x = Wrap(x, m_Width); y = Wrap(y, m_Height);
            return Pixels[y * m_Width + x];
        }
        int Wrap(int v, int size) {
            if (wrapMode == TextureWrapMode.Clamp) return Math.Min(Math.Max(v, 0), size - 1);
            v %= size; return v < 0 ? v + size : v;
        }
        public Color GetPixelBilinear(float u, float v) {
            float x = u * m_Width - 0.5f, y = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            var bottom = Color.LerpUnclamped(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            var top = Color.LerpUnclamped(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.LerpUnclamped(bottom, top, fy);
        }
        public void SetPixel(int x, int y, Color color) {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            Pixels[y * m_Width + x] = color;
        }
        /// <summary>Row by row from the bottom row, as Unity orders them.</summary>
        public Color[] GetPixels() { return (Color[])Pixels.Clone(); }
        public Color[] GetPixels(int miplevel) { return GetPixels(); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) {
            CheckBlock(x, y, blockWidth, blockHeight);
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(Pixels, (y + j) * m_Width + x, result, j * blockWidth, blockWidth);
            return result;
        }
        public void SetPixels(Color[] colors) { SetPixels(0, 0, m_Width, m_Height, colors); }
        public void SetPixels(Color[] colors, int miplevel) { SetPixels(colors); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) {
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(colors, j * blockWidth, Pixels, (y + j) * m_Width + x, blockWidth);
        }
        public Color32[] GetPixels32() { var p = Pixels; var r = new Color32[p.Length]; for (int i = 0; i < p.Length; i++) r[i] = p[i]; return r; }
        public void SetPixels32(Color32[] colors) {
            if (colors == null || colors.Length < m_Width * m_Height) throw new ArgumentException("Array size must be at least width*height");
            var p = Pixels; for (int i = 0; i < p.Length; i++) p[i] = colors[i];
        }
        void CheckBlock(int x, int y, int w, int h) {
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_Width || y + h > m_Height)
                throw new ArgumentException("Texture rectangle is out of bounds (" + x + " + " + w + " > " + m_Width + " or " + y + " + " + h + " > " + m_Height + ")");
        }
        /// <summary>Nothing is uploaded: the pixels are already what the texture holds.</summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
        public bool Resize(int width, int height) { m_Width = width; m_Height = height; pixels = null; return true; }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { formatValue = format; mipmap = hasMipMap; return Resize(width, height); }
    }
}
