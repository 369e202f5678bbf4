using System;
using System.Collections.Generic;
using UnityEngine;

public enum EntryTypes
{
	Entity,
	Item
}

/// <summary>
/// One record of a Database, found by its id.
/// </summary>
public abstract class DatabaseEntry : ScriptableObject
{
	public int id;

	/// <summary>
	/// The database holding this entry; set when the database loads.
	/// </summary>
	[NonSerialized]
	public Database Owner;

	public Sprite icon;

	public abstract EntryTypes Type { get; }

	public virtual string GetCategoryKey()
	{
		return GetCategoryID().ToString();
	}

	public virtual byte GetCategoryID()
	{
		return 0;
	}

	public virtual void SetCategory(byte _categoryID)
	{
	}

	/// <summary>
	/// A copy of this entry under another id, in the same database.
	/// </summary>
	public virtual DatabaseEntry Duplicate(int _id)
	{
		var copy = Instantiate(this);
		copy.name = name;
		copy.id = _id;
		copy.Owner = Owner;
		return copy;
	}
}

/// <summary>
/// A data asset holding entries by id.
/// </summary>
public abstract class Database : ScriptableObject
{
	public List<DatabaseEntry> entries = new List<DatabaseEntry>();

	protected virtual void OnEnable()
	{
		foreach (var entry in entries)
			if (entry != null)
				entry.Owner = this;
	}

	/// <summary>
	/// Null for an id no entry has.
	/// </summary>
	public DatabaseEntry this[int _id]
	{
		get { return entries.Find(e => e != null && e.id == _id); }
	}

	public int maxID
	{
		get
		{
			int max = 0;
			foreach (var entry in entries)
				if (entry != null && entry.id > max)
					max = entry.id;
			return max;
		}
	}

	public List<DatabaseEntry> GetByCategory(byte _category)
	{
		return entries.FindAll(e => e != null && e.GetCategoryID() == _category);
	}

	public virtual string GetCategory(byte _index)
	{
		return _index.ToString();
	}
}

/// <summary>
/// Marks an int field as the id of an entry of the given database.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class IdAttribute : PropertyAttribute
{
	public readonly Type DatabaseType;

	public IdAttribute(Type _databaseType)
	{
		DatabaseType = _databaseType;
	}
}

/// <summary>
/// Limits the entries the inspector offers for a field to the named category.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DatabaseEntryFilterAttribute : PropertyAttribute
{
	public readonly string Category;

	public DatabaseEntryFilterAttribute(string _category)
	{
		Category = _category;
	}
}
