/*
 * Keeps every achievement's progress and links each one in SetupAchievement to the game event that
 * matches its actionType. Progress, level and reward state are stored with the player through
 * Serialize and Deserialize. Each handler filters its event, calls SubmitProgress and, when that
 * reports a reached goal, calls Notification. Notification looks for achievements whose goal is
 * reached but whose reward is still open, and shows an icon bubble, a shine and an animation on
 * the player's achievement building, or hides them when none remain. Start runs setup only for the
 * first instance, which becomes Instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;

namespace Mimenia.SDK.Quests
{
	public class AchievementManager : PlayerStored
	{
		/// <summary>
		/// Set in Start by the first manager; Achievement.GetReward reaches the manager through it.
		/// </summary>
		public static AchievementManager Instance;
		
		[SerializeField]
		private IconBubble iconPrefab;
		
		[SerializeField][Id(typeof(EntityDatabase))]
		private int achievementBuildingId;
		Entities.EntityBase _achievementBuildingEntity;
		EntityView _achievementBuildingView;
		
		/// <summary>
		/// Indexed by achievement level: the highest ready level picks the sprite shown in the
		/// bubble.
		/// </summary>
		[SerializeField]
		Sprite[] achievementsIcons = new Sprite[0];
		
		[SerializeField]
		AnimationClip notificationClip;
		
		public const string NameShort = "ac";
		public const string NameFull = "Achievements";
        /// <summary>
        /// Player level from which handlers call Notification when a goal is reached; Notification
        /// itself also returns early below it.
        /// </summary>
        public int appearLevel = 7;

        private Transform _shine;

        public EntityData AchievementBuildingType {
			get {
				return EntityDatabase.instance[achievementBuildingId];
			}
		}
		
		public EntityView AchievementBuilding {
			get {
				// Resolves the building from the player's entities once and caches its view; while
				// the player has no such building it returns null and retries the lookup on the
				// next call.
				if (_achievementBuildingView != null) {
					return _achievementBuildingView;
				}
				
				if (_achievementBuildingEntity == null) {
					
					_achievementBuildingEntity = Player.Entities.GetEntity(EntityDatabase.instance[achievementBuildingId]);
					
					if (_achievementBuildingEntity == null)
						return null;
				}
				_achievementBuildingView = _achievementBuildingEntity.ViewObjectCreate();

				return _achievementBuildingView;
			}
		}

		[SerializeField]
		private List<Achievement> achivements;
		
		public List<Achievement> Achivements {
			get {
				// Never returns null, so callers can loop over it without checks.
				if (achivements == null) {
					achivements = new List<Achievement>();
				}
				return achivements;
			}
			set {
				achivements = value;
			}
		}

		public event Action<Achievement> OnGotReward;


        protected void Awake()
        {
            // Forwards each achievement's reward event to the manager's own OnGotReward, so
            // listeners subscribe in one place.
            for (int i = Achivements.Count - 1; i >= 0; i--)
            {
                Achivements[i].OnGotReward += (_a) =>
                {
                    OnGotReward.Execute(_a);
                };
            }
        }

        IEnumerator Start()
		{
			// Later managers skip setup and leave Instance unchanged.
			if (Instance == null)
				{
				Instance = this;
				SetupAchievements();

				// Waits one frame before the first Notification.
				yield return null;
				Notification ();
				Player.OnLevelUp += Notification;
			}
		}

		[HideInInspector]
		public bool achievementsLoaded;

		public void SetupAchievements()
		{
			for (int i = 0; i < Achivements.Count; i++) {
				if (Achivements[i] != null) {
					SetupAchievement(Achivements[i]);
				}
			}
			// Deserialize checks this flag so it refreshes notifications only after the handlers
			// are set up.
			achievementsLoaded = true;
		}
		
		void SetupAchievement(Achievement achievementData)
		{
			switch (achievementData.actionType) {
			case AchievementType.Collect:
				
				PlayerItemsHandler ih = null;
				
				ih = (int id, int count, StatisticTag pStatisticTag) =>
					{
						// Only gains count, and the gained amount is added, so collecting 5 of a
						// listed item adds 5.
						if (count <= 0)
							return;

						if (!achievementData.itemIds.Contains(id))
							return;

						bool b = achievementData.SubmitProgress(count);

						if (b && Player.Current.level >= appearLevel) {
                            Notification();
                        }
					};
				
				
				Player.Current.Items.ItemsUpdatedEvent -= ih;
				Player.Current.Items.ItemsUpdatedEvent += ih;
				break;
			case AchievementType.Fulfill:
				
				Action<TaskManagerBasic, QuestInfo> qh = null;
				qh = (taskManager, questInfo) =>
					{
						TaskData td = TaskDatabase.instance[questInfo.OwnerID];
						
						// Each completed quest whose task category equals taskDataNeeded adds one.
						if (td == null || achievementData.taskDataNeeded != td.Category)
							return;
						
						bool b = achievementData.SubmitProgress();

                        if (b && Player.Current.level >= appearLevel) {
                            Notification();
						}
					};
				
				TaskManagerBasic.OnGlobalQuestComplete -= qh;
				TaskManagerBasic.OnGlobalQuestComplete += qh;
				
				
				break;
			case AchievementType.Destroy:
				
				Func<EntityCollectable, bool, bool> ec = null;
				ec = (EntityCollectable c, bool b) =>
					{
						// An empty entitiesIds accepts any entity; the entity's category must
						// still be in Category.
						if (achievementData.entitiesIds.Count > 0 && !achievementData.entitiesIds.Contains(c.EntityData.id))
							return true;
						
						if (!achievementData.Category.Contains(c.EntityData.Category))
							return true;
					
						bool h = achievementData.SubmitProgress();

                        if (h && Player.Current.level >= appearLevel) {
                            Notification();
                        }
                        return true;
					};
				
				EntityCollectable.OnCollect -= ec;
				EntityCollectable.OnCollect += ec;
				
				
				break;
			case AchievementType.Build:
				
				Action<EntityBase, bool> eb = null;
				
				eb = (c, b) =>
				{
					if (achievementData.entitiesIds.Count > 0 && !achievementData.entitiesIds.Contains(c.EntityData.id))
						return;

					if (!achievementData.Category.Contains(c.EntityData.Category))
						return;

					bool h = achievementData.SubmitProgress();

					if (h && Player.Current.level >= appearLevel) {
                        Notification();
                    }
				};
				
				EntityBuilder.OnGlobalBuilt -= eb;
				EntityBuilder.OnGlobalBuilt += eb;
				
				break;

			case AchievementType.CollectFrom:

				Func<EntityProducer, bool> cf = null;
				cf = (entityProducer) =>
				{
					if (!achievementData.Category.Contains(entityProducer.EntityData.Category))
						return true;
					
					if (entityProducer.GetDrop().Length == 0)
						return true;
					
					// Only the first entry of itemIds is matched, and the matching drop's count is
					// added, so a drop of 3 adds 3.
					EntityDrop drop = entityProducer.GetDrop().ToList().Find((x)=>{ return achievementData.itemIds[0] == x.AsItem.id; });

					if (drop == null)
						return true;
					
					bool h = achievementData.SubmitProgress(drop.Count);

					if (h && Player.Current.level >= appearLevel) {
                        Notification();
                    }

					return true;
				};
				
				EntityProducer.OnTryCollect -= cf;
				EntityProducer.OnTryCollect += cf;
				
				break;

			case AchievementType.BuyEntity:

				Action<EntityBuilder, bool> be = null;
				be = (entity, b) =>
				{
					if (achievementData.entitiesIds.Count > 0 && !achievementData.entitiesIds.Contains(entity.EntityData.id))
						return;
					
					if (!achievementData.Category.Contains(entity.EntityData.Category))
						return;

					// Progress grows by the pack price in the first listed item, so buying a
					// building priced 50 of it adds 50.
					if (entity.Pack.itemType.id != achievementData.itemIds[0])
						return;

					bool h = achievementData.SubmitProgress(entity.Pack.price);

					if (h && Player.Current.level >= appearLevel) {
                        Notification();
                    }
				};
				
				EntityBuilder.OnGlobalConfirm -= be;
				EntityBuilder.OnGlobalConfirm += be;

				break;

			case AchievementType.BuyArea:

				Action<Area> ByeArea = null;
				ByeArea = (area) =>
				{
					// Every bought area adds one, with no filtering.
					bool f = achievementData.SubmitProgress();
					if (f && Player.Current.level >= appearLevel) {
                        Notification();
                    }
				};

				UIExtendBigAreaInterface.OnGlobalBuyed -= ByeArea;
				UIExtendBigAreaInterface.OnGlobalBuyed += ByeArea;

				break;

			case AchievementType.DayCount:

				Action<Player, bool> pc = (player, isFirst) =>
				{
					EntityDaily daily = player.Entities.GetEntity<EntityDaily>();
					
					// Raises progress to the daily bonus position: at progress 2 and position 5 it
					// submits 3, leaving progress at 5; a lower or equal position is ignored.
					if (daily == null || daily.BonusPosition <= achievementData.progress)
						return;
					
					bool b = achievementData.SubmitProgress(daily.BonusPosition - achievementData.progress);
					
					if (b) {
                        Notification();
                    }
				};
				
				Player.OnAfterLoaded -= pc;
				Player.OnAfterLoaded += pc;
				
				break;

			case AchievementType.Friend:

				// Progress is set to the friend count rather than added, and only when the count
				// grew; the handler is kept in a field.
				friendAchievementAction = (socialData) =>
				{
					if (socialData.Count <= achievementData.progress)
						return;
						
					achievementData.progress = socialData.Count;
					
					if (achievementData.maxProgress > 0 && achievementData.progress >= achievementData.maxProgress) {
                        Notification();
                    }
				};
				
				SocialManager.OnFriendsLoaded -= friendAchievementAction;
				SocialManager.OnFriendsLoaded += friendAchievementAction;
				
				break;
			}
			
		}
		
		Action<List<SocialManager.SocialData>> friendAchievementAction;


		public int GetDoneAchievementLevel() {
			
			// Returns the highest level among achievements whose goal is reached and whose reward
			// is still open, or -1 if there are none; with ready achievements at levels 0 and 2 it
			// returns 2.
			int lvl = -1;
			
			for (int i = 0; i < Achivements.Count; i++) {
				Achievement a = Achivements[i];
				
				if (a.RewardDone)
					continue;
				
				if (!a.done)
					continue;

				lvl = Mathf.Max(lvl, a.level);
			}

			return lvl;
		}
		
		//посмотреть, есть ли достижения которые можно забрать и показать об этом иконку
		public void Notification(Player dummy = null) {

			// Shows nothing unless the active player is the current one, has reached appearLevel
			// and owns the achievement building; the unused parameter lets this method subscribe
			// to Player.OnLevelUp.
			if (!Player.Active.IsCurrent())
				return;
			
            if (Player.Current.level < appearLevel || AchievementBuilding == null)
                return;

            int achidementLvl = GetDoneAchievementLevel();

			if (achidementLvl > -1) {
				
				Bubbles.Hide(AchievementBuilding.BubbleNode);
					
				// The bubble needs a sprite for that level; the shine and animation below run
				// either way.
				if (achievementsIcons.IsInRange(achidementLvl)) {
					
					// Uses iconPrefab when assigned, otherwise a custom bubble; tapping it opens
					// the achievement window.
					IconBubble ib = iconPrefab != null ?  (IconBubble)Bubbles.BPrefab(iconPrefab.gameObject) : (IconBubble)Bubbles.BCustom(null, null);
					
					ib.Set(achievementsIcons[achidementLvl], () =>
					       {
						GUIManager.Instance.OpenWindow<UIAchievementInterface>();
					});
					
					Bubbles.ShowCustom(AchievementBuilding.BubbleNode, 1, ib);
				}
				
				// The shine is created once under the bubble node and after that only switched on
				// and off.
				if (_shine == null) {
					_shine = (Transform)UnityEngine.Object.Instantiate(Bubbles.GetShine());
					_shine.SetParent(AchievementBuilding.BubbleNode);
					_shine.localScale = new Vector3(5.0f, 4.0f, 1.0f);
					_shine.localPosition = new Vector3(0, -0.3f, 0);
					_shine.rotation = new Quaternion(0,0,0,0);
				}
				
				_shine.gameObject.SetActive(true);
				
				
				GameObject o = AchievementBuilding.gameObject;
				
				Animation a = o.GetComponent<Animation>();
				
				// Adds an Animation component if the building lacks one, then registers and
				// cross-fades notificationClip.
				if (a == null)
					a = o.AddComponent<Animation>();
				
				a.AddClip(notificationClip, notificationClip.name);
				a.playAutomatically = false;
				AnimationState state = a[notificationClip.name];
				state.enabled = true;
				
				
				a.CrossFade(notificationClip.name);

				OnAchievementReady.Execute();


            } else if (AchievementBuilding != null) {
				
				// With no ready achievement, hide the bubble, switch off the shine and disable the
				// building's animation.
				Bubbles.Hide(AchievementBuilding.Transform);
				
				if (_shine != null)
					_shine.gameObject.SetActive(false);
				
				GameObject o = AchievementBuilding.gameObject;
				
				Animation a = o.GetComponent<Animation>();
				
				if (a != null)
					a.enabled = false;
			}
		}
		
		public override string GetNameShort() {
			return NameShort;
		}
		
		public override string GetNameFull() {
			return NameFull;
		}

		public event Action OnAchievementReady;

		protected void OnDestroy()
		{
			// Removes the level-up subscription made in Start.
			Player.OnLevelUp -= Notification;
		}

		public override JsonObject Serialize() {
			
			JsonObject data = new JsonObject();
			
			for (int i = 0; i < Achivements.Count; i++) {
				// Keys use the list index, so the first achievement saves 0_p, 0_l and 0_r;
				// reordering Achivements moves saved values to other achievements.
				data.Add(i + "_p", Achivements[i].progress);
				data.Add(i + "_l", Achivements[i].level);
				data.Add(i + "_r", Achivements[i].RewardDone);
			}
			
			return data;
		}
		
		public override void BeforeDeserialize()
		{
			base.BeforeDeserialize();
			
			// Clears the cached building so the next access looks it up for the newly loaded
			// player.
			_achievementBuildingEntity = null;
			_achievementBuildingView = null;
		}

		public override void Deserialize(JsonObject _data) {
            // Ignores data unless the active player is the current one; missing keys fall back to
            // 0, 0 and false.
            if (!Player.Active.IsCurrent())
                return;
            
			for (int i = 0; i < Achivements.Count; i++) {
				Achivements[i].progress = JSONHelper.Get<int>(_data, i + "_p", 0);
				Achivements[i].level = JSONHelper.Get<int>(_data, i + "_l", 0);
				Achivements[i].RewardDone = JSONHelper.Get<bool>(_data, i + "_r", false);
			}

			if (achievementsLoaded) {
				Notification();
			}
		}
	}
}
