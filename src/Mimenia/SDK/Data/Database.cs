using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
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

	/// <summary>
	/// The settings of the entry's components made for this entry alone.
	/// </summary>
	[SerializeField]
	private List<ScriptableObject> settings = new List<ScriptableObject>();

	public abstract EntryTypes Type { get; }

	/// <summary>
	/// The database components that entries of this kind carry; none unless a kind names them.
	/// </summary>
	public virtual List<ScriptableObject> ComponentList()
	{
		return new List<ScriptableObject>();
	}

	/// <summary>
	/// Drops the entry's own component settings, which belong to the components of its category,
	/// before the category changes.
	/// </summary>
	protected void SettingsFree()
	{
		foreach (var s in settings)
			if (s != null)
				DestroyImmediate(s, true);
		settings.Clear();
	}

	internal void HoldSettings(Database _db)
	{
		foreach (var s in settings)
			EditorTools.AddObjectToAsset(s, _db);
	}

	/// <summary>
	/// Marks the entry changed, so that the editor saves its asset.
	/// </summary>
	protected void SetChanged()
	{
#if UNITY_EDITOR
		UnityEditor.EditorUtility.SetDirty(this);
#endif
	}

	/// <summary>
	/// The entry's settings for _component: its own when it keeps unique ones, otherwise those of
	/// its category.
	/// </summary>
	public iComponentSettings GetSettings(iComponent _component)
	{
		foreach (var s in settings)
		{
			var own = s as iComponentSettings;
			if (own != null && own.Owner == _component && own.GotUniqueSettings)
				return own;
		}
		return _component.GetDefaults(GetCategoryKey());
	}

	/// <summary>
	/// The entry's settings of type T, from the component of its database that keeps them; null
	/// when none does.
	/// </summary>
	public T GetSettings<T>() where T : class, iComponentSettings
	{
		foreach (iComponent component in Owner.Components.GetComponents())
		{
			var found = GetSettings(component) as T;
			if (found != null)
				return found;
		}
		return null;
	}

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

	/// <summary>
	/// The components the entries' entities carry, with their settings.
	/// </summary>
	[SerializeField]
	private DBComponentManager componentManager;

	/// <summary>
	/// The components that serve entities, each started once.
	/// </summary>
	[NonSerialized]
	private List<iComponent> running = new List<iComponent>();

	[NonSerialized]
	private int updatedFrame = -1;

	public DBComponentManager Components
	{
		get
		{
			if (componentManager == null)
				componentManager = DBComponentManager.Create(this);
			return componentManager;
		}
	}

	protected virtual void OnEnable()
	{
		foreach (var entry in entries)
			if (entry != null)
				entry.Owner = this;

		// The components and the entries' settings are held by this database.
		if (componentManager == null)
			return;
		EditorTools.AddObjectToAsset(componentManager, this);
		foreach (iComponent component in componentManager.GetComponents())
			EditorTools.AddObjectToAsset((ScriptableObject) component, componentManager);
		foreach (var entry in entries)
			if (entry != null)
				entry.HoldSettings(this);
	}

	/// <summary>
	/// The component of type _type (made when the database has none), started to serve entities.
	/// </summary>
	public iComponent RequestComponent(Type _type)
	{
		iComponent component = Components.RequestComponent(_type);
		if (!running.Contains(component))
		{
			running.Add(component);
			component.Init();
		}
		return component;
	}

	/// <summary>
	/// Runs the components' updates, once a frame however many towns ask.
	/// </summary>
	public void UpdateComponents()
	{
		if (updatedFrame == Time.frameCount)
			return;
		updatedFrame = Time.frameCount;
		for (int i = 0; i < running.Count; i++)
			running[i].Update();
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
