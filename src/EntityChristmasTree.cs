/*
 * Christmas tree entity that collects a joy item and trades the whole collected amount for a quest
 * reward once a level-based target is reached. The joy count is read live from the player's items.
 * JoyNeeded is computed from the player-level expression at start when unset and again after each
 * collection, and it is saved with TreeLevel. Item changes raise OnRewardReady only when the
 * target is crossed, and a tap calls TryTakeReward. Decorations are a separate path: each consumes
 * a recipe item, raises TreeLevel by that item's use experience and gives back the recipe
 * components.
 */
using System;

using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;

using UnityEngine;

/// <summary>
/// Елка-копилка, награда выдается при накоплении определенного предмета
/// </summary>
[RequireComponent(typeof(ComponentJobQueue))]
public class EntityChristmasTree : Mimenia.SDK.Entities.EntityBase
{
    public event Action OnRewardReady;
    public event Action OnBeforeRewardCollected;
    public event Action OnRewardCollected;
    public event Action OnRequrementsUpdated;

    /*	Прогресс наполнения		*/
    public int JoyNeeded { get; private set; }		// - Сколько счастья требуется для получения награды
    public ItemData JoyItem { get; private set; }	// - счастье как предмет
    public TaskData JoyGenerator { get { return TaskDatabase.instance[joyGenerator]; } }

    public int TreeLevel { get; private set; }
    public int JoyCurrent { get { return Player.Items.ItemCount(joyItem); } }

    /// <summary>
    /// A JoyNeeded of 0 means no target has been computed yet, so the tree is never ready before
    /// UpdateJoyReward runs.
    /// </summary>
    public bool RewardReady { get { return JoyCurrent >= JoyNeeded && JoyNeeded > 0; } }
    /// <summary>
    /// Fraction of the target reached, not scaled to 100; it can exceed 1 when joy passes the
    /// target.
    /// </summary>
    public float CompletePercentage { get { return (float) JoyCurrent / (float) JoyNeeded; } }

    /*	Настройка инспекторного объекта		*/
    [TooltipAttribute("Тип предмета, который требуется копить для получения подарков")]
    [SerializeField, IdAttribute(typeof (ItemDatabase))]
    private int joyItem;

    [TooltipAttribute("Необходимое количество счастья до получения подарка"), ExpressionArgumentAttribute("L", 1f, "Уровень игрока"), SerializeField]
    private Expression joyNeeded = new Expression("45 + L * L * 5");

    [SerializeField, IdAttribute(typeof (TaskDatabase)), TooltipAttribute("Ссылка на генератор, определяющий награду за заполнение шкалы счастья")]
    private int joyGenerator;

    private ComponentJobQueueData jobs;
    private QuestInfo pendingRewardQuest;

    /*		Часть 1. Внутренности - проверка счастья и получение награды		*/
    protected override void Init()
    {
        base.Init();

        JoyItem = ItemDatabase.instance[joyItem];
        Player.Items.ItemsUpdatedEvent += OnItemsChanged;

        var mapObject = GetData<ComponentMapObjectData>();
        mapObject.OnSelectFirst += OnTap;
        mapObject.IsDraggable = false;

        jobs = GetData<ComponentJobQueueData>();
    }

    bool OnTap(bool _b)
    {
        return TryTakeReward();
    }

    public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
    {
        Player.Items.ItemsUpdatedEvent -= OnItemsChanged;
        base.Destroy(_isClearing, _removeViewObject);
    }

    public override void Start()
    {
        base.Start();
        // A target restored from a save is kept; one is computed only when it is still 0.
        if(JoyNeeded <= 0)
            UpdateJoyReward();
    }

    void OnItemsChanged(int _pId, int _pCount, StatisticTag pStatisticTag)
    {
        // Only gains of the joy item matter; removals, including the one made on collection, stop
        // here.
        if(_pId != joyItem || _pCount <= 0)
            return;

        int current = JoyCurrent;
        // Fires once, on the crossing. With a target of 90, going from 85 to 92 by +7 passes,
        // because 92 >= 90 and 85 < 90. A later +5 to 97 does not pass, because 92 is not below
        // 90.
        if(current >= JoyNeeded && current - _pCount < JoyNeeded)
        {
            GUIManager.Instance.CallInQueue(()=>
            {
                // Checked again inside the queued callback, since the joy may already be spent
                // when the GUI queue runs it.
                if(RewardReady)
                    GameCamera.instance.ShowObject(ViewObjectTransform);
            }, false, false, false, true);

            if(OnRewardReady != null)
                OnRewardReady();
        }
    }

    // - Это вызывается лишь после получения подарка елки или при вызове этого вручную
    public void UpdateJoyReward()
    {
        JoyNeeded = joyNeeded.EvaluateToInt(
            new Expression.Arg("L", Player.level)
        );

        if(this.OnRequrementsUpdated != null)
            this.OnRequrementsUpdated();
    }

    public bool TryTakeReward()
    {
        // The quest is added before the space check below; on a full inventory it is kept and
        // reused by the next attempt instead of adding another one.
        if(JoyCurrent < JoyNeeded)
            return false;

        if(pendingRewardQuest == null)
            pendingRewardQuest = Player.Tasks.AddQuest(JoyGenerator);
        QuestInfo q = pendingRewardQuest;
        Item[] wishItems = _QuestHelper.ToItems(q.rewards);
        // The reward is checked for room before anything is removed, so a refused collection
        // leaves the joy untouched.
        if(!Player.Items.CanAddItems(wishItems, canInterrut: true))
            return false;

        if(OnBeforeRewardCollected != null)
            OnBeforeRewardCollected();

        // Removes the whole current amount rather than just JoyNeeded, so any surplus does not
        // carry over.
        Player.Items.RemoveItem(joyItem, JoyCurrent, ViewGameObject, StatisticTag.CHRISTMAS_TREE_SEND);
        Player.Tasks.QuestComplete(q);
        pendingRewardQuest = null;
        Player.Items.AddItems(wishItems, ViewGameObject, tag: StatisticTag.RECIPE);

        if(OnRewardCollected != null)
            OnRewardCollected();

        // The next target uses the player's level at the time of collection.
        UpdateJoyReward();

        return true;
    }

    /*		Часть 2. Front-end - накладывание подарков на елку и установка предметов		*/
    public event Action<ItemCraftData> OnDecorationUsed;

    public bool UseDecoration(int _itemId)
    {
        // Looks up the recipe by decoration item id in the job queue settings; unknown items are
        // refused.
        ItemCraftData recipe = jobs.Settings.GetRecipe(_itemId);
        if(recipe == null)
            return false;

        if(!Player.Items.CanRemoveItem(recipe.Item))
            return false;

        if(!Player.Items.CanAddItems(recipe.Components, canInterrut: true))
            return false;

        Player.Items.RemoveItem(recipe.Item, ViewGameObject, tag: StatisticTag.CHRISTMAS_TREE_DECOREATED);
        // The item's use experience is rounded to a whole number of tree levels.
        TreeLevel += Mathf.RoundToInt(recipe.Item.Data.ExpOnUse);


        Player.Items.AddItems(recipe.Components, ViewGameObject, tag: StatisticTag.RECIPE);

        if(OnDecorationUsed != null)
            OnDecorationUsed(recipe);

        return true;
    }

    /*
        Serialization                                       */
    public override JsonObject Serialize()
    {
        JsonObject result = base.Serialize();

        // The target is saved so that a loaded tree keeps it instead of recomputing at the current
        // level; see Start.
        result["jn"] = JoyNeeded;
        result["lv"] = TreeLevel;

        return result;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);

        JoyNeeded = _data.Get<int>("jn");
        TreeLevel = _data.Get<int>("lv");
    }
}
