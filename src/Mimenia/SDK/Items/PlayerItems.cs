using System;
using System.Collections.Generic;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK.Items
{
	/// <summary>
	/// (item id, change in count, why).
	/// </summary>
	public delegate void PlayerItemsHandler(int _id, int _count, StatisticTag _tag);

	/// <summary>
	/// The items a player holds, and the storages whose capacity limits the goods.
	/// </summary>
	public class PlayerItems : PlayerStored
	{
		public const string NameShort = "itm";
		public const string NameFull = "Items";

		/// <summary>
		/// A storage holds the items of the categories in its mask, up to its size; an item of no
		/// storage's category (a currency) has no limit.
		/// </summary>
		[Serializable]
		public class Storage
		{
			public StringLocale StorageName;
			public Sprite StorageIcon;

			/// <summary>
			/// Bits (1 &lt;&lt; ItemCategory).
			/// </summary>
			public int CategoryMask;

			public int BaseSize = 50;
			public int SizeStep = 25;

			/// <summary>
			/// The price of the first upgrade; each upgrade after costs that much more.
			/// </summary>
			public List<Item> UpgradeCost = new List<Item>();

			[NonSerialized]
			public int StorageLevel;

			/// <summary>
			/// (storage, the object it was upgraded from, or null): a storage was upgraded.
			/// </summary>
			public static event Action<Storage, GameObject> OnStorageUpdate;

			[NonSerialized]
			public PlayerItems Owner;

			public int Size
			{
				get { return BaseSize + SizeStep * StorageLevel; }
			}

			public int NextSize
			{
				get { return Size + SizeStep; }
			}

			public int CurrentAmount
			{
				get
				{
					int amount = 0;
					foreach (Item item in Owner.items.Values)
						if (Holds(item.Data))
							amount += item.Count;
					return amount;
				}
			}

			public int FreeSpace
			{
				get { return Math.Max(0, Size - CurrentAmount); }
			}

			public bool Holds(ItemData _data)
			{
				return _data != null && !_data.Weightless && (CategoryMask & (1 << (byte) _data.Category)) != 0;
			}

			/// <summary>
			/// The items in the storage, with their counts.
			/// </summary>
			public List<Item> GetItems()
			{
				var result = new List<Item>();
				foreach (Item item in Owner.items.Values)
					if (item.Count > 0 && Holds(item.Data))
						result.Add(new Item(item));
				return result;
			}

			public List<Item> UpgradePrice()
			{
				var price = new List<Item>();
				foreach (Item item in UpgradeCost)
					price.Add(new Item(item.id, item.Count * (StorageLevel + 1)));
				return price;
			}

			/// <summary>
			/// Pays the upgrade price and raises the size; false, with nothing paid, when the player
			/// lacks any of the price.
			/// </summary>
			public bool TryUpgrade()
			{
				List<Item> price = UpgradePrice();
				if (!Owner.RemoveItems(price, null, StatisticTag.SLOTBUY))
					return false;
				StorageLevel++;
				Owner.Player.Save();
				OnStorageUpdate.Execute(this, (GameObject) null);
				return true;
			}
		}

		/// <summary>
		/// One item change waiting to be shown: (id, change, the object it comes from or goes to).
		/// </summary>
		public class OnItemUpdateStack
		{
			public int ID;
			public int Count;
			public GameObject Object;
			public DisplayType Display;

			/// <summary>
			/// The player had none of the item before.
			/// </summary>
			public bool IsFirstItem;

			public OnItemUpdateStack(int _id, int _count, GameObject _object, DisplayType _display, bool _isFirstItem)
			{
				ID = _id;
				Count = _count;
				Object = _object;
				Display = _display;
				IsFirstItem = _isFirstItem;
			}
		}

		/// <summary>
		/// The item changes gathered between EffectDelayBegin and EffectDelayEnd.
		/// </summary>
		public class EffectStack
		{
			public List<OnItemUpdateStack> Stack = new List<OnItemUpdateStack>();
		}

		public Storage[] Storages = new Storage[0];

		private Dictionary<int, Item> items = new Dictionary<int, Item>();

		/// <summary>
		/// The stacks of the delays begun and not ended, the innermost last.
		/// </summary>
		private readonly List<EffectStack> delayedEffects = new List<EffectStack>();

		/// <summary>
		/// Raised on each change of a count, after it is made.
		/// </summary>
		public event PlayerItemsHandler ItemsUpdatedEvent;

		/// <summary>
		/// (id, change, source object, why), for every player.
		/// </summary>
		public static event Action<int, int, GameObject, StatisticTag> OnGlobalItemsUpdate;

		/// <summary>
		/// (player, id, change, why), for every player.
		/// </summary>
		public static event Action<Player, int, int, StatisticTag> ItemsUpdatedEventGlobal;

		/// <summary>
		/// (id): a change of the home player's item that flies to no indicator (hidden, without a
		/// floating icon, a direct count, goods spent), so its count shows at once.
		/// </summary>
		public static event Action<int> OnCountShown;

		/// <summary>
		/// A bank bundle bought, after its goods are given.
		/// </summary>
		public static event Action<VirtualGood> OnGlobalPurchased;

		public Item Coins
		{
			get { return GetItem(ItemDatabase.instance.basicCurrencyId); }
		}

		public Item Gems
		{
			get { return GetItem(ItemDatabase.instance.bankCurrencyId); }
		}

		public Item Experience
		{
			get { return GetItem(ItemDatabase.instance.expId); }
		}

		private void Awake()
		{
			foreach (Storage storage in Storages)
				storage.Owner = this;
		}

		private Item GetItem(int _id)
		{
			Item item;
			if (!items.TryGetValue(_id, out item))
				items[_id] = item = new Item(_id, 0);
			return item;
		}

		public int ItemCount(int _id)
		{
			Item item;
			return items.TryGetValue(_id, out item) ? (int) item.Count : 0;
		}

		#region Storages

		/// <summary>
		/// The storage that holds the item; null for an item without a limit.
		/// </summary>
		public Storage GetStorage(int _id)
		{
			ItemData data = ItemDatabase.instance[_id];
			// An empty item (a slot to be filled from the storage window) opens the first storage.
			return data == null && Storages.Length > 0 ? Storages[0] : Array.Find(Storages, _s => _s.Holds(data));
		}

		/// <summary>
		/// The storage named by the tag of its name (the name of its building).
		/// </summary>
		public Storage GetStorage(string _name)
		{
			return Array.Find(Storages, _s => _s.StorageName != null && _s.StorageName.Tag == _name);
		}

		public Storage GetStorageTight(int _id, int _count, ProcessMethod _method)
		{
			return GetStorageTight(new[] {new Item(_id, _count)}, _method);
		}

		/// <summary>
		/// The first storage that has not room for its share of the items, as the method asks: all
		/// of it (Reject, Full), or any of it (Drop); null when they fit or the method does not
		/// check (NoCheck).
		/// </summary>
		public Storage GetStorageTight(IEnumerable<Item> _items, ProcessMethod _method)
		{
			if ((_method & ProcessMethod.NoCheck) != 0)
				return null;

			bool drop = (_method & ProcessMethod.Drop) != 0;
			foreach (Storage storage in Storages)
			{
				int need = 0;
				foreach (Item item in _items)
					if (item != null && item.Count > 0 && storage.Holds(item.Data))
						need += item.Count;

				if (need > 0 && (drop ? storage.FreeSpace == 0 : need > storage.FreeSpace))
					return storage;
			}

			return null;
		}

		/// <summary>
		/// Upgrades every storage to hold at least _capacity.
		/// </summary>
		public void RecalcStorage(int _capacity)
		{
			foreach (Storage storage in Storages)
				while (storage.Size < _capacity && storage.SizeStep > 0)
					storage.StorageLevel++;
		}

		#endregion

		#region Checks

		public bool CanAddItem(int _id, int _count, ProcessMethod _method = ProcessMethod.Reject)
		{
			return GetStorageTight(_id, _count, _method) == null;
		}

		/// <summary>
		/// canInterrut: the caller lets a full storage interrupt the player with the offer to extend
		/// it (UIExtendStorageInterface).
		/// </summary>
		public bool CanAddItems(IEnumerable<Item> _items, ProcessMethod _method = ProcessMethod.Reject, bool canInterrut = false)
		{
			Storage storage = GetStorageTight(_items, _method);
			if (storage != null && canInterrut)
				UIExtendStorageInterface.Show(storage);
			return storage == null;
		}

		public bool CanRemoveItem(Item _item)
		{
			return _item != null && ItemCount(_item.id) >= _item.Count;
		}

		public bool CanRemoveItems(IEnumerable<Item> _items)
		{
			foreach (Item item in AddItemsToListWithoutDuplicates(_items))
				if (!CanRemoveItem(item))
					return false;
			return true;
		}

		#endregion

		#region Changes

		public bool AddItem(int _id, int _count, GameObject _source, StatisticTag tag, ProcessMethod _method = ProcessMethod.Reject, DisplayType displayType = DisplayType.Normal)
		{
			return AddItems(new[] {new Item(_id, _count)}, _source, tag, _method, displayType);
		}

		public bool AddItem(Item _item, GameObject _source, StatisticTag tag, ProcessMethod _method = ProcessMethod.Reject, DisplayType displayType = DisplayType.Normal)
		{
			return AddItems(new[] {_item}, _source, tag, _method, displayType);
		}

		/// <summary>
		/// Adds the items as the method says: Reject (the default) adds nothing unless all fit, Drop
		/// adds what fits and drops the rest, NoCheck adds all. True when everything was added.
		/// Experience added to the home player may raise its level.
		/// </summary>
		public bool AddItems(IEnumerable<Item> _items, GameObject _source, StatisticTag tag, ProcessMethod _method = ProcessMethod.Reject, DisplayType displayType = DisplayType.Normal)
		{
			List<Item> list = AddItemsToListWithoutDuplicates(_items);
			bool noCheck = (_method & ProcessMethod.NoCheck) != 0;
			bool drop = (_method & ProcessMethod.Drop) != 0;
			if (!noCheck && !drop && !CanAddItems(list, _method))
				return false;

			bool all = true, experience = false;
			foreach (Item item in list)
			{
				int count = item.Count;
				Storage storage = noCheck ? null : GetStorage(item.id);
				if (storage != null && count > storage.FreeSpace)
				{
					count = storage.FreeSpace;
					all = false;
				}

				if (count <= 0)
					continue;
				Change(item.id, count, _source, tag, _method, displayType);
				experience |= item.id == ItemDatabase.instance.expId;
			}

			if ((_method & ProcessMethod.SoaringText) != 0 && Player.IsCurrent() && SoaringText.instance != null)
				SoaringText.instance.Init(string.Join(" ", list.ConvertAll(_i => "+" + _i.Count + " " + _i.Data.name.Localize())));

			bool quiet = (_method & ProcessMethod.DirectCount) == ProcessMethod.DirectCount;
			if (experience && !quiet && Player.IsCurrent())
				PlayerExperience.check();
			if (!quiet && (_method & ProcessMethod.NoSave) == 0)
				Player.Save();
			return all;
		}

		public bool RemoveItem(int _id, int _count, GameObject _source, StatisticTag tag, DisplayType displayType = DisplayType.Normal)
		{
			return RemoveItems(new[] {new Item(_id, _count)}, _source, tag, displayType);
		}

		public bool RemoveItem(Item _item, GameObject _source, StatisticTag tag, DisplayType displayType = DisplayType.Normal)
		{
			return RemoveItems(new[] {_item}, _source, tag, displayType);
		}

		/// <summary>
		/// Takes all of the items, or, when the player lacks any of them, nothing and false.
		/// </summary>
		public bool RemoveItems(IEnumerable<Item> _items, GameObject _source, StatisticTag tag, DisplayType displayType = DisplayType.Normal)
		{
			List<Item> list = AddItemsToListWithoutDuplicates(_items);
			if (!CanRemoveItems(list))
				return false;

			foreach (Item item in list)
				if (item.Count > 0)
					Change(item.id, -item.Count, _source, tag, ProcessMethod.Reject, displayType);
			Player.Save();
			return true;
		}

		private void Change(int _id, int _count, GameObject _source, StatisticTag _tag, ProcessMethod _method, DisplayType _display)
		{
			Item item = GetItem(_id);
			bool first = item.Count == 0;
			item.Count = item.Count + _count;

			bool direct = (_method & ProcessMethod.DirectCount) == ProcessMethod.DirectCount;
			if (direct || _display == DisplayType.Hidden)
			{
				if (Player.IsCurrent())
					OnCountShown.Execute(_id);
			}
			else
			{
				var effect = new OnItemUpdateStack(_id, _count, _source, _display, first && _count > 0);
				if (delayedEffects.Count > 0)
					delayedEffects[delayedEffects.Count - 1].Stack.Add(effect);
				else
					ShowEffect(effect);
			}

			if (direct)
				return;
			if (ItemsUpdatedEvent != null)
				ItemsUpdatedEvent(_id, _count, _tag);
			if (OnGlobalItemsUpdate != null)
				OnGlobalItemsUpdate(_id, _count, _source, _tag);
			if (ItemsUpdatedEventGlobal != null)
				ItemsUpdatedEventGlobal(Player, _id, _count, _tag);
		}

		/// <summary>
		/// The store reports the bundle of that SKU paid: the home player gets its goods, and its
		/// price counts in what the player has paid.
		/// </summary>
		public static void Purchase(string _sku)
		{
			VirtualGood good = BankBundles.getBySKU(_sku);
			if (good == null)
			{
				Debug.LogError("Unknown bundle [" + _sku + "]");
				return;
			}

			Player.Current.Items.AddItem(good.id, good.amount, null, UIBank.statisticTag, ProcessMethod.NoCheck);
			BankBundles.BuySum += Mathf.RoundToInt(good._price);
			OnGlobalPurchased.Execute(good);
		}

		#endregion

		#region Effects

		/// <summary>
		/// From now on the shown effects of changes are held back, until EffectDelayEnd. A delay
		/// begun inside another holds its own effects apart.
		/// </summary>
		public void EffectDelayBegin()
		{
			delayedEffects.Add(new EffectStack());
		}

		/// <summary>
		/// The effects held back since the last EffectDelayBegin.
		/// </summary>
		public EffectStack EffectDelayEnd()
		{
			if (delayedEffects.Count == 0)
				return new EffectStack();
			EffectStack stack = delayedEffects[delayedEffects.Count - 1];
			delayedEffects.RemoveAt(delayedEffects.Count - 1);
			return stack;
		}

		/// <summary>
		/// Shows the effects held back.
		/// </summary>
		public void EffectDelayExecute(EffectStack _stack)
		{
			if (_stack == null)
				return;
			foreach (OnItemUpdateStack effect in _stack.Stack)
				ShowEffect(effect);
			_stack.Stack.Clear();
		}

		/// <summary>
		/// The home player's changes fly on the HUD between the source and the item's indicator:
		/// gains to it, spendings from it; without a source, or as a Popup, from or to the HUD's
		/// middle. A change without a floating icon shows its count at once.
		/// </summary>
		private void ShowEffect(OnItemUpdateStack _effect)
		{
			if (HUD.instance == null || !Player.IsCurrent() || _effect.Count == 0)
				return;
			if (_effect.Display == DisplayType.NoFloatingIcon || _effect.Count < 0 && _effect.ID != ItemDatabase.instance.basicCurrencyId)
				OnCountShown.Execute(_effect.ID);
			if (_effect.Display == DisplayType.NoFloatingIcon)
				return;

			GameObject source = _effect.Display == DisplayType.Popup ? null : _effect.Object;
			if (_effect.Count > 0)
			{
				if (source != null)
					HUD.instance.SetupResourceParticlesToWorldPoint(_effect.ID, source.transform.position, _effect.Count, ItemCount(_effect.ID));
				else
					HUD.instance.SetupResourceParticles(_effect.ID, HUD.rect.position, _effect.Count, ItemCount(_effect.ID));
			}
			else if (source != null)
				HUD.instance.SetupResourceParticlesToWorldPoint(_effect.ID, source.transform.position, -_effect.Count);
			else
				HUD.instance.SetupResourceParticles(_effect.ID, HUD.rect.position, -_effect.Count, null);
		}

		#endregion

		/// <summary>
		/// Adds copies of the items to the list, merging those of one id into one entry.
		/// </summary>
		public static List<Item> AddItemsToListWithoutDuplicates(IEnumerable<Item> _items, List<Item> _list = null)
		{
			if (_list == null)
				_list = new List<Item>();
			if (_items == null)
				return _list;

			foreach (Item item in _items)
			{
				if (item == null)
					continue;
				int index = _list.FindIndex(_i => _i.id == item.id);
				if (index >= 0)
					_list[index] = _list[index] + item;
				else
					_list.Add(new Item(item));
			}

			return _list;
		}

		public static List<Item> AddItemsToListWithoutDuplicates(Item _item, List<Item> _list = null)
		{
			return AddItemsToListWithoutDuplicates(new[] {_item}, _list);
		}

		#region Save

		/// <summary>
		/// The items are the player's own, not the scene's, so they save even while the farm is
		/// hidden (the home player gains coins on a friend's farm).
		/// </summary>
		public override bool CanSave()
		{
			return true;
		}

		public override void BeforeDeserialize()
		{
			items = new Dictionary<int, Item>();
			foreach (Storage storage in Storages)
				storage.StorageLevel = 0;
		}

		public override JsonObject Serialize()
		{
			var counts = new JsonObject();
			foreach (Item item in items.Values)
				if (item.Count != 0)
					counts[item.id.ToString()] = (int) item.Count;

			var levels = new JsonArray();
			foreach (Storage storage in Storages)
				levels.Add(storage.StorageLevel);

			var data = new JsonObject();
			data["c"] = counts;
			data["s"] = levels;
			return data;
		}

		public override void Deserialize(JsonObject _data)
		{
			JsonObject counts = JSONHelper.Get(_data, "c", (JsonObject) null);
			if (counts != null)
				foreach (KeyValuePair<string, object> pair in counts)
					GetItem(int.Parse(pair.Key)).Count = pair.Value.Cast(0);

			JsonArray levels = JSONHelper.Get(_data, "s", (JsonArray) null);
			if (levels != null)
				for (int i = 0; i < levels.Count && i < Storages.Length; i++)
					Storages[i].StorageLevel = levels[i].Cast(0);
		}

		#endregion
	}
}
