using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Networking
{
	/// <summary>
	/// Data kept under a prefix: a JSON object read from a PlayerPrefs key (as the game's earlier
	/// version left its profile there), then asked for field by field.
	/// </summary>
	public static class ServerDataTransfer
	{
		private static readonly Dictionary<string, JsonObject> cache = new Dictionary<string, JsonObject>();

		public static void getDataFromPref(string _prefix, string _key)
		{
			cache[_prefix] = JsonObject.FromJson(PlayerPrefs.GetString(_key, "null")) ?? new JsonObject();
		}

		/// <summary>
		/// The field _key of the data under _prefix: a string as it is, any other value as its JSON;
		/// empty when there is none.
		/// </summary>
		public static string getCachedString(string _prefix, string _key)
		{
			JsonObject data;
			object value = null;
			if (cache.TryGetValue(_prefix, out data))
				data.TryGetValue(_key, out value);
			return value == null ? string.Empty : value as string ?? MiniJson.Serialize(value);
		}
	}
}
