using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Mimenia.SDK;
using UnityEngine;

/// <summary>
/// The SDK's extension methods that the scripts call without a using of their own.
/// </summary>
public static partial class Extensions {
    public static T Get<T>(this IList<T> _list, int _index, T _default = default(T)) {
        return _list != null && _index >= 0 && _index < _list.Count ? _list[_index] : _default;
    }

    /// <summary>
    /// The element at the index clamped into the list; default for an empty list.
    /// </summary>
    public static T GetClamped<T>(this IList<T> _list, int _index) {
        return _list.Count == 0 ? default(T) : _list[Mathf.Clamp(_index, 0, _list.Count - 1)];
    }

    /// <summary>
    /// A list of the array's elements.
    /// </summary>
    public static List<T> ToList<T>(this T[] _array) {
        return new List<T>(_array);
    }

    public static bool IsInRange<T>(this IList<T> _list, int _index) {
        return _list != null && _index >= 0 && _index < _list.Count;
    }

    public static T First<T>(this IList<T> _list, T _default = default(T)) {
        return _list != null && _list.Count > 0 ? _list[0] : _default;
    }

    public static T GetRandom<T>(this IList<T> _list, T _default = default(T)) {
        return _list != null && _list.Count > 0 ? _list[UnityEngine.Random.Range(0, _list.Count)] : _default;
    }

    /// <summary>
    /// Count of a collection that may be null.
    /// </summary>
    public static int CountSafe<T>(this ICollection<T> _collection) {
        return _collection != null ? _collection.Count : 0;
    }

    /// <summary>
    /// Shuffles the list in place and returns it.
    /// </summary>
    public static IList<T> Shuffle<T>(this IList<T> _list) {
        for (int i = _list.Count - 1; i > 0; i--) {
            int j = UnityEngine.Random.Range(0, i + 1);
            T tmp = _list[i];
            _list[i] = _list[j];
            _list[j] = tmp;
        }
        return _list;
    }

    /// <summary>
    /// A new list with the items of the list or array (a copy to change or walk while the original
    /// changes).
    /// </summary>
    public static List<T> ToList<T>(this IList<T> _list) {
        return new List<T>(_list);
    }

    public static int IndexOf<T>(this IList<T> _list, Predicate<T> _match) {
        for (int i = 0; i < _list.Count; i++)
            if (_match(_list[i]))
                return i;
        return -1;
    }

    public static bool Contains<T>(this IEnumerable<T> _items, Predicate<T> _match) {
        foreach (var item in _items)
            if (_match(item))
                return true;
        return false;
    }

    public static bool Contains<T>(this T[] _array, T _value) {
        return Array.IndexOf(_array, _value) >= 0;
    }

    /// <summary>
    /// Adds the value unless the list already holds it; true when added.
    /// </summary>
    public static bool AddOnce<T>(this ICollection<T> _list, T _value) {
        if (_list.Contains(_value))
            return false;
        _list.Add(_value);
        return true;
    }

    /// <summary>
    /// Replaces each occurrence of the old value with the new one.
    /// </summary>
    public static void Replace<T>(this IList<T> _list, T _old, T _new) {
        var comparer = EqualityComparer<T>.Default;
        for (int i = 0; i < _list.Count; i++)
            if (comparer.Equals(_list[i], _old))
                _list[i] = _new;
    }

    /// <summary>
    /// Sets the value whether or not the key exists.
    /// </summary>
    public static void Replace<TKey, TValue>(this IDictionary<TKey, TValue> _dictionary, TKey _key, TValue _value) {
        _dictionary[_key] = _value;
    }

    public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> _dictionary, TKey _key, TValue _default = default(TValue)) {
        TValue value;
        return _key != null && _dictionary.TryGetValue(_key, out value) ? value : _default;
    }

    /// <summary>
    /// The value for the key, added as a new instance when missing.
    /// </summary>
    public static TValue GetOrNew<TKey, TValue>(this IDictionary<TKey, TValue> _dictionary, TKey _key) where TValue : new() {
        TValue value;
        if (!_dictionary.TryGetValue(_key, out value))
            _dictionary[_key] = value = new TValue();
        return value;
    }

    /// <summary>
    /// True when the value has any of the flag's bits.
    /// </summary>
    public static bool CheckFlag<T>(this T _value, T _flag) where T : struct, Enum {
        return (Convert.ToInt64(_value) & Convert.ToInt64(_flag)) != 0;
    }

    public static void Execute(this Action _action) {
        if (_action != null)
            _action();
    }

    public static void Execute<T>(this Action<T> _action, T _arg) {
        if (_action != null)
            _action(_arg);
    }

    public static void Execute<T1, T2>(this Action<T1, T2> _action, T1 _arg1, T2 _arg2) {
        if (_action != null)
            _action(_arg1, _arg2);
    }

    /// <summary>
    /// The sign of each coordinate (1 for zero).
    /// </summary>
    public static Vector3 Sign(this Vector3 _vector) {
        return new Vector3(Mathf.Sign(_vector.x), Mathf.Sign(_vector.y), Mathf.Sign(_vector.z));
    }

    /// <summary>
    /// Each coordinate rounded up to a whole number.
    /// </summary>
    public static Vector3 Ceil(this Vector3 _vector) {
        return new Vector3(Mathf.Ceil(_vector.x), Mathf.Ceil(_vector.y), Mathf.Ceil(_vector.z));
    }

    public static Vector3 SetY(this Vector3 _vector, float _y) {
        _vector.y = _y;
        return _vector;
    }

    /// <summary>
    /// A random offset on the ground plane: x and z scaled by random factors in the range, y zero.
    /// </summary>
    public static Vector3 RandomXZ(this Vector3 _size, float _min, float _max) {
        return new Vector3(_size.x * UnityEngine.Random.Range(_min, _max), 0f, _size.z * UnityEngine.Random.Range(_min, _max));
    }

    /// <summary>
    /// A random offset on the ground plane within a size given as x and z.
    /// </summary>
    public static Vector3 RandomXZ(this Vector2 _size, float _min, float _max) {
        return RandomXZ(new Vector3(_size.x, 0f, _size.y), _min, _max);
    }

    /// <summary>
    /// Each axis scaled by its own random factor in the range.
    /// </summary>
    public static Vector3 RandomXYZ(this Vector3 _size, float _min, float _max) {
        return new Vector3(_size.x * UnityEngine.Random.Range(_min, _max), _size.y * UnityEngine.Random.Range(_min, _max), _size.z * UnityEngine.Random.Range(_min, _max));
    }

    /// <summary>
    /// The common part of two bounds, touching faces included (it may be flat); null when apart.
    /// </summary>
    public static Bounds? GetIntersect(this Bounds _a, Bounds _b) {
        Vector3 min = Vector3.Max(_a.min, _b.min), max = Vector3.Min(_a.max, _b.max);
        if (min.x > max.x || min.y > max.y || min.z > max.z)
            return null;
        var result = new Bounds();
        result.SetMinMax(min, max);
        return result;
    }

    /// <summary>
    /// Whether the point lies in the box on the ground plane (x and z; the height is not looked at).
    /// </summary>
    public static bool IsInside(this Vector3 _point, Bounds _bounds) {
        return _point.x >= _bounds.min.x && _point.x <= _bounds.max.x && _point.z >= _bounds.min.z && _point.z <= _bounds.max.z;
    }

    /// <summary>
    /// A random point in the box; with _flat at the height of its centre.
    /// </summary>
    public static Vector3 GetRandomPoint(this Bounds _bounds, bool _flat = false) {
        Vector3 min = _bounds.min, max = _bounds.max;
        return new Vector3(UnityEngine.Random.Range(min.x, max.x),
            _flat ? _bounds.center.y : UnityEngine.Random.Range(min.y, max.y),
            UnityEngine.Random.Range(min.z, max.z));
    }

    public static bool HasParameter(this Animator _animator, int _nameHash) {
        foreach (var parameter in _animator.parameters)
            if (parameter.nameHash == _nameHash)
                return true;
        return false;
    }

    /// <summary>
    /// The centre of the box in world space.
    /// </summary>
    public static Vector3 GetPoint(this BoxCollider _collider) {
        return _collider.transform.TransformPoint(_collider.center);
    }

    public static Vector2 xz(this Vector3 _vector) {
        return new Vector2(_vector.x, _vector.z);
    }

    /// <summary>
    /// The first descendant with the name, searched depth first; null when none.
    /// </summary>
    public static GameObject FindChildGameObject(this GameObject _root, string _name) {
        foreach (Transform child in _root.transform) {
            if (child.name == _name)
                return child.gameObject;
            var found = FindChildGameObject(child.gameObject, _name);
            if (found != null)
                return found;
        }
        return null;
    }

    public static string Localize(this string _key) {
        return Language.Get(_key);
    }

    /// <summary>
    /// The localized text with its first letter in upper case.
    /// </summary>
    public static string CapitalLocalize(this string _key) {
        var text = Language.Get(_key);
        return string.IsNullOrEmpty(text) ? text : char.ToUpper(text[0]) + text.Substring(1);
    }

    /// <summary>
    /// Converts a value read from JSON (long, double, string, bool) to the type of the default;
    /// the default when null or not convertible.
    /// </summary>
    public static T Cast<T>(this object _value, T _default = default(T)) {
        if (_value is T)
            return (T)_value;
        if (_value == null)
            return _default;
        try {
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
                return (T)(_value is string ? Enum.Parse(type, (string)_value, true) : Enum.ToObject(type, Convert.ToInt64(_value)));
            return (T)Convert.ChangeType(_value, type, CultureInfo.InvariantCulture);
        } catch (Exception) {
            return _default;
        }
    }

    /// <summary>
    /// As Cast, but a new instance instead of null.
    /// </summary>
    public static T CastNew<T>(this object _value) where T : new() {
        var result = _value.Cast<T>();
        return result != null ? result : new T();
    }

    public static JsonArray Serialize<T>(this IEnumerable<T> _items) where T : ISerializable<JsonObject> {
        var array = new JsonArray();
        foreach (var item in _items)
            array.Add(item != null ? item.Serialize() : null);
        return array;
    }

    /// <summary>
    /// Each object of the array loaded into a new T; non-objects give null entries.
    /// </summary>
    public static T[] Deserialize<T>(this JsonArray _array) where T : ISerializable<JsonObject>, new() {
        var result = new T[_array.Count];
        for (int i = 0; i < _array.Count; i++) {
            var data = _array[i] as JsonObject;
            if (data == null)
                continue;
            result[i] = new T();
            result[i].Deserialize(data);
        }
        return result;
    }

    /// <summary>
    /// The array under the key deserialized; empty when the key is missing.
    /// </summary>
    public static T[] Deserialize<T>(this JsonObject _data, string _key) where T : ISerializable<JsonObject>, new() {
        var array = _data.Get<JsonArray>(_key);
        return array != null ? array.Deserialize<T>() : new T[0];
    }

    public static T Last<T>(this IList<T> _list) {
        return _list[_list.Count - 1];
    }

    public static int IndexOf<T>(this T[] _array, T _value) {
        return Array.IndexOf(_array, _value);
    }

    public static T[] ToArray<T>(this T[] _array) {
        return (T[])_array.Clone();
    }

    public static KeyValuePair<TKey, TValue>[] ToArray<TKey, TValue>(this Dictionary<TKey, TValue> _dictionary) {
        var pairs = new KeyValuePair<TKey, TValue>[_dictionary.Count];
        ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).CopyTo(pairs, 0);
        return pairs;
    }

    /// <summary>
    /// Starts the coroutine only where it can run: null when the object is inactive or destroyed.
    /// </summary>
    public static Coroutine StartCoroutineSafe(this MonoBehaviour _behaviour, IEnumerator _routine) {
        if (_behaviour == null || !_behaviour.gameObject.activeInHierarchy)
            return null;
        return _behaviour.StartCoroutine(_routine);
    }

    /// <summary>
    /// Stops the coroutine held in the field, if any, and clears the field.
    /// </summary>
    public static void StopCoroutine(this MonoBehaviour _behaviour, ref Coroutine _routine) {
        if (_routine != null && _behaviour != null)
            _behaviour.StopCoroutine(_routine);
        _routine = null;
    }

    /// <summary>
    /// Stops the coroutine held in the field, starts the new one and keeps it in the field.
    /// </summary>
    public static Coroutine StartCoroutine(this MonoBehaviour _behaviour, IEnumerator _routine, ref Coroutine _field) {
        _behaviour.StopCoroutine(ref _field);
        return _field = _behaviour.StartCoroutine(_routine);
    }

    /// <summary>
    /// Calls the action after the time in seconds.
    /// </summary>
    public static Coroutine CallTimeout(this MonoBehaviour _behaviour, Action _action, float _time) {
        return _behaviour.StartCoroutine(Timeout(_action, _time));
    }

    private static IEnumerator Timeout(Action _action, float _time) {
        yield return new WaitForSeconds(_time);
        _action();
    }
}

// Named by AreaSavedata's usings; the extension methods themselves are in the global Extensions.
namespace Mimenia.SDK.Extension {
}
