/*
 * Temporary mower entity that wanders inside an Area's border while that area is being unlocked. A
 * tap opens the area extension UI, and the mower removes itself when its area unlocks. Movement
 * loops: MoveStart picks a random border point and subscribes to OnStop. OnStop then stops the
 * unit and, after a pause, calls MoveStart again. When the area's timer ends, the loop is cut and
 * the mower greets. The global unlock event plays a puff and destroys it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using UnityEngine;

public class EntityMower : EntityBase
{
    private TownUnit unit;
    private int turnCount;
    private bool onStopApplied;

    public Area Area { get; set; }

    protected override void Init()
    {
        base.Init();

        this.IsTemporary = true;

        ComponentMapObjectData component = this.GetData<ComponentMapObjectData>();
        component.IsDraggable = false;
        component.IsDynamic = true;
        component.IsClickableSet(this, true, 5);
        component.OnSelectFirst += OnSelect;
    }

    private bool OnSelect(bool b)
    {
        if (b)
        {
            UIExtendBigAreaInterface.Show(this.Area);
            return true;
        }

        return false;
    }

    protected override void OnViewEnable()
    {
        base.OnViewEnable();

        global::Area.OnTimerEnd += OnTimerEnd;
        global::Area.OnGlobalUnlocked += Check;

        unit = ViewObject.GetComponent<TownUnit>();

        MoveStart();
    }

    private void Check(Area area, bool unlocked)
    {
        // Every global unlock reaches here, but the mower leaves only once its own Area is
        // unlocked.
        if (unlocked && this.Area.Unlocked)
            if (ViewObject != null)
            {
                ViewObject.StartCoroutine(WaitAndDestroy());
            }
    }

    private IEnumerator WaitAndDestroy()
    {
        PlayEffect();
        yield return new WaitForSeconds(0.5f);

        this.Destroy();
    }

    protected virtual void OnStop(Unit _unit)
    {
        // After the unlock time has passed, the loop is not restarted.
        if (this.Area.UnlockFinishTime <= Clocks.time)
            return;

        // A stop reported while a new move is already under way is ignored.
        if (unit.IsMoving)
            return;

        MoveStop();

        if (ViewObject != null)
            ViewObject.StartCoroutine(WaitAndStart());
    }

    IEnumerator WaitAndStart()
    {
        // The first three stops restart on the next frame. The fourth plays a random idle
        // animation and waits out its length, then the counter resets.
        ++turnCount;
        if (turnCount < 4)
            yield return null;
        else
        {
            turnCount = 0;
            unit.appearance.TriggerState(unit.appearance.IdleAnimationStates.GetRandom().Value);
            // One frame is yielded so the Animator has entered the triggered state before its
            // length is read.
            yield return null;
            yield return new WaitForSeconds(unit.appearance.Animator.GetCurrentAnimatorStateInfo(0).length - Time.deltaTime);
        }

        MoveStart();
    }

    public void MoveStart()
    {
        if (unit == null || unit.IsMoving)
            return;

        if (ViewObject == null)
            return;

        if (this.Area == null)
            return;

        // Guarded by onStopApplied, so repeated starts never subscribe OnStop twice.
        ApplyOnStop();

        bool result = unit.Move(this.Area.ZoneBorder.GetRandomPoint(true));
        unit.appearance.TriggerState("work_3");
        // A failed Move is retried with a new random point on the next frame.
        if (!result)
            ViewObject.StartCoroutine(RetryMoveStart());
    }

    private IEnumerator RetryMoveStart()
    {
        yield return null;
        MoveStart();
    }

    protected void DisapplyOnStop()
    {
        if (!onStopApplied)
            return;

        unit.OnStop -= OnStop;
        onStopApplied = false;
    }

    protected void ApplyOnStop()
    {
        if (onStopApplied)
            return;

        unit.OnStop += OnStop;
        onStopApplied = true;
    }

    public void MoveStop()
    {
        if (unit == null || !unit.IsMoving)
            return;

        DisapplyOnStop();
        unit.Stop();
    }

    protected override void OnViewDisable()
    {
        base.OnViewDisable();

        global::Area.OnTimerEnd -= OnTimerEnd;
    }

    private void OnTimerEnd(Area area)
    {
        // Matched by Index. Unsubscribing at once makes later timer ends for any area do nothing.
        if (area.Index == this.Area.Index)
        {
            global::Area.OnTimerEnd -= OnTimerEnd;

            ViewObject.StopAllCoroutines();
            MoveStop();

            unit.appearance.TriggerState("stay_hello");
        }
    }

    private void PlayEffect()
    {
        var pool = PoolManager.Pools["particles"];
        var spawned = pool.Spawn("Puff");
        spawned.transform.position = ViewObjectTransform.position;

        var particles = spawned.GetComponentsInChildren<ParticleSystem>(true);
        foreach (var particle in particles)
            particle.Play();

        // The puff goes back to the pool after 4 seconds.
        pool.Despawn(spawned, 4f);
    }
}
