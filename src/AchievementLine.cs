/*
 * Fills one pooled achievement row with a localized title and description, then either the reward
 * list with a progress bar or a claim button, and medal sprites for earned levels. The pooled
 * scroll panel hands the row an Info through Data and calls OnShow, which passes it to Init.
 * Claiming calls GetReward, redraws the row through Init, then runs the CheckDone callback the row
 * was given. The claim listener is added on enable and removed on disable, so a reused row holds
 * one listener.
 */
using System;
using UnityEngine;
using Mimenia.SDK.Quests;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using Mimenia.SDK.Items;

public class AchievementLine : GUIItem, IPooledScrollPanelItem
{
	[SerializeField]
	Text achievementTitle;

	[SerializeField]
	Text achievementDescription;
	public Button takeRewardButton;
	[SerializeField]
	MainSlider progressSlider;
	[SerializeField]
	GameObject progressPanel;
	[SerializeField]
	GUIList rewardList;
	[SerializeField]
	Text scoreCount;

	[SerializeField]
	Image tickDone;

	[SerializeField]
	Image[] medals = new Image[3];
	[SerializeField]
	Sprite[] medalsSprite = new Sprite[4];

	public Vector3 myPos;
	public Achievement myAchieve;
	Action checkDone;

	TweenScaleMulti tweener;

	public class Info
    {
		public Achievement Achievement;
		public Action CheckDone;

		public Info() { }

		public Info(Achievement _achievement, Action _checkDone)
        {
			Achievement = _achievement;
			CheckDone = _checkDone;
        }
    }

	public void Init(Achievement achieve, Action checkDone)
	{
		myPos = transform.position;
		this.checkDone = checkDone;
		myAchieve = achieve;
		var nameKey = achieve.name;

		achievementTitle.text = nameKey.Localize();
		// The description key may hold a format placeholder for maxProgress; if String.Format
		// throws, the raw localized text is shown instead.
		try
		{
			achievementDescription.text = String.Format(Language.Get(nameKey + "_DESCRIPTION"), achieve.maxProgress);
		}
		catch
		{
			achievementDescription.text = Language.Get(nameKey + "_DESCRIPTION");
		}

		float progress = achieve.progress;
		float maxProgress = achieve.maxProgress;

		// A fully rewarded achievement hides rewards, progress panel and button, and shows "Max"
		// with a full slider.
		if (achieve.RewardDone)
		{
			rewardList.gameObject.SetActive(false);
			progressPanel.SetActive(false);
			scoreCount.text = "Max";
			progressSlider.value = 1f;
			takeRewardButton.gameObject.SetActive(false);
		}
		else
		{
			var rewards = myAchieve.levels[achieve.level].reward;
			// Rewards of the current level are listed only when the array exists and its first
			// entry is set; entry i fills pooled element i with a "+count" label.
			if (rewards != null && rewards[0] != null)
			{
				rewardList.gameObject.SetActive(true);
				for (int i = 0; i < myAchieve.levels[achieve.level].reward.Length; i++)
				{
					var reward = myAchieve.levels[achieve.level].reward[i];
					var itemPrefab = rewardList.getElement(i) as ItemPrefab;
					itemPrefab.Init(reward, "+" + reward.Count, true);
				}
			}
			else
			{
				rewardList.gameObject.SetActive(false);
			}

			// Once progress reaches maxProgress, the claim button replaces the progress panel;
			// otherwise the panel shows, for example, 3/10 with the slider at 0.3.
			if (progress >= maxProgress)
			{
				progressPanel.SetActive(false);
				takeRewardButton.gameObject.SetActive(true);
			}
			else
			{
				progressPanel.SetActive(true);
				scoreCount.text = progress + "/" + maxProgress;
				progressSlider.value = Mathf.Clamp01(progress / maxProgress);
				takeRewardButton.gameObject.SetActive(false);
			}
		}
		// Every medal is first reset to the fourth sprite, then one medal per earned level gets
		// sprite i: at level 2 and not fully rewarded, medals 0 and 1 get sprites 0 and 1 and
		// medal 2 stays reset.
		foreach (var m in medals)
		{
			m.sprite = medalsSprite[3];
		}
		for (int i = 0; i < (achieve.RewardDone ? achieve.levels.Count : achieve.level); i++)
		{
			medals[i].sprite = medalsSprite[i];
		}
	}

	void TakeRewards()
	{
        myAchieve.GetReward();
		// Init runs again after GetReward so the row shows the new level before the callback runs,
		// which UIAchievementInterface sets to ShowAll.
		Init(myAchieve, checkDone);
		checkDone();
	}

	void Awake()
	{
		// The tween is added once per row; OnEnable replays it from 0.1 through 1.1 to 1 each time
		// the row appears.
		tweener = gameObject.AddComponent<TweenScaleMulti>();
		tweener.Stages = new Vector3[] { Vector3.one * 0.1f, Vector3.one * 1.1f, Vector3.one };
		tweener.duration = 0.2f;
	}

	private void OnEnable()
	{
		tweener.ResetToBeginning();
		tweener.PlayForward();
		takeRewardButton.onClick.AddListener(TakeRewards);
	}

	private void OnDisable()
	{
		takeRewardButton.onClick.RemoveAllListeners();
	}
	/// <summary>
	/// Setting Data to anything other than an Info throws on the cast.
	/// </summary>
	public object Data { get { return this.data; } set { this.data = (Info)value; } }
	private Info data;

	public void OnShow()
    {
		// A row that has no Info yet is left as it is.
		if (data == null)
		{
			return;
		}
        Init(data.Achievement, data.CheckDone);
	}

	public void OnHide()
	{
	}

	GameObject IPooledScrollPanelItem.gameObject => this.gameObject;
	Transform IPooledScrollPanelItem.transform => this.transform;
}
