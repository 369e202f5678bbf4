/*
 * Adds a localized title and description to the buyable item window. Both are refreshed after
 * every SetItems, using keys from the virtual methods that subclasses override. A text field left
 * unassigned is skipped.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

public class UINeedBuyItemWithPicture : UINeedBuyItem
{
    [SerializeField] protected Text titleText;
    [SerializeField] protected Text descriptionText;
    
    /// <summary>
    /// Subclasses return their title key here, and the result is passed through Localize.
    /// </summary>
    protected virtual string LocaleKeyTitle()
    {
        return string.Empty;
    }

    protected virtual string LocaleKeyDescription()
    {
        return string.Empty;
    }
    public override void SetItems(IList<Item> items, StatisticTag pTag, GameObject pObj)
    {
        // The base runs first, so the texts are set after the window has opened and its list has
        // been filled.
        base.SetItems(items, pTag, pObj);
        SetCurrentTitleAndImage();
    }
    
    private void SetCurrentTitleAndImage()
    {
        if (titleText != null)
        {
            titleText.text = LocaleKeyTitle().Localize();
        }

        if (descriptionText != null)
        {
            descriptionText.text = LocaleKeyDescription().Localize();
        }
    }
}
