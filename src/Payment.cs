/*
 * Handles in-game payments with the player's items. Every path checks the price against what the
 * player owns and then takes it, or opens a bank or offer window, or opens a need-resources window
 * that trades gems for the missing part. The caller's accept or decline callback always reports
 * the result. A price of exactly one gems or coins item goes straight to a removal check. Other
 * prices are split into a per-item shortage and a gem cost through GetResourceShortage and
 * GetHardPrice. DoPay sets the shared DidPaid flag and holds it for a short time, using a
 * coroutine hosted on Player.Current.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;


using UnityEngine;

// Платёжная система
public static class Payment
{

  public delegate void EventHandler();

  /// <summary>
  /// Becomes true on each DoPay and drops back to false 0.5 seconds after the most recent one.
  /// </summary>
  public static bool DidPaid { get; private set; }
  private static Coroutine payment;

  static GUIManager gui { get { return GUIManager.Instance; } }

  private static void DoPay()
  {
    DidPaid = true;
    // Stopping the running timeout before starting a new one makes a second payment restart the
    // 0.5 second window, so the first timer cannot clear the flag early.
    if (payment != null)
    {
      Player.Current.StopCoroutine(payment);
    }
    payment = Player.Current.StartCoroutine(PayTimeout());
  }

  private static IEnumerator PayTimeout()
  {
    yield return new WaitForSeconds(0.5f);
    DidPaid = false;
    payment = null;
  }

  public static void Pay(Item item, StatisticTag pStatisticTag, EventHandler payAcceptedFunc, EventHandler payDeclinedFunc, GameObject obj)
  {
    PlayerItems playerItems = Player.Current.Items;

    // Gems or coins alone skip the shortage window: they are taken if the player has enough, and
    // otherwise the bank page for that same currency opens.
    if (item.id == playerItems.Gems.id || item.id == playerItems.Coins.id)
    {
      List<Item> list = new List<Item> { item };
      if (Player.Current.Items.CanRemoveItems(list))
      {
        Player.Current.Items.RemoveItems(list, obj, pStatisticTag);
        DoPay();
        if (payAcceptedFunc != null) payAcceptedFunc();
      }
      else
      {
        ShowBank(item.id, pStatisticTag);
        if (payDeclinedFunc != null) payDeclinedFunc();
      }
    }
    else
    {
      // Any other single item goes through the list overload, which may offer to cover a shortage
      // with gems.
      List<Item> list = new List<Item> { item };
      Pay(list, pStatisticTag, payAcceptedFunc, payDeclinedFunc, obj);
    }
  }

  public static void Pay(IList<Item> price, StatisticTag pStatisticTag, EventHandler payAcceptedFunc, EventHandler payDeclinedFunc, GameObject obj)
  {
    // Same single-currency shortcut as the single-item overload, so a one-entry gems or coins
    // price never reaches the need-resources window.
    if (price.Count == 1 && (price[0].id == Player.Current.Items.Gems.id || price[0].id == Player.Current.Items.Coins.id))
    {
      Item coins = price[0];
      List<Item> list = new List<Item> { coins };
      if (Player.Current.Items.CanRemoveItems(list))
      {
        Player.Current.Items.RemoveItems(list, obj, pStatisticTag);
        DoPay();
        if (payAcceptedFunc != null) payAcceptedFunc();
      }
      else
      {
        ShowBank(coins.id, pStatisticTag);
        if (payDeclinedFunc != null) payDeclinedFunc();
      }
      return;
    }

    List<Item> shortage = GetResourceShortage(price);

    if (shortage.Count == 0)
    {
      Player.Current.Items.RemoveItems(price, obj, pStatisticTag);
      if (payAcceptedFunc != null) payAcceptedFunc();
    }
    else
    {
      PlayerItems items = Player.Current.Items;
      // Gems are checked before coins, so if both are short the gem bank page is the one shown.
      if (shortage.Find(item => item.id == items.Gems.id) != null)
      {
        ShowBank(items.Gems.id, pStatisticTag);
        if (payDeclinedFunc != null) payDeclinedFunc();
      }
      else if (shortage.Find(item => item.id == items.Coins.id) != null)
      {
        ShowBank(ItemDatabase.instance.basicCurrencyId, pStatisticTag);
        if (payDeclinedFunc != null) payDeclinedFunc();
      }
      else
      {
        // Only non-currency items are short here, so other windows are closed and the player is
        // offered to buy the missing amounts with gems.
        GUIManager.Instance.CloseAllWindows(false);
        UINeedResourcesInterface window = gui.GetWindow<UINeedResourcesInterface>();
        int gemPrice = GetHardPrice(shortage);
        // The confirm callback checks the gem cost again when pressed, because the player's gems
        // may have changed while the window was open.
        window.Set(shortage, gemPrice, () =>
        {
          int gemId = Player.Current.Items.Gems.id;
          List<Item> list = new List<Item> { new Item(gemId, gemPrice) };
          if (items.CanRemoveItems(list))
          {
            DoPay();
            items.RemoveItems(list, obj, pStatisticTag);
            // Takes the full price, but never more of each item than the player has; the gems just
            // paid cover the rest.
            RemoveItems(price, obj, pStatisticTag);
            window.Close();
            Debug.Log(payAcceptedFunc);
            if (payAcceptedFunc != null) payAcceptedFunc();
          }
          else
          {
            ShowBank(gemId, pStatisticTag);
            if (payDeclinedFunc != null) payDeclinedFunc();
          }
        }, payDeclinedFunc, pStatisticTag, obj);
        window.Open();
      }
    }
  }

  /// <summary>
  /// Unlike Pay, this grants the missing items for gems and does not take the price itself. An
  /// empty shortage calls the accept callback at once and spends nothing.
  /// </summary>
  public static void PurchaseShortage(IList<Item> items, StatisticTag pStatisticTag, EventHandler payAcceptedFunc, EventHandler payDeclinedFunc, GameObject obj)
  {
    List<Item> shortage = GetResourceShortage(items);

    if (shortage.Count == 0)
    {
      if (payAcceptedFunc != null) payAcceptedFunc();
    }
    else
    {
      GUIManager.Instance.CloseAllWindows(false);
      UINeedResourcesInterface window = gui.GetWindow<UINeedResourcesInterface>();
      int gemPrice = GetHardPrice(shortage);
      window.Set(shortage, gemPrice, () =>
      {
        int gemId = Player.Current.Items.Gems.id;
        List<Item> list = new List<Item> { new Item(gemId, gemPrice) };
        if (Player.Current.Items.CanRemoveItems(list))
        {
          DoPay();
          Player.Current.Items.RemoveItems(list, obj, pStatisticTag);
          // The bought shortage goes into the inventory hidden and with ProcessMethod.NoCheck, so
          // the player then holds at least the requested amounts.
          Player.Current.Items.AddItems(shortage, null, pStatisticTag, ProcessMethod.NoCheck, DisplayType.Hidden);
          window.Close();
          if (payAcceptedFunc != null) payAcceptedFunc();
        }
        else
        {
          ShowBank(gemId, pStatisticTag);
          if (payDeclinedFunc != null) payDeclinedFunc();
        }
      }, payDeclinedFunc, pStatisticTag, obj);
      window.Open();
    }
  }

  /// <summary>
  /// Returns one entry per price item the player cannot fully cover, carrying only the missing
  /// amount. Example: a price of 10 of an item the player owns 4 of gives an entry of 6; owning 12
  /// gives no entry. Each entry is compared on its own against the full owned count, so two entries
  /// with the same id are not added together.
  /// </summary>
  static List<Item> GetResourceShortage(IList<Item> price)
  {
    List<Item> shortage = new List<Item>();
    foreach (Item item in price)
    {
      PlayerItems items = Player.Current.Items;

      int difference = (int)item.Count - items.ItemCount(item.id);
      if (difference > 0)
      {
        shortage.Add(new Item(item.id, difference));
      }
    }
    return shortage;
  }

  public static int GetHardPrice(List<Item> items)
  {
    int value = 0;
    foreach (Item item in items)
    {
      value += GetHardPrice(item);
    }
    return value;
  }

  /// <summary>
  /// Returns 0 for a null item or one without Data. Otherwise it returns CoinPrice of Count times
  /// BasicPrice. For categories above Skin the result is never less than Count. Example: 3 items
  /// with BasicPrice 20 give CoinPrice(60), raised to at least 3 if the category is above Skin.
  /// </summary>
  public static int GetHardPrice(Item item)
  {
    if (item == null || item.Data == null) return 0;

    int minPrice = 0;
    if (item.Category > ItemCategory.Skin)
    {
      minPrice = (int)item.Count;
    };
    return Mathf.Max(GamePricing.CoinPrice((int)item.Count * item.Data.BasicPrice), minPrice);
  }

  /// <summary>
  /// Gem cost of only the part of the list the player is missing, not of the whole list.
  /// </summary>
  public static int GetShortageHardPrice(List<Item> items)
  {
    List<Item> list = GetResourceShortage(items);
    return GetHardPrice(list);
  }

  /// <summary>
  /// Removes, for each item, the smaller of the required and owned amounts. Example: a need of 10
  /// with 4 owned removes 4, and a need of 3 with 4 owned removes 3.
  /// </summary>
  static void RemoveItems(IList<Item> items, GameObject pObj, StatisticTag pStatisticTag)
  {
    foreach (Item item in items)
    {
      PlayerItems playerItems = Player.Current.Items;

      int difference = (int)item.Count - playerItems.ItemCount(item.id);
      if (difference <= 0)
      {
        playerItems.RemoveItems(new List<Item> { new Item(item.id, (int)item.Count) }, pObj, pStatisticTag);
      }
      else
      {
        playerItems.RemoveItems(new List<Item> { new Item(item.id, playerItems.ItemCount(item.id)) }, pObj, pStatisticTag);
      }
    }
  }

  public static void ShowBank(int _itemId, StatisticTag _tag)
  {
    // A current special offer for the same item id takes priority over the bank page.
    if (SpecialOffers.Offer != null && SpecialOffers.Offer.myGood.id == _itemId)
    {
      WindowBase.Open<UISuperOfferInterface>();
    }
    else
    {
      UIBank.ShowPage(_itemId, _tag);
    }
  }
}
