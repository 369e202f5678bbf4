/*
 * Achievements window. On open it builds an Info per achievement, sorts them with
 * Achievement.compare, hands them to a pooled scroll panel and shows earned levels over all
 * levels. The panel's show and hide events keep allAchievments equal to the rows on screen, which
 * GetLine searches. Each Info carries ShowAll as its callback, so claiming a reward in any row
 * rebuilds the whole list. Opening is refused below the achievements' appearLevel.
 */
using System;
using Mimenia.SDK.GUI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Quests;

public class UIAchievementInterface : WindowBase
{
	[SerializeField]
	Button closeButton;
	[SerializeField]
	Text doneCount;
	public PooledScrollPanel achievementsPool;

	private static UIAchievementInterface instance;

	List<Achievement> achievmentsList
	{
		get
		{
			return AchievementManager.Instance.Achivements;
		}
	}

	private List<AchievementLine.Info> sortedList = null;
	private List<AchievementLine> allAchievments = new List<AchievementLine>();

	/// <summary>
	/// Searches visible rows first. With _autoScroll it scrolls the panel to the achievement's Info
	/// and searches again, returning null if the row is still not visible. This needs sortedList,
	/// which the first ShowAll builds.
	/// </summary>
	public AchievementLine GetLine(Achievement _achievement, bool _autoScroll = false)
	{
		foreach (var aLine in allAchievments)
		{
			if (aLine.myAchieve == _achievement)
			{
				return aLine;
			}
		}

		if (!_autoScroll)
		{
			return null;
		}

		achievementsPool.ScrollTo(sortedList.Find(t => t.Achievement == _achievement));
		foreach (var aLine in allAchievments)
		{
			if (aLine.myAchieve == _achievement)
			{
				return aLine;
			}
		}

		return null;
	}
	
	private void ShowAll()
	{
		// StopAllCoroutines cancels a load still running, so a reward claim during loading starts
		// it again from current data.
		isLoading = true;
		allAchievments.Clear();
		StopAllCoroutines();
		StartCoroutine(LoadItemCoroutine());
	}

	private IEnumerator LoadItemCoroutine()
    {
		doneCount.text = string.Empty;

		var done = 0;
		var total = 0;
		sortedList = new List<AchievementLine.Info>(achievmentsList.Count);
		foreach (var a in achievmentsList)
        {
			sortedList.Add(new AchievementLine.Info(a, ShowAll));
			// Counts earned levels: all levels when fully rewarded, else the current level. For
			// example, a 3-level achievement at level 1 and a fully rewarded one give 4/6.
			done += a.RewardDone ? a.levels.Count : a.level;
			total += a.levels.Count;
		}

		sortedList.Sort((_l, _r) => Achievement.compare(_l.Achievement, _r.Achievement));

		achievementsPool.Set(sortedList);

		doneCount.text = done + "/" + total;

		// isLoading is cleared one frame after the panel is filled.
		yield return null;

		StopAllCoroutines();
		LoadAll();
	}

	void OnItemHide(IPooledScrollPanelItem _pooledScrollPanelItem)
    {
		allAchievments.Remove(_pooledScrollPanelItem as AchievementLine);
	}

	void OnItemShow(IPooledScrollPanelItem _pooledScrollPanelItem)
	{
		allAchievments.Add(_pooledScrollPanelItem as AchievementLine);
	}

	void LoadAll()
	{
		isLoading = false;
	}

	/// <summary>
	/// Collects indices of achievements that are done, with the reward not yet taken and below the
	/// last level. It writes the summed levels over three per achievement to doneCount.
	/// </summary>
	private List<int> FirstDone()
	{
		int countUnopen = 0;
		List<int> doneFirst = new List<int>();
		foreach (var achieve in achievmentsList)
		{
			countUnopen += achieve.level;
			if (achieve.done && !achieve.RewardDone && achieve.level < achieve.levels.Count)
			{
				doneFirst.Add(achievmentsList.IndexOf(achieve));
			}
		}
		doneCount.text = countUnopen + "/" + achievmentsList.Count * 3;
		return doneFirst;
	}

	private IEnumerator UpdateScroll(RectTransform rect)
	{
		// The value from AnimationDurationByCount serves as a step per tick, not a time: a
		// distance of 500 moves 83 units every 0.05 seconds until currentX reaches newval.
		float duration = AnimationDurationByCount(Mathf.Abs(currentX - newval));
		Debug.Log(duration);
		while (currentX < newval)
		{
			currentX += duration;
			rect.localPosition = new Vector3(0, currentX, 0);
			if (currentX >= newval)
				StopAllCoroutines();
			yield return new WaitForSeconds(0.05f);
		}
	}

	float currentX;
	float newval;

	float AnimationDurationByCount(float countToUpdate)
	{
		if (countToUpdate < 200)
		{
			return 42;
		}
		else if (countToUpdate < 800)
		{
			return 83;
		}
		else
		{
			return 124;
		}
	}

	void CloseWindow()
	{
		Close();
	}

	/// <summary>
	/// Pool events are subscribed once here, before any opening, so allAchievments tracks rows from
	/// the first Set.
	/// </summary>
	protected override void Awake()
    {
        instance = this;
        closeButton.onClick.AddListener(CloseWindow);
		achievementsPool.OnItemShow += OnItemShow;
		achievementsPool.OnItemHide += OnItemHide;
		base.Awake();
	}

	public override void OnOpen()
	{
		instance.gameObject.SetActive(true);
		instance.ShowAll();
	}

	public override void OnClose()
	{
		allAchievments.Clear();
	}

	/// <summary>
	/// Попытка открыть окно согласно заданным правилам
	/// </summary>
	/// <returns>Если успешно открыто</returns>
	protected override bool TryOpen()
	{
		// Below appearLevel the soaring text shows that level and the window stays closed.
		if (Player.Current.level < Player.Current.Achievements.appearLevel)
		{
			SoaringText.instance.Init(Player.Current.Achievements.appearLevel, 1f);
			return false;
		}
		else
		{
			return true;
		}
	}
}
