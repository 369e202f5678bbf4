/*
 * Wraps a string-keyed dictionary and an object list as JSON object and array types that serialize
 * through MiniJson, and adds typed lookups with fallbacks. The FromJson methods return null
 * whenever the parsed root is not the requested type. The JSONHelper getters turn a null object or
 * a missing key into a default value instead of throwing.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using JetBrains.Annotations;

public class JsonObject : Dictionary<string, object>
{
	#region Constructors

	public JsonObject()
	{
	}

	public JsonObject(IDictionary<string, object> _dictionary) : base(_dictionary)
	{
	}
	#endregion


	#region Properties

	/// <summary>
	/// Read-only lookup that yields _default when the key is absent, where the plain dictionary
	/// indexer would throw.
	/// </summary>
	public object this[string _key, object _default]
	{
		get { return JSONHelper.Get(this, _key, _default); }
	}
	#endregion


	#region Methods

	public void Set(string _key, object _value)
	{
		this.Replace(_key, _value);
	}

	public string ToJson()
	{
		return ToJson(this);
	}

	public static string ToJson(JsonObject _object)
	{
		return MiniJson.Serialize(_object);
	}

	public static JsonObject FromJson(string _jsonString)
	{
		// The as cast makes this null when the text parses to anything other than a JsonObject.
		return MiniJson.Deserialize(_jsonString) as JsonObject;
	}

	public override string ToString()
	{
		// Falls back to an empty string if the formatter yields null, so ToString never returns
		// null.
		return JsonFormatter.prettyPrint(ToJson(this)) ?? string.Empty;
	}
	#endregion
}

public class JsonArray : List<object>
{
	#region Constructors

	public JsonArray()
	{
	}

	public JsonArray(IEnumerable<object> collection) : base(collection)
	{
	}

	public JsonArray(int capacity) : base(capacity)
	{
	}
	#endregion


	#region Methods

	public string ToJson()
	{
		return ToJson(this);
	}

	public static string ToJson(JsonArray _object)
	{
		return MiniJson.Serialize(_object);
	}

	public static JsonArray FromJson(string _jsonString)
	{
		return MiniJson.Deserialize(_jsonString) as JsonArray;
	}
	#endregion
}

public static class JSONHelper
{
	#region Methods

	public static TResult Get<TResult>(this JsonObject _obj, string _key, TResult _default = default(TResult))
	{
		if (_obj == null || !_obj.ContainsKey(_key))
			return _default;
		return _obj[_key].Cast(_default);
	}

	/// <summary>
	/// Leaves _value untouched when the object is null or lacks the key, so a caller can preload
	/// its default into the variable.
	/// </summary>
	public static void Get<TResult>(this JsonObject _obj, string _key, ref TResult _value)
	{
		if (_obj == null || !_obj.ContainsKey(_key))
			return;
		_value = _obj[_key].Cast(_value);
	}

	/// <summary>
	/// A missing key or null object yields a freshly constructed TResult rather than null.
	/// </summary>
	[NotNull]
	public static TResult GetForced<TResult>(this JsonObject _obj, string _key) where TResult : new()
	{
		if (_obj == null || !_obj.ContainsKey(_key))
			return new TResult();
		return _obj[_key].CastNew<TResult>();
	}
	#endregion
}
