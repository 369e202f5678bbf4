/*
 * Prices, rewards and unlock times of an area grow with its size: the configured item formulas and
 * the time expression are evaluated with S, the area's space, and T, the total space opened so
 * far. Explicit per-area values override the formulas. Unlock requirements are a player level
 * check and then a neighbour check. A mower entity is spawned at an area's position when its
 * unlock timer starts.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using UnityEngine;
using Object = UnityEngine.Object;

public class AreaInfoBySize : AreaInfoController
{
	public static AreaInfoBySize Instance;

	[SerializeField]
	[Tooltip("Цена очистки\nS:Площадь территории\nT:Суммарная площадь открытых территорий")]
	private List<ItemDynamic> areaPrice = new List<ItemDynamic>();

	/// <summary>
	/// With S = 10 and T = 100 the default gives (10 + 2) * 180 = 2160, which GetAreaUnlockTime
	/// truncates to an int.
	/// </summary>
	[ExpressionArgument("S", 1, "Площадь территории")]
	[ExpressionArgument("T", 1, "Суммарная площадь всех открытых территорий")]
	[Tooltip("Время очистки\nS:Площадь территории\nT:Суммарная площадь открытых территорий")]
	[SerializeField]
	private Expression UnlockTime = new Expression("(S + T/50) * 180");

	[SerializeField]
	[Tooltip("Награда за очистку\nS:Площадь территории")]
	private List<ItemDynamic> areaReward = new List<ItemDynamic>();

	[Tooltip("Газонокосильщик")]
	[SerializeField]
	private EntityData mower;
	[SerializeField] private string mowerSound;
	[Tooltip("Ограждение территории")]
	[SerializeField]
	private GameObject areaFencePrefab;

	private void Awake()
	{
		Area.OnTimerBegin += OnStartMower;
		Area.OnTimerBegin += CreateFence;
		Area.OnTimerEnd += DestroyFence;
	}

	private void OnDestroy()
	{
		Area.OnTimerBegin -= CreateFence;
		Area.OnTimerBegin -= OnStartMower;
		Area.OnTimerEnd -= DestroyFence;
	}

	private void CreateFence(Area area)
	{
	}

	private void DestroyFence(Area area)
	{
	}

	private void OnStartMower(Area area)
	{
		EntityMower mower = (EntityMower)EntityBase.Create(this.mower, area.Transform.position);
		mower.Area = area;
		mower.ViewObjectCreate();
		mower.ViewObjectWorldPosition = area.Transform.position;
	}

	/// <summary>
	/// Level is checked before neighbours, so a player below the area's level sees only the level
	/// message; null means the area can be opened.
	/// </summary>
	public override string GetAreaUnlockable(Area _area)
	{
		if (Player.Current.level < _area.Level)
		{
			return string.Format(Language.Get("Level_needed"), _area.Level);
		}

		if (!_area.EnabledForOpen)
		{
			return Language.Get("NeighboursFirst");
		}

		return null;
	}

	public override List<Item> GetAreaPrice(Area _area, List<Item> _customPrice)
	{
		// A null or empty custom price falls through to the formulas.
		if (_customPrice != null && _customPrice.Count > 0)
			return _customPrice;

		var prices = new List<Item>();

		var arg1 = new Expression.Arg("S", _area.Space);
		var arg2 = new Expression.Arg("T", TotalSpaceUnlocked);
		foreach (var itemInfo in this.areaPrice)
		{
			var price = itemInfo.AsItem(arg1, arg2);
			// Items whose evaluated count is zero are left out of the price.
			if (price.Count > 0)
				prices.Add(itemInfo.AsItem(arg1, arg2));
		}

		return prices;
	}

	public override List<Item> GetAreaReward(Area _area, List<Item> _customReward)
	{
		if (_customReward != null && _customReward.Count > 0)
			return _customReward;

		var reward = new List<Item>();

		var arg1 = new Expression.Arg("S", _area.Space);
		// Unlike the price, reward items are kept even when their count evaluates to zero.
		foreach (var itemInfo in this.areaReward)
		{
			reward.Add(itemInfo.AsItem(arg1));
		}

		return reward;
	}

	public override int GetAreaUnlockTime(Area _area, int _customTime)
	{
		// A negative custom time means none was set, so the expression is evaluated.
		if (_customTime >= 0)
			return _customTime;

		return (int)UnlockTime.Evaluate(new Expression.Arg("S", _area.Space), new Expression.Arg("T", TotalSpaceUnlocked));
	}

	/// <summary>
	/// Areas open from the start do not count toward T, while every area whose unlock timer is
	/// running does.
	/// </summary>
	private static float TotalSpaceUnlocked
	{
		get
		{
			var space = 0f;
			foreach (var area in AreaManager.instance.AreasUnlocked)
			{
				if (!area.UnlockedByDefault)
					space += area.Space;
			}

			foreach (var area in AreaManager.instance.AreasInProgress)
			{
				space += area.Space;
			}

			return space;
		}
	}
}
