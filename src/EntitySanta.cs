/*
 * Santa citizen that stays permanent and takes its next premade quest right after completing one.
 * When movement ends, it raises the arrival events once, plays a random idle greeting and reminds
 * about an open quest. Entering IDLE stops movement and any other state starts it; both then try
 * to take a quest once the player is loaded.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnityEngine;

public class EntitySanta : EntityCitizen
{
    protected override void Init()
    {
        base.Init();
        IsTemporary = false;
    }

    protected override bool CanTakeQuest()
    {
        // Only one quest at a time, and only when the generator has a premade quest ready.
        return Quest == null && Player.Tasks.GotPremade(MainGenerator);
    }

    protected override void CompleteQuest()
    {
        base.CompleteQuest();

        this.TakeQuest();
    }

    protected override void OnStop(Unit _unit)
    {
        if (isMoving)
        {
            isMoving = false;

            map.IsClickableReset(this);

            if (onGlobalArrived != null)
                onGlobalArrived(this);

            if (onArrived != null)
                onArrived(this);
        }

        this.Target = null;

        PlayHello(unit.appearance.IdleAnimationStates.GetRandom());

        // The reminder is raised only when a unit is passed in.
        if (Quest != null && onQuestRemind != null && _unit != null)
            onQuestRemind(this, Quest);
    }

    protected override void OnAfterStateChanged(EntityState _newState)
    {
        // State changes during initialization or without a view do not move Santa or take quests.
        if (ViewObject == null || IsInitializing)
            return;

        switch (_newState)
        {
            case EntityState.IDLE:
                DisapplyOnStop();
                MoveStop();

                if (Player.Loaded)
                    TakeQuest();

                break;

            default:
                StartMoving(null);

                if (Player.Loaded)
                    TakeQuest();

                break;
        }
    }

}
