using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;

/// <summary>
/// What the daily bonus gives: one reward a day in a row, and who may take it (view
/// Data/EntityDaily).
/// </summary>
public class EntityDailySettings : ScriptableObject
{
	public int levelRequired = 1;
	/// <summary>
	/// Negative: no quest needed.
	/// </summary>
	public int questRequired = -1;
	public List<Item> bonuses = new List<Item>();
}

/// <summary>
/// The daily bonus: each calendar day the player takes the reward of the day's place in a row of
/// days; a day missed starts the row again, and after the last day it begins anew.
/// </summary>
public class EntityDaily : EntityBase
{
	private static EntityDailySettings settings;

	/// <summary>
	/// The place of the day last taken, and when (0: never).
	/// </summary>
	private int position;
	private long collectTime;

	private static EntityDailySettings Settings
	{
		get { return settings != null ? settings : settings = Resources.Load<EntityDailySettings>("Data/EntityDaily"); }
	}

	public int LevelRequired
	{
		get { return Settings.levelRequired; }
	}

	public int QuestRequired
	{
		get { return Settings.questRequired; }
	}

	public Item[] BonusList
	{
		get { return Settings.bonuses.ToArray(); }
	}

	/// <summary>
	/// Days from the last taking to today.
	/// </summary>
	private int DaysSinceCollect
	{
		get { return collectTime == 0 ? -1 : (int) (ToDay(Clocks.time) - ToDay(collectTime)).TotalDays; }
	}

	/// <summary>
	/// Kept off the map whatever its level; an old profile's conversion shows it.
	/// </summary>
	public bool IsForcedHidden { get; set; }

	public bool IsCollected
	{
		get { return DaysSinceCollect == 0; }
	}

	/// <summary>
	/// Today's place in the row.
	/// </summary>
	public int BonusPosition
	{
		get
		{
			switch (DaysSinceCollect)
			{
				case 0:
					return position;
				case 1:
					return (position + 1) % Settings.bonuses.Count;
				default:
					return 0;
			}
		}
	}

	/// <summary>
	/// Gives today's reward once a day.
	/// </summary>
	public void DoCollect()
	{
		if (IsCollected)
			return;
		position = BonusPosition;
		collectTime = Clocks.time;
		// The add saves the player, with the day taken.
		Player.Items.AddItem(Settings.bonuses[position], null, StatisticTag.COMPLETE, ProcessMethod.Force);
	}

	private static DateTime ToDay(long _time)
	{
		return DateTimeOffset.FromUnixTimeSeconds(_time).LocalDateTime.Date;
	}

	public override JsonObject Serialize()
	{
		JsonObject data = base.Serialize();
		data["p"] = position;
		data["t"] = collectTime;
		return data;
	}

	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
		position = JSONHelper.Get(_data, "p", 0);
		collectTime = JSONHelper.Get(_data, "t", 0L);
	}
}
