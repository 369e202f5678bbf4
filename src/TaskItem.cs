using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A slot of a building's job queue in TaskPanel: a waiting job's picture, an empty slot, or the
/// button that buys one more slot at its gem price.
/// </summary>
public class TaskItem : GUIItem
{
    public Image Icon;
    public Button BuyButton;
    public Text PriceText;

    /// <summary>
    /// A waiting job, or an empty slot with no picture.
    /// </summary>
    public void Init(Sprite _icon)
    {
        Icon.sprite = _icon;
        Icon.enabled = _icon != null;
        BuyButton.gameObject.SetActive(false);
        IsInitialized = true;
    }

    public void Init(Action _onBuy, int _price)
    {
        Icon.enabled = false;
        BuyButton.gameObject.SetActive(true);
        BuyButton.onClick.RemoveAllListeners();
        BuyButton.onClick.AddListener(() => _onBuy());
        PriceText.text = _price.ToString();
        IsInitialized = true;
    }
}
