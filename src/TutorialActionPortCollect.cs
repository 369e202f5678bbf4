/*
 * Tutorial step that waits for the player to collect the port's rewards. It completes at once if
 * no port is among the targets, the ship has not been sent or the rewards are already collected;
 * otherwise it completes on OnRewardTaken, and End removes the subscription.
 */
using UnityEngine;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

/// <summary>
/// Ждем, пока игрок заберет награды из порта
/// </summary>
public class TutorialActionPortCollect : TutorialAction
{
    public const string Name = "Behaviour/EntityPort/PortCollect";

    protected override void Begin()
    {
        target = (EntityPort)Owner.Targets.Find(t => t is EntityPort);
        if(target == null)
        {
            Debug.LogError("No ports found");
            Complete();
            return;
        }

        if(!target.IsSent || target.IsCollected)
        {
            Complete();
            return;
        }

        target.OnRewardTaken += Complete;
    }

    protected override void End()
    {
        if(target != null)
        {
            target.OnRewardTaken -= Complete;
            target = null;
        }
    }

    EntityPort target;
}
