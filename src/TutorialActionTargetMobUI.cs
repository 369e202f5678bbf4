/*
 * Tutorial step that adds the mobs window's needs or mob-parent elements to the owner's UI
 * targets, as its flags say. It then updates camera restrictions and completes at once, or just
 * completes without the window.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;

public class TutorialActionTargetMobUI : TutorialAction
{
	public const string Name = "CB/TargetUIMobs";

	public bool ShowButton;

	public bool Needs = true;

	public bool Mobs = true;

	protected override void Begin()
	{
		var window = GUIManager.Instance.GetWindow<UIMobsInterface>();

		if (window == null)
		{
			Complete();
			return;
		}

		if (Needs)
			Owner.UITargets.Add(window.needs);

		if (Mobs)
			Owner.UITargets.Add(window.mobParent);

		GameCamera.UpdateRestrictions();

		Complete();
	}
}
