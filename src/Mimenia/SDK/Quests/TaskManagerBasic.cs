using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Quests
{
	/// <summary>
	/// A player's orders (Player.Tasks): gives the quests of TaskData generators and keeps the
	/// active ones until they are completed or rejected. The owners (boards, ports…) keep their
	/// quests in their own saves and hand them back with AddQuest(JsonObject) on load.
	/// </summary>
	public class TaskManagerBasic : MonoBehaviour
	{
		/// <summary>
		/// (manager, quest): a quest of any player was completed.
		/// </summary>
		public static event Action<TaskManagerBasic, QuestInfo> OnGlobalQuestComplete;

		/// <summary>
		/// The active quests changed.
		/// </summary>
		public event Action OnUpdate;

		public readonly List<QuestInfo> ActiveQuests = new List<QuestInfo>();

		private Player player;

		public Player Player
		{
			get
			{
				if (player == null)
					player = GetComponent<Player>();
				return player;
			}
		}

		/// <summary>
		/// Takes quests while its player's town is shown.
		/// </summary>
		public bool IsAvailable
		{
			get { return enabled; }
		}

		/// <summary>
		/// A new quest of _generator; null without a generator.
		/// </summary>
		public QuestInfo AddQuest(TaskData _generator)
		{
			if (_generator == null)
				return null;
			return Add(_generator.Generate());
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
			OnGlobalQuestComplete.Execute(this, _quest);
			OnUpdate.Execute();
		}

		/// <summary>
		/// Whether the quest was completed.
		/// </summary>
		public bool QuestIsComplete(QuestInfo _quest)
		{
			return _quest != null && _quest.state == QuestState.Complete;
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

		private void Clear(Player _player, bool _remote)
		{
			if (_player != Player)
				return;
			ActiveQuests.Clear();
			OnUpdate.Execute();
		}
	}
}
