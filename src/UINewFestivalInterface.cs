using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

public class UINewFestivalInterface : WindowWithMob
{
    [SerializeField, Header("Locale")] private Text title;
    [SerializeField] private Text header;
    [SerializeField] private Text bottomMessage;
    [SerializeField] private GameObject timePanel;
    [SerializeField] private Text timeMessage;

    [SerializeField, Header("Button")] private Button actionButton;
    [SerializeField] private Text buttonText;
    [SerializeField] private GameObject buttonItemPanel;
    [SerializeField] private Text buttonIconCount;

    [SerializeField, Header("Request")] private Button requestButton;
    [SerializeField] private Text requestButtonText;
    [SerializeField] private GameObject requestPricePanel;
    [SerializeField] private Image requestPriceIcon;
    [SerializeField] private Text requestPriceText;

    [Header("NPC")] [SerializeField] private Text bubbleMessage;
    [SerializeField] private Image bubbleIcon;

    [Header("Lists"), SerializeField] private GUIList itemList;
    [SerializeField] private Sprite[] tabImages = new Sprite[System.Enum.GetNames(typeof(Mode)).Length];
    [SerializeField] private GroupLayoutPool tabs;
    public static UINewFestivalInterface Instance;
    private Mode mode;

    [System.NonSerialized] public EntityTrader Trader;
    private bool IsTextFixed;

    private Coroutine loadingRoutine;
    private Coroutine timerRoutine;

    public void AddItem(Item item, int index)
    {
        Trader.SellingLoad(index, item);
        Open(Trader);
    }

    public int ItemInListCount(ItemData pItem, Item _expection = null)
    {
        if (Trader == null) return 0;

        int result = 0;

        for (int i = Trader.MaxSellItems - 1; i >= 0; i--)
        {
            var item = Trader.SellingGetItem(i);
            if (item != null && pItem.id == item.id && !ReferenceEquals(item, _expection) && !item.TimerStarted)
                result += item.Count;
        }

        return result;
    }

    public override bool Open(EntityBase _entity)
    {
        Trader = _entity as EntityTrader;
        if (Trader == null) return false;

        if (Trader.IsAvailable || !Trader.SellAsPack)
        {
            if (Open() || IsOpened)
            {
                Refresh(false);
#if UNITY_IOS
            PlatformStatisticManager.Instance.LogLevelScreenStatistics(string.Concat("ui_", name));
#endif
                return true;
            }
        }
        else
        {
            GUIElement<WindowBase>.GetElement<UIProgressInterface>().Open(Clocks.ToTime(Trader.NextAvailable),
                Trader.NextAvailableDuration, Trader.EntityData.name.CapitalLocalize(), delegate
                {
                    Trader.SellSpeedup(true);
                    Open(Trader);
                }, Trader.SellSpeedUpPrice);
        }

        return false;
    }

    public IEnumerator RefreshImport(int _closestHour)
    {
        WaitForSeconds sec = new WaitForSeconds(1f);

        timeMessage.text = Clocks.HourToString(_closestHour);
        buttonIconCount.text = Trader.BuySpeedupPrice().ToString();

        while (!Player.Current.IsTimeReachedNow(_closestHour))
            yield return sec;

        Refresh();
    }

    public IEnumerator RefreshExport(long _targetTime)
    {
        WaitForSeconds sec = new WaitForSeconds(1f);

        while (Clocks.time < _targetTime)
        {
            timeMessage.text = Clocks.SecToTime(_targetTime - Clocks.time);
            buttonIconCount.text = Trader.SellSpeedUpPrice().ToString();

            yield return sec;
        }

        yield return null;
        Refresh();
    }

    public void SetText(string _text, Sprite _icon = null)
    {
        IsTextFixed = true;

        bubbleMessage.text = _text;

        bubbleIcon.gameObject.SetActive(_icon != null);
        if (_icon != null) bubbleIcon.sprite = _icon;

        requestButton.gameObject.SetActive(false);
    }

    public void Refresh()
    {
        Refresh(true);
    }

    public void Refresh(bool _instant)
    {
        this.StopCoroutine(ref timerRoutine);

        if (!isActiveAndEnabled)
            return;

        if (!_instant)
        {
            itemList.Clear();
        }

        Mimenia.SDK.Items.Item reqPrice = Trader.GetRequestPrice();

        requestPricePanel.SetActive(reqPrice != null);
        if (reqPrice != null)
        {
            requestPriceIcon.sprite = reqPrice.Data.icon;
            requestPriceText.text = reqPrice.Count.ToString();
        }

        if (!IsTextFixed)
        {
            requestButton.gameObject.SetActive(true);

            if (Trader.ItemRequested == null)
            {
                bubbleMessage.text = Language.Get("fair_request_info");
                requestButtonText.text = Language.Get("fair_request_ask");
                bubbleIcon.gameObject.SetActive(false);
            }
            else
            {
                bubbleMessage.text = Language.Get("fair_request_item");
                requestButtonText.text = Language.Get("fair_request_switch");
                bubbleIcon.gameObject.SetActive(true);
                bubbleIcon.sprite = Trader.ItemRequested.icon;
            }
        }

        switch (mode)
        {
            case Mode.Buy:
                actionButton.gameObject.SetActive(true);
                title.text = "fair_import".Localize();
                header.text = "fair_import_text".Localize();
                bottomMessage.text = "fair_import_time".Localize();
                buttonText.text = "speed_up".Localize();

                buttonItemPanel.SetActive(true);
                timePanel.gameObject.SetActive(true);
                this.StartCoroutine(RefreshImport(Clocks.GetClosestHour(Trader.RestockHours)), ref timerRoutine);
                break;
            case Mode.Sell:
                title.text = "fair_export".Localize();
                header.text = "fair_export_text".Localize();
                if (Trader.SellAsPack)
                {
                    if (Trader.IsAvailable)
                    {
                        buttonItemPanel.SetActive(false);
                        var itemsToSell = Trader.GetItemsSelling();
                        if (itemsToSell.Count > 0)
                        {
                            actionButton.gameObject.SetActive(true);
                            buttonText.text = "traderDoSell".Localize();
                            bottomMessage.text = "traderSellTime".Localize();

                            timePanel.gameObject.SetActive(true);
                            timeMessage.text = Clocks.SecToTime(Trader.GetWaitTime(itemsToSell.ToArray()));
                        }
                        else
                        {
                            timePanel.gameObject.SetActive(false);
                            actionButton.gameObject.SetActive(false);
                            bottomMessage.text = "traderSellEmpty".Localize();
                            timeMessage.text = string.Empty;
                        }
                    }
                    else
                    {
                        timePanel.gameObject.SetActive(true);
                        buttonText.text = "traderSellSpeedup".Localize();
                        bottomMessage.text = "traderSellBottom".Localize();

                        actionButton.gameObject.SetActive(true);
                        buttonItemPanel.SetActive(true);
                        this.StartCoroutine(RefreshExport(Clocks.ToTime(Trader.NextAvailable)), ref timerRoutine);
                    }
                }
                else
                {
                    timePanel.gameObject.SetActive(false);
                    bottomMessage.text = "fair_export_time".Localize();
                    int speedupPrice = Trader.SellSpeedUpPrice();
                    if (speedupPrice <= 0)
                    {
                        actionButton.gameObject.SetActive(false);
                    }
                    else
                    {
                        actionButton.gameObject.SetActive(true);

                        buttonItemPanel.SetActive(true);
                        buttonIconCount.text = speedupPrice.ToString();
                        buttonText.text = Language.Get("speed_up");
                    }
                }

                break;
        }

        this.StartCoroutine(LoadingRoutine(_instant), ref loadingRoutine);
    }

    private IEnumerator LoadingRoutine(bool _instant = true)
    {
        var waiter = new WaitForSeconds(0.1f);

        int id = 0;
        switch (mode)
        {
            case Mode.Buy:
                foreach (var data in Trader.Items)
                {
                    if (_instant == false) yield return waiter;
                    itemList.GetItem<FestivalBoxItem>(id++).ShowBuy(data);
                }

                if (_instant == false) yield return waiter;
                itemList.GetItem<FestivalBoxItem>(id).ShowSlotBuy(false);
                break;
            case Mode.Sell:
                for (int i = 0; i < Trader.MaxSellItems; i++)
                {
                    if (_instant == false) yield return waiter;
                    var itm = Trader.SellingGetItem(i);

                    int id2 = itm != null ? itm.id : -1;
                    int inStorageCount = itm != null && itm.TimerStarted
                        ? itm.Count.count
                        : Player.Current.Items.ItemCount(id2);

                    var box = itemList.GetItem<FestivalBoxItem>(id++);
                    if (itm != null && itm.TimerReached)
                    {
                        box.ShowCoin(itm);
                    }
                    else
                    {
                        if (itm == null || inStorageCount <= 0)
                        {
                            box.ShowEmpty();
                            Trader.SellingLoad(i, null);
                        }
                        else
                        {
                            if (itm.Count > inStorageCount)
                                itm.Count = inStorageCount;
                            box.ShowLoaded(itm);
                        }
                    }
                }

                if (_instant == false) yield return waiter;
                itemList.GetItem<FestivalBoxItem>(id).ShowSlotBuy(true);
                break;
        }

        yield return null;
        loadingRoutine = null;
    }

    private void DoAction()
    {
        switch (mode)
        {
            case Mode.Buy:

                Trader.BuySpeedup();

                Refresh(false);
                break;
            case Mode.Sell:
                if (Trader.IsAvailable)
                {
                    var items = Trader.GetItemsSelling();
                    if (items.Count > 0)
                    {
                        if (Trader.Sell())
                        {
#if UNITY_IOS
                    PlatformStatisticManager.Instance.BackendTrade(TransactionsAll.sells, items.ToStorage());
#endif
                            Close();
                        }
                    }
                }
                else
                {
                    Trader.SellSpeedup(true);
#if UNITY_IOS
                PlatformStatisticManager.Instance.LogResourceEvent("export_speedup");
#endif
                    Refresh(false);
                }

                break;
        }
    }

    private void DoRequest()
    {
        var card = TaskDatabase.instance[Trader.StockGenerator];
        List<ItemData> items = card.RequestList.GetItems();

        Item reward = new Item();

        List<Item> requests = new List<Item>(items.Count);
        foreach (var item in items)
        {
            if (Player.Current.level < item.Level)
                continue;

            int count = Trader.RequestGetCount.GetByItem(item, 0);
            if (count > 0)
                requests.Add(new Item(item, count));
        }

        UINewStorage.GetItemData(reward,
                () =>
                {
                    Trader.Request(reward.Data);
                    Open(Trader);
                }, delegate { Open(Trader); },
                requests);
    }

    public override void OnOpen()
    {
        base.OnOpen();
        ShowMob();
        RefreshTabs();

        if (Trader == null) return;
        Trader.OnAvailable += Refresh;
        Trader.OnRewardReady += Refresh;
    }

    void Refresh(Item _item)
    {
        if (mode == Mode.Sell)
            Refresh();
    }

    public override void OnClose()
    {
        base.OnClose();
        StopAllCoroutines();

        IsTextFixed = false;

        if (Trader == null) return;
        Trader.OnAvailable -= Refresh;
        Trader.OnRewardReady -= Refresh;
    }

    private void OnTabClicked(int _i)
    {
        if ((int) mode == _i) return;

        mode = (Mode) _i;
        RefreshTabs();
        Refresh(false);
    }

    private void RefreshTabs()
    {
        int currentMode = (int) mode;
        for (int i = 0; i < 2; i++)
        {
            var tabItem = tabs.getElement(i, false, true).GetComponent<TabItem>();
            tabItem.Reset(i == currentMode);
        }
    }

    protected override void Awake()
    {
        Instance = this;
        base.Awake();

        actionButton.onClick.AddListener(DoAction);
        requestButton.onClick.AddListener(DoRequest);
    }

    void Start()
    {
        for (int i = 0; i < 2; i++)
        {
            var tabItem = tabs.getElement(i, true, false).GetComponent<TabItem>();
            tabItem.gameObject.SetActive(true);
            tabItem.Init(tabImages.Get(i), "tab", (int) mode == i, i, OnTabClicked);
        }
    }

    private enum Mode
    {
        Buy,
        Sell,
    }
}
