using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// The asset helpers of the component framework. Sub-assets (components, settings) are held by
	/// a main asset (a Database): in the editor that is the asset file; here each sub-asset is
	/// recorded with the asset that holds it, when a database loads or a sub-asset is added.
	/// </summary>
	public static class EditorTools
	{
		private static readonly Dictionary<Object, Object> holders = new Dictionary<Object, Object>();

		public static void AddObjectToAsset(Object _object, Object _asset)
		{
			if (_object == null || _asset == null)
				return;
			holders[_object] = _asset;
#if UNITY_EDITOR
			UnityEditor.AssetDatabase.AddObjectToAsset(_object, _asset);
#endif
		}

		/// <summary>
		/// _object itself or the first asset of type T that holds it, directly or through others.
		/// </summary>
		public static T FindOfType<T>(Object _object) where T : Object
		{
			for (Object o = _object; o != null; o = holders.TryGetValue(o, out Object holder) ? holder : null)
			{
				var found = o as T;
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// Every asset of type T held in the same main asset as _object.
		/// </summary>
		public static List<T> FindOfTypeAll<T>(Object _object) where T : Object
		{
			Object main = Main(_object);
			var found = new List<T>();
			foreach (KeyValuePair<Object, Object> pair in holders)
				if (pair.Key is T && pair.Key != null && Main(pair.Key) == main)
					found.Add((T) pair.Key);
			return found;
		}

		private static Object Main(Object _object)
		{
			while (holders.TryGetValue(_object, out Object holder))
				_object = holder;
			return _object;
		}

		/// <summary>
		/// Marks an asset changed, so that the editor saves it; the game itself saves no assets.
		/// </summary>
		public static void SetDirtySafe(Object _object)
		{
#if UNITY_EDITOR
			UnityEditor.EditorUtility.SetDirty(_object);
#endif
		}
	}
}
