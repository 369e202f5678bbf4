/*
 * Bank window with one tab per BankPage. Showing a page marks its tab, fills pooled BankItem rows
 * one by one with the bundles whose page matches the page name, and sets the title. The last page
 * shown is kept in a static field, so a later opening without a page returns to it. Static helpers
 * open the window on an item's page or find the prefab for a bundle.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.IAP;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
class BankPage
{
	public string pageName;

	public string titleLocaleKey;

	public TabItem button;

	[Id(typeof(ItemDatabase))]
	public int itemId;

	public Sprite icon;

	public UIBank.Link[] prefabs;

	public BankPage() { }

	public BankPage(string _name, string _key, int _itemId, TabItem _button, Sprite _icon, UIBank.Link[] _prefabs)
	{
		pageName = _name;
		titleLocaleKey = _key;
		itemId = _itemId;
		button = _button;
		icon = _icon;
		prefabs = _prefabs;
	}

	/// <summary>
	/// Searches from the end, so the last link with a matching tag wins; returns null when no tag
	/// matches.
	/// </summary>
	public GameObject GetPrefab(string _bundleTag)
    {
		for (int i = prefabs.Length - 1; 0 <= i; i--)
        {
			if (prefabs[i].Tag == _bundleTag)
			{
				return prefabs[i].Prefab;
			}
		}

		return null;
	}
}

public class UIBank : WindowBase
{
	[SerializeField] Button closeButton;
	[SerializeField] GUIList items;
	[SerializeField] Text titleText;

	[SerializeField]
	BankPage[] pages;

	/// <summary>
	/// Static, so the choice lasts after the window closes.
	/// </summary>
	static BankPage curPage;

	[Serializable]
	public class Link
    {
		public string Tag;
		public GameObject Prefab;
    }

	[SerializeField]
	GameObject[] badges;

	public static StatisticTag statisticTag;

	private void Start()
	{
		closeButton.onClick.AddListener(Close);
	}

	/// <summary>
	/// Opened without a page, the bank shows the last page shown, at first the bank currency's.
	/// </summary>
	public override void OnOpen()
	{
		showPage(curPage != null ? curPage.itemId : ItemDatabase.instance.bankCurrencyId);
	}

	private void LoadItems(string page)
	{
		// Filling restarts on every page change, so a slow fill of the old page cannot overwrite
		// the new one.
		var bundles = BankBundles.list.FindAll(vg => vg.page.Equals(page));
		StopAllCoroutines();
		StartCoroutine(LoadItemCoroutine(bundles));
	}

	private IEnumerator LoadItemCoroutine(List<VirtualGood> bundles)
	{
		for (int i = 0; i < bundles.Count; i++)
		{
			var bundle = bundles[i];
			var itemOnBank = items.getElement(i) as BankItem;
			// The bundle's showBanner value is the index into badges.
			itemOnBank.Init(i, bundle, curPage.icon, curPage.GetPrefab(bundle._tag), badges[(byte)bundle.showBanner], bundle.price, bundle.amount);
			// The waits spread the fill over AnimationTime: with 0.5 and 5 bundles, rows appear
			// 0.1 seconds apart.
			yield return new WaitForSeconds(AnimationTime / bundles.Count);
		}
		StopAllCoroutines();
	}

	public static GameObject GetPrefab(VirtualGood _bundle)
    {
		var window = GUIManager.Instance.GetWindow<UIBank>();

		foreach (var page in window.pages)
		{
			// A bundle's id matches the itemId of its page.
			if (page.itemId == _bundle.id)
			{
				return page.GetPrefab(_bundle._tag);
			}
		}

		return null;
	}

	public static void ShowPage(int pItemID, StatisticTag pStatisticTag)
    {
		var vUIBankWindow = GUIManager.Instance.GetWindow<UIBank>();
		vUIBankWindow.Open();
		vUIBankWindow.showPage(pItemID);
	}

	public void showPage(int pItemID)
	{
		for (int i = pages.Length - 1; 0 <= i; i--)
		{
			var page = pages[i];
			// Every tab is set up again with showPage as its click callback and is selected only
			// when its itemId matches; an unknown id leaves curPage and the rows unchanged.
			page.button.Init(page.icon, page.pageName, page.itemId == pItemID, page.itemId, showPage);
			if (page.itemId == pItemID)
			{
				curPage = page;
				LoadItems(page.pageName);
				titleText.text = Language.Get(page.titleLocaleKey);
			}
		}
	}
}
