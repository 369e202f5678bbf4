/*
 * Supplies area unlock rules from a fixed sequence of steps: whichever area is opened next uses
 * the next UnlockInfo entry, no matter which area it is. CurrentInfo turns the number of areas
 * already opened or opening into an index into OrderedInfo, and the population check, price,
 * reward and time all read that one entry. It also listens to the static Area timer events, so a
 * mower entity appears on an area when its unlock timer starts.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using UnityEngine;

public class AreaInfoByOrder : AreaInfoController
{
	/// <summary>
	/// One step of the unlock sequence; the checks below read only Population, Price, Rewards and
	/// UnlockTime, not Level.
	/// </summary>
	[Serializable]
	public class UnlockInfo
	{
		public int Level;
		public int Population;
		public List<Item> Price = new List<Item>();
		public List<Item> Rewards = new List<Item>();
		public int UnlockTime;
	}

	public static AreaInfoByOrder Instance;
	[Tooltip("Ограждение территории")]
	[SerializeField]
	private GameObject areaFencePrefab;

	[HideInPlay]
	public int AreasUnlocked;

	[Tooltip("Газонокосильщик")]
	[SerializeField]
	private EntityData mower;
	public StringLocale PopulationNeedTag = (StringLocale)"population_need";

	public StringLocale LevelNeededTag = (StringLocale)"Level_needed";

	public UnlockInfo[] OrderedInfo = new UnlockInfo[1];

	/// <summary>
	/// Counts areas unlocked or in progress, minus those open from the start, and passes that to
	/// GetClamped; with 5 unlocked, 1 in progress and 3 default, the next area reads entry 3.
	/// </summary>
	public UnlockInfo CurrentInfo
	{
		get
		{
			return OrderedInfo.GetClamped(AreaManager.instance.AreasUnlocked.Count + AreaManager.instance.AreasInProgress.Count - AreaManager.instance.UnlockedByDefaultCount);
		}
	}

	private void Awake()
	{
		Area.OnTimerBegin += OnStartMower;
		Area.OnTimerBegin += CreateFence;
		Area.OnTimerEnd += DestroyFence;
	}

	/// <summary>
	/// Static events outlive this component, so the handlers are removed here.
	/// </summary>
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
		var mower = (EntityMower)EntityBase.Create(this.mower, area.Transform.position);
		mower.Area = area;
		mower.ViewObjectCreate();
	}

	public override string GetAreaUnlockable(Area _area)
	{
		if (this.CurrentInfo == null)
			return null;

		// Null means the area may be opened; otherwise the message names the population required.
		if (Player.Current.Population.Value >= this.CurrentInfo.Population) return null;

		return Language.Get(this.PopulationNeedTag.Tag, new string[] { CurrentInfo.Population.ToString() });
	}

	public override List<Item> GetAreaPrice(Area _area, List<Item> _customPrice)
	{
		if (this.CurrentInfo == null)
			return new List<Item>();

		return _customPrice.Count > 0 ? _customPrice : this.CurrentInfo.Price;
	}

	public override List<Item> GetAreaReward(Area _area, List<Item> _customReward)
	{
		if (this.CurrentInfo == null)
			return new List<Item>();

		return _customReward.Count > 0 ? _customReward : this.CurrentInfo.Rewards;
	}

	public override int GetAreaUnlockTime(Area _area, int _customTime)
	{
		if (this.CurrentInfo == null) return 0;

		// A negative custom time means none was given, so the step's configured time is used.
		return _customTime >= 0 ? _customTime : this.CurrentInfo.UnlockTime;
	}
}
