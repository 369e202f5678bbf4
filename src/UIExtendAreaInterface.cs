/*
 * Window that offers to unlock a map area for its item price. Show fills and opens it when the
 * player meets the area level. Otherwise it shows a floating level notice and drops the area
 * highlight only once that notice hides. Confirming unlocks the area and closes, and any close
 * clears the highlight.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

public class UIExtendAreaInterface : UINeedBuyItemWithPicture {

	private Area _myArea;
	private int _minLevel;

	IList<Item> needs;

	public override void OkButtonClick() {
		_myArea.DoUnlock();
		_myArea.ToggleHighlight(false);
		this.Close();
	}

	void Init(Area area) {
		_myArea = area;
		_minLevel = _myArea.Level;

		if (Player.Current.level >= _minLevel) {
			if (!IsOpened) {
				this.Open();
			}
			needs = _myArea.ItemPrice;
			SetItems(needs, StatisticTag.RECIPE, AreaManager.instance.gameObject);
		}
		else {
			SoaringText.instance.Init(_minLevel, 1);
			SoaringText.instance.hideMessage += instance_hideMessage;
		}
	}

	protected void instance_hideMessage() {
		_myArea.ToggleHighlight(false);
	}

	public override void OnClose() {
		_myArea.ToggleHighlight(false);
		base.OnClose();
	}

	public static void Show(Area area) {
		GUIManager.Instance.GetWindow<UIExtendAreaInterface>().Init(area);
	}

	protected override string LocaleKeyDescription() {
		return "get_area_text";
	}

	protected override string LocaleKeyTitle() {
		return "learn_area";
	}
}
