/*
 * Tutorial condition that binds to the first EntityBoard among the owner's targets and completes
 * when that board reaches the state picked by State. Each mode checks the board at once where it
 * can, then subscribes to a board or player-items event to check again. End removes every handler,
 * whichever mode added it.
 */
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tutorial;

#pragma warning disable 618

public class TutorialConditionBoardCollected : TutorialCondition
{
	public enum Mode
	{
		OrderReady = 0,
		OrderNotReady = 3,
		GotReward = 1,
		RewardCollected = 2,
		QuestDone = 4,
		OnDelivery = 5
	}

	public Mode State = Mode.RewardCollected;

	private EntityBoard board;
	public const string Name = "Behaviour/EntityBoard_CheckState";

	protected override void Begin()
	{
		foreach (var t in Owner.Targets)
		{
			board = t as EntityBoard;
			if (board != null)
				break;
		}

		// Without a board the step logs an error and completes at once instead of waiting.
		if (board == null)
		{
			UnityEngine.Debug.LogError("Board not found");
			Complete();
			return;
		}

		switch (State)
		{
			// Completes right away when nothing is pending, otherwise on a collection;
			// Complete(bool) ignores failed collections.
			case Mode.RewardCollected:
				if (!board.GotRewards)
					Complete();
				else
					board.OnCollectReward += Complete;
				break;
			case Mode.GotReward:
				CheckGotReward();
				if (!IsComplete)
					board.OnAvailable += CheckGotReward;
				break;
			case Mode.OrderReady:
				CheckReady();
				if (!IsComplete)
					Mimenia.SDK.Player.Current.Items.ItemsUpdatedEvent += CheckReady;
				break;
			case Mode.OrderNotReady:
				CheckNotReady();
				if (!IsComplete)
					Mimenia.SDK.Player.Current.Items.ItemsUpdatedEvent += CheckNotReady;
				break;
			// Has no immediate check, so only a completion after Begin counts.
			case Mode.QuestDone:
				board.OnQuestComplete += Complete;
				break;
			case Mode.OnDelivery:
				if (board.IsAvailable)
					Complete();
				else
					board.OnQuestComplete += Complete;
				break;
		}
	}

	private void Complete(EntityBoard _entityBoard, QuestInfo _questInfo)
	{
		Complete();
	}

	private void CheckNotReady(int _pId, int _pCount, StatisticTag _pStatisticTag)
	{
		CheckNotReady();
	}

	/// <summary>
	/// Completes only when no slot holds a ready quest, including when Tasks is empty.
	/// </summary>
	private void CheckNotReady()
	{
		foreach (var q in board.Tasks)
			if (q != null && q.ready)
				return;
		Complete();
	}

	private void CheckReady(int _pId, int _pCount, StatisticTag _pStatisticTag)
	{
		CheckReady();
	}

	private void CheckReady()
	{
		foreach (var q in board.Tasks)
			if (q != null && q.ready)
			{
				Complete();
				return;
			}
	}

	private void CheckGotReward()
	{
		if (board.GotRewards)
			Complete();
	}

	protected override void End()
	{
		Mimenia.SDK.Player.Current.Items.ItemsUpdatedEvent -= CheckNotReady;
		Mimenia.SDK.Player.Current.Items.ItemsUpdatedEvent -= CheckReady;
		if (board != null)
		{
			board.OnQuestComplete -= Complete;
			board.OnCollectReward -= Complete;
			board.OnAvailable -= CheckGotReward;
			board = null;
		}
	}

	private void Complete(bool _b)
	{
		if (_b)
			Complete();
	}
}
