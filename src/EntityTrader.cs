/*
 * Runs a trader entity with four activities that share one save record: a restockable shop the
 * player buys from, timed slots where the player sells items, paid requests that steer the next
 * restock, and a hired search that offers found items. Stock comes from GenerateItems, which turns
 * generated quest tasks into priced ItemFlagged entries; sales go through Sell, which takes the
 * items, stamps each slot with a finish time and starts a one-second coroutine that raises events
 * when timers end. Serialize and Deserialize persist the stock, slots, counters and contract, run
 * restocks when a restock hour has been reached, and end by calling TryCall to resume timers or
 * availability.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

public partial class EntityTrader : EntityRepairable
{
	public event Action OnAvailable, OnItemUpdate;

	/// <summary>
	/// Registry of live traders; Init adds each instance and Destroy removes it, so the list tracks
	/// only traders that have been initialised and not destroyed.
	/// </summary>
	public static readonly List<EntityTrader> Traders = new List<EntityTrader>();
	
	[Tooltip("Транспортная логика торговца")]
	private Vehicle _targetObject;

	[Id(typeof(TaskDatabase))]
	[Header("Player Buying")]
	[Tooltip("Генератор товаров у торговца")]
	public int StockGenerator;
	[Tooltip("Количество предметов, которые продает торговец.")]
	[ExpressionArgument("F", 0, "Количество друзей у игрока"), ExpressionArgument("L", 1, "Уровень игрока"), SerializeField]
	private Expression buyItems = new Expression("2 + L * 0.25");
	[Tooltip("Пределы, в которых варьируется нацена торговца на продаваемые им товары")]
	[SerializeField]
	private FloatPair buyKoef = new FloatPair(1, 1.2f);
	[Tooltip("Время обновления товаров у торговца")]
	public int[] RestockHours;
	[Tooltip("Стоимость обновления списка товаров"), SerializeField]
	private int RestockPrice = 5;
	[Tooltip("Цена покупки слота для покупки товаров"), SerializeField, ExpressionArgument("C", 0, "Количество уже купленных слотов")]
	private Expression buyPaidSlotPrice = new Expression("C * 2 + 1");

	[Header("Player Selling")]
	[Tooltip("Максимальное количество предметов, которые можно продать торговцу."), SerializeField, ExpressionArgument("L", 1, "Уровень игрока")]
	private Expression maxSellItems = new Expression("4");
	[Tooltip("Если истина - предметы продаются после ручной отправки пачки. Если ложь - то продажа запускается в момент добавления предмета в список")]
	public bool SellAsPack = true;
	[Tooltip("Фиксированная скорость ускорения продажи. Если больше 0 - используется формула от времени"), SerializeField, FormerlySerializedAs("SellSpeedUpPrice")]
	private int sellSpeedUpPrice = -1;
	[Tooltip("Процент от цены товара, который требуется для ускорения продажи"), SerializeField]
	private float sellPromotePercentage = 1 * 0.1f;
	[SerializeField]
	private float sellKoef = 0.9f;
	[Tooltip("Цена покупки слота для продажи товаров"), SerializeField, ExpressionArgument("C", 0, "Количество уже купленных слотов")]
	private Expression sellPaidSlotPrice = new Expression("C * 2 + 1");
	[Tooltip("Формула для нахождения времени прибытия торговца после продажи."), ExpressionArgument("p", 100, "Общая выручка с товаров"), ExpressionArgument("l", 1, "Уровень игрока")]
	public Expression WaitTime = new Expression("round(p / (1 + 0.1 * l)) * 30");
	[Tooltip("Формула модификации времени продажи после ускорения."), ExpressionArgument("p", 100, "Общая выручка с товаров"), ExpressionArgument("l", 1, "Уровень игрока")]
	public Expression SpeedupWaitTime = new Expression("0");
	public CountByTag MaxSellCount = new CountByTag();

	[Header("Searcher")]
	public HirePrice[] HirePrices = new HirePrice[0];
	[Tooltip("Таймаут до следующего поиска в секундах")]
	public int SearchTimeout = 3600;
	[Tooltip("Количество предметов, которые находит торговец. От скольки и до скольки. Количество элементов в массиве - количество найденных предметов."), SerializeField]
	private IntPair[] searchItemCount = new IntPair[0];
	[Tooltip("Формула коэффициента, изменяющего количество предметов в слоте в зависимости от товара"), SerializeField, ExpressionArgument("P", 15, "Цена одного предмета")]
	private Expression searchItemCountKoef = new Expression("clamp(5-(P-11)*0.1,1,5)");
	[SerializeField]
	private FloatPair foundItemPrices = new FloatPair(2, 2.5f);

	public CountByTag RequestGetCount = new CountByTag();

	[Header("Requesting")]
	public ItemLight[] RequestPrices;

	/// <summary>
	/// Count of paid promotions; SellPromotePrice makes the first one free, and Serialize resets it
	/// to zero when the date changes.
	/// </summary>
	private int promoteTimes;
	/// <summary>
	/// Handle of the single timer coroutine; StartTimer starts nothing while it is set, and the
	/// coroutines clear it when they finish.
	/// </summary>
	private Coroutine routine;
	/// <summary>
	/// Selling slots; a null entry is empty, an entry with Time 0 is loaded but not sent, and a
	/// positive Time is the moment its sale finishes.
	/// </summary>
	private ItemTimed[] itemsSelling = new ItemTimed[0];
	public DateTime NextAvailable = DateTime.Now;
	[NonSerialized]
	public int BuyPaidSlotCount;
	[NonSerialized]
	public int SellPaidSlotCount;
	[NonSerialized]
	public long ContractEndTime;
	[NonSerialized]
	public ItemFlagged[] FoundItems;
	[NonSerialized]
	public long NextSearchTime;
	[NonSerialized]
	public int NextAvailableDuration;

	public int BuyItems
	{
		// Mathf.RoundToInt rounds halves to even, so L = 2 gives 2.5, which becomes 2, not 3.
		get { return Mathf.RoundToInt(buyItems.Evaluate(new Expression.Arg("L", Player.level), new Expression.Arg("F", SocialManager.friends.Count))) + BuyPaidSlotCount; }
	}

	public Item BuySlotPrice
	{
		get
		{
			var value = buyPaidSlotPrice.Evaluate(new Expression.Arg("C", BuyPaidSlotCount));
			return new Item(ItemDatabase.instance.bankCurrency, Mathf.RoundToInt(value));
		}
	}

	public int MaxSellItems
	{
		get { return Mathf.RoundToInt(maxSellItems.Evaluate(new Expression.Arg("L", Player.level))) + SellPaidSlotCount; }
	}

	public bool IsHired
	{
		// Hiring extends ContractEndTime in steps of Hours * 3600, so the contract is active only
		// while that stamp is still ahead of Clocks.time.
		get { return ContractEndTime > Clocks.time; }
	}

	public bool IsSearchAvailable
	{
		// A NextSearchTime of zero or less means no search has been done yet, so searching is
		// allowed at once.
		get { return NextSearchTime <= 0 || Clocks.time > NextSearchTime; }
	}

	/// <summary>
	/// Registers the trader, links the vehicle's return and level-up events, and builds the first
	/// stock; Destroy undoes the list entry and both subscriptions.
	/// </summary>
	protected override void Init()
	{
		base.Init();

		Traders.Add(this);

		if (_targetObject != null)
		{
			_targetObject.onReturn += OnReturn;
		}

		Player.OnLevelUp += Refresh;

		OnRepaired += () =>
		{
			// After a repair, stock is topped up rather than cleared, so items that already exist
			// are kept.
			GenerateItems(false);
			RefreshSellingSlots();
			TryCall();
		};

		// Stock is generated here only when none exists, so stock already restored by Deserialize
		// is not replaced.
		if (IsRepaired && Items.Count == 0)
		{
			GenerateItems();
			RefreshSellingSlots();
		}
	}

	/// <summary>
	/// Runs on every player's level-up but acts only for this trader's own player, since BuyItems
	/// and MaxSellItems both depend on that player's level.
	/// </summary>
	private void Refresh(Player _player)
	{
		if (_player == Player && IsRepaired)
		{
			GenerateItems(false);
			RefreshSellingSlots();
		}
	}

	public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
	{
		Player.OnLevelUp -= Refresh;
		Traders.Remove(this);

		if (_targetObject != null)
		{
			_targetObject.onReturn -= OnReturn;
		}

		base.Destroy(_isClearing, _removeViewObject);
	}

	/// <summary>
	/// Decides what happens when the trader is checked: an unrepaired trader sends its vehicle
	/// away, one still waiting restarts the timer, and a ready one gets stock and then is summoned
	/// or announced as available.
	/// </summary>
	private void TryCall()
	{
		if (!IsRepaired)
		{
			if (_targetObject != null && _targetObject.available)
			{
				_targetObject.Send();
			}

			return;
		}

		if (NextAvailable > DateTime.Now)
		{
			StartTimer();
			return;
		}

		if (Items == null || Items.Count == 0)
		{
			GenerateItems();
		}

		// A vehicle that is away is summoned and OnAvailable follows through OnReturn; without a
		// vehicle, or with one present, availability is raised at once.
		if (_targetObject != null && !_targetObject.available)
		{
			_targetObject.Summon();
		}
		else
		{
			OnAvailable.Execute();
		}
	}

	private void OnReturn()
	{
		OnAvailable.Execute();
	}

	/// <summary>
	/// Returns the slots that hold items whose sale has not started; Sell takes exactly these
	/// slots.
	/// </summary>
	public List<Item> GetItemsSelling()
	{
		var list = new List<Item>(itemsSelling.Length);

		foreach (var _itemTraded in itemsSelling)
		{
			if (_itemTraded != null && !_itemTraded.TimerStarted)
			{
				list.Add(_itemTraded);
			}
		}

		return list;
	}

	/// <summary>
	/// Returns the slots whose sale is still running, leaving out finished ones waiting for
	/// GetReward.
	/// </summary>
	public List<Item> GetItemsBeeingSold()
	{
		var list = new List<Item>(itemsSelling.Length);

		foreach (var _itemTraded in itemsSelling)
		{
			if (_itemTraded != null && _itemTraded.TimerStarted && !_itemTraded.TimerReached)
			{
				list.Add(_itemTraded);
			}
		}

		return list;
	}

	/// <summary>
	/// Matches the slot array to MaxSellItems; when the size shrinks, Array.Resize drops the items
	/// in the trailing slots.
	/// </summary>
	private void RefreshSellingSlots()
	{
		var count = MaxSellItems;

		if (itemsSelling.Length != count)
		{
			Array.Resize(ref itemsSelling, count);
		}
	}

	public bool IsPendingReward
	{
		get
		{
			foreach (var _itemTraded in itemsSelling)
			{
				if (_itemTraded != null && _itemTraded.TimerReached)
				{
					return true;
				}
			}

			return false;
		}
	}

	public bool IsAvailable
	{
		get { return NextAvailable <= DateTime.Now && (_targetObject == null || _targetObject.available); }
	}

	public event Action OnSend;

	public event Action<Item> OnRewardReady, OnGotReward;

	public int SellingGetSlot(Item _item)
	{
		return itemsSelling.IndexOf<Item>(_item);
	}

	/// <summary>
	/// Ignores slots out of range and items the player cannot give up; a null item or a zero count
	/// empties the slot instead.
	/// </summary>
	public void SellingLoad(int _slot, Item _item)
	{
		if (!itemsSelling.IsInRange(_slot) || !CanSell(_item))
		{
			return;
		}

		var itemTimed = _item != null && (int)_item.Count > 0 ? new ItemTimed(_item) : null;
		itemsSelling[_slot] = itemTimed;

		// When sales are not sent as a pack, each loaded item starts its sale at once.
		if (itemTimed != null && !SellAsPack)
		{
			Sell(false);
		}
	}

	public ItemTimed SellingGetItem(int _slot)
	{
		return itemsSelling.Get(_slot);
	}

	public int GetWaitTime(params Item[] _items)
	{
		return GetWaitTime(WaitTime, _items);
	}

	/// <summary>
	/// Adds up the value of all non-null items, counting each unit as at least 1, and evaluates the
	/// formula with it; with the default WaitTime, p = 100 and l = 5 give round(66.7) * 30 = 2010.
	/// </summary>
	public int GetWaitTime(Expression _exp, params Item[] _items)
	{
		var price = 0;

		foreach (var _item in _items)
		{
			if (_item != null)
			{
				price += Mathf.Max(_item.Data.BasicPrice * (int)_item.Count, (int)_item.Count);
			}
		}

		return _exp.EvaluateToInt(new Expression.Arg("p", price), new Expression.Arg("l", Player.level));
	}

	public int GetMaxSellCount(ItemData _item)
	{
		if (_item == null)
		{
			return 0;
		}

		return MaxSellCount.GetByItem(_item, 0);
	}


	public Item GetSellPrice(Item _item)
	{
		// Pays sellKoef of the base value but never less than one coin per unit; BasicPrice 10 and
		// 3 units give round(27) = 27.
		return new Item(ItemDatabase.instance.basicCurrency, Mathf.Max(Mathf.RoundToInt(_item.Data.BasicPrice * sellKoef * (int)_item.Count), (int)_item.Count));
	}

	public Item GetBuyPrice(ItemFlagged _item)
	{
		return _item.PriceItem();
	}

	private bool CanSell(Item _item)
	{
		return Player.Current.Items.CanRemoveItem(_item);
	}

	/// <summary>
	/// True only when at least one slot holds an unstarted item and every entry of the list built
	/// from those items passes the player's removal check.
	/// </summary>
	public bool CanSell()
	{
		var list = new List<Item>(itemsSelling.Length);

		foreach (var _itemTraded in itemsSelling)
		{
			if (_itemTraded != null && !_itemTraded.TimerStarted)
			{
				list.Add(new Item(_itemTraded));
			}
		}
		
		if (list.Count == 0)
		{
			return false;
		}
		
		var uniqueItems = PlayerItems.AddItemsToListWithoutDuplicates(list);
		foreach (var _item in uniqueItems)
		{
			if (!CanSell(_item))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Sends every unstarted slot: it takes the items from the player, works out the wait, stamps
	/// each slot's finish time, sends the vehicle and starts the timer; _forced skips the check
	/// that the player holds the items.
	/// </summary>
	public bool Sell(bool _forced = false)
	{
		if (!_forced && !CanSell())
		{
			// The first callback retries the sale; the second empties every slot whose sale has
			// not started.
			Payment.PurchaseShortage(
				GetItemsSelling(),
				StatisticTag.RECIPE,
				() => { Sell(false); },
				() =>
				{
					for (var i = itemsSelling.Length - 1; i >= 0; i--)
					{
						var _itemTraded = itemsSelling[i];
						if (_itemTraded != null && !_itemTraded.TimerStarted)
						{
							itemsSelling[i] = null;
						}
					}
				},
				ViewGameObject
			);

			return false;
		}

		foreach (var _itemTraded in itemsSelling)
		{
			if (_itemTraded != null && !_itemTraded.TimerStarted)
			{
				Player.Current.Items.RemoveItem(_itemTraded, ViewGameObject, StatisticTag.TOURIST);
			}
		}

		if (SellAsPack)
		{
			// In pack mode the wait comes from the summed value of all non-null slots, including
			// slots already running.
			NextAvailableDuration = GetWaitTime(itemsSelling);
		}
		else
		{
			NextAvailableDuration = 0;

			foreach (var _itemTraded in itemsSelling)
			{
				if (_itemTraded != null)
				{
					// The loop keeps the longest wait time among the non-null slots.
					NextAvailableDuration = Mathf.Max(NextAvailableDuration, GetWaitTime(_itemTraded));
				}
			}
		}

		foreach (var _itemTraded in itemsSelling)
		{
			// Only newly sent slots get a finish time; running slots keep theirs, while
			// NextAvailable moves to the new duration.
			if (_itemTraded != null && !_itemTraded.TimerStarted)
			{
				_itemTraded.Time = Clocks.time + NextAvailableDuration;
			}
		}

		NextAvailable = DateTime.Now.AddSeconds(NextAvailableDuration);

		if (_targetObject != null && _targetObject.available)
		{
			_targetObject.Send();
		}

		OnSend.Execute();

		StartTimer();

		return true;
	}

	/// <summary>
	/// With a fixed price, two running slots at 5 cost 10; otherwise the price comes from
	/// GamePricing for the time left until NextAvailable.
	/// </summary>
	public int SellSpeedUpPrice()
	{
		if (sellSpeedUpPrice > 0)
		{
			var count = 0;
			foreach (var _hamper in itemsSelling)
			{
				if (_hamper != null && _hamper.TimerStarted && !_hamper.TimerReached)
				{
					count++;
				}
			}

			return sellSpeedUpPrice * count;
		}

		return GamePricing.SpeedUpPrice(Clocks.ToTime(NextAvailable) - Clocks.time);
	}

	/// <summary>
	/// Does nothing once NextAvailable has passed; after payment every started slot finishes now,
	/// or after SpeedupWaitTime when _forceInstant is false, and NextAvailable is worked out again.
	/// </summary>
	public void SellSpeedup(bool _forceInstant = true)
	{
		if (NextAvailable < DateTime.Now)
		{
			return;
		}

		Payment.Pay(new Item(ItemDatabase.instance.bankCurrency, SellSpeedUpPrice()), StatisticTag.PIRATE, () =>
		{
			foreach (var _hamper in itemsSelling)
			{
				if (_hamper != null && _hamper.TimerStarted)
				{
					_hamper.Time = Clocks.time + (_forceInstant ? 0 : GetWaitTime(SpeedupWaitTime, _hamper));
				}
			}

			OnItemUpdate.Execute();
			RefreshAvailableTime();
		}, null, ViewGameObject);
	}

	/// <summary>
	/// Blocks a new promotion while any promoted slot is still running.
	/// </summary>
	public bool CanSellPromote()
	{
		foreach (var _hamper in itemsSelling)
		{
			if (_hamper != null && _hamper.UsedSpeedUp && !_hamper.TimerReached)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// The first promotion since the daily reset is free; later ones cost sellPromotePercentage of
	/// the sell price with a minimum of 1, so a price of 27 at 0.1 costs 3.
	/// </summary>
	public Item SellPromotePrice(ItemTimed _item)
	{
		if (promoteTimes == 0) return new Item(ItemDatabase.instance.basicCurrency, 0);

		var price = GetSellPrice(_item);
		price.Count = Mathf.Max(1, Mathf.RoundToInt((int)price.Count * sellPromotePercentage));

		return price;
	}

	public void SellPromote(ItemTimed _item)
	{
		if (_item == null || !_item.TimerStarted || _item.TimerReached)
		{
			return;
		}

		Payment.Pay(SellPromotePrice(_item), StatisticTag.PIRATE, () =>
		{
			promoteTimes++;
			// Math.Min keeps a promotion from ever moving a finish time later.
			_item.Time = Math.Min(_item.Time, Clocks.time + GetWaitTime(SpeedupWaitTime, _item));
			_item.UsedSpeedUp = true;
			OnItemUpdate.Execute();
			RefreshAvailableTime();
		}, null, ViewGameObject);
	}

	/// <summary>
	/// Sets NextAvailable to the longest time left among started slots; finished slots give
	/// negative values, which lose to the starting zero, so NextAvailable becomes now.
	/// </summary>
	private void RefreshAvailableTime()
	{
		long time = 0;

		foreach (var _hamper in itemsSelling)
		{
			if (_hamper == null || !_hamper.TimerStarted)
			{
				continue;
			}

			time = Math.Max(time, _hamper.Time - Clocks.time);
		}

		NextAvailable = DateTime.Now.AddSeconds(time);
	}

	public Item SellSlotPrice
	{
		get
		{
			var value = sellPaidSlotPrice.Evaluate(new Expression.Arg("C", SellPaidSlotCount));
			return new Item(ItemDatabase.instance.bankCurrency, Mathf.RoundToInt(value));
		}
	}

	public void BuySellSlot()
	{
		Payment.Pay(SellSlotPrice, StatisticTag.TASK_STOCK, () =>
		{
			SellPaidSlotCount++;
			RefreshSellingSlots();
		}, null, ViewGameObject);
	}

	/// <summary>
	/// Pack mode runs a timer only while NextAvailable is ahead; the per-slot mode always starts
	/// one, and that timer stops once no slot is still waiting.
	/// </summary>
	private void StartTimer()
	{
		if (routine != null)
		{
			return;
		}

		if (SellAsPack)
		{
			if (NextAvailable > DateTime.Now)
			{
				routine = Player.StartCoroutine(TimerPack());
			}
		}
		else
		{
			routine = Player.StartCoroutine(TimerMulti());
		}
	}

	/// <summary>
	/// Polls every second until NextAvailable passes, then summons the vehicle or raises
	/// OnAvailable and refreshes the item view.
	/// </summary>
	IEnumerator TimerPack()
	{
		var waiter = new WaitForSeconds(1);

		while (NextAvailable > DateTime.Now)
		{
			yield return waiter;
		}

		routine = null;

		if (_targetObject != null)
		{
			_targetObject.Summon();
		}
		else
		{
			OnAvailable.Execute();
		}

		OnItemUpdate.Execute();
	}

	/// <summary>
	/// Fires OnRewardReady once per slot, on the tick where its time passes between the previous
	/// check and now, and keeps looping while any slot is still waiting.
	/// </summary>
	IEnumerator TimerMulti()
	{
		var waiter = new WaitForSeconds(1);

		// Starting tickPrevious at the current time means slots already finished before the
		// coroutine started do not fire OnRewardReady again.
		var tickPrevious = Clocks.time;

		bool gotTimer;
		do
		{
			gotTimer = false;
			for (var i = itemsSelling.Length - 1; i >= 0; i--)
			{
				var _item = itemsSelling[i];
				if (_item == null) continue;

				if (Clocks.time >= _item.Time && tickPrevious < _item.Time)
				{
					OnRewardReady.Execute(_item);
				}
				else if (Clocks.time < _item.Time)
				{
					gotTimer = true;
				}
			}

			tickPrevious = Clocks.time;

			yield return waiter;
		} while (gotTimer);

		routine = null;

		if (_targetObject != null)
		{
			_targetObject.Summon();
		}
		else
		{
			OnAvailable.Execute();
		}

		OnItemUpdate.Execute();
	}

	/// <summary>
	/// Collects every slot's reward and returns true if any call to GetReward for a single slot
	/// returned true.
	/// </summary>
	public bool GetReward()
	{
		var result = false;
		for (var i = 0; i < itemsSelling.Length; i++)
		{
			if (GetReward(i)) result = true;
		}

		return result;
	}

	public bool GetReward(int _slot)
	{
		var _item = itemsSelling.Get(_slot);
		// An empty or unfinished slot returns true without paying anything.
		if (_item == null || !_item.TimerReached) return true;

		// With ProcessMethod.Reject the payout can fail, and then the slot keeps its item so the
		// reward can be collected later.
		if (Player.Current.Items.AddItem(GetSellPrice(_item), ViewGameObject, StatisticTag.TOURIST, ProcessMethod.Reject))
		{
			itemsSelling[_slot] = null;

			OnGotReward.Execute(_item);

			return true;
		}
		
		return false;
	}
}

public partial class EntityTrader
{
	protected List<ItemFlagged> items;
	public ItemData ItemRequested { get; private set; }

	private int requestsMade;

	public List<ItemFlagged> Items
	{
		// Creates the list on first access, so callers never see null; Serialize reads the field
		// directly and uses CountSafe for that reason.
		get { return items ?? (items = new List<ItemFlagged>()); }
	}

	public event Action<ItemFlagged> OnBought;

	/// <summary>
	/// Fills the stock up to BuyItems; a pending request is filled first through the generator,
	/// then ordinary quests are added to the player, completed at once, and their tasks become
	/// stock. Passing false keeps existing entries and adds only the missing ones.
	/// </summary>
	public void GenerateItems(bool _clearExisting = true)
	{
		if (_clearExisting) Items.Clear();
		var itemCount = BuyItems;

		var itemsLeft = ItemRequested != null ? RequestGetCount.GetByItem(ItemRequested, 1) : 0;
		var generator = TaskDatabase.instance[StockGenerator];
		while (Items.Count < itemCount)
		{
			var isRequest = itemsLeft > 0;
			QuestInfo quest;
			if (isRequest)
			{
				quest = generator.Generate(ItemRequested);
				if (quest == null)
				{
					// A failed request generation logs an error and falls back to ordinary quests
					// for the rest of the stock.
					itemsLeft = 0;
					Debug.LogError("Failed to generate request for item: " + ItemRequested);
					continue;
				}
			}
			else
			{
				quest = Player.Current.Tasks.AddQuest(generator);
				Player.Current.Tasks.QuestComplete(quest);
			}

			foreach (var _task in quest.tasks)
			{
				if (Items.Count >= itemCount || isRequest && itemsLeft-- < 0) break;
				var newItem = new ItemFlagged(_task.itemID, _task.itemCount);
				newItem.Init(this);
				Items.Add(newItem);
			}
		}

		// A request applies to one restock only and is cleared afterwards.
		ItemRequested = null;
	}

	public enum Result
	{
		Success = 0,
		NotInTheList = 1,
		NotEnoughSpace = 2,
		NotEnoughMoney = 3
	}

	/// <summary>
	/// Checks run in order, so a missing item is reported before space and space before money.
	/// </summary>
	public Result CanBuy(ItemFlagged _item)
	{
		if (!Items.Contains(_item))
		{
			return Result.NotInTheList;
		}

		var price = GetBuyPrice(_item);

		if (!Player.Current.Items.CanAddItem(_item.id, (int)_item.Count, ProcessMethod.Reject))
		{
			return Result.NotEnoughSpace;
		}

		if (!Player.Current.Items.CanRemoveItem(price))
		{
			return Result.NotEnoughMoney;
		}

		return Result.Success;
	}

	public bool Buy(ItemFlagged _item, bool _forced = false, GameObject _object = null)
	{
		var price = GetBuyPrice(_item);

		if (!_forced)
		{
			switch (CanBuy(_item))
			{
				case Result.NotEnoughMoney:
					// The retry comes from the payment callback with _forced set, so that path
					// adds the item without removing the price here.
					Payment.Pay(price, StatisticTag.TOURIST, () => { Buy(_item, true, _object); }, null, ViewGameObject);
					return false;
				case Result.NotEnoughSpace:
					UIExtendStorageInterface.Show(_item);
					return false;
				case Result.NotInTheList:
					return false;
			}
		}

		if (_object == null)
		{
			_object = ViewGameObject;
		}

		Player.Current.Items.AddItem(_item, _object, StatisticTag.STORAGE_BUY, ProcessMethod.SoaringText);

		if (!_forced)
		{
			Player.Current.Items.RemoveItem(price, _object, StatisticTag.STORAGE_BUY);
		}

		_item.IsBought = true;
		OnBought.Execute(_item);

		return true;
	}

	/// <summary>
	/// A bought slot raises BuyItems by one, and the stock is topped up without clearing it.
	/// </summary>
	public void BuyStockSlot()
	{
		Payment.Pay(BuySlotPrice, StatisticTag.TASK_STOCK, () =>
		{
			BuyPaidSlotCount++;
			GenerateItems(false);
		}, null, ViewGameObject);
	}

	public void BuySpeedup()
	{
		// Pays the restock price and then replaces the whole stock.
		Payment.Pay(new Item(ItemDatabase.instance.bankCurrency, BuySpeedupPrice()), StatisticTag.TRADER_RESTOCK, () => { GenerateItems(); }, null, ViewGameObject);
	}

	public int BuySpeedupPrice()
	{
		return RestockPrice;
	}

	/// <summary>
	/// Returns null while a request is pending; otherwise the price is taken from RequestPrices by
	/// requestsMade, which goes back to zero on date change.
	/// </summary>
	public Item GetRequestPrice()
	{
		if (ItemRequested != null)
		{
			return null;
		}

		return RequestPrices.GetClamped(requestsMade);
	}

	/// <summary>
	/// Items with no RequestGetCount entry can't be requested; the first request is paid, and while
	/// one is pending, choosing another item just replaces it at no cost.
	/// </summary>
	public void Request(ItemData _item)
	{
		var needItems = RequestGetCount.GetByItem(_item, 0);

		if (needItems <= 0)
		{
			SoaringText.instance.Init(Language.Get("cantrequest", _item.name.CapitalLocalize()));
			return;
		}

		if (ItemRequested == null)
		{
			var price = GetRequestPrice();
			Payment.Pay(price, default(StatisticTag), () =>
			{
				requestsMade++;
				ItemRequested = _item;
			}, null, ViewGameObject);
		}
		else
		{
			ItemRequested = _item;
		}
	}
}

public partial class EntityTrader
{
	public event Action OnHired;

	[Serializable]
	public class HirePrice
	{
		public ItemLight Price;
		public int Hours = 24;
	}

	/// <summary>
	/// An inactive contract starts from now and an active one is extended; 24 hours adds 86400 to
	/// ContractEndTime.
	/// </summary>
	public void Hire(HirePrice _contract)
	{
		Payment.Pay(_contract.Price, StatisticTag.ARRIVE, () =>
		{
			if (!IsHired)
			{
				ContractEndTime = Clocks.time;
			}

			ContractEndTime += _contract.Hours * 3600;

			OnHired.Execute();
		}, null, ViewGameObject);
	}

	[CanBeNull]
	public ItemFlagged[] Search(ItemData _item)
	{
		// Returns null unless the trader is hired and the search timeout has passed.
		if (!IsHired || !IsSearchAvailable)
		{
			return null;
		}

		FoundItems = new ItemFlagged[searchItemCount.Length];

		for (var i = FoundItems.Length - 1; i >= 0; i--)
		{
			// Random.Range with integers leaves out the upper bound, so the +1 makes Right
			// reachable; for a price of 15 the factor is 4.6, so a roll of 3 becomes 14.
			var count = UnityEngine.Random.Range(searchItemCount[i].Left, searchItemCount[i].Right + 1);
			count = Mathf.RoundToInt(count * searchItemCountKoef.Evaluate(new Expression.Arg("P", _item.BasicPrice)));
			var item = new ItemFlagged(_item, count) {PriceKoef = UnityEngine.Random.Range(foundItemPrices.Left, foundItemPrices.Right)};
			FoundItems[i] = item;
		}

		NextSearchTime = Clocks.time + SearchTimeout;

		return FoundItems;
	}

	public class ItemFlagged : Item
	{
		public bool IsBought;
		public float PriceKoef = 1;

		public ItemFlagged()
		{
		}

		public ItemFlagged(int id, int pCount) : base(id, pCount)
		{
		}

		public ItemFlagged(Item _item) : base(_item)
		{
		}

		public ItemFlagged(ItemData _data, int _count) : base(_data, _count)
		{
		}

		public ItemFlagged(JsonObject jData) : base(jData)
		{
			IsBought = JSONHelper.Get(jData, "b", false);
			PriceKoef = JSONHelper.Get(jData, "k", 1f);
		}

		public Item PriceItem()
		{
			// The price is at least one coin per unit; 2 units at base 10 with markup 1.1 cost 22.
			return new Item(ItemDatabase.instance.basicCurrency, Mathf.Max((int)Count, 1, Mathf.RoundToInt((int)Count * Data.BasicPrice * PriceKoef)));
		}

		public void Init(EntityTrader _owner)
		{
			PriceKoef = Mathf.Lerp(_owner.buyKoef.Left, _owner.buyKoef.Right, UnityEngine.Random.value);
		}

		public override void Deserialize(JsonObject _data)
		{
			base.Deserialize(_data);

			IsBought = JSONHelper.Get(_data, "b", false);
			PriceKoef = JSONHelper.Get(_data, "k", 1f);
		}

		public override JsonObject Serialize()
		{
			var json = base.Serialize();
			if (IsBought)
			{
				json["b"] = true;
			}

			json["k"] = PriceKoef;

			return json;
		}
	}

	/// <summary>
	/// Checks storage space before payment; a successful purchase clears FoundItems, so one search
	/// yields a single purchase.
	/// </summary>
	public void BuyHired(ItemFlagged _item)
	{
		if (!Player.Items.CanAddItem(_item.id, (int)_item.Count, ProcessMethod.Reject))
		{
			UIExtendStorageInterface.Show(_item);
			return;
		}

		Payment.Pay(_item.PriceItem(), StatisticTag.TOURIST, () =>
		{
			Player.Items.AddItem(_item, ViewGameObject, StatisticTag.TOURIST, ProcessMethod.SoaringText);
			FoundItems = null;
		}, null, ViewGameObject);
	}
}

public partial class EntityTrader
{
	public class ItemTimed : Item
	{
		public long Time;
		public bool UsedSpeedUp;

		public ItemTimed()
		{
		}

		public ItemTimed(int id, int pCount) : base(id, pCount)
		{
		}

		public ItemTimed(Item _item) : base(_item)
		{
		}

		public ItemTimed(ItemData _data, int _count) : base(_data, _count)
		{
		}

		public ItemTimed(JsonObject _data) : base(_data)
		{
			Time = JSONHelper.Get(_data, "t", 0L);
			UsedSpeedUp = JSONHelper.Get(_data, "v", false);
		}

		public bool TimerStarted
		{
			// A Time of zero means the item is loaded but not sent, which is why Serialize leaves
			// out "t" for such slots.
			get { return Time > 0; }
		}

		public bool TimerReached
		{
			get { return Clocks.time >= Time && TimerStarted; }
		}

		public override void Deserialize(JsonObject _data)
		{
			base.Deserialize(_data);

			Time = JSONHelper.Get(_data, "t", 0L);
			UsedSpeedUp = JSONHelper.Get(_data, "v", false);
		}

		public override JsonObject Serialize()
		{
			var json = base.Serialize();
			if (Time > 0)
			{
				json["t"] = Time;
			}

			if (UsedSpeedUp)
			{
				json["v"] = true;
			}

			return json;
		}
	}
}

// Serialization
public partial class EntityTrader
{
	/// <summary>
	/// Writes state only for repaired traders and leaves out default values; saving also runs a
	/// restock when a restock hour has been reached and resets the daily counters when the date
	/// changes.
	/// </summary>
	public override JsonObject Serialize()
	{
		var json = base.Serialize();
		if (!IsRepaired)
		{
			return json;
		}

		if (json == null)
		{
			json = new JsonObject();
		}

		if (NextAvailable > DateTime.Now)
		{
			json["t"] = NextAvailable.ToBinary();
			json["tl"] = NextAvailableDuration;
		}

		foreach (var _time in RestockHours)
		{
			if (Player.IsTimeReachedNow(_time))
			{
				GenerateItems();
				break;
			}
		}

		if (items.CountSafe() > 0)
		{
			json["g"] = items.Serialize();
		}

		var sellingIsActive = false;

		foreach (var _pack in itemsSelling)
		{
			if (_pack != null && _pack.TimerStarted)
			{
				sellingIsActive = true;
				break;
			}
		}

		// Slots are saved only when at least one sale is running, so items that were loaded but
		// never sent are not stored.
		if (sellingIsActive)
		{
			json["sl"] = itemsSelling.Serialize();
		}

		if (BuyPaidSlotCount > 0)
		{
			json["p"] = BuyPaidSlotCount;
		}

		if (SellPaidSlotCount > 0)
		{
			json["sp"] = SellPaidSlotCount;
		}

		#region Transporter

		if (IsHired)
		{
			json["c"] = ContractEndTime;
		}

		if (NextSearchTime > 0 && Clocks.time < NextSearchTime)
		{
			json["s"] = NextSearchTime;
		}

		if (FoundItems.CountSafe() > 0)
		{
			json["f"] = FoundItems.Serialize();
		}

		#endregion

		if (ItemRequested != null)
		{
			json["rq"] = ItemRequested.id;
		}

		if (Player.IsDateChangedNow)
		{
			requestsMade = 0;
			promoteTimes = 0;
		}

		if (requestsMade > 0)
		{
			json["rqm"] = requestsMade;
		}

		if (promoteTimes > 0)
		{
			json["pr"] = promoteTimes;
		}

		return json;
	}

	public override void Deserialize(JsonObject _jsonObject)
	{
		base.Deserialize(_jsonObject);

		// Stops any running timer first, so a coroutine from the earlier state can't keep firing
		// against the loaded data.
		if (routine != null)
		{
			Player.StopCoroutine(routine);
			routine = null;
		}

		NextAvailable = _jsonObject != null && _jsonObject.ContainsKey("t") ? DateTime.FromBinary(JSONHelper.Get(_jsonObject, "t", 0L)) : DateTime.Now;
		NextAvailableDuration = JSONHelper.Get(_jsonObject, "tl", 0);

		// Saved stock on a trader that is not repaired marks it repaired, copies the value under
		// "r" to "rw" and grants 10 bank currency.
		if (!IsRepaired && _jsonObject != null && _jsonObject.ContainsKey("g"))
		{
			IsRepaired = true;
			_jsonObject["rw"] = _jsonObject["r"];
			Player.Items.AddItem(new Item(ItemDatabase.instance.bankCurrency, 10), null, StatisticTag.QUEST_REWARD, ProcessMethod.SoaringText, DisplayType.Popup);
		}

		if (!IsRepaired)
		{
			return;
		}

		var timeFlag = false;

		// A restock hour reached while offline discards the saved stock and generates new stock
		// below.
		foreach (var _time in RestockHours)
		{
			if (Player.IsTimeReachedOffline(_time))
			{
				timeFlag = true;
				break;
			}
		}

		requestsMade = Player.IsDateChanged ? 0 : JSONHelper.Get(_jsonObject, "rqm", 0);
		promoteTimes = Player.IsDateChanged ? 0 : JSONHelper.Get(_jsonObject, "pr", 0);

		ItemRequested = ItemDatabase.instance[JSONHelper.Get(_jsonObject, "rq", -1)];

		BuyPaidSlotCount = JSONHelper.Get(_jsonObject, "p", 0);
		SellPaidSlotCount = JSONHelper.Get(_jsonObject, "sp", 0);

		if (!timeFlag && _jsonObject != null && _jsonObject.ContainsKey("g"))
		{
			Items.Clear();
			var list = JSONHelper.Get<JsonArray>(_jsonObject, "g", null);
			if (list != null)
			{
				foreach (JsonObject _item in list)
				{
					Items.Add(new ItemFlagged(_item));
				}
			}
		}
		else
		{
			GenerateItems();
		}

		var sellingSC = JSONHelper.Get<JsonArray>(_jsonObject, "sl", null);
		// Saved slots are loaded first and then resized to MaxSellItems, which takes the current
		// level and any paid slots into account.
		itemsSelling = sellingSC != null ? sellingSC.Deserialize<ItemTimed>() : new ItemTimed[0];
		RefreshSellingSlots();

		#region Transporter

		ContractEndTime = JSONHelper.Get(_jsonObject, "c", 0L);
		NextSearchTime = JSONHelper.Get(_jsonObject, "s", 0L);
		var foundSerialized = JSONHelper.Get<JsonArray>(_jsonObject, "f", null);
		FoundItems = foundSerialized != null ? foundSerialized.Deserialize<ItemFlagged>() : null;

		#endregion

		// Resumes the timer or vehicle flow for the loaded state.
		TryCall();
	}
}
