// Stand-in for Candlelight's texture helpers: a readable copy of a texture's pixels.
using UnityEngine;

namespace Candlelight {
    public static class Texture2DExtensions {
        public static Texture2D GetReadableCopy(this Texture2D texture) {
            var copy = new Texture2D(texture.width, texture.height);
            copy.SetPixels(texture.GetPixels());
            copy.Apply();
            return copy;
        }
    }
}
