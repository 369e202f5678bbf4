using UnityEngine;

namespace Mimenia.SDK.Quests
{
	/// <summary>
	/// One objective of a story quest, a component on the quest's object beside its QuestActions.
	/// When the quest runs, its saved progress is read back (Deserialize), then OnQuestBegin and
	/// OnStart run; Complete finishes it and OnEnd runs once, on completion or when the quest
	/// stops.
	/// </summary>
	public abstract class QuestLogic : MonoBehaviour
	{
		public QuestActions Owner { get; private set; }

		public bool IsComplete { get; private set; }

		private bool running;

		internal void Run(QuestActions _owner)
		{
			Owner = _owner;
			if (IsComplete)
				return;
			running = true;
			OnQuestBegin();
			if (running)
				OnStart();
		}

		internal void Stop()
		{
			if (!running)
				return;
			running = false;
			OnEnd();
		}

		protected virtual void OnQuestBegin()
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnEnd()
		{
		}

		/// <summary>
		/// A second call does nothing.
		/// </summary>
		protected void Complete()
		{
			if (!running)
				return;
			running = false;
			IsComplete = true;
			OnEnd();
			Owner.OnObjectiveComplete(this);
		}

		public abstract QuestActions.Objective GetObjectivesInfo();

		/// <summary>
		/// Moves the camera to the entity's view; nothing while the map does not show it.
		/// </summary>
		protected void ShowObject(Entities.EntityBase _entity)
		{
			if (_entity != null && _entity.ViewObjectTransform != null && GameCamera.instance != null)
				GameCamera.instance.ShowObject(_entity.ViewObjectTransform);
		}

		/// <summary>
		/// Shows the player where the objective is met.
		/// </summary>
		public virtual void Show()
		{
		}

		public virtual JsonObject Serialize()
		{
			var data = new JsonObject();
			if (IsComplete)
				data["d"] = true;
			return data;
		}

		public virtual void Deserialize(JsonObject _data)
		{
			IsComplete = JSONHelper.Get(_data, "d", false);
		}
	}
}
