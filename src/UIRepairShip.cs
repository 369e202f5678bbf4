/*
 * Repair window for ships. Show stores the upgrade callback and fills the buyable item list
 * through the base SetItems, which opens the window. OK runs the callback if one was set, then
 * closes. The title and description come from the keys below.
 */
using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

public class UIRepairShip : UINeedBuyItemWithPicture{
    
    private System.Action _onUpgrade;

    public static void Show(IList<Item> items, System.Action onUpgrade, StatisticTag pTag, GameObject pObj)
    {
        GUIManager.Instance.GetWindow<UIRepairShip>().Set(items, onUpgrade, pTag, pObj);
    }

    private void Set(IList<Item> items, System.Action onUpgrade, StatisticTag pTag, GameObject pObj)
    {
        _onUpgrade = onUpgrade;
        SetItems(items, pTag, pObj);
    }

    /// <summary>
    /// A null callback is skipped, and the window closes either way.
    /// </summary>
    public override void OkButtonClick()
    {
        if(_onUpgrade != null) _onUpgrade();
        Close();
    }

    protected override string LocaleKeyDescription()
    {
        return "repair_ship_text";
    }

    protected override string LocaleKeyTitle()
    {
        return "repair_ship";
    }
}
