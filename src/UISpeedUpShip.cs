/*
 * Window that offers to hurry a port's ship with gems while the ship is away. Open refuses
 * non-port entities and ships that are already available. OnOpen starts a once-per-second timer,
 * hooks the close and pay buttons and lists the tool rewards of completed requests. OnClose stops
 * the coroutines and removes the listeners, so reopening does not stack them.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class UISpeedUpShip : WindowBase
{
	[SerializeField] private Button closeButton;
	[SerializeField] private Button couseNowButton;
	[SerializeField] private Text timeText;
	[SerializeField] private Text speedUpPriceText;
	[SerializeField] protected GUIList rewardItems;
	[SerializeField] private MainSlider slider;
	
	EntityPort port;
	private float max;

	private System.Collections.IEnumerator UpdateTimer()
	{
		while (port.NextArriveTime > 0)
		{
			var delta = (port.NextArriveTime - Clocks.time);
			
			timeText.text = Clocks.SecToTime(delta);
			// The slider fills as time runs out: with a 600 second cooldown and 150 seconds left
			// it shows (600-150)/600 = 0.75.
			slider.value = (max - delta)/max;
			
			// The price is recomputed from the remaining seconds on each tick, and the pay button
			// computes it again when clicked.
			int price = GamePricing.SpeedUpPrice(port.NextArriveTime - Clocks.time);
			speedUpPriceText.text = price.ToString();
			yield return new WaitForSeconds(1.0f);
		}
        
		// The window closes itself once the arrival time is no longer positive.
		Close();
	}
	
	public override bool Open(EntityBase _entity)
	{
		port = _entity as EntityPort;
		if (port == null || port.Ship.available)
			return false;

		return base.Open(_entity);
	}

	public override void OnOpen()
	{
		max = port.Cooldown;
		StartCoroutine(UpdateTimer());
		
		closeButton.onClick.AddListener(()=>Close());
		couseNowButton.onClick.AddListener(delegate
		{
			// CouseBoatNow is the payment callback; it speeds up the port and closes the window.
			Payment.Pay(new Item(Player.Current.Items.Gems.id, GamePricing.SpeedUpPrice(port.NextArriveTime - Clocks.time)), StatisticTag.SpeedUpShip, new Payment.EventHandler(CouseBoatNow), null, port.ViewGameObject);
		});

		int i = 0;
		rewardItems.Clear();
		List<Item> items = new List<Item>(port.Requests.Length);
		foreach (var v in port.Requests)
		{
			if(v.IsComplete)
				items.AddRange(System.Array.FindAll(v.Rewards,t=>t.Category== ItemCategory.Tool));
		}
        
		foreach (var a in items)
		{
			var targ = (ItemPrefab)rewardItems.getElement(i++);
			targ.Init(a,false,true);
		}
        
		base.OnOpen();
	}

	public override void OnClose()
	{
		StopAllCoroutines();
		closeButton.onClick.RemoveAllListeners();
		couseNowButton.onClick.RemoveAllListeners();
		
		base.OnClose();
	}

	private void CouseBoatNow()
	{
		port.SpeedUp();
		Close();
	}
	
}
