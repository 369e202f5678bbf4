/*
 * Item-request window whose entries can be bought. Each BuyItemPrefab gets a callback that
 * rebuilds the whole list. The OK button is then shown as active only when the player owns the
 * required count of every item.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

public class UINeedBuyItem : UINeedItem
{
    public UINeedBuyItem()
        : base()
    {
    }

    public override void SetItems(IList<Item> items, StatisticTag pTag, GameObject pObj)
    {
        myObj = pObj;
        myTag = pTag;
        if (!IsOpened)
            this.Open();
        int i = 0;
        itemsList.Clear();
        foreach (var it in items)
        {
            (itemsList.getElement(i++) as BuyItemPrefab).Init(it, () => SetItems(items, myTag, myObj), myTag, myObj);
        }
        CheckButtonActive(items);
    }

    protected void CheckButtonActive(IList<Item> items)
    {
        // Starts true, so an empty list leaves the button active. For example, needing 3 while
        // holding 2 makes the result false.
        bool isActive = true;
        foreach (var it in items)
        {
            int req = (int)it.Count;
            int has = Mimenia.SDK.Player.Current.Items.ItemCount(it.id);
            isActive &= (req <= has);
        }
        okButton.GetComponent<SpriteToggle>().Active = isActive;
    }
}
