/*
 * Tracks one tiered achievement: progress is a running counter, levels holds each tier's goal,
 * reward and id, and level indexes the current tier. Event handlers feed SubmitProgress, GetReward
 * pays the current tier and moves to the next one, and compare orders achievements for display.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;

namespace Mimenia.SDK.Quests
{
	[Serializable]
	public class AchievementLevel {
		public int goal;
		public Item[] reward;
		public string id;
	}

	[Serializable]
	public class Achievement

	{
		public string name;
		public Sprite icon;

		public event Action<Achievement> OnGotReward;
        public AchievementType actionType;
        public QuestType taskDataNeeded;
        [Id(typeof(EntityDatabase))][SerializeField]
        public List<int> entitiesIds;
        [SerializeField][Id(typeof(ItemDatabase))]
        public List<int> itemIds;
        [SerializeField]
        public EntityCategory[] Category;


        public int progress;
		public int level;

		public List<AchievementLevel> levels = new List<AchievementLevel>();

		public int maxProgress {
			get {
				// Gives -1 when level is outside levels; SubmitProgress then never reports a
				// reached goal.
				return levels.IsInRange(level) ? levels[level].goal : -1;
			}
		}

		public bool done {
			get {
				return progress >= maxProgress;
			}
		}

		public string id {
			get {
				return level >= 0 && levels.Count > level ? levels[level].id : string.Empty;
			}
		}

		public static int compare(Achievement x, Achievement y)
		{
			// Higher scores sort first: a done achievement gains one point and a fully rewarded
			// one loses five. For x at 3 of 10 (0.3) and y at 12 of 10 and done (2.2), y sorts
			// before x.
			float dx = (float)x.progress / x.maxProgress;
			float dy = (float)y.progress / y.maxProgress;

			if (x.done) dx++;
			if (y.done) dy++;

			if (x.RewardDone) dx -= 5;
			if (y.RewardDone) dy -= 5;

			if (dx > dy)
				return -1;
			if (dx < dy)
				return 1;
			return 0;
		}

		/// <summary>
		/// Registers progress of achievement.
		/// </summary>
		/// <returns><c>true</c> If achievement done (progress >= maxProgress) return <c>true</c>; otherwise, return <c>false</c>.</returns>
		/// <param name="progressAmount">Progress incremental amount.</param>
		public bool SubmitProgress(int progressAmount = 1)
		{
			progress += progressAmount;
			
			// progress is not reset when GetReward advances level, so the next tier's goal is
			// compared with the same running total.
			return maxProgress > 0 && progress >= maxProgress;
		}

		public bool RewardDone {
			get;
			set;
		}

		public void GetReward()
		{
			if (RewardDone)
				return;

			// If the player's items reject the reward, nothing changes and the reward can be
			// claimed later.
			if (!Player.Current.Items.AddItems(levels[level].reward.ToList(), AchievementManager.Instance.AchievementBuilding != null ? AchievementManager.Instance.AchievementBuilding.gameObject : null, StatisticTag.ACHIEVE, ProcessMethod.Reject))
				return;

			if (level < levels.Count - 1) {
				level ++;
			} else
				RewardDone = true;

			OnGotReward.Execute(this);

            AchievementManager.Instance.Notification();
        }


    }
}
