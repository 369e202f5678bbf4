/*
 * Plays a one-shot named animation, by default a greeting, on the fisherman's view, and restarts
 * it if one is already running. The routine runs on the view object and clears its handle when the
 * animation ends, so at most one runs at a time.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Plugins;

public class EntityFisherman : EntityCustomer
{
    Coroutine pauseRoutine;

    public void PlayAnimation(string _animName = "Hello")
    {
        if(this.ViewObject != null && ViewObject.gameObject.activeInHierarchy)
        {
            if(pauseRoutine != null)
                ViewObject.StopCoroutine(pauseRoutine);

            pauseRoutine = ViewObject.StartCoroutine(Hello(_animName));
        }
    }

    protected IEnumerator Hello(string _animName)
    {
        if(this.unit == null)
            yield break;

        unit.appearance.TriggerState(_animName);

        yield return unit.appearance.WaitForAnim(false);

        this.pauseRoutine = null;
    }
}
