/*
 * Sets MoveAroundWithNavigator on the TownUnit of each entity target's view object and of each UI
 * target, then completes at once.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Заставить юнитов использовать навигацию/не использовать навигацию
/// </summary>
public class TutorialActionUnitNavigation : TutorialAction
{
    public const string Name = "Misc/UnitNavigationMode";

    public bool UseNavigator = true;

    protected override void Begin()
    {
        foreach (EntityBase target in Owner.Targets)
        {
            // Entities that have no view object are skipped.
            if (target.ViewObject == null)
            {
                continue;
            }
            // GetComponent looks only on the object itself, not its children.
            TownUnit townUnit = target.ViewObject.GetComponent<TownUnit>();
            if (townUnit != null)
            {
                townUnit.MoveAroundWithNavigator = UseNavigator;
            }
        }
        foreach (GameObject uiTarget in Owner.UITargets)
        {
            TownUnit townUnit = uiTarget.GetComponent<TownUnit>();
            if (townUnit != null)
            {
                townUnit.MoveAroundWithNavigator = UseNavigator;
            }
        }
        Complete();
    }
}
