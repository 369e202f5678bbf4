/*
 * Fills a generic item-request window with localized title, text and button label, then lists the
 * items. Accepting closes the window and hands the items, tag and object to Payment.Pay. The close
 * button only reports a decline.
 */
using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

public class UIDefaultNeedItem : UINeedItem {
    public Text title;
    public Text text;
    public Text buttonText;

    public void Set(IList<Item> items, Payment.EventHandler onPayAccepted, Payment.EventHandler onPayDeclined, string titleTag, string textTag, string buttonTextTag, StatisticTag pStatisticTag, GameObject pObj)
    {
        myTag = pStatisticTag;
        myObj = pObj;
        // Open runs before the listeners below are added, and UINeedItem.OnClose removes all
        // listeners from both buttons, so these handlers last for a single opening.
        Open();
        title.text = titleTag.Localize();
        text.text = textTag.Localize();
        buttonText.text = buttonTextTag.Localize();
        okButton.onClick.AddListener(() =>
        {
            Close();
            Payment.Pay(items, myTag, onPayAccepted, onPayDeclined, myObj);
        });
        
        closeButton.onClick.AddListener(() =>
        {
            if (onPayDeclined != null) onPayDeclined();
        });

        SetItems(items, myTag, myObj);
    }
}
