namespace Mimenia.SDK.Quests
{
	/// <summary>
	/// Who gives a quest: the kinds of order generators in TaskDatabase.
	/// </summary>
	public enum QuestType
	{
		Citizen,
		Bundle,
		Boat,
		TIMELY
	}

	/// <summary>
	/// How a reward shows: Secret rewards are kept off the order board, Hidden ones off every
	/// window.
	/// </summary>
	public enum QuestRewardVisibility
	{
		Normal,
		Secret,
		Hidden
	}

	public enum QuestState
	{
		Active,
		Complete,
		Rejected
	}

	/// <summary>
	/// What an achievement counts.
	/// </summary>
	public enum AchievementType
	{
		Collect,
		Fulfill,
		Destroy,
		Build,
		CollectFrom,
		BuyEntity,
		BuyArea,
		DayCount,
		Friend
	}
}
