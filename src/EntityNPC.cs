using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnityEngine;

/// <summary>
/// A person of the town: its view walks as a TownUnit, and it gives the player one order at a
/// time (Quest, kept among the player's tasks). A tap on it while it has an order opens the
/// citizens' window, UIMobsInterface, where the order is delivered (TryCompleteQuest: the rewards
/// are paid) or rejected (TryRejectQuest). Subclasses say where it walks and when it takes orders.
/// </summary>
[RequireComponent(typeof(ComponentAnimator))]
public class EntityNPC : EntityBase
{
    /// <summary>
    /// A person was made or removed (any player's town).
    /// </summary>
    public static event Action<EntityNPC> OnNPCCreate;
    public static event Action<EntityNPC> OnNPCDestroy;

    /// <summary>
    /// (person, order): an order was delivered to a person.
    /// </summary>
    public static event Action<EntityNPC, QuestInfo> OnGlobalSold;

    /// <summary>
    /// (person, order): a person's order was rejected.
    /// </summary>
    public static event Action<EntityNPC, QuestInfo> OnGlobalRejected;

    protected static Action<EntityNPC> onGlobalArrived;
    protected Action<EntityNPC> onArrived;
    protected Action<EntityNPC, QuestInfo> onQuestRemind;

    /// <summary>
    /// Any person arrived where it gives its order.
    /// </summary>
    public static event Action<EntityNPC> OnGlobalArrived
    {
        add { onGlobalArrived += value; }
        remove { onGlobalArrived -= value; }
    }

    /// <summary>
    /// This person arrived where it gives its order.
    /// </summary>
    public event Action<EntityNPC> OnArrived
    {
        add { onArrived += value; }
        remove { onArrived -= value; }
    }

    /// <summary>
    /// (person, order): the person stands waiting with its order and reminds of it.
    /// </summary>
    public event Action<EntityNPC, QuestInfo> OnQuestRemind
    {
        add { onQuestRemind += value; }
        remove { onQuestRemind -= value; }
    }

    /// <summary>
    /// The person's order; null while it has none.
    /// </summary>
    public QuestInfo Quest { get; protected set; }

    /// <summary>
    /// The walking unit of the view; null while the map does not show the person.
    /// </summary>
    protected TownUnit unit;

    protected ComponentMapObjectData map;

    /// <summary>
    /// The person walks to where it gives its order.
    /// </summary>
    protected bool isMoving;

    private bool onStopApplied;

    /// <summary>
    /// True from Init until Start: the person is being made or loaded.
    /// </summary>
    protected bool IsInitializing { get; private set; }

    /// <summary>
    /// The person stands with an order, no longer walking to give it.
    /// </summary>
    public virtual bool IsWaitingForQuest
    {
        get { return Quest != null && !isMoving && ViewObject != null; }
    }

    protected override void Init()
    {
        IsInitializing = true;
        base.Init();

        map = GetData<ComponentMapObjectData>();
        map.IsDraggable = false;
        map.IsDynamic = true;
        map.OnSelectFirst += OnSelect;

        OnNPCCreate.Execute(this);
    }

    public override void Start()
    {
        base.Start();
        IsInitializing = false;
    }

    /// <summary>
    /// A tap on the person: with an order, opens the citizens' window on it.
    /// </summary>
    private bool OnSelect(bool _first)
    {
        if (Quest == null)
            return false;

        WindowBase.Open<UIMobsInterface>(this);
        return true;
    }

    /// <summary>
    /// Delivers the order, whose goods were taken (UIMobsInterface pays them): pays its rewards,
    /// completes it and lets the person go (CompleteQuest). False without an order or when its
    /// rewards do not fit.
    /// </summary>
    public virtual bool TryCompleteQuest()
    {
        QuestInfo quest = Quest;
        if (quest == null)
            return false;

        var normal = new List<Item>();
        var dropped = new List<Item>();
        foreach (QuestReward reward in quest.rewards)
        {
            if (GetRewardVisibility(reward) == DisplayType.Drop)
                dropped.Add(reward.Item);
            else
                normal.Add(reward.Item);
        }

        if (!Player.Items.CanAddItems(normal, ProcessMethod.Reject, true))
            return false;

        Player.Items.AddItems(normal, ViewGameObject, StatisticTag.CitizenTask);
        if (dropped.Count > 0)
            Player.Items.AddItems(dropped, ViewGameObject, StatisticTag.CitizenTask, ProcessMethod.Drop, DisplayType.Drop);

        quest.Manager = quest.Manager ?? Player.Tasks;
        quest.Manager.QuestComplete(quest);
        OnGlobalSold.Execute(this, quest);
        CompleteQuest();
        return true;
    }

    /// <summary>
    /// Rejects the order (false for none or one that cannot be skipped) and lets the person go
    /// (CompleteQuest).
    /// </summary>
    public virtual bool TryRejectQuest()
    {
        QuestInfo quest = Quest;
        if (quest == null || !Player.Tasks.QuestReject(quest))
            return false;

        OnGlobalRejected.Execute(this, quest);
        CompleteQuest();
        return true;
    }

    /// <summary>
    /// The person is done with its order (delivered or rejected): it has none any more.
    /// </summary>
    protected virtual void CompleteQuest()
    {
        Quest = null;
        isMoving = false;
    }

    /// <summary>
    /// How a reward of the order is shown when paid; the order's own visibility by default.
    /// </summary>
    protected virtual DisplayType GetRewardVisibility(QuestReward _reward)
    {
        return _reward.visibility == QuestRewardVisibility.Hidden ? DisplayType.Hidden : DisplayType.Normal;
    }

    /// <summary>
    /// Sends the person to where it gives its order (at once when _instant); false when it has
    /// no order or no view. The person walks there and arrives in OnStop.
    /// </summary>
    public virtual bool TrySendToQuest(bool _instant)
    {
        if (Quest == null || unit == null)
            return false;

        if (_instant)
        {
            isMoving = false;
            onGlobalArrived.Execute(this);
            onArrived.Execute(this);
        }
        else
        {
            isMoving = true;
            unit.MoveAroundGlobal();
        }

        return true;
    }

    /// <summary>
    /// The unit stopped: a person walking to its order arrives and reminds of it.
    /// </summary>
    protected virtual void OnStop(Unit _unit)
    {
        if (isMoving)
        {
            isMoving = false;
            map.IsClickableReset(this);
            onGlobalArrived.Execute(this);
            onArrived.Execute(this);
        }

        if (IsWaitingForQuest)
            onQuestRemind.Execute(this, Quest);
    }

    /// <summary>
    /// Sets the person walking (it hears its unit's stops).
    /// </summary>
    protected virtual void StartMoving()
    {
        ApplyOnStop();
    }

    /// <summary>
    /// Walks on, as after a stop (a window closed on it).
    /// </summary>
    public void MoveStart()
    {
        if (unit == null || unit.IsMoving)
            return;

        StartMoving();
    }

    /// <summary>
    /// Stops the walk; the stop made on purpose is not heard as an arrival.
    /// </summary>
    public void MoveStop()
    {
        if (unit == null)
            return;

        DisapplyOnStop();
        unit.Stop();
    }

    protected void ApplyOnStop()
    {
        if (onStopApplied || unit == null)
            return;

        unit.OnStop += OnStop;
        onStopApplied = true;
    }

    protected void DisapplyOnStop()
    {
        if (!onStopApplied)
            return;

        if (unit != null)
            unit.OnStop -= OnStop;
        onStopApplied = false;
    }

    protected override void OnViewEnable()
    {
        base.OnViewEnable();

        unit = ViewObject.GetComponent<TownUnit>();
        ApplyOnStop();
    }

    protected override void OnViewDisable()
    {
        DisapplyOnStop();
        unit = null;
        isMoving = false;

        base.OnViewDisable();
    }

    public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
    {
        if (map != null)
            map.OnSelectFirst -= OnSelect;

        base.Destroy(_isClearing, _removeViewObject);

        OnNPCDestroy.Execute(this);
    }

    /// <summary>
    /// The order is kept in the person's save (key "q") and given back to the tasks on load.
    /// </summary>
    public override JsonObject Serialize()
    {
        JsonObject data = base.Serialize();
        if (Quest != null)
            data["q"] = Quest.Serialize();
        if (CurrentEntityState != EntityState.NONE)
            data["st"] = (int) CurrentEntityState;
        return data;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);

        JsonObject quest = JSONHelper.Get(_data, "q", (JsonObject) null);
        Quest = quest != null ? Player.Tasks.AddQuest(quest) : null;
        CurrentEntityState = (EntityState) JSONHelper.Get(_data, "st", 0);
    }
}
