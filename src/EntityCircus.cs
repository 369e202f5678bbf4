/*
 * Runs a repeating set of circus orders for the player. Generate cancels any unfinished orders and
 * milestone rewards, then adds the new order quests plus one reward quest per RewardSettings
 * entry. CompleteTask pays for an order, completes it, and then completes each reward whose
 * threshold the completed count has reached; OnBeforeTaskComplete and OnTaskComplete are raised
 * around that work. OnGenerate and OnTaskComplete both lead to RefreshClickable, which raises
 * OnComplete with whether all orders are done. Serialize and Deserialize both regenerate the set
 * when the date has changed or the NextAvailable cooldown has passed.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Plugins.PushNotifications;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;

public class EntityCircus : EntityBase, ISender
{
    [Id(typeof(TaskDatabase))] public int TaskGenerator;
    public int Level = 1;
    [SerializeField] private RewardSetting[] RewardSettings = new RewardSetting[0];
    public long NextAvailable;
    [NonSerialized] public QuestInfo[] Tasks = new QuestInfo[0];
    [NonSerialized] public QuestInfo[] Rewards = new QuestInfo[0];
    private DateTime lastComplete = new DateTime();

    private ComponentMapObjectData map;

    /// <summary>
    /// NextAvailable of zero or less means there is no cooldown; otherwise it is compared with
    /// Clocks.time in seconds, as OnTap's minute display shows. At least one order must also exist.
    /// </summary>
    public bool IsAvailable => (NextAvailable <= 0 || Clocks.time >= NextAvailable) && Tasks.CountSafe() > 0;
    public bool IsUnlocked => Player.level >= Level;
    

    public event Action<EntityCircus, bool> OnComplete;
    public event Action<EntityCircus> OnGenerate;
    public event Action<EntityCircus, QuestInfo> OnBeforeTaskComplete;
    public event Action<EntityCircus, QuestInfo> OnTaskComplete;

    

    public int TasksComplete
    {
        get
        {
            int count = 0;
            foreach (var task in Tasks)
                if (task.state == QuestState.Complete)
                    ++count;
            return count;
        }
    }

    public bool IsAllComplete => IsUnlocked && TasksComplete == Tasks.Length;

    protected override void Init()
    {
        base.Init();
        map = GetData<ComponentMapObjectData>();
        map.IsDraggable = false;
        map.OnSelectFirst += OnTap;
        OnTaskComplete += SetClickable;
        OnGenerate += SetClickable;
        RefreshClickable();
    }

    private void SetClickable(EntityCircus _entityCircus)
    {
        RefreshClickable();
    }

    private void SetClickable(EntityCircus _entityCircus, QuestInfo _questInfo)
    {
        RefreshClickable();
    }

    /// <summary>
    /// Completion here ignores the lock, unlike IsAllComplete, and an empty order list counts as
    /// complete. OnComplete is raised on every call, even when nothing has changed.
    /// </summary>
    private void RefreshClickable()
    {
        bool isComplete = TasksComplete == Tasks.Length;
        if (isComplete)
            map.IsClickableReset(this);
        else
            map.IsClickableSet(this, false, 99);

        OnComplete?.Execute(this, isComplete);

    }

    /// <summary>
    /// Level-up is watched only while the circus is locked; OnLeveledUp unsubscribes itself once
    /// the level is reached.
    /// </summary>
    public override void Start()
    {
        base.Start();
        if(!IsUnlocked)
            Player.OnLevelUp += OnLeveledUp;
        if(Tasks.Length==0)
            Generate();
    }

    public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
    {
        base.Destroy(_isClearing, _removeViewObject);
        Player.OnLevelUp-= OnLeveledUp;
    }

    private void OnLeveledUp(Player _player)
    {
        if(!IsUnlocked)
            return;
        if(Tasks.Length==0)
            Generate();
        Player.OnLevelUp-= OnLeveledUp;
    }

    /// <summary>
    /// Only acts once every order is done, since open orders are completed through their boxes. A
    /// new day or a passed cooldown regenerates the orders. Otherwise a pending cooldown shows the
    /// remaining minutes rounded up, so 150 seconds left shows 3. Returns true in every branch.
    /// </summary>
    private bool OnTap(bool _b)
    {
        if (!IsUnlocked)
        {
            SoaringText.instance.Init(Level, 1f);
            return true;
        }
        if (TasksComplete == Tasks.Length)
        {
            if (Player.IsDateChangedNow || (NextAvailable > 0 && Clocks.time >= NextAvailable))
                Generate();
            else if(NextAvailable > 0)
                SoaringText.instance.Init(Language.Get("circus_soon", Mathf.CeilToInt((NextAvailable - Clocks.time) / 60f).ToString() ));
            else
                SoaringText.instance.Init("circus_next".Localize());
        }
        return true;
    }
    

    /// <summary>
    /// Completed quests are left as they are, and unfinished ones are cancelled before the arrays
    /// are replaced.
    /// </summary>
    private void Generate()
    {
        if(!IsUnlocked)
            return;
        if (Tasks != null)
        {
            foreach (var task in Tasks)
            {
                if (task.state == QuestState.Complete)
                    continue;
                Player.Tasks.QuestCancel(task);
            }
        }
        if (Rewards != null)
        {
            foreach (var task in Rewards)
            {
                if (task.state == QuestState.Complete)
                    continue;
                Player.Tasks.QuestCancel(task);
            }
        }
        TaskData taskData = TaskDatabase.instance[TaskGenerator];
        // The order count is the last setting's threshold: with thresholds 3, 6 and 9 this makes 9
        // orders.
        int count = RewardSettings.Last().CompleteCount;
        Tasks = new QuestInfo[count];
        for (int i = 0; i < Tasks.Length; i++)
            Tasks[i] = Player.Tasks.AddQuest(taskData);
        Rewards = new QuestInfo[RewardSettings.Length];
        for (var index = 0; index < RewardSettings.Length; index++)
        {
            var reward = RewardSettings[index];
            Rewards[index] = Player.Tasks.AddQuest(TaskDatabase.instance[reward.RewardGenerator]);
        }

        // Clearing NextAvailable ends any cooldown, so IsAvailable then depends only on having
        // orders.
        NextAvailable = 0;
        OnGenerate?.Execute(this);
    }

    /// <summary>
    /// If the player is short of items, the purchase flow gets a callback that retries with default
    /// arguments, so the retry both takes the items and pays the rewards.
    /// </summary>
    public void CompleteTask(QuestInfo _task, bool _takeItems = true, bool _giveReward = true)
    {
        if(_task == null)
            return;
        Item[] costItems = _QuestHelper.ToItems(_task.tasks);
        if (_takeItems && !Player.Items.CanRemoveItems(costItems))
            {
                Payment.PurchaseShortage(costItems, StatisticTag.QUEST, () => CompleteTask(_task), null, ViewGameObject);
                return;
            }
        // Raised before any items move, so listeners can buffer the item effects that follow.
        OnBeforeTaskComplete?.Execute(this, _task);
        Player.Tasks.QuestComplete(_task);
        // Read after QuestComplete, so the count includes this order.
        int count = TasksComplete;
        if (_takeItems)
            Player.Items.RemoveItems(costItems, ViewGameObject, StatisticTag.QUEST);
        if (_giveReward)
            Player.Items.AddItems(_QuestHelper.ToItems(_task.rewards), ViewGameObject, StatisticTag.QUEST, displayType: DisplayType.Normal);
        // Rewards[i] pairs with RewardSettings[i]. With thresholds 3, 6 and 9 and a count of 6,
        // the first two rewards complete unless they already have. A reward quest pays the items
        // in its tasks list. Without _giveReward, the reward quests still complete but pay
        // nothing.
        for (var i = 0; i < Rewards.Length; i++)
        {
            var reward = Rewards[i];
            if(reward.state == QuestState.Complete)
                continue;
            int complete = RewardSettings[i].CompleteCount;
            if(count < complete)
                continue;
            Player.Tasks.QuestComplete(reward);
            if(!_giveReward)
                continue;
            Player.Items.AddItems(_QuestHelper.ToItems(reward.tasks), ViewGameObject, StatisticTag.QUEST, displayType: DisplayType.Normal);
        }
        lastComplete = DateTime.Now;
        OnTaskComplete?.Execute(this, _task);
    }

    

    /// <summary>
    /// Regenerates first under the same rule as OnTap, so the saved orders are the new set. The "n"
    /// key is written only while a cooldown is set, and Deserialize reads it back as 0 otherwise.
    /// </summary>
    public override JsonObject Serialize()
    {
        var data = base.Serialize();
        if (Player.IsDateChangedNow || (NextAvailable > 0 && Clocks.time >= NextAvailable))
            Generate();
        data["t"] = Tasks.Serialize();
        data["r"] = Rewards.Serialize();
        if(NextAvailable > 0)
            data["n"] = NextAvailable;
        data["l"] = lastComplete.ToBinary();
        return data;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        NextAvailable = _data.Get("n", 0L);
        lastComplete = DateTime.FromBinary(_data.Get("l", 0L));
        // The empty branch sends a changed date or a passed cooldown on to Generate below, and so
        // does a save that lacks either array.
        if (Player.IsDateChanged || (NextAvailable > 0 && Clocks.time >= NextAvailable))
        {
        }
        else if (_data.Get("t", (JsonArray) null) is { } tasks && _data.Get("r", (JsonArray) null) is { } rewards)
        {
            Tasks = new QuestInfo[tasks.Count];
            for (int i = 0; i < tasks.Count; i++)
                Tasks[i] = Player.Tasks.AddQuest((JsonObject) tasks[i]);
            
            Rewards = new QuestInfo[rewards.Count];
            for (int i = 0; i < rewards.Count; i++)
                Rewards[i] = Player.Tasks.AddQuest((JsonObject) rewards[i]);
            RefreshClickable();
            return;
        }

        Generate();
    }

    /// <summary>
    /// While a cooldown remains, the notification fires when it ends, dt seconds away. Otherwise it
    /// fires 24 hours after the last completed order if that time is still ahead. A lastComplete
    /// that was never set lies far in the past, so null is returned.
    /// </summary>
    public Message PushMessage()
    {
        long dt = NextAvailable - Clocks.time;
        if(dt > 0)
            return new Message("circus", dt, textId:"NOTIF_CIRCUS", true);
        var dtc = lastComplete + new TimeSpan(24, 0, 0);
        if (dtc > DateTime.Now)
            return new Message("circus", (long)(dtc - DateTime.Now).TotalSeconds, textId: "NOTIF_CIRCUS");
        return null;
    }

    [Serializable]
    public class RewardSetting
    {
        [Id(typeof(TaskDatabase)), Tooltip("Генератор награды")] public int RewardGenerator;
        [Tooltip("Необходимое число выполненных заказов для получения награды")] public int CompleteCount = 1;
    }
}
