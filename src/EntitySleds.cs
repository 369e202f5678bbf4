/*
 * Ties one Santa entity to this board. Santa's view is summoned when the board becomes available
 * or, with pending rewards, two seconds after a reward is successfully collected, and it is puffed
 * away when a board quest completes. The santa field comes from a lookup in Start or, when no
 * Santa exists yet, from FindSanta catching the first one created. DisableSanta then removes
 * Santa's view when its visibility event reports true while rewards remain.
 */
using Mimenia;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using UnityEngine;

public class EntitySleds : EntityBoard
{
    private EntitySanta santa;

    protected override void Init()
    {
        base.Init();
        OnQuestComplete += SendSanta;
        if (DoPendRewards)
            OnCollectReward += SummonSanta;
        else
            OnAvailable += SummonSanta;
    }

    private void SummonSanta()
    {
        // Create does not assign santa here. The field is set only if FindSanta, hooked in Start,
        // catches the new entity, which is why the next check tests santa again.
        if (santa == null)
            Create((EntityData)EntityDatabase.instance.GetByBehaviour<EntitySanta>().First(), Vector3.zero, null, Controller);
        if (santa != null && santa.ViewObject == null)
        {
            // A Santa that is not idle gets its view at this board's pre-entrance position; an
            // idle one gets its view at its default spot.
            if (santa.CurrentEntityState != EntityState.IDLE)
                santa.ViewObjectCreate(GetData<ComponentMapObjectData>().PreEntrancePosition());
            else
                santa.ViewObjectCreate();
        }
    }

    private void SummonSanta(bool _isSuccess)
    {
        if (_isSuccess)
            ViewObject.CallTimeout(() =>
            {
                // This is checked after the 2-second delay, so a vehicle that became busy in the
                // meantime blocks the summon.
                if (Vehicle == null || Vehicle.available)
                    SummonSanta();
            }, 2f);
    }

    private void SendSanta(EntityBoard _entityBoard, QuestInfo _questInfo)
    {
        if (santa != null)
        {
            ClickerObjectBase.PlayPuff(santa.ViewObjectWorldPosition);
            santa.ViewObjectDestroy();
        }
    }

    public override void Start()
    {
        base.Start();
        santa = Player.Entities.GetEntity<EntitySanta>();
        if (DoPendRewards)
            if (santa != null)
                santa.OnThisEntityVisibility += DisableSanta;
            else
                OnEntityCreate += FindSanta;
        // Without pending rewards the Santa that SummonSanta creates is found the same way.
        else if (santa == null)
            OnEntityCreate += FindSanta;
    }

    private void FindSanta(EntityBase _entityBase)
    {
        EntitySanta santa = _entityBase as EntitySanta;
        if (santa != null)
        {
            this.santa = santa;
            this.santa.OnThisEntityVisibility += DisableSanta;
            // Unhooking here keeps only the first Santa created.
            OnEntityCreate -= FindSanta;
        }
    }

    private void DisableSanta(EntityView _entityView, bool _b)
    {
        if (_b && Rewards.Count > 0)
        {
            santa.ViewObjectDestroy();
        }
    }

    public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
    {
        if (DoPendRewards && santa != null)
            santa.OnThisEntityVisibility -= DisableSanta;
        OnEntityCreate -= FindSanta;
        santa = null;
        base.Destroy(_isClearing, _removeViewObject);
    }
}
