/*
 * Completes after Seconds through a coroutine, or after one frame when Seconds is zero or less.
 * With TemporaryRemoveTargets, Begin copies and empties the owner's target lists so those objects
 * can be clicked and recomputes camera restrictions. End puts the targets back and recomputes the
 * restrictions again.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Ждать
/// </summary>
public class TutorialActionWait : TutorialAction
{
    public const string Name = "Misc/Wait";

    /// <summary>
    /// Секунд - или на Update если 0;
    /// </summary>
    public float Seconds = 1;

    /// <summary>
    /// Убрать цели - чтобы на них можно было нажать.
    /// </summary>
    public bool TemporaryRemoveTargets;

    private List<EntityBase> targets;
    private List<GameObject> uiTargets;

    protected override string Autoname()
    {
        if (Seconds > 0)
        {
            // For example, Seconds 2.5 yields the base name followed by " for 2.5 seconds".
            return base.Autoname() + " for " + Seconds + " seconds";
        }

        return base.Autoname() + " for update";
    }

    protected override void Begin()
    {
        if (TemporaryRemoveTargets)
        {
            // The lists are copied before Clear, which empties the owner's own lists.
            targets = new List<EntityBase>(Owner.Targets);
            uiTargets = new List<GameObject>(Owner.UITargets);

            Owner.Targets.Clear();
            Owner.UITargets.Clear();
            GameCamera.UpdateRestrictions();
        }
        StartCoroutine(WaitForTimer());
    }

    protected override void End()
    {
        // Stops a pending timer so that a step ended early does not call Complete later.
        StopAllCoroutines();
        if (TemporaryRemoveTargets)
        {
            // AddRange appends, so targets added during the wait stay, ahead of the restored ones.
            Owner.Targets.AddRange(targets);
            Owner.UITargets.AddRange(uiTargets);

            targets = null;
            uiTargets = null;
            
            GameCamera.UpdateRestrictions();
        }
    }

    private IEnumerator WaitForTimer()
    {
        if (Seconds > 0)
        {
            yield return new WaitForSeconds(Seconds);
        }
        else
        {
            // Waits a single frame.
            yield return null;
        }
        Complete();
    }
}
