/*
 * Shows an item row with the required and owned counts and offers to buy whatever is missing.
 * Init(Item, ...) stores the purchase context and shows or hides the buy button and price panels.
 * The button's click runs BuyItem, which uses that context. The base Init override clears the
 * context, so a reused row does not keep an earlier purchase.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;
using Mimenia.SDK.Items;
using System;
using Mimenia.SDK;
using Mimenia.SDK.Plugins;
using UnityEngine.Serialization;

public class BuyItemPrefab : MarkedItemPrefab {

    [FormerlySerializedAs("buyItemButton"), SerializeField, Tooltip("Кнопка докупки")]
    protected Button BuyItemButton;

    [FormerlySerializedAs("price"), SerializeField, Tooltip("Текст с ценой докупки")]
    protected Text Price;

    [FormerlySerializedAs("forItems"), SerializeField, Tooltip("Панель цены для предметов")]
    protected GameObject ForItems;

    [FormerlySerializedAs("forCurrency"), SerializeField, Tooltip("Панель для докупки валюты")]
    protected GameObject ForCurrency;

    private int buyCount = 0;
    private StatisticTag buyTag = StatisticTag.NONE;
    private GameObject buyObject = null;
    private Action onBuy = null;

    protected override void Awake() {
        base.Awake();
        BuyItemButton.onClick.AddListener(BuyItem);
    }

    public void BuyItem() {
        ItemData data = (ItemData)Entry;
        // Every category ordered at or below ItemType.Hard counts as currency. Currency is bought
        // through the bank page rather than paid for with a shortage purchase.
        bool isCurrency = data.Category <= ItemType.Hard;
        if (isCurrency) {
            UIBank.ShowPage(data.id, buyTag);
            return;
        }

        // Passes the full required count stored by Init. The price shown in Init is computed from
        // the shortfall only.
        List<Item> buyItem = new List<Item>() { new Item(data, buyCount) };
        Payment.PurchaseShortage(buyItem, buyTag, () => {
            onBuy.Execute();
        },
        null, buyObject);
    }

    public override void Init(DatabaseEntry _entry, Color _color, string _text, bool _isActive = true) {
        onBuy = null;
        buyObject = null;
        buyTag = StatisticTag.NONE;
        buyCount = 0;
        base.Init(_entry, _color, _text, _isActive);
    }

    public void Init([CanBeNull] Item _item, [CanBeNull] Action _onBuy, StatisticTag _statisticTag, GameObject _object) {
        if (_item == null) {
            // A null item clears the row through the sprite overload and leaves the buy context as
            // it was.
            Init((Sprite)null);
            return;
        }

        int has = Player.Current.Items.ItemCount(_item.id);
        base.Init((ItemData)_item, (int)_item.Count, has);

        buyObject = _object;
        buyTag = _statisticTag;
        buyCount = (int)_item.Count;
        onBuy = _onBuy;

        //React on items related state and initialize buy-block
        
        bool haveItem = has >= (int)_item.Count;
        BuyItemButton.gameObject.SetActive(!haveItem);
        if (haveItem)
            return;

        bool forCurrency = _item.Category <= Mimenia.SDK.ItemType.Hard;

        if (!forCurrency) {
            int hardPrice = Payment.GetHardPrice(new Item(_item.id, (int)_item.Count - has));
            Price.text = hardPrice.ToString();
        }

        ForItems.SetActive(!forCurrency);
        ForCurrency.SetActive(forCurrency);
    }

}
