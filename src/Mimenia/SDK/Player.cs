using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Mimenia.SDK
{
	public delegate void PlayerLevelHandler();

	public delegate void CanSaveHandler(ref bool _canSave);

	/// <summary>
	/// A player's farm: the object holding the saved parts (PlayerStored components). The first
	/// player is the home player, kept in PlayerPrefs; other players are friends' farms.
	/// </summary>
	public class Player : MonoBehaviour
	{
		public const string SaveKey = "data_0";

		public const string NameShort = "plr";

		private static Player current;
		private static Player active;

		/// <summary>
		/// (player, is remote): before a load replaces the player's data.
		/// </summary>
		public static event Action<Player, bool> OnBeforeLoad;

		/// <summary>
		/// (player, is the first load of the session): once every part has loaded.
		/// </summary>
		public static event Action<Player, bool> OnLoaded;

		/// <summary>
		/// (player, is the first load of the session): after OnLoaded's handlers have run.
		/// </summary>
		public static event Action<Player, bool> OnAfterLoaded;

		public static event Action<Player> OnLevelUp;

		public static event Action<Player> OnActiveChanged;

		/// <summary>
		/// The home player's list of buildings new in the shop changed.
		/// </summary>
		public static event Action NewBuildingListUpdate;

		/// <summary>
		/// Any handler may veto a save by clearing the flag.
		/// </summary>
		public static event CanSaveHandler CanSave;

		private int currentLevel = 1;
		private DateTime loadTime;
		private DateTime previousSave;
		private PlayerItems items;
		private EntitiesController entities;
		private Population population;
		private Quests.TaskManagerBasic tasks;
		private Quests.QuestManager quests;
		private Quests.AchievementManager achievements;

		/// <summary>
		/// Ids of the entities that the last level-ups opened in the shop and the player has not
		/// looked at yet.
		/// </summary>
		private readonly List<int> newBuildings = new List<int>();

		/// <summary>
		/// The home player, the one saved on this device.
		/// </summary>
		public static Player Current
		{
			get { return current; }
		}

		/// <summary>
		/// The player whose farm is shown, or being loaded.
		/// </summary>
		public static Player Active
		{
			get { return active; }
			private set
			{
				if (active == value)
					return;
				active = value;
				if (OnActiveChanged != null)
					OnActiveChanged(value);
			}
		}

		public static bool HaveSaves
		{
			get { return PlayerPrefs.HasKey(SaveKey); }
		}

		public bool Loaded { get; private set; }

		public string UserId { get; private set; }

		/// <summary>
		/// No save was found at the last load, so the profile was started anew.
		/// </summary>
		public bool IsNewProfile { get; private set; }

		/// <summary>
		/// The version of the game that wrote the profile, as a converted old profile tells it.
		/// </summary>
		public GameVersion VersionSaving { get; set; }

		public DateTime LastSave { get; private set; }

		/// <summary>
		/// Kept once found, so that the entities going with the player's object still reach it.
		/// </summary>
		public PlayerItems Items
		{
			get
			{
				if (ReferenceEquals(items, null))
					items = GetComponent<PlayerItems>();
				return items;
			}
		}

		public EntitiesController Entities
		{
			get
			{
				if (entities == null)
					entities = GetComponent<EntitiesController>();
				return entities;
			}
		}

		public Population Population
		{
			get
			{
				if (population == null)
					population = GetComponent<Population>();
				return population;
			}
		}

		/// <summary>
		/// The player's orders.
		/// </summary>
		public Quests.TaskManagerBasic Tasks
		{
			get
			{
				if (tasks == null)
					tasks = GetComponent<Quests.TaskManagerBasic>();
				return tasks;
			}
		}

		/// <summary>
		/// The player's story quests.
		/// </summary>
		public Quests.QuestManager Quests
		{
			get
			{
				if (quests == null)
					quests = GetComponent<Quests.QuestManager>();
				return quests;
			}
		}

		/// <summary>
		/// The player's achievements.
		/// </summary>
		public Quests.AchievementManager Achievements
		{
			get
			{
				if (achievements == null)
					achievements = GetComponent<Quests.AchievementManager>();
				return achievements;
			}
		}

		/// <summary>
		/// Each step up raises OnLevelUp, and for the home player PlayerExperience.LevelUpEvent, once
		/// the player is loaded: a level set while it loads (an old profile's) is no level-up.
		/// </summary>
		public int level
		{
			get { return currentLevel; }
			set
			{
				while (Loaded && currentLevel < value)
				{
					currentLevel++;
					AddNews(currentLevel);
					if (OnLevelUp != null)
						OnLevelUp(this);
					if (IsCurrent() && PlayerExperience.LevelUpEvent != null)
						PlayerExperience.LevelUpEvent();
				}
				currentLevel = value;
			}
		}

		/// <summary>
		/// The calendar day changed between the loaded save and the load.
		/// </summary>
		public bool IsDateChanged
		{
			get { return previousSave.Date != loadTime.Date; }
		}

		/// <summary>
		/// The calendar day changed since the last save.
		/// </summary>
		public bool IsDateChangedNow
		{
			get { return LastSave.Date != Now.Date; }
		}

		public bool IsCurrent()
		{
			return this == current;
		}

		public bool IsNewBuilding(int _id)
		{
			return newBuildings.Contains(_id);
		}

		/// <summary>
		/// How many of the entity ids are new in the shop.
		/// </summary>
		public int NewsInList(List<int> _ids)
		{
			return _ids.FindAll(IsNewBuilding).Count;
		}

		public void RemoveFromNews(List<int> _ids)
		{
			if (newBuildings.RemoveAll(_ids.Contains) == 0)
				return;
			if (NewBuildingListUpdate != null)
				NewBuildingListUpdate();
			Save();
		}

		/// <summary>
		/// The entities that _level opens are new in the shop.
		/// </summary>
		private void AddNews(int _level)
		{
			foreach (EntityData entity in EntityDatabase.GetNews(_level).NewEntities)
				if (!newBuildings.Contains(entity.id))
					newBuildings.Add(entity.id);
			if (IsCurrent() && NewBuildingListUpdate != null)
				NewBuildingListUpdate();
		}

		/// <summary>
		/// Whether the clock passed _hour o'clock between the last save and now.
		/// </summary>
		public bool IsTimeReachedNow(int _hour)
		{
			return IsHourPassed(LastSave, Now, _hour);
		}

		/// <summary>
		/// Whether the clock passed _hour o'clock while the game was off, between the loaded save
		/// and the load.
		/// </summary>
		public bool IsTimeReachedOffline(int _hour)
		{
			return IsHourPassed(previousSave, loadTime, _hour);
		}

		/// <summary>
		/// The game clock's time as a local date.
		/// </summary>
		private static DateTime Now
		{
			get { return ToDate(Clocks.time); }
		}

		private static DateTime ToDate(long _time)
		{
			return DateTimeOffset.FromUnixTimeSeconds(_time).LocalDateTime;
		}

		private static bool IsHourPassed(DateTime _from, DateTime _to, int _hour)
		{
			DateTime next = _from.Date.AddHours(_hour);
			if (next <= _from)
				next = next.AddDays(1);
			return next <= _to;
		}

		/// <summary>
		/// A new player for a friend's farm, with the home player's parts; Load fills it.
		/// </summary>
		public static Player Create()
		{
			return Instantiate(current.gameObject).GetComponent<Player>();
		}

		/// <summary>
		/// Turns the player's parts on or off, as its farm is shown or hidden.
		/// </summary>
		public void SetEnabled(bool _enabled)
		{
			foreach (PlayerStored part in GetComponents<PlayerStored>())
				part.enabled = _enabled;
		}

		private void Awake()
		{
			if (current == null)
			{
				current = this;
				Active = this;
			}
		}

		private void Start()
		{
			if (IsCurrent())
				Load(null, true);
		}

		private void OnApplicationPause(bool _paused)
		{
			if (_paused && IsCurrent())
				Save(true, false);
		}

		private void OnApplicationQuit()
		{
			if (IsCurrent())
				Save(true, false);
		}

		private void OnDestroy()
		{
			if (current == this)
				current = null;
			if (active == this)
				active = null;
		}

		/// <summary>
		/// Loads the home save (a null id) or a remote profile; a missing home save starts a new
		/// profile. Loaded tells whether it succeeded.
		/// </summary>
		public Coroutine Load(string _id = null, bool _isFirstLoad = false)
		{
			return StartCoroutine(LoadRoutine(_id, _isFirstLoad));
		}

		private IEnumerator LoadRoutine(string _id, bool _isFirstLoad)
		{
			bool remote = _id != null;
			Loaded = false;
			if (OnBeforeLoad != null)
				OnBeforeLoad(this, remote);
			Active = this;

			// A remote profile comes from the game's server; one it does not keep fails to load.
			JsonObject data;
			if (remote)
			{
				JsonObject answer = null;
				yield return StartCoroutine(SocialManager.AskSave(_id, _answer => answer = _answer));
				UserId = _id;
				data = JsonObject.FromJson(JSONHelper.Get(answer, "data", "null"));
				if (data == null)
				{
					Debug.LogWarning("No profile for " + _id);
					yield break;
				}
			}
			else
				data = JsonObject.FromJson(PlayerPrefs.GetString(SaveKey, "null"));
			Deserialize(data);
			// A new profile takes the one the game's earlier version left, if any (its keys go), and
			// shows the entities it brought.
			if (IsNewProfile && !remote && IsCurrent() && ProfileConverter.OldProfile && ProfileConverter.Load())
				Entities.Show();
			Loaded = true;
			if (OnLoaded != null)
				OnLoaded(this, _isFirstLoad);
			if (OnAfterLoaded != null)
				OnAfterLoaded(this, _isFirstLoad);

			if (IsNewProfile && IsCurrent())
				Save(true, false);
		}

		private void Deserialize(JsonObject _data)
		{
			JsonObject own = JSONHelper.Get(_data, NameShort, (JsonObject) null);
			IsNewProfile = own == null;
			loadTime = Now;
			currentLevel = JSONHelper.Get(own, "lv", 1);
			UserId = JSONHelper.Get(own, "id", UserId ?? Guid.NewGuid().ToString("N"));
			LastSave = previousSave = IsNewProfile ? loadTime : ToDate(JSONHelper.Get(own, "t", 0L));
			newBuildings.Clear();
			foreach (object id in JSONHelper.Get(own, "nb", new JsonArray()))
				newBuildings.Add(id.Cast(0));

			PlayerStored[] parts = GetComponents<PlayerStored>();
			foreach (PlayerStored part in parts)
				part.BeforeDeserialize();
			foreach (PlayerStored part in parts)
				part.Deserialize(JSONHelper.Get(_data, part.GetNameShort(), (JsonObject) null));

			// A new profile starts with the reward of level 1.
			if (IsNewProfile && PlayerExperience.instance != null && PlayerExperience.instance.levels.Length > 0)
				Items.AddItems(PlayerExperience.instance.levels[0].reward, null, Plugins.StatisticTag.PROFILE, ProcessMethod.DirectCount, DisplayType.Hidden);
		}

		/// <summary>
		/// Writes the home player's save: every part under its short name, as it is now or, for a
		/// part that cannot save now, as it was last saved. Only a
		/// loaded home player saves, and only when no CanSave handler objects. _immediately writes
		/// PlayerPrefs to disk at once.
		/// </summary>
		public void Save(bool _immediately = false, bool _upload = true)
		{
			if (!IsCurrent() || !Loaded)
				return;

			bool canSave = true;
			if (CanSave != null)
				CanSave(ref canSave);
			if (!canSave)
				return;

			var data = new JsonObject();
			JsonObject last = null;
			foreach (PlayerStored part in GetComponents<PlayerStored>())
			{
				string key = part.GetNameShort();
				if (part.CanSave())
				{
					JsonObject partData = part.Serialize();
					if (partData != null)
						data[key] = partData;
					continue;
				}

				if (last == null)
					last = JsonObject.FromJson(PlayerPrefs.GetString(SaveKey, "null")) ?? new JsonObject();
				if (last.ContainsKey(key))
					data[key] = last[key];
			}

			// The time is taken after the parts, which compare it with now while they save.
			LastSave = Now;
			var own = new JsonObject();
			own["lv"] = currentLevel;
			own["id"] = UserId;
			own["t"] = Clocks.time;
			own["nb"] = new JsonArray(newBuildings.ConvertAll(_id => (object) _id));
			data[NameShort] = own;

			PlayerPrefs.SetString(SaveKey, data.ToJson());
			if (_immediately)
				PlayerPrefs.Save();
			if (_upload && SocialManager.facebookLoggedIn)
				SocialManager.UploadProfile(UserId, currentLevel, Clocks.time, data.ToJson());
		}

		/// <summary>
		/// A save kept on the game's server: its level and when it was made.
		/// </summary>
		public class CloudInfo
		{
			public int Level;
			public DateTime SaveTime;
		}

		/// <summary>
		/// After a sign-in the home player takes the social id, under which the server keeps its
		/// save; _onChecked hears that save's level and time, or null when the server keeps none.
		/// </summary>
		public void CheckUploadedProfile(Action<CloudInfo> _onChecked)
		{
			if (!SocialManager.facebookLoggedIn)
			{
				_onChecked(null);
				return;
			}
			UserId = SocialManager.id;
			StartCoroutine(SocialManager.AskSave(UserId, _answer =>
				_onChecked(JSONHelper.Get(_answer, "data", string.Empty) == string.Empty ? null : new CloudInfo
				{
					Level = JSONHelper.Get(_answer, "lv", 1),
					SaveTime = ToDate(JSONHelper.Get(_answer, "t", 0L))
				})));
		}
	}
}
