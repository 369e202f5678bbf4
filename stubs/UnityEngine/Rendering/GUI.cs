// Stand-in for Unity's UnityEngine.GUI and GUIContent (the immediate-mode GUI): GUI.changed as state; drawing does nothing.
namespace UnityEngine {
    public static class GUI {
        public static bool changed { get; set; }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
    }

    public class GUIContent {
        public string text { get; set; } = "";

        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
    }
}
