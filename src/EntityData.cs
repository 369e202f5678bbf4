/*
 * Describes one buildable entity kind: its category, prefab, behaviour type and shopPacks, an
 * array of EntityBuildData price tiers. Most getters default the player to Player.Current and
 * choose a pack from its level, population and how many of this entity it owns. Price, build time,
 * rewards, parent and cap are then read from that pack. CanBuy joins these lookups with
 * population, cap, parent and OnCanBuy checks into result flags plus a message.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class EntityData : DatabaseEntry
{
	/// <summary>
	/// Pairs result flags with a text. A bare CanBuyResult converts into one whose message is the
	/// enum name, and converts back by dropping the message.
	/// </summary>
	public struct CanBuyInfo
	{
		public CanBuyResult Type;
		public string Message;

		public CanBuyInfo(CanBuyResult _type, string _msg)
		{
			Type = _type;
			Message = _msg;
		}

		public CanBuyInfo(CanBuyResult _type)
		{
			Type = _type;
			Message = _type.ToString();
		}

		public static implicit operator CanBuyInfo(CanBuyResult _result)
		{
			return new CanBuyInfo(_result);
		}

		public static implicit operator CanBuyResult(CanBuyInfo _result)
		{
			return _result.Type;
		}
	}

	public delegate void CanBuyDelegate(EntityData _entity, ref bool _canBuy, ref string _message);
	/// <summary>
	/// Static, so handlers see every entity's check. Setting _canBuy to false blocks the purchase,
	/// and _message replaces the text.
	/// </summary>
	public static event CanBuyDelegate OnCanBuy;

	/// <summary>
	/// Success is zero, so failures accumulate with | and one result can carry several bits.
	/// </summary>
	[Flags]
	public enum CanBuyResult : byte
	{
		FailNotBuyable = 1 << 0,
		FailInsufficientLevel = 1 << 1,
		FailLimitReached = 1 << 2,
		FailNeedParent = 1 << 3,

		FailPoplulationLimit = 1 << 4,

		FailCustom = 1 << 5,

		Success = 0
	}

	[SerializeField]
	private EntityCategory category;

	public EntityCategory Category
	{
		get { return category; }
		set
		{
			// An unchanged value returns early, so SettingsFree and SetChanged run only on a real
			// change, with SettingsFree running while the old category is still set.
			if (category == value)
				return;

			SettingsFree();

			category = value;

			SetChanged();
		}
	}

	public Sprite IconGUI;
	public TypeSerialized IndividualBehaviour;

	/// <summary>
	/// The behaviour's own serialized fields, as JSON, set on each entity made of this data.
	/// </summary>
	public string BehaviourSettings;
	public int levelCount;
	public GameObject prefab;

	public string soundOnPurchase;

	public EntityBuildData[] shopPacks =
	{
		new EntityBuildData()
	};

	public override EntryTypes Type
	{
		get { return EntryTypes.Entity; }
	}

	public bool NeedPath
	{
		get
		{
			return Category == EntityCategory.Factory || category == EntityCategory.Mine || category == EntityCategory.House || category == EntityCategory.Administration;
		}
	}

	/// <summary>
	/// A per-entity behaviour wins. Otherwise the category's custom behaviour is used, and failing
	/// that the database default.
	/// </summary>
	public Type GetBehaviour()
	{
		if (IndividualBehaviour != null)
			return IndividualBehaviour;

		var settings = EntityDatabase.instance.categorySettings.Find(_c => _c.category == category);
		var behaviour = settings.CustomBehaviour == null ? EntityDatabase.instance.DefaultBehaviour : settings.CustomBehaviour;

		return behaviour;
	}

	public int GetMaximum(Player _player = null)
	{
		var pack = GetPackLast(_player);

		return pack != null ? pack.maxSelfCount : 0;
	}

	/// <summary>
	/// Lowest level across packs, or -1 when shopPacks is empty. For example, levels 3, 1, 5 give
	/// 1.
	/// </summary>
	public int GetMinLevel()
	{
		var minLevel = -1;

		foreach (var pack in shopPacks)
		{
			if (minLevel > pack.level || minLevel < 0)
				minLevel = pack.level;
		}

		return minLevel;
	}

	public Item GetPrice(Player _player = null)
	{
		var pack = GetPack(_player);

		return pack != null ? new Item(pack.itemType, pack.price) : new Item(ItemDatabase.instance.basicCurrency, 0);
	}

	public Item SellPrice(Player _player = null)
	{
		if (_player == null)
			_player = Player.Current;

		// The owned count is reduced by one, so the pack is chosen as if the latest one were not
		// built yet.
		var pack = GetPack(_player.level, _player.Entities.GetEntities(this).Count - 1, _player.Population.Value);

		return pack != null ? new Item(pack.itemType, pack.price) : new Item(ItemDatabase.instance.basicCurrency, 0);
	}

	public int GetBuildTime(Player _player = null)
	{
		var pack = GetPack(_player);

		return pack != null ? pack.time : 0;
	}

	[CanBeNull]
	public List<Item> GetBuildReward(Player _player = null)
	{
		var pack = GetPack(_player);

		return pack != null ? pack.Rewards : null;
	}

	public EntityData GetParent(Player _player = null)
	{
		var pack = GetPack(_player);

		return pack != null ? pack.Parent : null;
	}

	public int GetParentsRequired(Player _player = null)
	{
		var pack = GetPack(_player);

		return pack != null ? pack.minParentCount : 0;
	}

	public CanBuyInfo CanBuy(Player _player = null)
	{
		if (shopPacks.Length == 0)
			return CanBuyResult.FailNotBuyable;

		if (_player == null)
			_player = Player.Current;

		var reason = CanBuyResult.Success;

		// GetPackLast can return a next-tier pack and still add level or population flags, so
		// reason is carried through every return below.
		var pack = GetPackLast(ref reason, _player);
		if (pack == null)
			return reason;

		var packCurrent = GetPack(_player);
		if (packCurrent != null && _player.Population.Value < packCurrent.PopulationRequired)
			reason |= CanBuyResult.FailPoplulationLimit;

		if (pack.maxSelfCount > 0 && _player.Entities.GetEntities(this).Count >= pack.maxSelfCount)
			reason |= CanBuyResult.FailLimitReached;

		// Handlers start from allowed with the FailCustom name as message. If they leave it false,
		// the flags so far plus FailCustom are returned with their message, and the parent check
		// is skipped.
		if (OnCanBuy != null)
		{
			var b = true;
			var msg = CanBuyResult.FailCustom.ToString();
			OnCanBuy(this, ref b, ref msg);

			if (!b)
				return new CanBuyInfo(reason | CanBuyResult.FailCustom, msg);
		}

		// Whether a parent is needed comes from the last pack, while the parent and count come
		// from the current pack. Without a current pack, FailNeedParent is set.
		if (pack.Parent == null)
			return reason;

		return packCurrent != null && _player.Entities.GetEntities(packCurrent.Parent).Count >= packCurrent.minParentCount ? reason : reason | CanBuyResult.FailNeedParent;
	}

	[CanBeNull]
	public EntityBuildData GetPackLast(Player _player = null)
	{
		if (_player == null)
			_player = Player.Current;

		return GetPackLast(_player.level, _player.Population.Value, _player.Entities.GetEntities(this).Count);
	}

	[CanBeNull]
	public EntityBuildData GetPackLast(int _level, int _population, int _count)
	{
		var result = CanBuyResult.Success;
		return GetPackLast(ref result, _level, _population, _count);
	}

	[CanBeNull]
	public EntityBuildData GetPackLast(ref CanBuyResult _result, Player _player = null)
	{
		if (_player == null)
			_player = Player.Current;

		return GetPackLast(ref _result, _player.level, _player.Population.Value, _player.Entities.GetEntities(this).Count);
	}

	[CanBeNull]
	public EntityBuildData GetPackLast(ref CanBuyResult _result, int _level, int _population, int _count)
	{
		if (shopPacks.Length == 0)
		{
			_result |= CanBuyResult.FailNotBuyable;
			return null;
		}

		var levelMax = -1;
		var populationMax = -1;
		var countMax = -1;

		for (var i = shopPacks.Length - 1; i >= 0; i--)
		{
			var pack = shopPacks[i];
			var isLevelGood = _level >= pack.level;
			var isPopulationGood = _population >= pack.PopulationRequired;
			var isMaximumGood = pack.maxSelfCount < 0 || _count < pack.maxSelfCount;

			if (isLevelGood && isPopulationGood && isMaximumGood)
				return pack;

			if (isLevelGood)
				levelMax = Math.Max(levelMax, i);

			if (isPopulationGood)
				populationMax = Math.Max(populationMax, i);

			if (isMaximumGood)
				countMax = Math.Max(countMax, i);
		}

		if (countMax < 0)
		{
			_result |= CanBuyResult.FailLimitReached;
			return null;
		}

		if (levelMax < 0)
		{
			_result |= CanBuyResult.FailInsufficientLevel;
			return null;
		}

		if (populationMax < 0)
		{
			_result |= CanBuyResult.FailPoplulationLimit;
			return null;
		}

		// Example: levels 1 and 5, caps 2 and -1, player level 3 owning 2. Pack 1 fails level and
		// pack 0 fails cap, so levelMax is 0 and populationMax is 1. That sets
		// FailInsufficientLevel and returns pack 1.
		if (levelMax > populationMax)
			_result |= CanBuyResult.FailPoplulationLimit;
		else
			_result |= CanBuyResult.FailInsufficientLevel;

		for (var i = 0; i < shopPacks.Length; i++)
		{
			if (_level < shopPacks[i].level)
				return shopPacks[i];
		}

		return null;
	}

	[CanBeNull]
	public EntityBuildData GetPack(Player _player = null)
	{
		if (_player == null)
			_player = Player.Current;

		return GetPack(_player.level, _player.Entities.GetEntities(this).Count, _player.Population.Value);
	}

	[CanBeNull]
	public EntityBuildData GetPack(int _level, int _count, int _population)
	{
		EntityBuildData pack = null;

		for (var i = 0; i < shopPacks.Length; i++)
		{
			var currentPack = shopPacks[i];

			if (_level < currentPack.level)
				break;

			if (_count >= currentPack.maxSelfCount && currentPack.maxSelfCount >= 0)
				continue;

			if (pack == null || currentPack.PopulationRequired < _population && currentPack.maxSelfCount < pack.maxSelfCount)
				pack = currentPack;
		}

		return pack ?? GetPackLast(_level, _population, _count);
	}

	[CanBeNull]
	public EntityBuildData GetPackClosest(Player _player = null)
	{
		if (_player == null)
			_player = Player.Current;

		return GetPackClosest(_player.level, _player.Population.Value, _player.Entities.GetEntities(this).Count);
	}

	[CanBeNull]
	public EntityBuildData GetPackClosest(int _level, int _population, int _count)
	{
		var result = CanBuyResult.Success;
		return GetPackClosest(ref result, _level, _population, _count);
	}

	[CanBeNull]
	public EntityBuildData GetPackClosest(ref CanBuyResult _result, Player _player = null)
	{
		if (_player == null)
			_player = Player.Current;

		return GetPackClosest(ref _result, _player.level, _player.Population.Value, _player.Entities.GetEntities(this).Count);
	}

	[CanBeNull]
	public EntityBuildData GetPackClosest(ref CanBuyResult _result, int _level, int _population, int _count)
	{
		if (shopPacks.Length == 0)
		{
			_result |= CanBuyResult.FailNotBuyable;
			return null;
		}

		for (var i = 0; i < shopPacks.Length; i++)
		{
			if (_level < shopPacks[i].level)
			{
				_result |= CanBuyResult.FailInsufficientLevel;
				return shopPacks[i];
			}

			if (_population < shopPacks[i].PopulationRequired)
			{
				_result |= CanBuyResult.FailPoplulationLimit;
				return shopPacks[i];
			}
		}

		return null;
	}

	public override List<ScriptableObject> ComponentList()
	{
		return EntityConnections.CategoryComponentList(Category);
	}

	public override DatabaseEntry Duplicate(int _id)
	{
		// Category is set through the property, so the copy's SettingsFree and SetChanged run when
		// its category differs.
		var copy = base.Duplicate(_id);

		((EntityData) copy).Category = Category;

		return copy;
	}

	public override string GetCategoryKey()
	{
		return Category.ToString();
	}

	public override byte GetCategoryID()
	{
		return (byte) Category;
	}

	public override void SetCategory(byte _categoryID)
	{
		Category = (EntityCategory) _categoryID;
	}
}
