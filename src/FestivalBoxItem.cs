/*
 * One slot of a festival trader window that shows what sits in a sell or buy position and reacts
 * to a tap according to its current mode. The Show methods set the displayed item, price and mode,
 * and the mode setter also pushes the mode number to an EntityModeSwitcher. OnTap branches on the
 * mode to open the storage picker, buy, unlock a slot, offer a free or paid promotion, or collect
 * a reward, mostly through Owner and Owner.Trader. Most Show methods and the tap actions read
 * Owner.Trader, so Owner has to be set first.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FestivalBoxItem : GUIItem, IPointerClickHandler
{
	/// <summary>
	/// The switcher receives these as ints, so their order has to match the switcher's own mode
	/// order.
	/// </summary>
	private enum Mode
	{
		Empty,
		Selected,
		Buy,
		Sold,
		Slot,
		Timer,
		TimerPromoted,
		Ready,
	}

	[SerializeField] Text priceText;
	[SerializeField] Image priceIcon;
	[SerializeField] Text bottomText;

	[SerializeField] Text countText;
	[SerializeField] Image itemIcon;

	[SerializeField] Button unloadButton;

	[SerializeField] EntityModeSwitcher modeSwitcher;
	private Mode _currentMode;

	private Mode currentMode
	{
		get { return _currentMode; }
		set
		{
			_currentMode = value;
			modeSwitcher.Mode = (int)value;
		}
	}

	/// <summary>
	/// In Slot mode only the type of this item matters; it tells which kind of slot is for sale.
	/// </summary>
	Item _myItem = null;

	public UINewFestivalInterface Owner = null;

	void Awake()
	{
		if (unloadButton != null)
		{
			unloadButton.onClick.AddListener(DoUnload);
		}
	}

	void OnEnable ()
	{
		StopAllCoroutines();
	}

	void DoUnload()
	{
		StopAllCoroutines();
		ShowEmpty();
		// A null item at this slot's index tells the owner the slot is now empty.
		Owner.AddItem(null, index);
	}

	void SetPrice(Item _item)
	{
		priceText.text = _item.Count.ToString();
		priceIcon.sprite = _item.Data.icon;
	}

	public void ShowEmpty()
	{
		StopAllCoroutines();
		_myItem = null;
		currentMode = Mode.Empty;
		bottomText.text = Language.Get("empty");
	}

	public void ShowLoaded(Item _item)
	{
		StopAllCoroutines();
		_myItem = _item;
		itemIcon.sprite = _item.Data.icon;
		itemIcon.material = Materials.Get(MaterialType.UINormal);

		countText.text = _item.Count.ToString();

		SetPrice(Owner.Trader.GetSellPrice(_item));
		var timed = _item as EntityTrader.ItemTimed;
		if ((timed == null) || !timed.TimerReached)
		{
			var canPromote = Owner.Trader.CanSellPromote();
			bool _start = timed != null && timed.TimerStarted;
			// Only a started timer leads away from Selected: a sped-up one gives TimerPromoted,
			// otherwise Timer when promotion is possible and Selected when not. That last case
			// lands in Selected, where OnTap ignores a started timer.
			currentMode = _start ?
				timed.UsedSpeedUp ? Mode.TimerPromoted
				: canPromote ? Mode.Timer : Mode.Selected
				: Mode.Selected;
		}
		else
		{
			currentMode = Mode.Ready;
		}
	}

	public void ShowBuy(EntityTrader.ItemFlagged _item)
	{
		StopAllCoroutines();
		_myItem = _item;
		currentMode = _item.IsBought ? Mode.Sold : Mode.Buy;
		itemIcon.sprite = _item.Data.icon;
		countText.text = _item.Count.ToString();
		if (currentMode == Mode.Sold)
		{
			bottomText.text = Language.Get("sold");
			itemIcon.material = Materials.Get(MaterialType.Grayscale);
		}
		else
		{
			SetPrice(Owner.Trader.GetBuyPrice(_item));
			itemIcon.material = Materials.Get(MaterialType.UINormal);
		}
	}

	public void ShowSlotBuy(bool _isSellSlot)
	{		
		StopAllCoroutines();
		currentMode = Mode.Slot;
		// The placeholder's type encodes the slot kind, a plain Item for a sell slot and an
		// ItemFlagged for a stock slot; OnTap reads it back in Slot mode.
		_myItem = _isSellSlot ? new Item() : (Item) new EntityTrader.ItemFlagged(0, 0);
		SetPrice(_isSellSlot ? Owner.Trader.SellSlotPrice : Owner.Trader.BuySlotPrice);
	}

	public void ShowCoin(Item _item)
	{
		ShowLoaded(_item);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		OnTap();
	}

	public void OnTap()
	{
		switch (currentMode)
		{
			case Mode.Selected:
				var ti = _myItem as EntityTrader.ItemTimed;
				if (ti != null && ti.TimerStarted) return;
				// Opens the storage picker on this slot's item: AcceptItem stores the choice, the
				// cancel delegate reopens the trader, and the last three callbacks cap the count,
				// price the item and count items already listed.
				UINewStorage.GetItem(_myItem, AcceptItem, delegate ()
				{
					Owner.Open(Owner.Trader);
				}, ItemLimiter, GetPrice, LoadedCount);
				break;
			case Mode.Empty:
				// A blank item is handed to the picker to be filled in.
				_myItem = new Item(null, 0);
				UINewStorage.GetItem(_myItem, AcceptItem, delegate ()
				{
					Owner.Open(Owner.Trader);
				}, ItemLimiter, GetPrice, LoadedCount);
				break;
			case Mode.Buy:
				var itemF = (EntityTrader.ItemFlagged) _myItem;
                if (Owner.Trader.Buy(itemF, false)) {
                    // Redraws after a successful purchase so the slot shows Sold once IsBought is
                    // set.
                    ShowBuy(itemF);
                }
					
				break;
			case Mode.Slot:
				if (_myItem is EntityTrader.ItemFlagged) Owner.Trader.BuyStockSlot();
				else Owner.Trader.BuySellSlot();
				
				Owner.Refresh();
				break;
			case Mode.Timer:
				var toPay = Owner.Trader.SellPromotePrice(_myItem as EntityTrader.ItemTimed);
				var buttons = new UIDialog.ButtonInfo[]
				{
					new UIDialog.ButtonInfo(Language.Get("promote_button"), DoPromote, UIDialog.ButtonType.Blue),
					new UIDialog.ButtonInfo(Language.Get("cancel"), delegate ()
					{
						Owner.Open(Owner.Trader);
					}, UIDialog.ButtonType.Red, true),
				};
				// A promotion price with a count of zero shows the free text; otherwise the price
				// item is listed in the dialog.
				if (toPay.Count == 0) UIDialog.Show(Language.Get("promote_title"), Language.Get("promote_free"), buttons);
				else UIDialog.Show(Language.Get("promote_title"), Language.Get("promote_price"), new Item[] { toPay }, buttons);
				break;
			case Mode.Ready:
				var itemT = _myItem as EntityTrader.ItemTimed;
				if (itemT != null && itemT.TimerReached)
				{
					Owner.Trader.GetReward();
					Owner.Refresh();
				}
				break;
		}
	}

	void DoPromote()
	{
		var itemT = (EntityTrader.ItemTimed)_myItem;
		Owner.Trader.SellPromote(itemT);

        // The trader window is reopened only when the bank window is not open after the promote
        // call.
        if (!GUIManager.IsWindowOpened<UIBank>())
        {
            Owner.Open(Owner.Trader);
        }
    }


	int LoadedCount(ItemData _itemData, Item _expeption)
	{
		// Counts how many of this item are already listed, leaving the given item out.
		return Owner.ItemInListCount(_itemData, _expeption);
	}

	Item GetPrice(Item _item)
	{
		return Owner.Trader.GetSellPrice(_item);
	}

	int ItemLimiter(ItemData _itemData)
	{
		return Owner.Trader.GetMaxSellCount(_itemData);
	}

	void AcceptItem()
	{
		Owner.AddItem(_myItem, index);
	}
}
