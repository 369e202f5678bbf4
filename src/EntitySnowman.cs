/*
 * Snowman citizen that takes quests from its premade generator and, while in UPGRADE, tracks which
 * items have been sold to Santa. Each Santa sale seen in UPGRADE records its task item ids through
 * AddOnce and raises OnItemAcquired; the list is saved only in UPGRADE. A tap in UPGRADE leads the
 * player to Santa, or to the sleds when Santa has no view; in other states it opens the quest UI
 * when a quest exists. The global sale and quest-begin events are subscribed in Init and removed
 * in Destroy.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Plugins;

public class EntitySnowman : EntityCitizen
{
    public event Action<Item[]> OnItemAcquired;

    public EntitySnowman()
    {
    }

    protected override void Init()
    {
        base.Init();

        IsTemporary = false;

        EntityNPC.OnGlobalSold += Sold;
        CBQuestManager.OnQuestBegin += QuestManager_OnQuestBegin;
        GetData<ComponentMapObjectData>().OnSelectFirst += OnTap;
    }

    private void QuestManager_OnQuestBegin(QuestActionsOrder obj)
    {
        // Any quest beginning elsewhere prompts the snowman to take one if it has none.
        if(Quest == null)
            TakeQuest();
    }

    bool OnTap(bool _b)
    {
        switch(CurrentEntityState)
        {
            case EntityState.UPGRADE:
                var entitySanta = Player.Entities.GetEntity<EntitySanta>();
                if(entitySanta == null)
                    return true;

                if(entitySanta.ViewObject != null)
                {
                    var data = entitySanta.GetData<ComponentMapObjectData>();
                    data.OnObjectSelect();
                }
                else
                {
                    // Santa exists but has no view, so a localized hint is shown and the camera
                    // moves to the sleds entity.
                    SoaringText.instance.Init(Language.Get("tut5SantaFirst"));
                    GameCamera.instance.ShowObject(Player.Entities.GetEntity<EntitySleds>().ViewObjectTransform);
                }
                return true;
            default:
                if(Quest != null)
                {
                    UIMobsInterface.Show(this);
                    return true;
                }
                break;
        }

        // Returning false leaves the tap unhandled.
        return false;
    }

    public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
    {
        base.Destroy(_isClearing, _removeViewObject);

        EntityNPC.OnGlobalSold -= Sold;
        CBQuestManager.OnQuestBegin -= QuestManager_OnQuestBegin;
    }

    void Sold(EntityNPC _entityNpc, QuestInfo _questInfo)
    {
        // Only Santa's sales count, and only during UPGRADE.
        if(!(_entityNpc is EntitySanta) || CurrentEntityState != EntityState.UPGRADE)
            return;
        
        foreach(var task in _questInfo.tasks)
            ItemsAcquired.AddOnce(task.Item.id);
        
        if(OnItemAcquired != null)
            OnItemAcquired(_QuestHelper.ToItems(_questInfo.tasks));
    }

    protected override bool CanTakeQuest()
    {
        // Unlike Santa, an existing quest does not block taking one.
        return Player.Tasks.GotPremade(MainGenerator);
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

        if (Quest != null && onQuestRemind != null && _unit != null)
            onQuestRemind(this, Quest);
    }

    #region Сериализация

    public List<int> ItemsAcquired = new List<int>();

    public override JsonObject Serialize()
    {
        var result = base.Serialize();

        // Outside UPGRADE the "i" array is left out; Deserialize then finds none and leaves the
        // list empty.
        if(CurrentEntityState != EntityState.UPGRADE)
            return result;

        var arr = new JsonArray(ItemsAcquired.Count);
        foreach(int itemId in ItemsAcquired)
            arr.Add(itemId);

        result["i"] = arr;
        return result;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);

        // Cleared first, so a save without "i" cannot leave ids from earlier state.
        ItemsAcquired.Clear();

        var arr = _data.Get<JsonArray>("i");
        if(arr != null)
            foreach(var o in arr)
                ItemsAcquired.Add(o.Cast<int>(-1));
    }

    #endregion
}
