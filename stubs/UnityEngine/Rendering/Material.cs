// Stand-in for Unity's UnityEngine.Material and Shader: the shader and the material's properties (colors, textures' offset and scale), kept by name.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public sealed class Shader : Object {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        Shader() { }
        /// <summary>The shader of that name (the stand-in has every shader, as a named placeholder).</summary>
        public static Shader Find(string name) {
            if (string.IsNullOrEmpty(name)) return null;
            if (!shaders.TryGetValue(name, out var s) || !s) shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object {
        Shader m_Shader;
        List<string> m_PropertyNames = new List<string>();
        List<object> m_PropertyValues = new List<object>();

        Material() { }
        public Material(Shader shader) { m_Shader = shader; name = ""; }
        /// <summary>A copy of the source: its shader and properties.</summary>
        public Material(Material source) {
            if (source == null) throw new ArgumentNullException("source");
            name = source.name;
            m_Shader = source.m_Shader;
            m_PropertyNames = new List<string>(source.m_PropertyNames);
            m_PropertyValues = new List<object>(source.m_PropertyValues);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        // ---- properties by name ----
        bool TryGet<T>(string key, out T value) {
            int i = m_PropertyNames.IndexOf(key);
            if (i >= 0 && m_PropertyValues[i] is T v) { value = v; return true; }
            value = default(T);
            return false;
        }
        void Put(string key, object value) {
            int i = m_PropertyNames.IndexOf(key);
            if (i >= 0) m_PropertyValues[i] = value;
            else { m_PropertyNames.Add(key); m_PropertyValues.Add(value); }
        }

        public void SetColor(string name, Color value) { Put(name, value); }
        /// <summary>The colour; "_Color", unset, is white, as the shaders' default.</summary>
        public Color GetColor(string name) { return TryGet(name, out Color c) ? c : name == "_Color" ? Color.white : default(Color); }

        /// <summary>Offset and scale of a texture are kept as its "_ST" vector (scale in xy, offset in zw), as Unity's shaders read them.</summary>
        Vector4 TextureST(string name) { return TryGet(name + "_ST", out Vector4 st) ? st : new Vector4(1, 1, 0, 0); }
        public void SetTextureOffset(string name, Vector2 value) { var st = TextureST(name); Put(name + "_ST", new Vector4(st.x, st.y, value.x, value.y)); }
        public Vector2 GetTextureOffset(string name) { var st = TextureST(name); return new Vector2(st.z, st.w); }
        public void SetTextureScale(string name, Vector2 value) { var st = TextureST(name); Put(name + "_ST", new Vector4(value.x, value.y, st.z, st.w)); }
        public Vector2 GetTextureScale(string name) { var st = TextureST(name); return new Vector2(st.x, st.y); }
    }
}
