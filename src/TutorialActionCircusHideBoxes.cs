/*
 * Tutorial step that sets the IsVisible flag of every active circus box from IsVisible, then
 * finishes. With no circus among the targets, it logs an error and finishes anyway.
 */
using UnityEngine;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

public class TutorialActionCircusHideBoxes : TutorialAction
{
    public const string Name = "Behaviour/EntityCircus/HideBoxes";
    public bool IsVisible;

    protected override void Begin()
    {
        EntityCircus circus = (EntityCircus) Owner.Targets.Find(_t=>_t is EntityCircus);
        if (circus == null)
        {
            UnityEngine.Debug.LogError("Circus not found");
            Complete();
            return;
        }

        EntityCircusView view = circus.GetViewComponent<EntityCircusView>();
        view.SetBoxVisible(IsVisible);
        Complete();
    }
}
