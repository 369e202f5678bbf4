/*
 * Tutorial condition that completes once the first EntityBoard target holds rewards while
 * available, waiting for OnAvailable otherwise; with no such target it completes at once.
 */
using Mimenia.SDK.Tutorial;

#pragma warning disable 618
public class TutorialConditionOrderReady : TutorialCondition
{
	public const string Name = "Behaviour/EntityBoard_GotReward";
	private EntityBoard target;

	protected override void Begin()
	{
		target = (EntityBoard) Owner.Targets.Find(t => t is EntityBoard);
		if (target == null || target.Rewards.Count > 0 && target.IsAvailable)
		{
			Complete();
			return;
		}

		target.OnAvailable += OnAvailable;
	}

	private void OnAvailable()
	{
		if (target.Rewards.Count > 0)
			Complete();
	}

	protected override void End()
	{
		if (target != null)
			target.OnAvailable -= OnAvailable;
	}
}
