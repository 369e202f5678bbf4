using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK.Quests
{
	/// <summary>
	/// One position of an order: the goods it asks for.
	/// </summary>
	[Serializable]
	public class QuestTask : ISerializable<JsonObject>
	{
		public int itemID;
		public int itemCount;

		public ItemData Data
		{
			get { return ItemDatabase.instance[itemID]; }
		}

		/// <summary>
		/// The goods asked, as an item and its count.
		/// </summary>
		public Item Item
		{
			get { return new Item(itemID, itemCount); }
		}

		public JsonObject Serialize()
		{
			var data = new JsonObject();
			data["i"] = itemID;
			data["c"] = itemCount;
			return data;
		}

		public void Deserialize(JsonObject _data)
		{
			itemID = JSONHelper.Get(_data, "i", 0);
			itemCount = JSONHelper.Get(_data, "c", 0);
		}
	}

	/// <summary>
	/// One reward of an order, with how openly the windows show it.
	/// </summary>
	[Serializable]
	public class QuestReward : ISerializable<JsonObject>
	{
		public int itemID;
		public int itemCount;
		public QuestRewardVisibility visibility;

		public Item Item
		{
			get { return new Item(itemID, itemCount); }
		}

		public JsonObject Serialize()
		{
			var data = new JsonObject();
			data["i"] = itemID;
			data["c"] = itemCount;
			if (visibility != QuestRewardVisibility.Normal)
				data["v"] = (int) visibility;
			return data;
		}

		public void Deserialize(JsonObject _data)
		{
			itemID = JSONHelper.Get(_data, "i", 0);
			itemCount = JSONHelper.Get(_data, "c", 0);
			visibility = (QuestRewardVisibility) JSONHelper.Get(_data, "v", 0);
		}
	}

	/// <summary>
	/// An order made by a TaskData generator: the goods asked (tasks), the rewards, who gives it
	/// (questGiver, an index of its owner's targets, -1 for none) and, while it waits to be
	/// replaced after a rejection, the clock time it waits for.
	/// </summary>
	public class QuestInfo : ISerializable<JsonObject>
	{
		public int OwnerID;
		public QuestType type;
		public QuestState state;
		public sbyte questGiver = -1;
		/// <summary>
		/// How the quest was made: generated from its generator's settings, or premade.
		/// </summary>
		public QuestComplexity complex;
		public long time = -1;
		public List<QuestTask> tasks = new List<QuestTask>();
		public List<QuestReward> rewards = new List<QuestReward>();

		/// <summary>
		/// The manager that gave the quest; its player's goods make it ready.
		/// </summary>
		[NonSerialized]
		public TaskManagerBasic Manager;

		public TaskData Owner
		{
			get { return TaskDatabase.instance[OwnerID]; }
		}

		public bool IsSkipable
		{
			get { return Owner == null || Owner.Skipable; }
		}

		/// <summary>
		/// The player holds every good the quest asks for.
		/// </summary>
		public bool ready
		{
			get
			{
				Player player = Manager != null ? Manager.Player : Player.Current;
				return tasks.TrueForAll(t => player.Items.ItemCount(t.itemID) >= t.itemCount);
			}
		}

		public JsonObject Serialize()
		{
			var data = new JsonObject();
			data["o"] = OwnerID;
			data["tp"] = (int) type;
			data["s"] = (int) state;
			data["g"] = (int) questGiver;
			data["t"] = time;
			data["ts"] = tasks.Serialize();
			data["r"] = rewards.Serialize();
			if (complex != QuestComplexity.Generated)
				data["cx"] = (int) complex;
			return data;
		}

		public void Deserialize(JsonObject _data)
		{
			OwnerID = JSONHelper.Get(_data, "o", 0);
			type = (QuestType) JSONHelper.Get(_data, "tp", 0);
			state = (QuestState) JSONHelper.Get(_data, "s", 0);
			questGiver = (sbyte) JSONHelper.Get(_data, "g", -1);
			time = JSONHelper.Get(_data, "t", -1L);
			tasks = new List<QuestTask>(_data.Deserialize<QuestTask>("ts"));
			rewards = new List<QuestReward>(_data.Deserialize<QuestReward>("r"));
			complex = (QuestComplexity) JSONHelper.Get(_data, "cx", 0);
		}
	}

	// ReSharper disable once InconsistentNaming
	public static class _QuestHelper
	{
		public static Item[] ToItems(IList<QuestTask> _tasks)
		{
			var items = new Item[_tasks.Count];
			for (int i = 0; i < items.Length; i++)
				items[i] = new Item(_tasks[i].itemID, _tasks[i].itemCount);
			return items;
		}

		public static Item[] ToItems(this IList<QuestReward> _rewards)
		{
			var items = new Item[_rewards.Count];
			for (int i = 0; i < items.Length; i++)
				items[i] = _rewards[i].Item;
			return items;
		}

		/// <summary>
		/// Takes the quest's goods (offering to buy those missing) and pays its rewards, then calls
		/// _onDone; nothing is taken when the rewards would not fit.
		/// </summary>
		public static void TryExchangeItems(QuestInfo _quest, StatisticTag _tag, Action _onDone, Player _player, GameObject _object)
		{
			Item[] rewards = ToItems(_quest.rewards);
			if (!_player.Items.CanAddItems(rewards, ProcessMethod.Reject, true))
				return;
			Payment.Pay(ToItems(_quest.tasks), _tag, () =>
			{
				_player.Items.AddItems(rewards, _object, _tag);
				_onDone.Execute();
			}, null, _object);
		}
	}
}
