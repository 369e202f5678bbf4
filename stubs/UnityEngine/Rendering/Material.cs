// Stand-in for Unity's UnityEngine.Material and Shader: the shader and the material's properties (colors, floats, vectors, textures with offset and scale), kept by name.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public sealed class Shader : Object {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
        static readonly List<string> propertyNames = new List<string>();

        Shader() { }
        /// <summary>The shader of that name (the stand-in has every shader, as a named placeholder).</summary>
        public static Shader Find(string name) {
            if (string.IsNullOrEmpty(name)) return null;
            if (!shaders.TryGetValue(name, out var s) || !s) shaders[name] = s = new Shader { name = name };
            return s;
        }
        public static int PropertyToID(string name) {
            if (!propertyIds.TryGetValue(name, out var id)) { id = propertyNames.Count; propertyNames.Add(name); propertyIds[name] = id; }
            return id;
        }
        internal static string IDToProperty(int id) { return id >= 0 && id < propertyNames.Count ? propertyNames[id] : "#" + id; }
        public bool isSupported { get { return true; } }
        public int renderQueue { get; set; } = 2000;
        public static void EnableKeyword(string keyword) { }
        public static void DisableKeyword(string keyword) { }
    }

    public class Material : Object {
        Shader m_Shader;
        List<string> m_PropertyNames = new List<string>();
        List<object> m_PropertyValues = new List<object>();
        List<string> m_Keywords = new List<string>();
        int m_RenderQueue = -1;

        Material() { }
        public Material(Shader shader) { m_Shader = shader; name = ""; }
        /// <summary>A copy of the source: its shader, properties and keywords.</summary>
        public Material(Material source) {
            if (source == null) throw new ArgumentNullException("source");
            name = source.name;
            CopyFrom(source);
        }
        [Obsolete] public Material(string contents) { name = ""; }

        void CopyFrom(Material source) {
            m_Shader = source.m_Shader;
            m_PropertyNames = new List<string>(source.m_PropertyNames);
            m_PropertyValues = new List<object>(source.m_PropertyValues);
            m_Keywords = new List<string>(source.m_Keywords);
            m_RenderQueue = source.m_RenderQueue;
        }
        public void CopyPropertiesFromMaterial(Material mat) { var shader = m_Shader; CopyFrom(mat); m_Shader = shader; }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
        public int renderQueue { get { return m_RenderQueue >= 0 ? m_RenderQueue : m_Shader != null ? m_Shader.renderQueue : 2000; } set { m_RenderQueue = value; } }
        public string[] shaderKeywords { get { return m_Keywords.ToArray(); } set { m_Keywords = new List<string>(value ?? new string[0]); } }
        public void EnableKeyword(string keyword) { if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }
        public int passCount { get { return 1; } }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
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
        /// <summary>Whether the material holds the property (the stand-in's shaders declare nothing of their own).</summary>
        public bool HasProperty(string name) { return m_PropertyNames.Contains(name) || m_PropertyNames.Contains(name + "_ST"); }
        public bool HasProperty(int nameID) { return HasProperty(Shader.IDToProperty(nameID)); }

        public void SetColor(string name, Color value) { Put(name, value); }
        public void SetColor(int nameID, Color value) { SetColor(Shader.IDToProperty(nameID), value); }
        /// <summary>The colour; "_Color", unset, is white, as the shaders' default.</summary>
        public Color GetColor(string name) { return TryGet(name, out Color c) ? c : TryGet(name, out Vector4 v) ? (Color)v : name == "_Color" ? Color.white : default(Color); }
        public Color GetColor(int nameID) { return GetColor(Shader.IDToProperty(nameID)); }
        public void SetVector(string name, Vector4 value) { Put(name, value); }
        public void SetVector(int nameID, Vector4 value) { SetVector(Shader.IDToProperty(nameID), value); }
        public Vector4 GetVector(string name) { return TryGet(name, out Vector4 v) ? v : TryGet(name, out Color c) ? (Vector4)c : default(Vector4); }
        public Vector4 GetVector(int nameID) { return GetVector(Shader.IDToProperty(nameID)); }
        public void SetFloat(string name, float value) { Put(name, value); }
        public void SetFloat(int nameID, float value) { SetFloat(Shader.IDToProperty(nameID), value); }
        public float GetFloat(string name) { return TryGet(name, out float f) ? f : 0f; }
        public float GetFloat(int nameID) { return GetFloat(Shader.IDToProperty(nameID)); }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }
        public void SetTexture(string name, Texture value) { Put(name, value); }
        public void SetTexture(int nameID, Texture value) { SetTexture(Shader.IDToProperty(nameID), value); }
        public Texture GetTexture(string name) { return TryGet(name, out Texture t) ? t : null; }
        public Texture GetTexture(int nameID) { return GetTexture(Shader.IDToProperty(nameID)); }

        /// <summary>Offset and scale of a texture are kept as its "_ST" vector (scale in xy, offset in zw), as Unity's shaders read them.</summary>
        Vector4 TextureST(string name) { return TryGet(name + "_ST", out Vector4 st) ? st : new Vector4(1, 1, 0, 0); }
        public void SetTextureOffset(string name, Vector2 value) { var st = TextureST(name); Put(name + "_ST", new Vector4(st.x, st.y, value.x, value.y)); }
        public void SetTextureOffset(int nameID, Vector2 value) { SetTextureOffset(Shader.IDToProperty(nameID), value); }
        public Vector2 GetTextureOffset(string name) { var st = TextureST(name); return new Vector2(st.z, st.w); }
        public Vector2 GetTextureOffset(int nameID) { return GetTextureOffset(Shader.IDToProperty(nameID)); }
        public void SetTextureScale(string name, Vector2 value) { var st = TextureST(name); Put(name + "_ST", new Vector4(value.x, value.y, st.z, st.w)); }
        public void SetTextureScale(int nameID, Vector2 value) { SetTextureScale(Shader.IDToProperty(nameID), value); }
        public Vector2 GetTextureScale(string name) { var st = TextureST(name); return new Vector2(st.x, st.y); }
        public Vector2 GetTextureScale(int nameID) { return GetTextureScale(Shader.IDToProperty(nameID)); }

        public void Lerp(Material start, Material end, float t) {
            foreach (var key in end.m_PropertyNames) {
                if (end.TryGet(key, out Color ce)) SetColor(key, Color.Lerp(start.GetColor(key), ce, t));
                else if (end.TryGet(key, out float fe)) SetFloat(key, Mathf.Lerp(start.GetFloat(key), fe, t));
                else if (end.TryGet(key, out Vector4 ve)) SetVector(key, Vector4.Lerp(start.GetVector(key), ve, t));
            }
        }
    }
}
