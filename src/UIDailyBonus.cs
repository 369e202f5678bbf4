/*
 * Shows the daily bonus window as a list of day cards that appear one at a time, each marked as
 * past, current or upcoming against the entity's bonus position. The window opens in one of two
 * ways. Open(EntityBase) checks the level and quest gates first, while a direct open leaves OnOpen
 * to look up the player's daily entity. Closing by either button collects the bonus whenever an
 * entity is set, because collection happens in OnClose rather than in a click handler.
 */
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

public class DayItemPrefab : GUIItem {
	[SerializeField] protected Text	countText;
	[SerializeField] private GameObject gemImage;
	[SerializeField] private GameObject coinImage;
	[SerializeField] private Image shine;
	[SerializeField] private Image tick;
	[SerializeField] private Image bg;
	[SerializeField] private Text dayText;
	[SerializeField] private GameObject activePanel;

	public int myDay;

	/// <summary>
	/// Day indices are zero-based and shown one-based. With currentDay 2, day 2 gets the tick and
	/// shine, days 3 and later get shine and an active background toggle, and days 0 and 1 get
	/// neither.
	/// </summary>
	private void Init(Item bonus, int day, int currentDay) {
		countText.text = bonus.Count.ToString();
		var isGem = bonus.id == ItemDatabase.instance.bankCurrencyId;
		if (gemImage != null) {
			gemImage.SetActive(isGem);
		}
		if (coinImage != null) {
			coinImage.SetActive(!isGem);
		}
		dayText.text = string.Format(Language.Get("stday"), day + 1);

		tick.enabled = day == currentDay;

		if (shine != null)
			shine.enabled = day >= currentDay;
		var bgToggle = bg.GetComponent<ImageToggle>();
		if (bgToggle != null)
			bgToggle.Active = day > currentDay;
	}

	public bool Active {
		get { return activePanel.activeSelf; }
		set {
			activePanel.SetActive(value);
		}
	}

	public Item myReward;

	/// <summary>
	/// Reward and day are stored on every call, but the card visuals are refreshed only while its
	/// active panel is shown.
	/// </summary>
	public void Show(int _dayItem, int _dayCurrent, Item _reward) {
		myReward = _reward;
		myDay = _dayItem;
		if (Active) {
			Init(_reward, _dayItem, _dayCurrent);
		}
	}
}

public class UIDailyBonus : WindowBase {
	[SerializeField] private GUIList daysList;
	[SerializeField] private Button takeButton;
	[SerializeField] private Button closeButton;

	private EntityDaily entityDaily;
	private DayItemPrefab[] allDays = new DayItemPrefab[0];

	public static UIDailyBonus Instance;

	public override bool Open(EntityBase _entity) {
		var entity = _entity as EntityDaily;
		if (entity == null) {
			return false;
		}
		// Below the required level, a floating level notice is shown and the window stays shut.
		if (_entity.Player.level < entity.LevelRequired) {
			SoaringText.instance.Init(entity.LevelRequired, 1);
			return false;
		}
		if (entity.QuestRequired >= 0 && ! _entity.Player.Quests.IsPlayingOrComplete(QuestDatabase.Instance[entity.QuestRequired])) {
			return false;
		}

		// Assigned before Open() so that OnOpen uses this entity instead of looking one up, and
		// cleared again if opening fails.
		entityDaily = entity;
		if (!Open()) {
			entityDaily = null;
			return false;
		}
		return true;
	}

	protected override void Awake() {
		Instance = this;
		base.Awake();
	}

	public override void OnOpen() {
		if (entityDaily == null) {
			entityDaily = Mimenia.SDK.Player.Current.Entities.GetEntity<EntityDaily>();
		}

		if (entityDaily == null) {
			Close();
			return;
		}

		takeButton.gameObject.SetActive(!entityDaily.IsCollected);
		takeButton.onClick.AddListener(Close);
		closeButton.onClick.AddListener(Close);
		LoadData();
	}
	public override void OnClose() {
		takeButton.onClick.RemoveAllListeners();
		closeButton.onClick.RemoveAllListeners();
		daysList.Clear();
		CollectAll();
		Mimenia.SDK.BannerRouter.BannerRouter.ResetTimer();
		entityDaily = null;
		UIMainInterface.ShowVote();
	}

	private void LoadData() {
		var allRewards = entityDaily.BonusList;
		var countAdd = allRewards.Length;
		allDays = new DayItemPrefab[countAdd];
		// Stops an earlier reveal that is still running, so two coroutines don't write into the
		// freshly sized array.
		StopAllCoroutines();
		StartCoroutine(LoadDays(allRewards));
	}

	private IEnumerator LoadDays(Item[] _rewards) {
		if (entityDaily == null) {
			Debug.LogError("EntityDaily is null");
			Close();
			yield break;
		}

		var currentDay = entityDaily.BonusPosition;

		yield return new WaitForSeconds(AnimationTime);

		for (var i = 0; i < _rewards.Length; i++) {
			var day = (DayItemPrefab)daysList.getElement(i);
			allDays[i] = day;
			day.Show(i, currentDay, _rewards[i]);
			yield return new WaitForSeconds(AnimationTime);
		}

		yield return null;
	}

	private void CollectAll() {
		if (entityDaily != null)
			entityDaily.DoCollect();
	}
}
