using System.Collections.Generic;
using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK.Quests
{
	/// <summary>
	/// The home player's story quests (Player.Quests), a part saved with it: the quests complete
	/// and the progress of those running. Once the player has loaded, and at each level-up, each
	/// quest of QuestDatabase whose level and required quests are reached begins.
	/// </summary>
	public class QuestManager : PlayerStored
	{
		public const string NameShort = "q";
		public const string NameFull = "Quests";

		private readonly List<int> complete = new List<int>();
		private readonly Dictionary<int, QuestActions> playing = new Dictionary<int, QuestActions>();
		private JsonObject savedProgress;

		/// <summary>
		/// The ids of the goods that orders may ask for at its player's level: the goods of each
		/// generator of TaskDatabase open at that level, each once.
		/// </summary>
		public List<int> QuestItemList()
		{
			var result = new List<int>();
			if (TaskDatabase.instance == null)
				return result;
			foreach (DatabaseEntry entry in TaskDatabase.instance.entries)
				foreach (ItemData item in ((TaskData) entry).TaskList.GetItems())
					if (item.Level <= Player.level && !result.Contains(item.id))
						result.Add(item.id);
			return result;
		}

		/// <summary>
		/// The story quests, which this manager keeps: those of QuestDatabase (Quests), each of
		/// which may be marked complete without playing (MarkComplete).
		/// </summary>
		public QuestManager QuestsStory
		{
			get { return this; }
		}

		public IEnumerable<QuestData> Quests
		{
			get
			{
				if (QuestDatabase.Instance != null)
					foreach (DatabaseEntry entry in QuestDatabase.Instance.entries)
						yield return (QuestData) entry;
			}
		}

		/// <summary>
		/// Counts the quest complete, without its rewards; one that runs stops.
		/// </summary>
		public void MarkComplete(QuestData _quest)
		{
			QuestActions actions;
			if (playing.TryGetValue(_quest.id, out actions))
			{
				playing.Remove(_quest.id);
				Destroy(actions.gameObject);
			}
			if (!complete.Contains(_quest.id))
				complete.Add(_quest.id);
		}

		public bool IsPlayingOrComplete(QuestData _quest)
		{
			return _quest != null && (complete.Contains(_quest.id) || playing.ContainsKey(_quest.id));
		}

		private void OnEnable()
		{
			Player.OnLoaded += OnPlayerLoaded;
			Player.OnLevelUp += BeginAvailable;
		}

		private void OnDisable()
		{
			Player.OnLoaded -= OnPlayerLoaded;
			Player.OnLevelUp -= BeginAvailable;
		}

		private void OnPlayerLoaded(Player _player, bool _isFirstLoad)
		{
			BeginAvailable(_player);
		}

		private void BeginAvailable(Player _player)
		{
			if (_player != Player || !Player.IsCurrent() || QuestDatabase.Instance == null)
				return;
			foreach (DatabaseEntry entry in QuestDatabase.Instance.entries)
			{
				var quest = (QuestData) entry;
				if (IsPlayingOrComplete(quest) || Player.level < quest.Level || !quest.RequiredQuests.TrueForAll(complete.Contains))
					continue;
				QuestActions actions = Instantiate(quest.prefab);
				actions.name = quest.name;
				playing[quest.id] = actions;
				actions.Begin(quest, JSONHelper.Get(savedProgress, quest.id.ToString(), (JsonArray) null), Done);
				QuestBegun(actions);
			}
		}

		/// <summary>
		/// A quest has begun (it may have ended at once, its objectives met by its saved progress).
		/// </summary>
		protected virtual void QuestBegun(QuestActions _actions)
		{
		}

		private void Done(QuestActions _actions)
		{
			playing.Remove(_actions.Data.id);
			complete.Add(_actions.Data.id);
			Destroy(_actions.gameObject);
			Player.Items.AddItems(_actions.Data.Rewards, null, StatisticTag.QUEST, Items.ProcessMethod.DirectCount);
			Player.Save();
			BeginAvailable(Player);
		}

		public override void BeforeDeserialize()
		{
			foreach (QuestActions actions in playing.Values)
				Destroy(actions.gameObject);
			playing.Clear();
			complete.Clear();
		}

		public override JsonObject Serialize()
		{
			var data = new JsonObject();
			var done = new JsonArray();
			foreach (int id in complete)
				done.Add(id);
			data["c"] = done;
			var progress = new JsonObject();
			foreach (KeyValuePair<int, QuestActions> pair in playing)
				progress[pair.Key.ToString()] = pair.Value.Serialize();
			data["p"] = progress;
			return data;
		}

		public override void Deserialize(JsonObject _data)
		{
			foreach (object id in JSONHelper.Get(_data, "c", new JsonArray()))
				complete.Add(id.Cast(0));
			savedProgress = JSONHelper.Get(_data, "p", (JsonObject) null);
		}
	}
}
