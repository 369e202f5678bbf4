/*
 * Tutorial step that, with DragItem set, targets element 0 of the open feed window's RecipeItems
 * and updates camera restrictions. It completes at once either way.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionTargetUIGarbageInterface : TutorialAction
{
	public const string Name = "CB/TargetUIFeedBase";

	public bool DragItem;

	protected override void Begin()
	{
		var window = UIFeedBase.CurrentFeedWindow;

		if (window == null)
		{
			Complete();
			return;
		}

		if (DragItem)
			Owner.UITargets.Add(window.RecipeItems.getElement(0, true).gameObject);

		GameCamera.UpdateRestrictions();

		Complete();
	}
}
