/*
 * One price tier of a buildable entity, holding its level, population, parent and cap conditions,
 * price, build time and rewards. EntityData keeps an array of these and picks one from the
 * player's state.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;

[Serializable]
public class EntityBuildData : ICloneable<EntityBuildData>
{
	[DatabaseEntryFilter("currency")]
	[UnityEngine.SerializeField]
	private ItemData _itemType;

	/// <summary>
	/// When no currency is set, the getter stores the first entry of the Basic item category and
	/// returns it from then on. If that category is empty, it stays null.
	/// </summary>
	public ItemData itemType
	{
		get
		{
			if (_itemType == null)
			{
				var currencies = ItemDatabase.instance.GetByCategory((byte) ItemCategory.Basic);
				if (currencies.Count > 0)
					_itemType = (ItemData) currencies[0];
			}

			return _itemType;
		}
		set
		{
			_itemType = value;
		}
	}

	public List<Mimenia.SDK.Items.Item> FinalizePrice;
	public int level = 1;
	public int price;
	public List<Mimenia.SDK.Items.Item> Rewards = new List<Mimenia.SDK.Items.Item>();
	/// <summary>
	/// When EntityData picks a pack, a negative value means no cap and 0 blocks the pack.
	/// </summary>
	public int maxSelfCount = -1;
	public int time;

	public EntityData Parent;
	public int minParentCount;

	public int PopulationRequired;

	public Mimenia.SDK.Items.Item Item
	{
		get { return new Mimenia.SDK.Items.Item(itemType, price); }
	}

	public EntityBuildData Clone()
	{
		// MemberwiseClone shares Parent and the currency entry. Only the item lists are rebuilt,
		// each entry passed through the Item constructor, so the clone gets its own lists.
		var copy = (EntityBuildData) MemberwiseClone();

		if (FinalizePrice != null)
		{
			copy.FinalizePrice = new List<Mimenia.SDK.Items.Item>(FinalizePrice.Count);
			foreach (var i in FinalizePrice)
			{
				copy.FinalizePrice.Add(new Mimenia.SDK.Items.Item(i));
			}
		}

		copy.Rewards = new List<Mimenia.SDK.Items.Item>(Rewards.Count);
		foreach (var i in Rewards)
		{
			copy.Rewards.Add(new Mimenia.SDK.Items.Item(i));
		}

		return copy;
	}
}
