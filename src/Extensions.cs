using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The SDK's extension methods that the scripts call without a using of their own.
/// </summary>
public static partial class Extensions {
    public static T Get<T>(this IList<T> _list, int _index, T _default = default(T)) {
        return _list != null && _index >= 0 && _index < _list.Count ? _list[_index] : _default;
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
}
