/*
 * For a base type, builds a sorted list of the concrete, non-generic types in its assembly that
 * can be assigned to it, plus matching GUIContent labels. Each label is the inheritance path below
 * the base type. An optional null entry, labelled "noone", sorts first. Get caches one instance
 * per base type; GetOnce always builds a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class ScriptInfo {
	private static Dictionary<Type, ScriptInfo> scriptSearchIndexer = new Dictionary<Type, ScriptInfo>();

	public Type BaseClass;
	public List<Type> Subtypes;
	public GUIContent[] Names;

	private ScriptInfo(Type _baseClass, bool _includeBase, bool _includeNull) {
		BaseClass = _baseClass;
		Type[] types = Assembly.GetAssembly(_baseClass).GetTypes();
		Subtypes = new List<Type>();
		foreach (Type type in types) {
			// A type is assignable to itself, so a concrete base type gets listed here and is then
			// removed below unless it was asked for.
			if (_baseClass.IsAssignableFrom(type) && !type.ContainsGenericParameters && !type.IsAbstract)
				Subtypes.Add(type);
		}

		if (_includeNull)
			Subtypes.Insert(0, null);

		if (!_includeBase)
			Subtypes.Remove(_baseClass);

		Subtypes.Sort(
			(_type, _type1) => {
				if (_type == null)
					return -1;
				if (_type1 == null)
					return 1;
				return String.Compare(GetFullPath(_type, _baseClass), GetFullPath(_type1, _baseClass));
			}
		);

		Names = new GUIContent[Subtypes.Count];
		for (int i = Subtypes.Count - 1; i >= 0; i--) {
			if (Subtypes[i] != null)
				Names[i] = new GUIContent(GetFullPath(Subtypes[i], _baseClass));
			else
				Names[i] = new GUIContent("noone");
		}
	}

	public Type this[int _i] {
		get {
			if (_i < 0 || _i >= Subtypes.Count)
				return null;
			return Subtypes[_i];
		}
	}

	private string GetFullPath(Type _type, Type _baseClass, string _previousPath = "") {
		// Walks up the BaseType chain, prefixing each name, and stops at a direct child of the
		// base type or of object. For base B and C : A : B, the result is "A/C".
		if (_type.BaseType == typeof(object) || _type.BaseType == _baseClass || _type == _baseClass) {
			return _previousPath != string.Empty ? _type.Name + "/" + _previousPath : _type.Name;
		}
		else {
			return GetFullPath(_type.BaseType, _baseClass, _previousPath != string.Empty ? _type.Name + "/" + _previousPath : _type.Name);
		}
	}

	public int FindIndex(Type _targetClass) {
		return Subtypes.IndexOf(_targetClass);
	}

	public static ScriptInfo Get(Type _baseClass, bool includeBase) {
		// The cache key is the base type alone, so the includeBase of the first call for a type
		// decides what every later call gets.
		if (scriptSearchIndexer.ContainsKey(_baseClass)) {
			return scriptSearchIndexer[_baseClass];
		}
		else {
			ScriptInfo newValue = new ScriptInfo(_baseClass, includeBase, true);
			scriptSearchIndexer.Add(_baseClass, newValue);
			return newValue;
		}
	}

	public static ScriptInfo GetOnce(Type _baseClass, bool includeBase, bool includeNull) {
		return new ScriptInfo(_baseClass, includeBase, includeNull);
	}
}
