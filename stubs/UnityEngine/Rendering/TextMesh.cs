// Stand-in for Unity's UnityEngine.TextMesh: the 3D text's string, font, size and color.
namespace UnityEngine {
    public sealed class TextMesh : Component {
        string m_Text = "Hello World";
        Font m_Font;
        int m_FontSize;
        float m_CharacterSize = 1f, m_LineSpacing = 1f, m_OffsetZ;
        Color m_Color = Color.white;
        bool m_RichText = true;

        public string text { get { return m_Text; } set { m_Text = value; } }
        public Font font { get { return m_Font; } set { m_Font = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public float characterSize { get { return m_CharacterSize; } set { m_CharacterSize = value; } }
        public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; } }
        public float offsetZ { get { return m_OffsetZ; } set { m_OffsetZ = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public bool richText { get { return m_RichText; } set { m_RichText = value; } }
    }
}
