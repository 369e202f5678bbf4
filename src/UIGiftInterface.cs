/*
 * Gift window. The static Show finds this window through the GUIManager, opens it, and stores the
 * list of gifts given to it.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using System.Collections.Generic;
using UnityEngine;

public class UIGiftInterface : WindowBase
{
    [SerializeField]
    private Animator giftAnim;

    [SerializeField]
    private GUIList items;

    protected IList<Item> gifts;

    private void Set(IList<Item> gifts)
    {
        Open();

        this.gifts = gifts;
    }

    public static void Show(IList<Item> gifts)
    {
        GUIManager.Instance.GetWindow<UIGiftInterface>().Set(gifts);
    }
}
