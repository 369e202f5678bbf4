/*
 * Runs a festival market. It keeps a short list of items the player can buy, and it takes items
 * from the player for sale, paying their total price in coins once a waiting time has passed. Sell
 * adds the prices to RewardCount, and StartFestival turns that total into a deadline through the
 * WaitTime formula and starts a job on the festival entity. Timer then polls the wall clock each
 * second and raises OnAvailable. The buy list is rebuilt at RestockHours, and state is saved
 * through PlayerData under SaveKey. The festival entity is looked up only after the player loads,
 * so buying, selling and IsAvailable need that to have happened.
 */
using System.Collections;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Event = System.Action;
using Tools = Mimenia.SDK.Tools;

public class FestivalManager : MonoBehaviour
{
    [Tooltip("Ключ для сохранения.")]
    public string SaveKey = "festival";
    [Tooltip("Количество предметов, которые можно купить")]
    public int SellItemsCount = 4;
    [Tooltip("Максимальное количество предметов, которые можно продать.")]
    public int MaxBuyItemsCount = 4;

    [Tooltip("Товары, которые будут включены в список при первой генерации")]
    public Item[] FirstGenerationItems;

    /// <summary>
    /// Assigned in Player_OnAfterLoaded. It is used as the job holder and as the map object passed
    /// along with item transactions.
    /// </summary>
    private EntityFestival festival;

    [Tooltip("Уровень, с которого будет доступен фестиваль")]
    public int Level = 1;

    [SerializeField,Tooltip("Коэффициент покупки предмета")]private float buyKoef = 1.1f;
    [Tooltip("Коэффициент продажи предмета"), SerializeField]private float sellKoef = 0.9f;

    [Tooltip("Коэффициент покупки инструмента"), SerializeField]private float toolBuyKoef = 5;
    [SerializeField, Tooltip("Коэффициент продажи инструмента")]private float toolSellKoef = 4;
    [Tooltip("Формула для нахождения времени продажи загруженных товаров. p - общая выручка с продажи товаров, l - уровень игрока")]
    public Expression WaitTime = new Expression("round(p / (1 + 0.1 * l)) * 30");

    [Tooltip("Часы обновления товаров")]
    public int[] RestockHours;

    [Tooltip("количество рубинов для ускорения")]
    public int SpeedPrice = 5;

    public static FestivalManager Instance { get; set; }

    protected System.Collections.Generic.List<ItemFlagged> items;

    public System.Collections.Generic.List<ItemFlagged> Items
    {
        // Created on first access, with capacity SellItemsCount.
        get { return items ?? (items = new System.Collections.Generic.List<ItemFlagged>(SellItemsCount)); }
    }

    /// <summary>
    /// The festival is open while its entity runs no job.
    /// </summary>
    public bool IsAvailable {get{return !festival.GotJob();}}
    /// <summary>
    /// Окончательное время доступности фестиваля
    /// </summary>
    public System.DateTime NextAvailable = System.DateTime.Now;

    public static event Event OnFestivalStart;

    private void StartFestival()
    {
        if (IsAvailable)
        {
            // The wait is based on the whole RewardCount, which may still include earlier
            // unclaimed earnings.
            NextAvailable = System.DateTime.Now.AddSeconds(GetWaitTimeForReward());
            festival.StartJob(GetWaitTimeForReward());
            StartTimer();
            if (OnFestivalStart != null)
                OnFestivalStart.Execute();
        }
    }

    /// <summary>
    /// Previews the wait for a set of items by summing their sell prices into p. It changes no
    /// state.
    /// </summary>
    public int GetWaitTime(System.Collections.Generic.IList<Item> _items)
    {
        int money = 0;
        for (int i = _items.Count-1; i >= 0; i--)
            money += (int)GetSellPrice(_items[i]).Count;
        return GetWaitTimeForReward(money);
    }

    private int GetWaitTimeForReward()
    {
        return GetWaitTimeForReward(RewardCount);
    }

    int GetWaitTimeForReward(int cost)
    {
        int time = (int) WaitTime.Evaluate(new Expression.Arg("p", cost), 
            new Expression.Arg("l", Player.Current.level));
        // Clamped to at least one second, so a zero total still gives a 1 second wait.
        return Mathf.Max(1, time);
    }

    public bool IsPendingReward 
        {get {return RewardCount>0;}}
    public int RewardCount {get; set;}

    private void StartTimer()
    {
        // Started only for a future deadline and when no timer is already running, so at most one
        // Timer exists.
        if (NextAvailable > System.DateTime.Now && routine == null)
            routine = StartCoroutine(Timer());
    }

    Coroutine routine = null;

    IEnumerator Timer()
    {
        yield return null;
        var waiter = new WaitForSeconds(1);
        // Для рассчета времени используем именно этот метод, т. к. функция Time.time не работает, когда приложение неактивно 
        while (NextAvailable > System.DateTime.Now)
            yield return waiter;
        // routine is cleared before OnAvailable fires so that handlers can start a new timer.
        routine = null;
        OnAvailable.Execute();
    }

    public event Event OnAvailable;

    /// <summary>
    /// Buy limit by category: None allows 0, Resource allows 5, and every other category allows 3.
    /// </summary>
    public int GetMaxBuyCount(ItemData _item)
    {
        if (_item == null)
            return 0;
        switch (_item.Category)
        {
            case ItemCategory.None:
                return 0;
            case ItemCategory.Resource:
                return 5;
            default:
                return 3;
        }
    }

    /// <summary>
    /// Sale stack size for generated offers. Example: a player at level 10 and an item at level 4
    /// give 1 + 6 / 3 = 3. Items above the player's level, weightless items, and the None, Currency
    /// and Unique categories give 0.
    /// </summary>
    protected int GetSellCount(ItemData _item)
    {
        if (_item == null || _item.Level > Player.Current.level || _item.Weightless)
            return 0;
        switch (_item.Category)
        {
            case ItemCategory.None:
            case ItemCategory.Currency:
            case ItemCategory.Unique:
                return 0;
            // Инструменты всегда 1
            case ItemCategory.Tool:
                return 1;
            // С каждыми тремя уровнями разницы количество доступных к продаже товаров уменьшается на 1
            default:
                return Mathf.Clamp(1 + (Player.Current.level - _item.Level) / 3, 1, 5);
        }
    }

    /// <summary>
    /// Cost in basic currency is BasicPrice times the coefficient times the count, rounded. It is
    /// also raised to at least 1 and at least the count. Example: BasicPrice 10, count 3 and a
    /// coefficient of 1.1 give 33.
    /// </summary>
    public Item GetBuyPrice(Item _item)
    {
        return new Item(ItemDatabase.instance.basicCurrencyId,
            Mathf.Max(1, Mathf.RoundToInt(
                _item.Data.BasicPrice * ( _item.Category == ItemCategory.Tool ? toolBuyKoef : buyKoef) * (int)_item.Count),
                (int)_item.Count));
    }

    /// <summary>
    /// Same rule with the sell coefficients. BasicPrice 10 and count 3 give 27; a zero base price
    /// still yields one coin per unit.
    /// </summary>
    public Item GetSellPrice(Item _item)
    {
        
        return new Item(ItemDatabase.instance.basicCurrencyId, 
            Mathf.Max(1, Mathf.RoundToInt(_item.Data.BasicPrice * ( _item.Category == ItemCategory.Tool ? toolSellKoef : sellKoef) * (int)_item.Count),
                (int)_item.Count));
    }

    public enum Result
    {
        Success,
        NotInTheList,
        NotEnoughSpace,
        NotEnoughMoney
    }

    /// <summary>
    /// A buy-list entry that also remembers whether it was bought. The flag is saved under "b" and
    /// defaults to false when absent.
    /// </summary>
    public class ItemFlagged : Item
    {
        public bool IsBought;

        public ItemFlagged(int id, int pCount) : base(id, pCount) { }
        public ItemFlagged(Item _item) : base(_item) { }
        public ItemFlagged(ItemData _data, int _count) : base(_data, _count) { }
        public ItemFlagged(JsonObject jData) : base(jData) { IsBought = JSONHelper.Get(jData, "b", false); }


        public override JsonObject Serialize()
        {
            var dat = base.Serialize();
            dat["b"] = IsBought;
            return dat;
        }
    }

    /// <summary>
    /// Проверка возможности покупки
    /// </summary>
    public Result CanBuy(ItemFlagged _item)
    {
        // Checked in order: list membership, then inventory space for the full count, then funds.
        // The first failure is returned.
        if (!Items.Contains(_item))
            return Result.NotInTheList;
        Item price = GetBuyPrice(_item);
        if (!Player.Current.Items.CanAddItem(_item.id, (int)_item.Count, ProcessMethod.Reject))
            return Result.NotEnoughSpace;
        if (!Player.Current.Items.CanRemoveItem(price))
            return Result.NotEnoughMoney;
        return Result.Success;
    }

    /// <summary>
    /// Покупка
    /// </summary>
    /// <param name="_forced">Покупка без проверки наличия денег</param>
    public bool Buy(ItemFlagged _item, bool _forced = false)
    {
        // Without _forced, missing money opens Payment.Pay, whose success callback calls Buy again
        // with _forced. Missing space opens the storage dialog. Both return false for now.
        Item price = GetBuyPrice(_item);
        if (!_forced)
        {
            switch (CanBuy(_item))
            {
                // Попытка заплатить за предмет
                case Result.NotEnoughMoney:
                    Payment.Pay(price, StatisticTag.BUY_FESTIVAL,
                        () => Buy(_item, true),
                        null, festival.MapObject);
                    return false;
                // Попытка разгрузить слоты под количество покупки
                case Result.NotEnoughSpace:
                    UIExtendStorageInterface.Show((Item) _item);
                    return false;
                case Result.NotInTheList:
                    return false;
            }
        }
        // NoCheck is used because space was already checked, or skipped on purpose when forced.
        // The entry stays in Items and is only flagged as bought.
        Player.Current.Items.AddItem(_item, festival.MapObject, StatisticTag.BUY_FESTIVAL, ProcessMethod.NoCheck, DisplayType.Normal);
        Player.Current.Items.RemoveItem(price, festival.MapObject, StatisticTag.BUY_FESTIVAL, DisplayType.Normal);
        _item.IsBought = true;
        return true;
    }

    public bool CanSell(Item _item)
    {
        return Player.Current.Items.CanRemoveItem(_item);
    }

    /// <summary>
    /// An empty list cannot be sold. Every entry of the list built by
    /// AddItemsToListWithoutDuplicates must pass, or the whole sale is refused.
    /// </summary>
    public bool CanSell(System.Collections.Generic.IList<Item> _item)
    {
        if (_item.Count == 0)
            return false;
        System.Collections.Generic.List<Item> list = PlayerItems.AddItemsToListWithoutDuplicates(_item);
        foreach (Item it in list)
            if (!CanSell(it))
                return false;
        return true;
    }

    /// <summary>
    /// Получение ссылки на предметы, которые будут проданы
    /// </summary>
    [NotNull]
    public System.Collections.Generic.List<ItemData> ItemsSelling { get { return itemsSelling; } }
    private System.Collections.Generic.List<ItemData> itemsSelling = new System.Collections.Generic.List<ItemData>();

    /// <summary>
    /// Takes each item and adds its sell price to RewardCount. It then records the distinct item
    /// types being sold and calls StartFestival. If a job is already running, the items are still
    /// taken and added to the reward, but no new deadline is set.
    /// </summary>
    public bool Sell(System.Collections.Generic.IList<Item> _items, bool _forced = false)
    {
        if (!_forced && !CanSell(_items))
            return false;
        foreach (var item in _items)
        {
            Item price = GetSellPrice(item);
            Player.Current.Items.RemoveItem(item, festival.MapObject, StatisticTag.SELL_FESTIVAL, DisplayType.Normal);
            RewardCount += (int)price.Count;
        }

        itemsSelling.Clear();
        foreach (Item item in _items)
            itemsSelling.AddOnce(item.Data);

        StartFestival();
        return true;
    }

    /// <summary>
    /// Grants a given item with Reject handling and leaves RewardCount untouched.
    /// </summary>
    public bool GetReward(Item _item)
    {
        if (!Player.Current.Items.AddItem(_item, festival.MapObject, StatisticTag.SELL_FESTIVAL_REWARD, ProcessMethod.Reject,  DisplayType.Normal))
            return false;
        return true;
    }

    /// <summary>
    /// Выводим награду по продаже фестиваля
    /// </summary>
    public bool GetReward()
    {
        // Pays all accrued coins at once. RewardCount is cleared only if the inventory accepted
        // them, so a rejected payout stays pending.
        Item reward = new Item(Player.Current.Items.Coins.id, RewardCount);
        if (!Player.Current.Items.AddItem(reward, festival.MapObject, StatisticTag.SELL_FESTIVAL_REWARD, ProcessMethod.Reject,  DisplayType.Normal))
            return false;
        RewardCount = 0;
        return true;
    }

    public bool GotReward()
    {
        return RewardCount > 0;
    }

    /// <summary>
    /// Moves the deadline to now. If a timer is running, it is stopped and OnAvailable fires at
    /// once instead of on the next poll.
    /// </summary>
    public void SpeedUp()
    {
        if (NextAvailable < System.DateTime.Now) return;
        NextAvailable = System.DateTime.Now;
        if (routine != null)
        {
            StopCoroutine(routine);
            routine = null;
            OnAvailable.Execute();
        }
    }

    /// <summary>
    /// The first generation uses FirstGenerationItems. Later generations add one random recipe at
    /// or below the player's level. Both then fill the list up to SellItemsCount with random
    /// non-tool items, sized by GetSellCount.
    /// </summary>
    public void GenerateItems()
    {
        Items.Clear();
        if (isFirst)
        {
            isFirst = false;
            foreach (var item in FirstGenerationItems)
                AddItem(new ItemFlagged(item));
        }
        else
        {
            // добавляем рецепт
            ItemData it = (ItemData)ItemDatabase.instance.GetByCategory(ItemCategory.Recept).FindAll(item => ((ItemData) item).Level <= Player.Current.level).GetRandom();
            if (it != null)
                AddItem(new ItemFlagged(it, 1));
        }

        System.Collections.Generic.List<Item> possible = new System.Collections.Generic.List<Item>(ItemDatabase.instance.entries.Count);
        // Добавляем ресурсы и расходники
        foreach (ItemData item in ItemDatabase.instance.entries)
        {
            int count = GetSellCount(item);
            if (count <= 0 || item.Category == ItemCategory.Tool)
                continue;
            possible.Add(new Item(item, count));
        }

        // Each pick is removed from the pool, so no item type repeats. The loop stops when the
        // list is full or the pool is empty.
        while (Items.Count < SellItemsCount)
        {
            Item add = possible.GetRandom();
            if (add == null)
                break;
            possible.Remove(add);
            if (!AddItem(new ItemFlagged(add)))
                break;
        }
    }

    /// <summary>
    /// Caps the list at SellItemsCount and reports false once it is full.
    /// </summary>
    private bool AddItem(ItemFlagged _item)
    {
        if (Items.Count >= SellItemsCount) return false;
        Items.Add(_item);
        return true;
    }

    /// <summary>
    /// Returns null for a non-current player or one below Level. "t" is written only while a
    /// deadline is pending. "isfirst" is written, as false, only after the first generation, and on
    /// load only its presence is checked.
    /// </summary>
    JsonObject OnSerialize(Player _player)
    {
        if (!_player.IsCurrent() || _player.level < Level) return null;
        JsonObject dat = new JsonObject();
        if (NextAvailable > System.DateTime.Now)
            dat["t"] = NextAvailable.ToBinary();

        foreach (var hour in RestockHours)
        {
            // A restock that falls due at save time regenerates the list before it is written, so
            // the saved list is already the new one.
            if (_player.IsTimeReachedNow(hour))
            {
                GenerateItems();
                break;
            }
        }

        if (items != null && items.Count > 0)
        {
            JsonArray ar = new JsonArray(items.Count);
            foreach (var item in items)
                ar.Add(item.Serialize());
            dat["g"] = ar;
        }
        dat["r"] = RewardCount;

        JsonArray ar2 = new JsonArray(itemsSelling.Count);
        foreach (var item in itemsSelling)
            ar2.Add(item.id);

        dat["rl"] = ar2;

        if (!isFirst)
        {
            dat["isfirst"] = isFirst;
        }

        return dat;
    }

    void OnDeserialize(Player _player, JsonObject _jsonObject)
    {
        itemsSelling.Clear();

        if (!_player.IsCurrent()) return;

        if (routine != null)
        {
            StopCoroutine(routine);
            routine = null;
        }

        // Without "t" the deadline is now, so the festival loads as open.
        NextAvailable = (_jsonObject != null && _jsonObject.ContainsKey("t")) ? System.DateTime.FromBinary(JSONHelper.Get(_jsonObject, "t", 0L)) : System.DateTime.Now;

        if (_player.level < Level) return;

        if (_jsonObject != null && _jsonObject.ContainsKey("isfirst"))
        {
            isFirst = false;
        }

        JsonArray ar;
        // If any restock hour passed while offline, a fresh list is generated and the saved one is
        // ignored.
        bool hadeUpdate = RestockHours.Any(hour => _player.IsTimeReachedOffline(hour));

        if (!hadeUpdate && _jsonObject != null)
        {
            Items.Clear();
            ar = JSONHelper.Get<JsonArray>(_jsonObject, "g");
            if (ar != null)
                foreach (JsonObject item in ar)
                    Items.Add(new ItemFlagged(item));
        }
        else
            GenerateItems();
        RewardCount = JSONHelper.Get(_jsonObject, "r", 0);

        ar = JSONHelper.Get<JsonArray>(_jsonObject, "rl");
        if (ar != null)
            foreach (var id in ar)
            {
                // Ids that no longer resolve in the database are dropped.
                ItemData it = ItemDatabase.instance[id.Cast(-1)];
                if (it != null)
                    itemsSelling.Add(it);
            }
        // Either resumes the timer for a future deadline, or makes sure there is a list and
        // signals that the festival is open.
        TryCall();

        closestHour = Tools.Clocks.GetClosestHour(Instance.RestockHours);
        StartCoroutine(RefreshImport(this.closestHour));
    }

    private void TryCall()
    {
        if (NextAvailable > System.DateTime.Now)
            StartTimer();
        else
        {
            if (Items == null || Items.Count == 0)
                GenerateItems();
            OnAvailable.Execute();
        }
    }

    /// <summary>
    /// True until the first generation; it is cleared on load when the "isfirst" key is present.
    /// </summary>
    bool isFirst = true;
     int closestHour = 0;
    void Awake()
    {
        // Instance is set on every Awake, so the latest manager to wake becomes the one other code
        // reaches.
        Instance = this;
        if (!string.IsNullOrEmpty(SaveKey))
            PlayerData.SerializationSubscribe(SaveKey, OnSerialize, OnDeserialize);
        OnAvailable.Execute();

        Player.OnAfterLoaded += Player_OnAfterLoaded;
        // Equality means this runs once, when the player reaches exactly the unlock level: the
        // first list is built and availability is signalled.
        Player.OnLevelUp += _player => { if (_player.level == Level) { GenerateItems(); TryCall(); } };
    }

    private void Player_OnAfterLoaded(Player arg1, bool arg2)
    {
        festival = Player.Current.Entities.GetEntity<EntityFestival>();
        if(festival == null)
            Debug.LogError("Festival not found");
    }

    /// <summary>
    /// Checks the target hour every second. When it is reached, it regenerates the list and moves
    /// on to the next closest restock hour, which it keeps in its parameter.
    /// </summary>
    public IEnumerator RefreshImport(int closestHour)
    {
        var sec = new WaitForSeconds(1);
        while (true)
        {
            if (Player.Current.IsTimeReachedNow(closestHour))
            {
                GenerateItems();
                closestHour = Tools.Clocks.GetClosestHour(RestockHours);
            }

            yield return sec;
        }
    }

    /// <summary>
    /// Unsubscribes under the same key used in Awake.
    /// </summary>
    void OnDestroy()
    {
        if (!string.IsNullOrEmpty(SaveKey))
            PlayerData.SerializationUnsubscribe(SaveKey);
    }
}
