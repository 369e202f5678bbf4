using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using UnityEngine;

/// <summary>
/// One kind of item: a currency, the experience, or goods.
/// </summary>
public class ItemData : DatabaseEntry
{
	public ItemCategory Category;

	/// <summary>
	/// The player level from which the item is available.
	/// </summary>
	public int Level = 1;

	/// <summary>
	/// Price of one unit in the basic currency.
	/// </summary>
	public int BasicPrice = 1;

	/// <summary>
	/// Experience given when one unit is used.
	/// </summary>
	public float ExpOnUse;

	/// <summary>
	/// Bits of ItemDatabase.Tags.
	/// </summary>
	public int TagMask;

	/// <summary>
	/// Takes no room in a storage.
	/// </summary>
	public bool Weightless;

	public override EntryTypes Type
	{
		get { return EntryTypes.Item; }
	}

	public override byte GetCategoryID()
	{
		return (byte) Category;
	}

	public override string GetCategoryKey()
	{
		return Category.ToString();
	}

	/// <summary>
	/// The recipe by which entities of _entity make this item; null when they make none.
	/// </summary>
	public ItemCraftData GetRecipe(EntityData _entity)
	{
		var settings = _entity.GetSettings<Mimenia.SDK.Entities.ComponentJobQueueSettings>();
		return settings != null ? settings.GetRecipe(id) : null;
	}
}

/// <summary>
/// A recipe: the components it takes and the item it makes, from a level, in a time.
/// </summary>
[Serializable]
public class ItemCraftData
{
	public Item Item;
	public List<Item> Components = new List<Item>();
	public int Level = 1;

	/// <summary>
	/// Seconds to make the item; 0 makes it at once.
	/// </summary>
	public float Time;

	public ItemCraftData()
	{
	}

	/// <summary>
	/// A recipe with nothing to pay that makes one of the item.
	/// </summary>
	public ItemCraftData(ItemData _item)
	{
		Item = new Item(_item, 1);
		Level = _item != null ? _item.Level : 1;
	}
}
