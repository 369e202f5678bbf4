/*
 * Tutorial condition that is met once the target is repaired with no job or drop pending. It
 * checks at Begin and again on each OnRepaired, and completes at once when there is no target.
 */
using UnityEngine;
using Mimenia.SDK.Tutorial;

public class TutorialConditionEntityRepaired : TutorialCondition
{
    public const string Name = "Behaviour/EntityRepairable/OnRepaired";

    protected override void Begin()
    {
        target = GetTarget<EntityRepairable>();
        if(target != null)
        {
            if(CheckComplete())
                Complete();
            else
                target.OnRepaired += OnRepaired;
        }
        else
            Complete();
    }

    protected override void End()
    {
        if(target != null)
            target.OnRepaired -= OnRepaired;
    }

    void OnRepaired()
    {
        if(CheckComplete())
            Complete();
    }

    bool CheckComplete()
    {
        // OnRepaired can fire while a drop is still unclaimed, so IsRepairing is checked as well.
        return target.IsRepaired && !target.IsRepairing;
    }

    EntityRepairable target;
}
