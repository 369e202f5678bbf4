using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// Every entity of the game (buildings, fields, decorations), and the behaviour that the entities of
/// each category take on the map.
/// </summary>
public class EntityDatabase : Database
{
	[Serializable]
	public class CategorySettings
	{
		public EntityCategory category;

		/// <summary>
		/// Unset: the category's entities take DefaultBehaviour.
		/// </summary>
		public TypeSerialized CustomBehaviour;

		/// <summary>
		/// The database components that the category's entities carry.
		/// </summary>
		public List<ScriptableObject> Components = new List<ScriptableObject>();
	}

	public static EntityDatabase instance
	{
		get { return DataManager.entities; }
	}

	public TypeSerialized DefaultBehaviour;

	public List<CategorySettings> categorySettings = new List<CategorySettings>();

	/// <summary>
	/// The entries of any of the _categories.
	/// </summary>
	public List<DatabaseEntry> GetByCategory(EntityCategory[] _categories)
	{
		return entries.FindAll(e => e != null && Array.IndexOf(_categories, ((EntityData) e).Category) >= 0);
	}

	public new EntityData this[int _id]
	{
		get { return (EntityData) base[_id]; }
	}
}
