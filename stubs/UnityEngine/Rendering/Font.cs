// Stand-in for Unity's UnityEngine.Font: a named font asset with its material; no glyphs are rasterized.
using System;

namespace UnityEngine {
    public sealed class Font : Object {
        Material m_Material;
        int m_FontSize = 16;

        public Font() { }
        public Font(string name) { this.name = name; }
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) { return new Font(fontname) { m_FontSize = size }; }
        public static string[] GetOSInstalledFontNames() { return new string[0]; }

        public Material material { get { return m_Material; } set { m_Material = value; } }
        public string[] fontNames { get; set; } = new string[0];
        public bool dynamic { get { return true; } }
        public int fontSize { get { return m_FontSize; } }
        public int ascent { get { return m_FontSize; } }
        public int lineHeight { get { return m_FontSize + m_FontSize / 8; } }
        public static event Action<Font> textureRebuilt { add { } remove { } }
        public bool HasCharacter(char c) { return true; }
    }
}
