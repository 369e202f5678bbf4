/*
 * Unlock window for larger map areas, which adds two gates to the plain area window. An area not
 * yet open for unlocking sends the player to an openable neighbour, and an area already in a timed
 * unlock goes to a progress window instead. Buying a listed item re-runs Init, so the list and the
 * gates are checked again after each purchase. Confirming announces the area through OnGlobalBuyed
 * before unlocking it.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

public class UIExtendBigAreaInterface : UINeedItem {

	private Area _myArea;
	private int _minLevel;

	IList<Item> needs;

	public static event Action<Area> OnGlobalBuyed;

	public override void OkButtonClick() {
		OnGlobalBuyed.Execute(_myArea);

		_myArea.DoUnlock();
		_myArea.ToggleHighlight(false);
		this.Close();
	}

	void Init(Area area) {
        // Removed first so that repeated Init calls at too low a level don't stack the hide
        // handler.
        SoaringText.instance.hideMessage -= instance_hideMessage;
        _myArea = area;
		_minLevel = _myArea.Level;

		if (Player.Current.level >= _minLevel) {
			if (!area.EnabledForOpen) {
				var neighbour = area.Neighbours.Find(x => x.EnabledForOpen);
				if (neighbour != null) {
					SoaringText.instance.Init(Language.Get("NeighboursFirst"));
					AreaManager.instance.Activate(neighbour.Index);
					GameCamera.instance.Show(neighbour.transform.position);
				}
				// Returns without opening the window, whether or not a neighbour was found.
				return;
			}

			if (!IsOpened) {
				this.Open();
			}
			needs = _myArea.ItemPrice;
			SetItems(needs, StatisticTag.RECIPE, AreaManager.instance.gameObject);
		} else {
			SoaringText.instance.Init(_minLevel, 1);
			SoaringText.instance.hideMessage += instance_hideMessage;
		}
	}

	public override void SetItems(IList<Item> items, StatisticTag pTag, GameObject pObj) {
		int i = 0;
		myObj = pObj;
		myTag = pTag;
		itemsList.Clear();
		foreach (var item in items) {
			(itemsList.getElement(i++) as BuyItemPrefab).Init(item, () => Init(_myArea), pTag, pObj);
		}
	}

	protected void instance_hideMessage() {
		SoaringText.instance.hideMessage -= instance_hideMessage;
		_myArea.ToggleHighlight(false);
	}

	public override void OnClose() {
		SoaringText.instance.hideMessage -= instance_hideMessage;
		_myArea.ToggleHighlight(false);
		base.OnClose();
	}

	public static void Show(Area area) {
		if (area.UnlockFinishTime > 0) {
			// A positive UnlockFinishTime takes the timed path. If DoUnlock succeeds nothing is
			// shown; otherwise the progress window offers a speed-up.
			if (area.DoUnlock()) {
				return;
			}
			GUIManager.Instance.GetWindow<UIProgressInterface>().Open(
				area.UnlockFinishTime,
				area.UnlockTimeCashed,
				Language.Get("area"),
				() => {
					area.SpeedUp();
					WindowBase.Close<UIProgressInterface>();
				});
		}
		else {
			GUIManager.Instance.GetWindow<UIExtendBigAreaInterface>().Init(area);
		}
	}
}
