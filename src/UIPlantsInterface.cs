/*
 * Feed-style interface for plants. The targets are every entity in PossibleTargets, with the
 * clicked entity first. A recipe drag (id 0 or more) onto a collectable target needing that item
 * either collects it or queues it for payment. A drag with a negative id onto a table item whose
 * drop shares a tag bit with itemGroup claims that drop. When the drag ends, all queued entities
 * are paid for in one Payment.Pay call and collected once it is accepted. The window then
 * refreshes, closes, or switches to the progress interface.
 */
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;


public class UIPlantsInterface : UIFeedBase
{
    /// <summary>
    /// Tag mask of the item made by the target's first recipe. It is set in SetUIInfo and tested
    /// bitwise in DragHandle.
    /// </summary>
    private int itemGroup;
    public EntityCategory[] PossibleTargets;

    protected override bool DragHandle(GameObject _object, int _reciepeId)
    {
        var addedEntity = CheckPlantTargets(_object);
        if (_reciepeId >= 0)
        {
            // Before collecting has started, only the window's own target accepts a drop. After
            // that, other matching plants can join.
            if (!IsCollected && target != addedEntity)
                return false;
            if (addedEntity != null && addedEntity.IsCollectable && addedEntity.ItemRequired.id == _reciepeId && !IsInCollectedItem(addedEntity))
            {
                AddInCollectedItem(addedEntity);
                // When Collect(false) returns false, the entity is queued with its required item's
                // icon to be paid for at drag end.
                if(!addedEntity.Collect(false)) StartQueueAdd(addedEntity, addedEntity.ItemRequired.icon);
                return true;
            }
        }
        else
        {
            TableItem tableItem = _object.GetComponent<TableItem>();
            // The drop passes if any bit matches. For example, a TagMask of 6 and an itemGroup of
            // 2 give 2, which is greater than 0.
            if (tableItem != null && tableItem.Drop != null && (tableItem.Drop.AsItem.TagMask & itemGroup) > 0)
            {
                if (tableItem.TryClaim())
                {
                    // addedEntity is whatever CheckPlantTargets found for the dragged object, so
                    // it can be null here.
                    AddInCollectedItem(addedEntity);
                    return true;
                }
            }
        }
        return false;
    }

    protected override void AddInCollectedItem(EntityBase addedEntity)
    {
        // The first addition hides the panel and items, and ShowPanelAndItems restores them at
        // drag end.
        if (!IsCollected) HidePanelAndItems();
        base.AddInCollectedItem(addedEntity);
    }

    protected override void OnRecipeeDragEnd(int _recipeID, bool _isCanceled)
    {
        if (startQueue != null)
        {
            // The payment callback captures this reference instead of reading the field later.
            var queue = startQueue;
            List<Item> payItems = new List<Item>();
            foreach (EntityCollectable entity in startQueue)
            {
                // Adds one unit of each queued entity's required item to the payment list.
                PlayerItems.AddItemsToListWithoutDuplicates(new Item(entity.ItemRequired, 1), payItems);
            }
            // Entities are collected only in the accepted callback. No decline callback is given,
            // and the first queued entity's view object is passed along.
            Payment.Pay(payItems, StatisticTag.COPK, ()=>
            {
                foreach (EntityCollectable entity in queue)
                {
                    entity.Collect(true);
                }
            }, null, queue[0].ViewGameObject);
            StartQueueClear();
        }
        
        base.OnRecipeeDragEnd(_recipeID, _isCanceled);
        ShowPanelAndItems();
        // The base drag-end handling may have closed the window.
        if (!IsOpened)
            return;
        if ((target as EntityCollectable).IsTemporary)
        {
            Close();
            return;
        }

        // A plant with a drop or a dead plant keeps this window and refreshes it. A growing plant
        // switches to the progress interface.
        if ((target as EntityPlant).GotDrop() || (target as EntityPlant).IsDead)
        {
            UpdateUI();
        }
        else
        {
            Close();
            Open<UIProgressInterface>(target);
        }
    }

    protected override void SetTargets(EntityBase _entity)
    {
        List<EntityBase> entities = new List<EntityBase>();
        foreach (var cat in PossibleTargets)
        {
            entities.AddRange(Player.Current.Entities.GetEntities(cat));
        }
        // Removing and then inserting at 0 puts the clicked entity first and only once, even if it
        // was not in any category.
        entities.Remove(_entity);
        entities.Insert(0, _entity);
        targets = entities.ToArray();
    }

    private EntityCollectable CheckPlantTargets(GameObject _object)
    {
        if (targets == null)
        {
            return null;
        }
        foreach (var target in targets)
        {
            // Matches the dragged object by view GameObject. The first hit is returned, cast to
            // EntityCollectable.
            if(target != null && target.ViewGameObject == _object)
            {
                return (EntityCollectable)target;
            }
        }
        return null;
    }

    protected override void SetUIInfo(ref FeedUIResult _info)
    {
        itemGroup = target.GetData<ComponentJobQueueData>().Settings.RecipeList[0].Item.Data.TagMask;
        EntityPlant plant = (EntityPlant)target;
        // A dead plant offers a single recipe for its required item, a plant with a drop shows the
        // collector image, and otherwise the job progress bar is shown.
        if (plant.IsDead)
        {
            _info.Receipes = new List<ItemCraftData>(1)
            {
               new ItemCraftData(plant.ItemRequired)
            };
        }
        else if (targetJob.GotDrop())
        {
            _info.HarvestSprite = targetJob.Settings.CollectorImage;
        }
        else
        {
            _info.ProgressbarTargets = new[]
            {
                targetJob
            };
        }
    }
}
