/*
 * Waits until the current state of the first Animator found has finished, plus Offset seconds,
 * then completes. Entity targets are searched before UI targets, and only one animator is tracked.
 * When no animator is found, the step completes at once.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Ждёт пока текущая анимация на юните закончится.
/// </summary>
public class TutorialActionWaitForAnim : TutorialAction
{
    public const string Name = "Visual/WaitForAnim";

    /// <summary>
    /// Секунд
    /// </summary>
    public float Offset;

    protected override void Begin()
    {
        foreach (EntityBase target in Owner.Targets)
        {
            var animator = target.GetViewComponentInChildren<Animator>();
            if (animator != null)
            {
                StartCoroutine(WaitForAnim(animator));
                return;
            }
        }
        foreach (GameObject uiTarget in Owner.UITargets)
        {
            var animator = uiTarget.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                StartCoroutine(WaitForAnim(animator));
                return;
            }
        }

        Complete();
    }

    private IEnumerator WaitForAnim(Animator _anim)
    {
        // Skips a frame before reading the state, so the animator has updated by then.
        yield return null;

        var state = _anim.GetCurrentAnimatorStateInfo(0);

        // Time left in the current loop of layer 0: length 2 and normalizedTime 1.25 give 2 × (1 −
        // 0.25) = 1.5 seconds, plus Offset.
        yield return new WaitForSeconds(state.length * (1 - (state.normalizedTime % 1)) + Offset);

        Complete();
    }
}
