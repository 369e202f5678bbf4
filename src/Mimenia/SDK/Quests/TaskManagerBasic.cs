using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Quests
{
	/// <summary>
	/// A player's orders (Player.Tasks): gives the quests of TaskData generators and keeps the
	/// active ones until they are completed or rejected. The owners (boards, ports…) keep their
	/// quests in their own saves and hand them back with AddQuest(JsonObject) on load. A
	/// generator's premade quests are given in their order, each once completed the next; how many
	/// of each generator's are complete is the manager's save (key "tk").
	/// </summary>
	public class TaskManagerBasic : PlayerStored
	{
		public const string NameShort = "tk";

		/// <summary>
		/// (manager, quest): a quest of any player was completed.
		/// </summary>
		public static event Action<TaskManagerBasic, QuestInfo> OnGlobalQuestComplete;

		/// <summary>
		/// The active quests changed.
		/// </summary>
		public event Action OnUpdate;

		public readonly List<QuestInfo> ActiveQuests = new List<QuestInfo>();

		/// <summary>
		/// How many premade quests of each generator (by id) the player has completed.
		/// </summary>
		private readonly Dictionary<int, int> premadeDone = new Dictionary<int, int>();

		/// <summary>
		/// Takes quests while its player's town is shown.
		/// </summary>
		public bool IsAvailable
		{
			get { return enabled; }
		}

		/// <summary>
		/// A new quest of _generator: a copy of its next premade quest while it has one the player
		/// has not completed, else one it generates; null without a generator.
		/// </summary>
		public QuestInfo AddQuest(TaskData _generator)
		{
			if (_generator == null)
				return null;
			QuestInfo premade = NextPremade(_generator);
			if (premade == null)
				return Add(_generator.Generate());

			var quest = new QuestInfo();
			quest.Deserialize(premade.Serialize());
			quest.OwnerID = _generator.id;
			quest.complex = QuestComplexity.Premade;
			quest.state = QuestState.Active;
			quest.time = -1;
			return Add(quest);
		}

		/// <summary>
		/// Whether _generator has a premade quest the player has not completed yet.
		/// </summary>
		public bool GotPremade(TaskData _generator)
		{
			return NextPremade(_generator) != null;
		}

		/// <summary>
		/// The first premade quest of _generator the player has not completed; null when none is left.
		/// </summary>
		private QuestInfo NextPremade(TaskData _generator)
		{
			if (_generator == null)
				return null;
			int done;
			premadeDone.TryGetValue(_generator.id, out done);
			return done < _generator.PremadeQuests.Count ? _generator.PremadeQuests[done] : null;
		}

		/// <summary>
		/// A saved quest back; one neither complete nor rejected (waiting to be replaced, its time
		/// set) counts again among ActiveQuests.
		/// </summary>
		public QuestInfo AddQuest(JsonObject _data)
		{
			if (_data == null)
				return null;
			var quest = new QuestInfo();
			quest.Deserialize(_data);
			return Add(quest);
		}

		/// <summary>
		/// A quest made elsewhere (a tourist's target gave it) taken among the active ones.
		/// </summary>
		public QuestInfo AddQuest(QuestInfo _quest)
		{
			if (_quest == null)
				return null;
			if (ActiveQuests.Contains(_quest))
				return _quest;
			return Add(_quest);
		}

		/// <summary>
		/// Drops a quest its owner no longer gives (a giver gone, a quest replaced), whatever its
		/// generator's rules; nothing for null.
		/// </summary>
		public void QuestCancel(QuestInfo _quest)
		{
			if (_quest == null)
				return;
			if (ActiveQuests.Remove(_quest))
				OnUpdate.Execute();
		}

		private QuestInfo Add(QuestInfo _quest)
		{
			_quest.Manager = this;
			if (_quest.state == QuestState.Active && _quest.time <= 0)
			{
				ActiveQuests.Add(_quest);
				OnUpdate.Execute();
			}
			return _quest;
		}

		public void QuestComplete(QuestInfo _quest)
		{
			if (_quest.state != QuestState.Active)
				return;
			_quest.state = QuestState.Complete;
			ActiveQuests.Remove(_quest);
			// A premade quest completed: its generator gives the next one.
			if (_quest.complex == QuestComplexity.Premade)
			{
				int done;
				premadeDone.TryGetValue(_quest.OwnerID, out done);
				premadeDone[_quest.OwnerID] = done + 1;
			}
			OnGlobalQuestComplete.Execute(this, _quest);
			OnUpdate.Execute();
		}

		/// <summary>
		/// Whether the quest was completed; for a premade quest of a generator's data, whether the
		/// player completed it.
		/// </summary>
		public bool QuestIsComplete(QuestInfo _quest)
		{
			if (_quest == null)
				return false;
			if (_quest.state == QuestState.Complete)
				return true;
			foreach (KeyValuePair<int, int> done in premadeDone)
			{
				TaskData generator = TaskDatabase.instance[done.Key];
				int index = generator != null ? generator.PremadeQuests.IndexOf(_quest) : -1;
				if (index >= 0 && index < done.Value)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Takes the quest off the active ones; false for a quest that cannot be skipped, which
		/// stays.
		/// </summary>
		public bool QuestReject(QuestInfo _quest)
		{
			if (!_quest.IsSkipable)
				return false;
			if (ActiveQuests.Remove(_quest))
				OnUpdate.Execute();
			return true;
		}

		/// <summary>
		/// Drops the quests of the player loaded before.
		/// </summary>
		private void OnEnable()
		{
			Player.OnBeforeLoad += Clear;
		}

		private void OnDisable()
		{
			Player.OnBeforeLoad -= Clear;
		}

		public override void BeforeDeserialize()
		{
			premadeDone.Clear();
		}

		/// <summary>
		/// The premade quests complete, by generator ("p": generator id to count); null while none is.
		/// </summary>
		public override JsonObject Serialize()
		{
			if (premadeDone.Count == 0)
				return null;
			var premade = new JsonObject();
			foreach (KeyValuePair<int, int> done in premadeDone)
				premade[done.Key.ToString()] = done.Value;
			var data = new JsonObject();
			data["p"] = premade;
			return data;
		}

		public override void Deserialize(JsonObject _data)
		{
			JsonObject premade = JSONHelper.Get(_data, "p", (JsonObject) null);
			if (premade == null)
				return;
			foreach (KeyValuePair<string, object> done in premade)
				premadeDone[int.Parse(done.Key)] = done.Value.Cast(0);
		}

		private void Clear(Player _player, bool _remote)
		{
			if (_player != Player)
				return;
			ActiveQuests.Clear();
			OnUpdate.Execute();
		}
	}
}
