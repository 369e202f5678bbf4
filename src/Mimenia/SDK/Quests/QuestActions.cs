using System;
using System.Collections.Generic;
using Mimenia.SDK.Quests;
using UnityEngine;

namespace Mimenia.SDK
{
	/// <summary>
	/// A running story quest: the object made from its QuestData's prefab, whose QuestLogic
	/// components are its objectives, all running at once. Each objective met raises
	/// OnGlobalQuestActionEnd with its number; the last one ends the quest (number -1). A quest
	/// marked Cutscene plays as a cutscene while it runs.
	/// </summary>
	public class QuestActions : MonoBehaviour
	{
		/// <summary>
		/// What a window shows of an objective: its text, icon and progress.
		/// </summary>
		public class Objective
		{
			public readonly QuestLogic Logic;
			public readonly string Text;
			public readonly Sprite Icon;
			public readonly int Progress;
			public readonly int Goal;

			public Objective(QuestLogic _logic, string _text, Sprite _icon, int _progress, int _goal)
			{
				Logic = _logic;
				Text = _text;
				Icon = _icon;
				Progress = _progress;
				Goal = _goal;
			}
		}

		/// <summary>
		/// (quest name, objective number or -1 for the whole quest).
		/// </summary>
		public static event Action<string, int> OnGlobalQuestActionEnd;

		private static readonly List<QuestActions> running = new List<QuestActions>();

		public bool Cutscene;

		public QuestData Data { get; private set; }

		private Action<QuestActions> onDone;

		public QuestLogic[] Objectives
		{
			get { return GetComponents<QuestLogic>(); }
		}

		public static bool IsCutsceneActive()
		{
			return running.Exists(q => q != null && q.Cutscene);
		}

		/// <summary>
		/// Runs the objectives from their saved progress (_data, an array by objective);
		/// _onDone hears the quest end.
		/// </summary>
		public void Begin(QuestData _data, JsonArray _progress, Action<QuestActions> _onDone)
		{
			Data = _data;
			onDone = _onDone;
			running.Add(this);
			QuestLogic[] objectives = Objectives;
			for (int i = 0; i < objectives.Length; i++)
				objectives[i].Deserialize(_progress != null ? _progress.Get(i) as JsonObject : null);
			foreach (QuestLogic logic in objectives)
				if (running.Contains(this))
					logic.Run(this);
			if (running.Contains(this) && Array.TrueForAll(objectives, o => o.IsComplete))
				End();
		}

		internal void OnObjectiveComplete(QuestLogic _logic)
		{
			OnGlobalQuestActionEnd.Execute(Data.name, Array.IndexOf(Objectives, _logic));
			if (running.Contains(this) && Array.TrueForAll(Objectives, o => o.IsComplete))
				End();
		}

		private void End()
		{
			running.Remove(this);
			OnGlobalQuestActionEnd.Execute(Data.name, -1);
			onDone.Execute(this);
		}

		public JsonArray Serialize()
		{
			var data = new JsonArray();
			foreach (QuestLogic logic in Objectives)
				data.Add(logic.Serialize());
			return data;
		}

		/// <summary>
		/// Stops the objectives, as the quest's player unloads.
		/// </summary>
		private void OnDestroy()
		{
			running.Remove(this);
			foreach (QuestLogic logic in Objectives)
				logic.Stop();
		}
	}
}

namespace Mimenia.SDK.Scenarios
{
	// The scenario players' namespace, where callers reach QuestActions.IsCutsceneActive (it lives
	// in Mimenia.SDK, which the quest logics and Statistics reach it by).
}
