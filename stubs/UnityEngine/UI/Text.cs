// Stand-in for Unity's UnityEngine.UI.Text (with UnityEngine's FontStyle, TextAnchor, wrap modes, TextGenerator and UICharInfo): the string and its font settings, and a plain size estimate in place of real glyph layout.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine {
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

    public struct UICharInfo {
        public Vector2 cursorPos;
        public float charWidth;
    }
    public struct UILineInfo {
        public int startCharIdx;
        public int height;
        public float topY;
        public float leading;
    }

    /// <summary>A plain estimate of a text's layout: each character is half the font size wide, each line 1.15 font sizes high.</summary>
    public sealed class TextGenerator {
        readonly List<UICharInfo> m_Characters = new List<UICharInfo>();
        readonly List<UILineInfo> m_Lines = new List<UILineInfo>();
        public TextGenerator() { }
        public TextGenerator(int initialCapacity) { }

        public IList<UICharInfo> characters { get { return m_Characters; } }
        public IList<UILineInfo> lines { get { return m_Lines; } }
        public int characterCount { get { return m_Characters.Count; } }
        public int characterCountVisible { get { return m_Characters.Count; } }
        public int lineCount { get { return m_Lines.Count; } }
        public Rect rectExtents { get; private set; }
        public int fontSizeUsedForBestFit { get; private set; }

        public void Invalidate() { m_Characters.Clear(); m_Lines.Clear(); rectExtents = new Rect(); }
        public UICharInfo[] GetCharactersArray() { return m_Characters.ToArray(); }
        public UILineInfo[] GetLinesArray() { return m_Lines.ToArray(); }

        internal static float CharWidth(int fontSize) { return fontSize * 0.5f; }
        internal static float LineHeight(int fontSize, float lineSpacing) { return fontSize * 1.15f * lineSpacing; }

        /// <summary>Lays the characters out in the rect, line by line, aligned as the anchor says.</summary>
        internal void Populate(string text, int fontSize, float lineSpacing, TextAnchor anchor, Rect extents) {
            Invalidate();
            // Here the used size is always the set font size, and best fit, wrapping and overflow
            // are never applied. Unity's generator picks a size between the min and the max when
            // best fit is on, and wraps lines at the rect.
            fontSizeUsedForBestFit = fontSize;
            rectExtents = extents;
            var lineTexts = (text ?? "").Split('\n');
            float lineHeight = LineHeight(fontSize, lineSpacing), cw = CharWidth(fontSize);
            float totalHeight = lineHeight * lineTexts.Length;
            int column = (int)anchor % 3, row = (int)anchor / 3;
            float top = row == 0 ? extents.yMax : row == 1 ? extents.center.y + totalHeight / 2 : extents.yMin + totalHeight;
            int index = 0;
            for (int l = 0; l < lineTexts.Length; l++) {
                var line = lineTexts[l];
                float width = line.Length * cw;
                float x = column == 0 ? extents.xMin : column == 1 ? extents.center.x - width / 2 : extents.xMax - width;
                float y = top - l * lineHeight;
                m_Lines.Add(new UILineInfo { startCharIdx = index, height = (int)lineHeight, topY = y, leading = 0 });
                for (int i = 0; i < line.Length; i++) m_Characters.Add(new UICharInfo { cursorPos = new Vector2(x + i * cw, y), charWidth = cw });
                if (l < lineTexts.Length - 1) m_Characters.Add(new UICharInfo { cursorPos = new Vector2(x + line.Length * cw, y), charWidth = 0 });
                index += line.Length + 1;
            }
        }
    }
}

namespace UnityEngine.UI {
    public class Text : MaskableGraphic, ILayoutElement {
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] bool m_BestFit;
        [SerializeField] int m_MinSize = 10;
        [SerializeField] int m_MaxSize = 40;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] bool m_AlignByGeometry;
        [SerializeField] bool m_RichText = true;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        [SerializeField] VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;
        [SerializeField] float m_LineSpacing = 1f;
        [SerializeField] [TextArea(3, 10)] protected string m_Text = string.Empty;
        [System.NonSerialized] TextGenerator m_TextCache;
        [System.NonSerialized] TextGenerator m_TextCacheForLayout;

        protected Text() { }

        public virtual string text {
            get { return m_Text; }
            set {
                if (string.IsNullOrEmpty(value)) {
                    if (string.IsNullOrEmpty(m_Text)) return;
                    m_Text = "";
                    SetVerticesDirty();
                } else if (m_Text != value) {
                    m_Text = value;
                    SetVerticesDirty();
                    SetLayoutDirty();
                }
            }
        }
        public Font font { get { return m_Font; } set { if (m_Font != value) { m_Font = value; SetAllDirty(); } } }
        /// <summary>
        /// Here setting the size only stores it. Unity's Text marks its vertices and layout dirty
        /// when the size changes.
        /// </summary>
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; } }
        public bool resizeTextForBestFit { get { return m_BestFit; } set { m_BestFit = value; } }
        public int resizeTextMinSize { get { return m_MinSize; } set { m_MinSize = value; } }
        public int resizeTextMaxSize { get { return m_MaxSize; } set { m_MaxSize = value; } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
        public bool alignByGeometry { get { return m_AlignByGeometry; } set { m_AlignByGeometry = value; } }
        public bool supportRichText { get { return m_RichText; } set { m_RichText = value; } }
        public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { m_HorizontalOverflow = value; } }
        public VerticalWrapMode verticalOverflow { get { return m_VerticalOverflow; } set { m_VerticalOverflow = value; } }
        public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; } }
        public float pixelsPerUnit { get { var c = canvas; return c != null ? c.scaleFactor : 1f; } }

        /// <summary>
        /// Always null in this stub, unlike Unity, which returns the font material's texture when
        /// there is one.
        /// </summary>
        public override Texture mainTexture { get { return null; } }

        /// <summary>The text as it shows, rich-text tags removed.</summary>
        internal string shownText { get { return m_RichText ? Regex.Replace(m_Text ?? "", "</?(b|i|size|color|material|quad)(=[^>]*)?>", "") : (m_Text ?? ""); } }

        /// <summary>
        /// Here each read lays the text out again through Populate. Unity's cachedTextGenerator
        /// only returns the cached generator, which is filled when the mesh is built.
        /// </summary>
        public TextGenerator cachedTextGenerator { get { return Generate(ref m_TextCache); } }
        public TextGenerator cachedTextGeneratorForLayout { get { return Generate(ref m_TextCacheForLayout); } }
        TextGenerator Generate(ref TextGenerator cache) {
            if (cache == null) cache = new TextGenerator();
            var rt = rectTransform;
            cache.Populate(shownText, m_FontSize, m_LineSpacing, m_Alignment, rt != null ? rt.rect : new Rect());
            return cache;
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0; } }
        /// <summary>An estimate: the longest line at half the font size a character.</summary>
        public virtual float preferredWidth {
            get {
                int longest = 0;
                foreach (var line in shownText.Split('\n')) if (line.Length > longest) longest = line.Length;
                return longest * TextGenerator.CharWidth(m_FontSize);
            }
        }
        public virtual float flexibleWidth { get { return -1; } }
        public virtual float minHeight { get { return 0; } }
        /// <summary>An estimate: the lines, wrapped at the rect's width when wrapping, at 1.15 font sizes each.</summary>
        public virtual float preferredHeight {
            get {
                var rt = rectTransform;
                float width = rt != null ? rt.rect.width : 0f;
                float cw = TextGenerator.CharWidth(m_FontSize);
                int lines = 0;
                foreach (var line in shownText.Split('\n')) {
                    int count = 1;
                    if (m_HorizontalOverflow == HorizontalWrapMode.Wrap && width > cw && line.Length * cw > width)
                        count = Mathf.CeilToInt(line.Length * cw / width);
                    lines += count;
                }
                return lines * TextGenerator.LineHeight(m_FontSize, m_LineSpacing);
            }
        }
        public virtual float flexibleHeight { get { return -1; } }
        public virtual int layoutPriority { get { return 0; } }

        public void FontTextureChanged() { SetAllDirty(); }
        public override void SetNativeSize() { }
        public override string ToString() { return m_Text; }
    }
}
