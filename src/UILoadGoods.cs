using System;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable IDE1006 // Стили именования

/// <summary>
/// Picks how much of one good goes into an order; the count runs from 0 to currentMax.
/// </summary>
public class UILoadGoods : MonoBehaviour {
	[SerializeField] private Button sendOrder;
	[SerializeField] private Button closeButton;
	[SerializeField] private Image itemImage;
	[SerializeField] private Text itemLoadProgressText;
	[SerializeField] private Text itemNameText;
	[SerializeField] private Text priceText;
	[SerializeField] private Button upButton;
	[SerializeField] private Button downButton;

	private Item itemTarget;
	private ItemData itemSelected;

	private int currentCount;
	private int currentMax;

	private Action onSelected;
	private Action onCanceled;

	private Func<ItemData, int> itemLimiter;
	private Func<Item, Item> priceCalculator;
	private Func<ItemData, Item, int> loadedCount;


	public static UILoadGoods Instance;

	/// <summary>
	/// Укажите <see cref="_loadedCount"/>, если загружаете товар в UI в котором не очищаются "временные" предметы,
	/// что-бы не поместить в <see cref="UILoadGoods"/> больше, чем есть в наличии
	/// </summary>
	/// <param name="_item">Товар для загрузки</param>
	/// <param name="_onSelected">Выполняется если был выбран, не важно количество</param>
	/// <param name="_onCanceled">
	/// Выполняется если ничего нельзя было выбрать или загрузка отменена
	/// (Окно закрыто)
	/// </param>
	/// <param name="_itemLimiter">
	/// Определяет максимально возможное количество предметов для загрузки.
	/// По умолчанию спецефические вычесления не производятся, участвует только количество того что есть в хранилище,
	/// по установке указанного в UI, управление управляется кнопками лево-право и двумя индикаторами,
	/// количество введенного/максимально возможное
	/// Если установлен параметр <see cref="_itemLimiter"/> то его возвращаемое значение запишется в
	/// <see cref="currentMax"/>
	/// </param>
	/// <param name="_priceCalculator">
	/// От какой цены высчитываем количество потраченного
	/// По умолчанию будет вычисляться базовая валюта умножением базовой цены товара и текущего количества отгружаемого
	/// </param>
	/// <param name="_loadedCount">
	/// Вычисляет сколько уже загружено такого товара, что-бы не превысить количество в хранилище, что логично
	/// </param>
	public void Init(
			Item _item,
			Action _onSelected,
			Action _onCanceled = null,
			Func<ItemData, int> _itemLimiter = null,
			Func<Item, Item> _priceCalculator = null,
			Func<ItemData, Item, int> _loadedCount = null) {
		itemTarget = _item;
		onSelected = _onSelected;
		onCanceled = _onCanceled;
		itemLimiter = _itemLimiter ?? DefaultItemLimiter;
		priceCalculator = _priceCalculator ?? DefaultPriceCalculator;
		loadedCount = _loadedCount ?? LoadedCountDefault;

		// The incoming count is kept as the start value only if the item is unchanged; otherwise
		// SelectItem raises it to at least 1.
		currentCount = (int)_item.Count;
		SelectItem(_item.Data);
	}

	void Awake() {
		Instance = this;
		sendOrder.onClick.AddListener(AcceptItem);
		upButton.onClick.AddListener(Up);
		downButton.onClick.AddListener(Down);
		UINewStorage window = GUIManager.Instance.GetWindow<UINewStorage>();
		// Closing the storage window counts as cancelling this selection and drops every callback.
		window.OnThisClosed += OnStorageClosed;
	}

	private void AcceptItem() {
		itemTarget.Data = itemSelected;
		// Clamped again in case currentMax shrank after the count was set.
		itemTarget.Count = Mathf.Clamp(currentCount, 0, currentMax);
		onSelected.Execute();
		onSelected = null;
		onCanceled = null;
		Close();
	}

	private void OnStorageClosed() {
		itemSelected = null;
		itemTarget = null;
		onCanceled.Execute();
		onSelected = null;
		onCanceled = null;
		itemLimiter = null;
		priceCalculator = null;
		loadedCount = null;
	}

	private void Close() {
		closeButton.onClick.Invoke();
	}

	private void Up() {
		if (currentCount < currentMax) {
			currentCount++;
			SetProgress();
		}
	}

	private void Down() {
		if (currentCount > 0) {
			currentCount--;
			SetProgress();
		}
	}

	private int DefaultItemLimiter(ItemData _item) {
		// With no limiter, only the player's stock limits the count, up to 999.
		return 999;
	}

	private Item DefaultPriceCalculator(Item _item) {
		if (_item == null || _item.Data == null) {
			return new Item(null, 0);
		}
		// Price is BasicPrice times count in basic currency; for example, 4 goods with a base
		// price of 15 cost 60.
		return new Item(ItemDatabase.instance.basicCurrency, _item.Data.BasicPrice * (int) _item.Count);
	}

	private int LoadedCountDefault(ItemData _item, Item _itemIgnored) {
		return 0;
	}

	private void SetProgress() {
		if (itemSelected != null) {
			itemLoadProgressText.text = currentCount + "/" + currentMax;
			priceText.text =
				currentCount > 0
					? priceCalculator(new Item(itemSelected, currentCount)).Count.ToString()
					: "0";
		} else {
			itemLoadProgressText.text = "0/0";
			priceText.text = "0";
		}
	}

	public void SelectItem(ItemData _item) {
		if(itemTarget == null)
			return;

		var selectedChanged = itemSelected != _item;
		itemSelected = _item;
		if (itemSelected == null) {
			itemImage.enabled = false;
			itemNameText.text = Language.Get("loadgoods_pick");
			currentCount = 0;
			currentMax = 0;
			SetProgress();
			return;
		}

		int playerHasItem = Player.Current.Items.ItemCount(itemSelected.id);
		int loaded = loadedCount(itemSelected, itemTarget);
		// Stock less what is already loaded elsewhere; for example, 10 held with 3 loaded
		// allows 7, further capped by the limiter.
		currentMax = Math.Min(itemLimiter(itemSelected), playerHasItem - loaded);
		if (selectedChanged) {
			itemNameText.text = itemSelected.name.CapitalLocalize();

			itemImage.enabled = true;
			itemImage.sprite = itemSelected.icon;

			// Starts at 1 when anything can be loaded, so a fresh pick is never zero; a count
			// above the max is clamped on accept.
			currentCount = currentMax > 0 ? Mathf.Max(1, currentCount) : 0;
		}
		SetProgress();
	}
}
