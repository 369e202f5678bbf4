// Stand-in for Unity's UnityEngine.Font: a named font asset; no glyphs are rasterized.
namespace UnityEngine {
    public sealed class Font : Object {
        public Font() { }
        public Font(string name) { this.name = name; }
    }
}
