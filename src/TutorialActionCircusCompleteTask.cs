/*
 * Tutorial step that completes the circus order at Index without taking items or giving rewards,
 * then finishes. It also finishes, after logging an error, when no circus is targeted.
 */
using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

public class TutorialActionCircusCompleteTask : TutorialAction
{
    public const string Name = "Behaviour/EntityCircus/CompleteTask";
    public int Index;

    protected override void Begin()
    {
        EntityCircus circus = (EntityCircus) Owner.Targets.Find(t=>t is EntityCircus);
        if (circus == null)
        {
            UnityEngine.Debug.LogError("Circus not selected");
            Complete();
            return;
        }
        circus.CompleteTask(circus.Tasks.Get(Index), false, false);
        Complete();
    }
}
