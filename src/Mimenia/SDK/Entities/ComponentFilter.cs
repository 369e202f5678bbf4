using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// Named values that the entities of an entry read (FilterValues): a yard's animal and its
	/// limits, an animal's size and speed.
	/// </summary>
	[ComponentUpdate(UpdateEvent.Noone)]
	public class ComponentFilter : ComponentBase<ComponentFilterSettings, ComponentFilterData>
	{
		public override string NameShort()
		{
			return "FILTER";
		}

		public override string NameFull()
		{
			return "Filter";
		}
	}

	[Serializable]
	public class ComponentFilterData : ComponentDataBase<ComponentFilter, ComponentFilterSettings>
	{
	}

	public class ComponentFilterSettings : ComponentSettingsBase
	{
		[Serializable]
		public class Value
		{
			public string key;

			/// <summary>
			/// A number or a text.
			/// </summary>
			public string value;

			/// <summary>
			/// An asset (an entry, a task generator).
			/// </summary>
			public ScriptableObject reference;
		}

		public List<Value> values = new List<Value>();

		/// <summary>
		/// The first value that refers to a T (whatever its key); null when none does.
		/// </summary>
		public T GetValue<T>() where T : ScriptableObject
		{
			foreach (Value value in values)
			{
				var found = value.reference as T;
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// The value under _key as a T; _default when there is none.
		/// </summary>
		public T GetValue<T>(string _key, T _default)
		{
			Value found = values.Find(_v => _v.key == _key);
			if (found == null)
				return _default;
			if (typeof(UnityEngine.Object).IsAssignableFrom(typeof(T)))
				return found.reference is T ? (T) (object) found.reference : _default;
			return (T) Convert.ChangeType(found.value, typeof(T), CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// A filter value that names an entry of a database (a customer's order generator, a
	/// TaskData): the entities read it with ComponentFilterSettings.GetValue.
	/// </summary>
	public class FilterDatabaseLocalData : ScriptableObject
	{
		public DatabaseEntry Entry;
	}
}
