// Stand-in for Unity's UnityEngine.Resources, ScriptableObject, TextAsset and JsonUtility. Resources.Load
// reads the game's views and data from JSON files under Resources/ beside the program (see DESIGN.md); art
// that is missing loads as a blank placeholder named after its path. JsonUtility.FromJsonOverwrite fills an
// object's fields by name the same way.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine {
    public class ScriptableObject : Object {
        public static ScriptableObject CreateInstance(Type type) {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            if (!Engine.LoadingAsset) so.Awaken();
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        internal void Awaken() { Engine.Call(this, "Awake"); Engine.Call(this, "OnEnable"); }
    }

    public class TextAsset : Object {
        readonly string content;
        public TextAsset() : this("") { }
        public TextAsset(string text) { content = text; }
        public string text { get { return content; } }
        /// <summary>
        /// These bytes are the UTF-8 encoding of text that was read as text, so a binary file does
        /// not come back byte for byte. Unity gives the file's raw bytes instead.
        /// </summary>
        public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(content); } }
        public override string ToString() { return content; }
    }

    public static class JsonUtility {
        /// <summary>Sets the fields named in json on target; the others keep their values.</summary>
        public static void FromJsonOverwrite(string json, object target) {
            // Populate throws when a JSON name matches no field or writable property, and it also
            // sets private fields and properties. Unity's JsonUtility skips names it cannot map
            // and only touches serialized fields.
            using (var doc = JsonDocument.Parse(json)) AssetReader.Populate(target, doc.RootElement, null);
        }
    }

    public static class Resources {
        /// <summary>The folder the assets are read from.</summary>
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml" };

        /// <summary>A new run unloads the assets of the one before: what still holds one (a static cache) sees it as null, as after a restart.</summary>
        internal static void ClearCache() {
            foreach (var asset in cache.Values.Concat(assets.Values)) if (!ReferenceEquals(asset, null)) asset.destroyed = true;
            cache.Clear(); assets.Clear();
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type type) {
            var key = path + "|" + type.FullName;
            if (cache.TryGetValue(key, out var cached) && cached) return cached;
            var asset = Read(path, type);
            if (asset != null) cache[key] = asset;
            return asset;
        }
        static Object Read(string path, Type type) {
            var basePath = Path.Combine(Root, path);
            if (type == typeof(TextAsset)) {
                var file = textExtensions.Select(e => basePath + e).FirstOrDefault(File.Exists);
                return file != null ? new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) } : null;
            }
            if (File.Exists(basePath + ".json")) {
                if (!assets.TryGetValue(path, out var asset) || !asset) assets[path] = asset = AssetReader.Read(path, File.ReadAllText(basePath + ".json"));
                if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
                return type.IsInstanceOfType(asset) ? asset : null;
            }
            var text = textExtensions.Select(e => basePath + e).FirstOrDefault(File.Exists);
            if (text != null && type.IsAssignableFrom(typeof(TextAsset))) return new TextAsset(File.ReadAllText(text)) { name = Path.GetFileName(path) };
            return Placeholder(path, type);
        }

        /// <summary>Art that no file holds (sprites, textures, audio, materials, fonts, clips) is a blank object named after its path.</summary>
        internal static Object Placeholder(string path, Type type) {
            if (type == typeof(Object) || type.IsAbstract || typeof(GameObject) == type || typeof(Component).IsAssignableFrom(type)
                || typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(TextAsset)) return null;
            var o = (Object)Activator.CreateInstance(type, true);
            o.name = path;
            return o;
        }
    }
}

namespace UnityEngine.StandIn {
    /// <summary>Builds a view (a GameObject hierarchy) or a data asset (a ScriptableObject) from its JSON.</summary>
    public static class AssetReader {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        public static Type FindType(string name) {
            if (types.TryGetValue(name, out var t)) return t;
            // The scripts' assembly may not be loaded yet when a view names its types: load what the program references.
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies().ToArray())
                foreach (var r in a.GetReferencedAssemblies())
                    try { Assembly.Load(r); } catch (System.IO.IOException) { }
            var all = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null); } });
            t = all.FirstOrDefault(x => x.FullName == name) ?? all.FirstOrDefault(x => x.Name == name && typeof(Object).IsAssignableFrom(x));
            if (t == null) throw new InvalidOperationException("No type " + name);
            return types[name] = t;
        }

        public static Object Read(string path, string json) {
            using (var doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true })) {
                var rootJson = doc.RootElement;
                var wasLoading = Engine.LoadingAsset;
                Engine.LoadingAsset = true;
                try {
                    if (rootJson.TryGetProperty("type", out var typeName) && !rootJson.TryGetProperty("components", out _)) {
                        var so = ScriptableObject.CreateInstance(FindType(typeName.GetString()));
                        so.name = Path.GetFileName(path);
                        Populate(so, rootJson, null);
                        so.Awaken();
                        return so;
                    }
                    var pending = new List<Action>();
                    var root = Build(rootJson, null, pending);
                    foreach (var p in pending) p();
                    return root;
                } finally { Engine.LoadingAsset = wasLoading; }
            }
        }

        static GameObject Build(JsonElement json, Transform parent, List<Action> pending) {
            var go = new GameObject(json.TryGetProperty("name", out var n) ? n.GetString() : "GameObject");
            if (parent != null) go.transform.SetParent(parent, false);
            if (json.TryGetProperty("tag", out var tag)) go.tag = tag.GetString();
            if (json.TryGetProperty("layer", out var layer)) go.layer = layer.GetInt32();
            if (json.TryGetProperty("components", out var comps))
                foreach (var cj in comps.EnumerateArray()) {
                    var c = go.AddComponent(FindType(cj.GetProperty("type").GetString()));
                    var data = cj.Clone();
                    pending.Add(() => Populate(c, data, go.transform.root.gameObject));
                }
            if (json.TryGetProperty("children", out var children))
                foreach (var child in children.EnumerateArray()) Build(child, go.transform, pending);
            if (json.TryGetProperty("active", out var active) && !active.GetBoolean()) go.SetActive(false);
            return go;
        }

        /// <summary>Sets each field (or, on the stand-in's own types, property) named in the JSON.</summary>
        public static void Populate(object target, JsonElement json, GameObject root) {
            var type = target.GetType();
            foreach (var prop in json.EnumerateObject()) {
                if (prop.Name == "type" && target is Object) continue;
                var field = FindField(type, prop.Name);
                if (field != null) { field.SetValue(target, Convert(prop.Value, field.FieldType, root)); continue; }
                var property = type.GetProperty(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (property != null && property.CanWrite) { property.SetValue(target, Convert(prop.Value, property.PropertyType, root)); continue; }
                throw new InvalidOperationException(type.Name + " has no field " + prop.Name);
            }
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static FieldInfo FindField(Type type, string name) {
            for (var t = type; t != null; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && (f.Name == name || f.GetCustomAttributes<UnityEngine.Serialization.FormerlySerializedAsAttribute>().Any(a => a.oldName == name))) return f;
            return null;
        }

        public static object Convert(JsonElement v, Type type, GameObject root) {
            if (v.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) return Reference(v.GetString(), type, root);
            if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (type.IsEnum) return v.ValueKind == JsonValueKind.Number ? Enum.ToObject(type, v.GetInt64()) : Enum.Parse(type, v.GetString());
            if (type == typeof(bool)) return v.GetBoolean();
            if (type.IsPrimitive || type == typeof(decimal)) return System.Convert.ChangeType(v.GetDouble(), type);
            if (type.IsArray) {
                var items = v.EnumerateArray().Select(e => Convert(e, type.GetElementType(), root)).ToArray();
                var array = Array.CreateInstance(type.GetElementType(), items.Length);
                Array.Copy(items, array, items.Length);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
                var list = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (var e in v.EnumerateArray()) list.Add(Convert(e, type.GetGenericArguments()[0], root));
                return list;
            }
            if (v.ValueKind == JsonValueKind.Array) {
                var nums = v.EnumerateArray().Select(e => (object)e.GetSingle()).ToArray();
                var ctor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == nums.Length && c.GetParameters().All(p => p.ParameterType == typeof(float)));
                if (ctor == null) throw new InvalidOperationException("Can't read " + type.Name + " from an array");
                return ctor.Invoke(nums);
            }
            var obj = Serialization.NewInstance(type);
            Populate(obj, v, root);
            return obj;
        }

        static Object Reference(string path, Type type, GameObject root) {
            if (path.StartsWith("@")) return Resources.Load(path.Substring(1), type == typeof(Object) ? typeof(Object) : type);
            if (root == null) throw new InvalidOperationException("A path inside a view needs a view: " + path);
            var t = path.Length == 0 ? root.transform : root.transform.Find(path);
            if (t == null) throw new InvalidOperationException("No object " + path + " in " + root.name);
            if (type == typeof(GameObject) || type == typeof(Object)) return t.gameObject;
            var c = t.GetComponent(type);
            if (c == null) throw new InvalidOperationException("No " + type.Name + " on " + path + " in " + root.name);
            return c;
        }
    }
}
