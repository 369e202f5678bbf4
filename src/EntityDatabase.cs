using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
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

	/// <summary>
	/// An entity of the town that opens at a level (a mine, a building to repair).
	/// </summary>
	public interface IUnlockable
	{
		int GetUnlockLevel();

		bool IsRepaired { get; set; }
	}

	public class CapacityIncrease
	{
		public EntityData Entity;
		public int Count;
	}

	/// <summary>
	/// What a level brings: entities new in the shop, the town's entities it unlocks, the items it
	/// opens, and the entities of which more may be owned.
	/// </summary>
	public class NewsReport
	{
		public List<EntityData> NewEntities = new List<EntityData>();
		public List<EntityBase> Unlocked = new List<EntityBase>();
		public List<ItemData> NewReceipes = new List<ItemData>();
		public List<CapacityIncrease> IncreasedCapacity = new List<CapacityIncrease>();
	}

	public static NewsReport GetNews(int _level)
	{
		var news = new NewsReport();
		foreach (EntityData entity in instance.entries)
		{
			if (entity.GetMinLevel() == _level)
			{
				news.NewEntities.Add(entity);
				continue;
			}

			int increase = MaxCount(entity, _level) - MaxCount(entity, _level - 1);
			if (increase > 0 && entity.GetMinLevel() < _level)
				news.IncreasedCapacity.Add(new CapacityIncrease {Entity = entity, Count = increase});

			foreach (EntityBase owned in Player.Current.Entities.GetEntities(entity))
			{
				var unlockable = owned as IUnlockable;
				if (unlockable != null && unlockable.GetUnlockLevel() == _level)
					news.Unlocked.Add(owned);
			}
		}

		foreach (ItemData item in ItemDatabase.instance.entries)
		{
			if (item.Level == _level)
				news.NewReceipes.Add(item);
		}
		return news;
	}

	/// <summary>
	/// How many may be owned by the level: the highest limit of the packs open by then.
	/// </summary>
	static int MaxCount(EntityData _entity, int _level)
	{
		int max = 0;
		foreach (var pack in _entity.shopPacks)
		{
			if (pack.level <= _level)
				max = Math.Max(max, pack.maxSelfCount);
		}
		return max;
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
	public List<DatabaseEntry> GetByCategory(params EntityCategory[] _categories)
	{
		return entries.FindAll(e => e != null && Array.IndexOf(_categories, ((EntityData) e).Category) >= 0);
	}

	/// <summary>
	/// The entities that live as a T (their own behaviour, else their category's).
	/// </summary>
	public List<DatabaseEntry> GetByBehaviour<T>() where T : EntityBase
	{
		return entries.FindAll(e => e != null && typeof(T).IsAssignableFrom(((EntityData) e).GetBehaviour()));
	}

	public new EntityData this[int _id]
	{
		get { return (EntityData) base[_id]; }
	}
}
