// Part of the stand-in for Unity's Object.Instantiate: copies a hierarchy with its components and
// their serialized fields, remapping references to objects inside the copied hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn {
    public static class Serialization {
        /// <summary>Whether Unity would serialize this field: public or [SerializeField], not [NonSerialized], of a type Unity keeps.</summary>
        public static bool IsSerialized(FieldInfo f) {
            if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized) return false;
            if (f.DeclaringType.Assembly == typeof(Object).Assembly) return true;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return IsSerializableType(f.FieldType);
        }
        public static bool IsSerializableType(Type t) {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.Assembly == typeof(Object).Assembly) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericTypeDefinition;
        }
        public static IEnumerable<FieldInfo> Fields(Type type, Type stopAt) {
            for (var t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) yield return f;
        }
        internal static object NewInstance(Type t) {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        }
    }

    static class Cloner {
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldSpace = false) {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) {
                var copy = (Object)Serialization.NewInstance(original.GetType());
                CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var wasLoading = Engine.LoadingAsset;
            Engine.LoadingAsset = true;
            GameObject root;
            try { root = CopyHierarchy(source, map); }
            finally { Engine.LoadingAsset = wasLoading; }
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
                CopyFields(pair.Key, pair.Value, map, 0);
            foreach (var pair in map.Where(p => p.Key is Transform)) ((Transform)pair.Value).CopyState((Transform)pair.Key);
            root.name = source.name + "(Clone)";
            var before = new HashSet<Behaviour>();
            foreach (var go in root.SelfAndDescendants()) { go.isAsset = false; Engine.Register(go); }
            if (parent != null) root.transform.SetParent(parent, worldSpace);
            else if (source.transform.parent != null && !position.HasValue) { root.transform.position = source.transform.position; root.transform.rotation = source.transform.rotation; }
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            Engine.ActivationChanged(root, before);
            return original is Component c ? map[c] : root;
        }

        static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map) {
            var go = new GameObject(source.name);
            map[source] = go;
            go.layer = source.layer; go.tag = source.tag;
            if (source.transform is RectTransform) go.AddComponent<RectTransform>();
            map[source.transform] = go.transform;
            foreach (var c in source.components.Where(c => !(c is Transform) && !c.destroyed)) {
                var copy = (Component)Serialization.NewInstance(c.GetType());
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform) CopyHierarchy(child.gameObject, map).transform.SetParent(go.transform, false);
            if (!source.activeSelf) go.SetActive(false);
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth) {
            var stop = from is Object ? (from is MonoBehaviour ? typeof(MonoBehaviour) : from is ScriptableObject ? typeof(ScriptableObject) : from is Component ? typeof(Component) : typeof(Object)) : null;
            foreach (var f in Serialization.Fields(from.GetType(), stop)) f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
            if (from is Behaviour b) ((Behaviour)to).SetEnabledSilently(b.enabled);
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth) {
            // A null field stays null in the copy, while Unity's serializer does not keep null for
            // a field of a custom serializable class and gives the clone a new instance there.
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var t = value.GetType();
            // Past ten levels of nesting, the copy shares the source object as it is, while
            // Unity's serializer stops at its depth limit and does not carry deeper data over.
            if (t.IsPrimitive || t.IsEnum || value is string || depth > 10) return value;
            if (value is Array array) {
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var item in list) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return value;
            if (!Serialization.IsSerializableType(t)) return value;
            var obj = Serialization.NewInstance(t);
            CopyFields(value, obj, map, depth + 1);
            // As Unity's copy deserializes it, a copied serializable object hears OnAfterDeserialize.
            (obj as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return obj;
        }
    }
}
