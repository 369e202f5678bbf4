/*
 * Sets Unit.Speed on each entity target's view game object and on each UI target, then completes
 * immediately.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Установить скорость Unit юнита.
/// </summary>
public class TutorialActionUnitSpeed : TutorialAction
{
    public const string Name = "Misc/UnitSetSpeed";

    public float Speed = 1;

    protected override void Begin()
    {
        foreach (EntityBase target in Owner.Targets)
        {
            Apply(target.ViewGameObject);
        }
        foreach (GameObject uiTarget in Owner.UITargets)
        {
            Apply(uiTarget);
        }

        Complete();
    }

    private void Apply(GameObject _object)
    {
        // Null objects, such as entities without a view, and objects without a Unit are skipped.
        Unit unit = _object != null ? _object.GetComponent<Unit>() : null;
        if (unit == null)
        {
            return;
        }

        unit.Speed = Speed;
    }
}
