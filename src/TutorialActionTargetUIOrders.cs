/*
 * Tutorial step that, with SendButton set, targets the orders detail panel's send button and
 * updates camera restrictions. It completes at once either way.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;

public class TutorialActionTargetUIOrders : TutorialAction
{
	public const string Name = "CB/TargetUIOrders";

	public bool SendButton;

	protected override void Begin()
	{
		var window = GUIManager.Instance.GetWindow<UIOrdersInterface>();

		if (window == null)
		{
			Complete();
			return;
		}

		if (SendButton)
			Owner.UITargets.Add(window.detailPanel.sendButton.gameObject);

		GameCamera.UpdateRestrictions();

		Complete();
	}
}
