// Stand-in for Unity's UnityEngine.TextMesh: the 3D text's string.
namespace UnityEngine {
    public sealed class TextMesh : Component {
        string m_Text = "Hello World";

        public string text { get { return m_Text; } set { m_Text = value; } }
    }
}
