/*
 * Confirmation window listing the items needed to repair a boat, with localized title and question
 * text. Show opens it through Set, which stores the item list and callback and fills the GUI list
 * by index. The upgrade button runs the stored callback, then the virtual Upgrade, which here just
 * closes the window.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

public class UIRepairBoatInterface : WindowBase {
	[SerializeField] protected Button		closeButton;
	[SerializeField] protected Button		upgradeButton;
	[SerializeField] protected GUIList		needsPrefab;
	[SerializeField] protected Text			questionText;
	[SerializeField] protected Text			titleText;

	protected IList<Item> needs;

	private Action onUpgrade;

	public virtual void Upgrade() {
		Close();
	}

	protected void Init() {
		int i = 0;
		foreach (var need in needs) {
			// The list element at each index is reused as an ItemPrefab, and OnClose clears the
			// list.
			var item = needsPrefab.getElement(i) as ItemPrefab;
			item.Init(need, false, true);
			i++;
		}
	}
	
	public void Set(IList<Item> needs, Action onUpgrade, int currentLevelBoat = -1) {
		Open();
		this.needs = needs;
		this.onUpgrade = onUpgrade;
		Init();
		questionText.text = Language.Get("repair_boat_question");
		titleText.text = Language.Get("repair_boat_title");
	}

	private void Set(IList<Item> needs, Action onUpgrade, string title, string question) {
		Open();
		this.needs = needs;
		this.onUpgrade = onUpgrade;
		Init();
		// In this overload, title and question are locale keys, not display text.
		questionText.text = Language.Get(question);
		titleText.text = Language.Get(title);
	}

	public override void OnOpen() {
		closeButton.onClick.AddListener(() => {
			Close();
		});
		upgradeButton.onClick.AddListener(() => {
			if (onUpgrade != null) {
				onUpgrade();
			}
			Upgrade();
		});
	}

	/// <summary>
	/// Removing all listeners here stops each OnOpen from stacking a second set of click handlers.
	/// </summary>
	public override void OnClose() {
		closeButton.onClick.RemoveAllListeners();
		upgradeButton.onClick.RemoveAllListeners();
		needsPrefab.Clear();
	}

	public static void Show(IList<Item> items, Action onUpgrade) {
		GUIManager.Instance.GetWindow<UIRepairBoatInterface>().Set(items, onUpgrade);
	}

	public static void Show(IList<Item> items, Action onUpgrade, string title, string question) {
		GUIManager.Instance.GetWindow<UIRepairBoatInterface>().Set(items, onUpgrade, title, question);
	}
}
