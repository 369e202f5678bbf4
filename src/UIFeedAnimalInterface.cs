/*
 * Feed window for animal yards. It turns a tapped yard or animal into the set of all animals in
 * that yard, sums up their job queues to decide which panels show, and handles recipe and basket
 * drops onto animals during a drag. Animals handled in one drag are recorded in CollectedItem so
 * each is taken once, and that record is cleared when the drag ends. Production start and end
 * events rebuild the window unless a drag is running.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using System.Collections.Generic;
using UnityEngine;

public class UIFeedAnimalInterface : UIFeedBase
{
    private bool basketActive = true;
    private bool foodActive = true;

    /// <summary>
    /// An animal resolves to its yard. Any entity that is neither a yard nor an animal becomes the
    /// single target, and no targets array is built.
    /// </summary>
    protected override void SetTargets(EntityBase _entity)
    {
        EntityYard yard = _entity as EntityYard;
        if (!yard) // ремаем массив каким-то из животных
        {
            EntityAnimal animal = _entity as EntityAnimal;
            if (!animal) // это не стойло и не животное - что-то пошло не так
            {
                target = _entity;
                return;
            }
            else
            {
                yard = animal.Yard;
            }
        }
      
        // An empty yard opens the shop for its unit type instead of filling targets.
        if (!yard || yard.Units.Count == 0)
        {
            if(yard)
                ShopWindow.Show(yard.UnitType);
            return;
        }

        targets = new EntityBase[yard.Units.Count];
        // Copies every unit of the yard. The loop runs backwards, but each index maps to the same
        // index, so the order matches Units.
        for (int i = yard.Units.Count - 1; i >= 0; --i)
            targets[i] = yard.Units[i];
    }

    /// <summary>
    /// Stores the panel flags in fields and fills the harvest image and recipe list from the
    /// settings of targetJob.
    /// </summary>
    protected void SetDropAndReciept(ref FeedUIResult _info, bool gotFree, bool gotDrops)
    {
        basketActive = gotDrops;
        foodActive = gotFree;

        _info.HarvestActive = basketActive;
        _info.RecipesActive = foodActive;

        _info.HarvestSprite = targetJob.Settings.CollectorImage;
        _info.Receipes = targetJob.Settings.RecipeList;
    }

    protected override void OnProduceBegin(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        base.OnProduceBegin(_componentJobQueueData, _entityJob);

        // During a drag the window is left as it is. Otherwise the progress element is closed and
        // Init rebuilds the window for the same target.
        if (!IsDragging)
        {
            GetElement<UIProgressInterface>().Close();
            Init(target);
        }
    }

    protected override void OnProduceEnd(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        base.OnProduceEnd(_componentJobQueueData, _entityJob);

        if (!IsDragging)
        {
            GetElement<UIProgressInterface>().Close();
            Init(target);
        }
    }


    protected override void SetUIInfo(ref FeedUIResult _info)
    {
        if (targetJobs == null) return;
        _info.ShowRecipeComponent = true;

        bool gotFree = false, gotDrops = false, gotProgress = false;

        // A queue holding a drop counts only as a drop, even if it also has a job. For example, if
        // one unit has a drop, one is idle and one runs a job, all three flags are set, so
        // recipes, basket and progress all show and AutoClose stays false.
        foreach (ComponentJobQueueData t in targetJobs)
        {
            if (t.GotDrop())
            {
                gotDrops = true;
                continue;
            }

            EntityJob currentJob = t.GetCurrentJob();

            if (currentJob == null)
                gotFree = true;
            else
                gotProgress = true;
        }

        SetDropAndReciept(ref _info, gotFree, gotDrops);
        _info.ProgressbarTargets = gotProgress ? targetJobs : null;
        _info.AutoClose = !gotDrops && !gotFree;
    }

    protected override bool DragHandle(GameObject _object, int _reciepeId)
    {

        // Without a target, the window stops listening to recipe drag start and end and rejects
        // the drop.
        if (target == null)
        {
            Debug.LogError("Target not found in " + GetType().Name);
            UIEventManager.OnRecipeDragStart -= RecipeDragStart;
            UIEventManager.OnRecipeeDragEnd -= RecipeeDragEnd;
            return false;
        }

        EntityView entityView = _object.GetComponent<EntityView>();
        // Only objects in the same category as the target are considered. The drop counts as
        // handled even when OnRecieptEnter declines it, but the panel hides only when the drop is
        // accepted.
        if (entityView != null && entityView.Entity != null && target.EntityData.Category == entityView.Entity.EntityData.Category)
        {
            if (OnRecieptEnter(_reciepeId, entityView.Entity))
                HidePanelAndItems();
            return true;
        }

        return false;
    }


    private bool OnRecieptEnter(int id, EntityBase entity)
    {
        if (IsInCollectedItem(entity)) return false;
        // Non-negative ids are recipe drops. A negative id means the basket was dragged, which
        // collects drops instead.
        if (id >= 0)
        {
            ComponentJobQueueData data = entity.GetData<ComponentJobQueueData>();
            Queue<EntityJob> jobs = data.GetJobs();

            if (entity.EntityData == target.EntityData)
            {
                // Accepts while the queue holds at most GetQueueSlots jobs. With 2 slots, queues
                // of 0, 1 or 2 jobs take another, and a queue of 3 does not.
                if (jobs == null || jobs.Count < data.GetQueueSlots() + 1)
                {
                    if (!data.GotDrop())
                    {
                        // ставим в список рабочих, после ставим задачу
                        AddInCollectedItem(entity);

                        // The entity is already marked collected here, so a missing recipe still
                        // blocks it for the rest of the drag.
                        ItemCraftData recipe = data.Settings.GetRecipe(id);
                        if (recipe == null)
                        {
                            Debug.LogError("Can't find recipe for item with it " + id);
                            return false;
                        }

                        
                        if (Player.Current.Items.RemoveItems(recipe.Components, entity.ViewGameObject, StatisticTag.RECIPE))
                        {
                            AddJob(recipe, entity);
                        }
                        else
                        {
                            // When the components can't be removed, the entity goes into the start
                            // queue with the first component's icon. OnRecipeeDragEnd later starts
                            // those jobs with the dragged recipe id.
                            StartQueueAdd(entity, recipe.Components[0].Data.icon);
                        }
                        return true;
                    }
                }
            }
        }
        else
        {
            return OnBasketEnter(entity);
        }

        return false;
    }

    private bool OnBasketEnter(EntityBase entity)
    {
        ComponentJobQueueData data = entity.GetData<ComponentJobQueueData>();
        if (!data.GotDrop()) return false;

        // If the drops can't all be claimed, they are shown in the storage-extension window and
        // the entity is not marked collected, so it can be tried again in the same drag.
        if (!data.ClaimDropAll())
        {
            List<Item> druops = new List<Item>(data.GetDrop().Length);
            foreach (EntityDrop drop in data.GetDrop())
            {
                druops.Add(drop);
            }
            UIExtendStorageInterface.Show(druops);
            return false;
        }

        AddInCollectedItem(entity);

        return true;
    }


    private void AddJob(ItemCraftData _recipe, EntityBase _entity)
    {
        _entity.GetData<ComponentJobQueueData>().AddJob(_recipe);
    }

    protected override void OnRecipeeDragEnd(int _recipeID, bool _isCanceled)
    {
        // Clears the per-drag record before the pending start queue is processed and cleared. The
        // window is rebuilt only if it is still open and the drag was not canceled.
        CollectedItem.Clear();

        ShowPanelAndItems();

        if (startQueue != null)
        {
            StartQueueJobStart(_recipeID);
            StartQueueClear();
        }
        
        if (IsOpened && !_isCanceled)
        {
            Init(target);
        }
    }
}
