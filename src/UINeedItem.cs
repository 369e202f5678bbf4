/*
 * Base window for lists of required items. SetItems fills the pooled list. Buyable entries get a
 * callback that rebuilds the list and reopens the window, and other entries are shown as plain
 * ItemPrefabs. OnOpen wires the close button and OkButtonClick, and OnClose removes every listener
 * from both buttons, so handlers added during an opening are dropped at close.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

public class UINeedItem : WindowBase
{
    [SerializeField] protected Button closeButton;
    [SerializeField] protected Button okButton;
    [SerializeField] protected GUIList itemsList;

    protected StatisticTag myTag;
    protected GameObject myObj;

    /// <summary>
    /// Clears the pooled list, then takes elements by index in order. Any element that is not a
    /// BuyItemPrefab is cast to ItemPrefab.
    /// </summary>
    public virtual void SetItems(IList<Item> items, StatisticTag pTag, GameObject pObj)
    {
        int i = 0;
        itemsList.Clear();
        foreach (var it in items)
        {
            GUIItem item = itemsList.getElement(i++);
            if (item is BuyItemPrefab)
                (item as BuyItemPrefab).Init(it, () =>
                {
                    SetItems(items, pTag, pObj);
                    Open();
                }, pTag, pObj);
            else
            {
                ((ItemPrefab) item).Init(it);
            }
        }
    }

    /// <summary>
    /// Does nothing here, so subclasses override it to act on confirmation.
    /// </summary>
    public virtual void OkButtonClick()
    {
    }

    public override void OnOpen()
    {
        closeButton.onClick.AddListener(() =>
        {
            Close();
        });
        okButton.onClick.AddListener(OkButtonClick);
    }

    public override void OnClose()
    {
        closeButton.onClick.RemoveAllListeners();
        okButton.onClick.RemoveAllListeners();
    }

    public static void Show(IList<Item> items, string titleText, StatisticTag pTag, GameObject pObj)
    {
        UINeedItem wnd = GUIManager.Instance.GetWindow<UINeedItem>();
        // Open runs before the extra OK listener is added, so OnClose removes that listener along
        // with the rest.
        wnd.Open();
        wnd.SetItems(items, pTag, pObj);
        wnd.okButton.onClick.AddListener(() =>
        {
            wnd.Close();
        });
    }
}
