/*
 * A mine must be repaired before it yields anything; repair either runs as a job in the queue or
 * finishes at once, and the first job to finish while unrepaired marks it repaired. Later finished
 * jobs turn DropGenerator rewards into drops for the player to collect. Clicks go to unlock text,
 * the progress window, collecting, or the mine window, in that order. Only the repaired flag is
 * added to the saved data, under "r".
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnityEngine;

public class EntityMine : EntityBusiness, EntityDatabase.IUnlockable
{
    public event Action OnRepaired;

    public ItemCraftData RepairInfo { get; protected set; }

    public bool IsRepaired { get; set; }

    /// <summary>
    /// Repair counts as in progress while the mine is unrepaired and its queue holds a job or an
    /// uncollected drop.
    /// </summary>
    public bool IsRepairing
    {
        get { return !IsRepaired && jobs != null && (jobs.GotJob() || jobs.GotDrop()); }
    }

    public TaskData DropGenerator { get; private set; }

    protected override void Init()
    {
        base.Init();

        DropGenerator = FilterValues.GetValue<TaskData>(EntityData, "drop");

        if (jobs != null)
        {
            jobs.OnProduceFinish += (_data, _job) =>
                                    {
                                        // The first finish while unrepaired is the repair job: its
                                        // output is claimed hidden and the mine is flagged
                                        // repaired.
                                        if (!IsRepaired)
                                        {
                                            jobs.ClaimDropAll(true, null, DisplayType.Hidden);

                                            IsRepaired = true;
                                            anim.SetBool("repaired", IsRepaired);
                                            OnRepaired.Execute();
                                        }
                                        else
                                        {
                                            anim.SetBool("ready", true);

                                            // Later finishes generate rewards and turn each item
                                            // into one drop with its count cast to int.
                                            var items = _QuestHelper.ToItems(
                                                    DropGenerator.Generate().rewards);

                                            var drops = new EntityDrop[items.Length];

                                            for (int i = drops.Length - 1; i >= 0; i--)
                                            {
                                                drops[i] = new EntityDrop(items[i].Data, (int)items[i].Count);
                                            }

                                            jobs.SetDrop(drops);
                                        }
                                    };

            jobs.OnDropsClaimed += (_data) =>
                                   {
                                       anim.SetBool("ready", false);
                                   };

            // Prefers the recipe for the item ItemDatabase names expId, otherwise the first
            // recipe, otherwise null.
            RepairInfo = jobs.Settings.GetRecipe(ItemDatabase.instance.expId)
                ?? jobs.Settings.RecipeList.First((ItemCraftData) null);
        }

        map = GetData<ComponentMapObjectData>();

        if (map != null)
        {
            map.IsDraggable = false;

            // Below the unlock level only the level text shows; a running job opens the progress
            // window; a collectable drop is collected; otherwise the mine window opens.
            map.OnSelectFirst += (_b) =>
                                 {
                                     if (GetUnlockLevel() > Player.level)
                                     {
                                         SoaringText.instance.Init(GetUnlockLevel());
                                         return true;
                                     }

                                     if (jobs.GetCurrentJob() != null)
                                     {
                                         WindowBase.Open<UIProgressInterface>(this);
                                         return true;
                                     }

                                     if (TryCollect())
                                     {
                                         return true;
                                     }

                                     UIMine.Show(this);

                                     return true;
                                 };
        }
    }

    /// <summary>
    /// Fails when already repaired, repairing, or without a recipe. Unless forced, the components
    /// are taken from the player; a timed recipe is queued as a job with Count 0 and the view
    /// rebuilt, an instant one grants its item and marks the mine repaired.
    /// </summary>
    public bool TryRepair(bool _forced = false)
    {
        if (IsRepaired
            || IsRepairing
            || RepairInfo == null)
        {
            return false;
        }

        if (_forced || Player.Items.RemoveItems(RepairInfo.Components, ViewGameObject, StatisticTag.REPAIR))
        {
            if (RepairInfo.Time > 0)
            {
                jobs.AddJob(RepairInfo).Count = 0;

                if (ViewObject != null)
                {
                    ViewObjectDestroy();
                    ViewObjectCreate();
                }
            }
            else
            {
                Player.Items.AddItem(
                        RepairInfo.Item,
                        ViewGameObject,
                        StatisticTag.REPAIR,
                        ProcessMethod.Drop);

                IsRepaired = true;
                anim.SetBool("repaired", IsRepaired);
                OnRepaired.Execute();
            }
        }
        else
        {
            // When the items could not be removed, Payment is asked to cover them and calls back
            // with a forced retry; this call still returns false.
            Payment.Pay(
                    RepairInfo.Components,
                    StatisticTag.REPAIR,
                    new Payment.EventHandler(() => { TryRepair(true); }),
                    null,
                    ViewGameObject);

            return false;
        }

        return true;
    }

    public override bool StartJob(ItemData _item)
    {
        return StartJob();
    }

    protected override void OnViewEnable()
    {
        base.OnViewEnable();

        anim.SetBool("repaired", IsRepaired);
        anim.SetBool("ready", jobs.GotDrop());
    }

    public override JsonObject Serialize()
    {
        // An unrepaired, idle mine within about 0.22 units of its default position is not saved,
        // e.g. an offset of 0.2 gives 0.04, below 0.05.
        if (!IsRepaired && !IsRepairing)
        {
            Vector3? def = EntitiesController.GetDefaultPosition(ID);

            if (def != null)
            {
                if ((def.Value - ViewObjectPosition).sqrMagnitude < 0.05f)
                {
                    return null;
                }
            }
        }

        JsonObject data = base.Serialize();

        if (IsRepaired)
        {
            data["r"] = true;
        }

        return data;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);

        IsRepaired = JSONHelper.Get(_data, "r", false);
    }

    public int GetUnlockLevel()
    {
        // Falls back to level 1 without a recipe.
        return RepairInfo != null ? RepairInfo.Level : 1;
    }
}
