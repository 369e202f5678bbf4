/*
 * Runs a delivery station: it keeps a board of car quests, sends a Vehicle away for a cooldown job
 * through ComponentJobQueue, and lets the player collect the active quest's reward when the
 * vehicle comes back. The board size comes from an expression on player level.
 * GenerateCarQuestInfo builds each quest from a task-database generator, or builds a randomized
 * special quest when the player holds a surplus item. DeletedCarQuestsManager keeps removed
 * quests: they stay on the board, are skipped when counting ready quests, and are saved
 * separately. CheckQuestReady counts ready quests, raises OnOrderCountChange and switches the view
 * animator between its start and end states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnityEngine;
using Random = UnityEngine.Random;

[RequireComponent(typeof(ComponentJobQueue))]
[RequireComponent(typeof(ComponentMapObject))]
public class EntityDelivery : EntityBase
{
    [Tooltip("Уровень, необходимый для разблокирования автостанции")]
    public int Level;

    bool isFirstQuest = false;

    private ComponentJobQueueData jobs;

    /// <summary>
    /// Maps removed quests to a long stored as "qtime". RefreshCarQuests and Deserialize put these
    /// quests back on the board, and Serialize writes them under "delquests" instead of the board
    /// array.
    /// </summary>
    public Dictionary<CarQuestInfo, long> DeletedCarQuestsManager = new Dictionary<CarQuestInfo, long>();

    public Helicopter Vehicle
    {
        get;
        set;
    }

    public bool CanTakeReward
    {
        get;
        set;
    }

    public CarQuestInfo ActiveCarQuest
    {
        get;
        set;
    }


    public List<string> EnabledNames
    {
        get;
        set;
    }

    /// <summary>
    /// Evaluated with L set to the player level. With the default "L * 10", level 5 gives 50.
    /// </summary>
    public int Cooldown
    {
        get
        {
            return cooldown.EvaluateToInt(new Expression.Arg("L", Player.level));
        }
    }

    [Tooltip("Количество заказов, доступных на доске")]
    [SerializeField]
    [ExpressionArgument("L", 1, "Уровень игрока")]
    private Expression taskCount = new Expression("min(9, 2 + L * 0.25)");

    public virtual int TaskCount
    {
        get
        {
            return taskCount.EvaluateToInt(new Expression.Arg("L", Player.level));
        }
    }

    public long NextArriveTime
    {
        get;
        set;
    }

    public System.Action OnTakeReward;

    public System.Action OnReturn;

    public Action<int> OnOrderCountChange;

    [Tooltip("Количество наименований квестов (quest_name#i#)")]
    public int DeliveryQuestNamesCount;

    bool anyQuestReady = false;

    private List<CarQuestInfo> carQuests = new List<CarQuestInfo>();
    /// <summary>
    /// Reading this property on an empty board rebuilds the board first through RefreshCarQuests.
    /// </summary>
    public List<CarQuestInfo> CarQuests
    {
        get
        {
            if (carQuests.Count < 1)
            {
                RefreshCarQuests();
            }
            return carQuests;
        }
    }

    private void OnLevelUp(Mimenia.SDK.Player obj)
    {
        UpdateQuestCount();
    }

    private void OnItemsUpdated(int pId, int pCount, StatisticTag pStatisticTag)
    {
        CheckQuestReady();
    }

    /// <summary>
    /// EnabledNames becomes a pool of "quest_name1" to "quest_nameN". GenerateCarQuestInfo draws
    /// names from it, and TakeCarReward puts a name back after its quest is finished.
    /// </summary>
    protected override void Init()
    {
        base.Init();
        if (Player.Quests != null)
        {
            EnabledNames = new List<string>();
            for (int i = 1; i <= DeliveryQuestNamesCount; i++)
            {
                EnabledNames.Add("quest_name" + i);
            }
        }
        Mimenia.SDK.Player.OnLevelUp += OnLevelUp;
        jobs = this.GetData<ComponentJobQueueData>();
        var mapObj = this.GetData<ComponentMapObjectData>();
        // Tapping the map object is routed to OnTap, which collects a waiting reward.
        mapObj.OnSelectFirst += OnTap;
    }

    public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
    {
        base.Destroy(_isClearing, _removeViewObject);
        Mimenia.SDK.Player.OnLevelUp -= OnLevelUp;
    }

    protected override void OnViewEnable()
    {
        if (Player.Quests != null)
        {
            Player.Items.ItemsUpdatedEvent += OnItemsUpdated;
        }
        // Below the unlock level the vehicle and job logic is skipped.
        if (Level > Player.level)
        {
            return;
        }
        // With no job, or fewer than 3 time units left on the current job, the vehicle is sped
        // straight back and Return runs. Otherwise Return waits for the job to finish.
        if (!jobs.GotJob() || jobs.GetCurrentJob().Timer < 3)
        {
            Vehicle.SpeedUp(Return);
        }
        else
        {
            jobs.OnProduceFinish += OnJobFinish;
        }
        CheckQuestReady();
    }

    protected override void OnViewDisable()
    {
        if (Player.Quests != null)
        {
            Player.Items.ItemsUpdatedEvent -= OnItemsUpdated;
        }
        jobs.OnProduceFinish -= OnJobFinish;
    }

    /// <summary>
    /// Finishes the current job at once. Setting NextArriveTime to -1 leaves StartQuest unblocked,
    /// because StartQuest only refuses values above 0. No reward is offered after this call.
    /// </summary>
    public void SpeedUp(Vehicle.EventHandler onReturn = null)
    {
        CanTakeReward = false;
        NextArriveTime = -1;
        jobs.DoCurrentJob();
        if (Vehicle != null)
        {
            Vehicle.SpeedUp(onReturn);
        }
    }

    public void Return()
    {
        NextArriveTime = 0;
        // A reward is offered only when a quest was active during the trip.
        CanTakeReward = ActiveCarQuest != null;
        if (OnReturn != null)
        {
            OnReturn();
        }
        jobs.OnProduceFinish -= OnJobFinish;
        // The camera focuses on the vehicle once, on the first return after ForceStart.
        if (CanTakeReward && isFirstQuest)
        {
            Mimenia.SDK.GUI.GUIManager.Instance.CallInQueue(() => GameCamera.instance.ShowObject(Vehicle.transform, null, false, default(Vector3), true), false, false, false, true);
            isFirstQuest = false;
        }
    }

    /// <summary>
    /// Returns false in every case. When the vehicle exists and a reward is waiting, the tap also
    /// collects that reward.
    /// </summary>
    public bool OnTap(bool isCurrent)
    {
        if (isCurrent && Vehicle != null)
        {
            if (CanTakeReward)
            {
                TakeCarReward();
                return false;
            }
            else
            {
                return false;
            }
        }
        return false;
    }

    void UpdateQuestCount()
    {
        // The board only grows here. When TaskCount drops, existing quests are kept.
        if (TaskCount > carQuests.Count)
        {
            for (int i = carQuests.Count; i < TaskCount; i++)
            {
                carQuests.Add(GenerateCarQuestInfo());
            }
        }
        CheckQuestReady();
    }

    public void CheckQuestReady()
    {

        Animator anim = this.GetViewComponentInChildren<Animator>();
        var readyQuestCount = 0;
        foreach (var carQuest in CarQuests)
        {
            // A quest counts as ready if IsReady holds and no deleted quest has the same Number.
            var ready = carQuest.IsReady() && !DeletedCarQuestsManager.Keys.ToList().Contains(x => x.Number == carQuest.Number);
            if (ready)
            {
                readyQuestCount++;
            }
        }
        OnOrderCountChange.Execute(readyQuestCount);
        // The animator cross-fades only when the count moves between zero and non-zero. A change
        // from 2 to 3 ready quests, for example, leaves the animation alone.
        if (anim != null && anyQuestReady != (readyQuestCount != 0))
        {
            anyQuestReady = readyQuestCount != 0;
            if (anyQuestReady)
            {
                anim.CrossFade("start", 0);
            }
            else
            {
                anim.CrossFadeInFixedTime("end", 0);
            }
        }
    }

    public static event Action OnCarQuestDone;

    /// <summary>
    /// Order matters: OnTakeReward lets the view pay out from ActiveCarQuest, so it must run before
    /// ActiveCarQuest is cleared. The quest's name is then returned to the pool.
    /// </summary>
    public void TakeCarReward()
    {
        if (ActiveCarQuest != null)
        {
            if (OnCarQuestDone != null)
            {
                OnCarQuestDone();
            }
            if (ActiveCarQuest.quest != null)
            {
                Player.Tasks.QuestComplete(ActiveCarQuest.quest);
            }
            if (OnTakeReward != null)
            {
                OnTakeReward();
            }
            EnabledNames.Add(ActiveCarQuest.Name);
            ActiveCarQuest = null;
            CanTakeReward = false;
        }
    }

    public void StartQuest()
    {
        // A positive NextArriveTime means the vehicle is already out, so a second send is refused.
        if (NextArriveTime > 0L)
        {
            return;
        }
        jobs.AddJob(Cooldown);
        jobs.OnProduceFinish += OnJobFinish;
        Vehicle.Send(Return);
        // Records the total trip length: the cooldown job plus the vehicle's return time.
        NextArriveTime = Cooldown + Vehicle.ReturnTime;
    }

    private void OnJobFinish(ComponentJobQueueData componentJob, EntityJob job)
    {
        // When the cooldown job finishes, the vehicle is summoned back and Return runs on arrival.
        if (Vehicle != null)
        {
            Vehicle.Summon(Return, 0);
        }
    }

    /// <summary>
    /// Marks the next return as the first quest, so Return focuses the camera. If the vehicle is
    /// available, onComplete runs at once; otherwise the vehicle is summoned with 5, where
    /// OnJobFinish passes 0.
    /// </summary>
    public void ForceStart(Vehicle.EventHandler onComplete)
    {
        isFirstQuest = true;
        CanTakeReward = false;
        NextArriveTime = -1L;
        if (Vehicle.available)
        {
            onComplete();
        }
        else
        {
            Vehicle.Summon(onComplete, 5);
        }
    }

    /// <summary>
    /// Deleted quests go onto the board first. New quests, checked for overflow, then fill the
    /// board up to TaskCount. If there are as many deleted quests as TaskCount or more, nothing new
    /// is generated.
    /// </summary>
    public void RefreshCarQuests()
    {
        carQuests.Clear();
        var questsFromSave = 0;
        foreach (var quest in DeletedCarQuestsManager)
        {
            carQuests.Add(quest.Key);
            questsFromSave++;
        }
        for (int i = questsFromSave; i < TaskCount; i++)
        {
            carQuests.Add(GenerateCarQuestInfo(true));
        }
    }

    public CarQuestInfo GetSpecialQuest()
    {
        foreach (var item in carQuests)
        {
            if (item.IsSpecialQuest)
            {
                return item;
            }

        }
        return null;
    }

    /// <summary>
    /// Starts from a generator quest registered with the player's tasks and wraps each of its
    /// tasks. When checkOverflow is set and the quest is not Premade, a special quest may replace
    /// it.
    /// </summary>
    public CarQuestInfo GenerateCarQuestInfo(bool checkOverflow = false)
    {
        QuestInfo quest = Mimenia.SDK.Player.Current.Tasks.AddQuest(TaskDatabase.instance[carGenerator]);
        CarQuestInfo result = new CarQuestInfo();
        result.quest = quest;
        result.tasks = new OtherQuestTask[quest.tasks.Count];
        for (int i = 0; i < quest.tasks.Count; i++)
        {
            result.tasks[i] = new OtherQuestTask(result, quest.tasks[i].Item, quest.rewards.ToItems());
        }


        var availableItems = new List<int>(Player.Quests.QuestItemList());

        if (quest.complex != QuestComplexity.Premade && checkOverflow)
        {
            int overflowCount = 0;
            int id = 0;
            // Picks the item with the largest held count that is at least minOverflowCount. With
            // the default 10, counts of 9, 12 and 15 select the item held 15 times.
            foreach (var itemId in availableItems)
            {
                var itemCount = Mimenia.SDK.Player.Current.Items.ItemCount(itemId);
                if (itemCount >= minOverflowCount && itemCount > overflowCount)
                {
                    id = itemId;
                    overflowCount = itemCount;
                }
            }

            CarQuestInfo active = GetSpecialQuest();

            // A special quest is built only when there is a surplus item, at least one settings
            // entry exists, and no current special quest is on the board (or the current one is
            // deleted or active).
            if (id != 0 && (active == null || DeletedCarQuestsManager.ContainsKey(active) || active == ActiveCarQuest) && specialCarQuests.Count != 0)
            {
                var specialSettings = specialCarQuests[Random.Range(0, specialCarQuests.Count)];
                int storeItemCount = Random.Range(specialSettings.StorageItemMinTypeCount, specialSettings.StorageItemMaxTypeCount + 1);
                int otherItemCount = Random.Range(specialSettings.OtherItemMinTypeCount, specialSettings.OtherItemMaxCount + 1);

                // One goal slot, then the storage slots, then the other slots. The total is capped
                // at the number of available items, because each slot uses a different item.
                OtherQuestTask[] allTask = new OtherQuestTask[Math.Min(1 + storeItemCount + otherItemCount, availableItems.Count)];
                result = new CarQuestInfo();
                result.IsSpecialQuest = true;
                for (int i = 0; i < allTask.Length; i++)
                {
                    var itemId = 0;
                    var count = 0;
                    if (i == 0)
                    {
                        itemId = id;
                        count = Random.Range(specialSettings.GoalItemMinCount, specialSettings.GoalItemMaxCount + 1);
                    }
                    else if (i > 0 && i < 1 + storeItemCount)//Предметы на складе
                    {
                        foreach (var handledItemId in availableItems)
                        {
                            var itemCount = Mimenia.SDK.Player.Current.Items.ItemCount(handledItemId);
                            if (itemCount > 0)
                            {
                                itemId = handledItemId;
                                count = Random.Range(1, Math.Min(Mimenia.SDK.Player.Current.Items.ItemCount(handledItemId) + 1, 5));

                                break;
                            }
                        }

                    }
                    // Slots with no item chosen yet get a random remaining item with a count from
                    // 1 to 4.
                    if (itemId == 0)
                    {
                        itemId = availableItems[Random.Range(0, availableItems.Count)];
                        count = Random.Range(1, 5);
                    }
                    var requiredItem = new Item(itemId, count);
                    // Rewards grow with the amount: coins are BasicPrice × count and experience is
                    // ExpOnUse × count.
                    Item[] rewards = new Item[]
                    {
                      new Item(Mimenia.SDK.Player.Current.Items.Coins.id, requiredItem.Data.BasicPrice * count),
                      new Item(Mimenia.SDK.Player.Current.Items.Experience.id, (int) requiredItem.Data.ExpOnUse * count),

                    };
                    var task = new OtherQuestTask(null, requiredItem, rewards);
                    allTask[i] = task;
                    // Removing the chosen id keeps later slots from picking the same item,
                    // including the goal item.
                    availableItems.Remove(itemId);
                }
                result.tasks = allTask;

            }
        }

        if (result != null)
        {
            // The name is drawn from the player's EntityDelivery entity, and the method returns
            // null if there is none. Once the pool is empty, a random quest_name from 1 to
            // DeliveryQuestNamesCount is used, and it may repeat.
            var delivery = Player.Entities.GetEntity<EntityDelivery>();
            if (delivery == null)
            {
                return null;
            }
            if (delivery.EnabledNames.Count > 0)
            {
                var nameIndex = Random.Range(0, delivery.EnabledNames.Count);
                result.Name = delivery.EnabledNames[nameIndex];
                delivery.EnabledNames.Remove(result.Name);
            }
            else
            {
                var nameIndex = Random.Range(1, delivery.DeliveryQuestNamesCount + 1);
                result.Name = "quest_name" + nameIndex;
            }


        }
        return result;
    }

    [Tooltip("Количество айтемов, вызывающее генерацию специальных квестов")]
    [SerializeField]
    private int minOverflowCount = 10;

    /// <summary>
    /// Settings for one kind of special quest. Each min/max pair is inclusive, because the code
    /// adds 1 to the exclusive integer maximum of Random.Range.
    /// </summary>
    [Serializable]
    class SpechialCarQuest
    {
        [Tooltip("Минимальное количество целевой сущности")]
        public int GoalItemMinCount;

        [Tooltip("Максимальное количество целевой сущности")]
        public int GoalItemMaxCount;

        [Tooltip("Минимальное количество сущностей, которые точно есть на складе")]
        public int StorageItemMinTypeCount;

        [Tooltip("Максимальное количество сущностей, которые точно есть на складе")]
        public int StorageItemMaxTypeCount;

        [Tooltip("Минимальное количество прочих сущностей")]
        public int OtherItemMinTypeCount;

        [Tooltip("Максимальное количество прочих сущностей")]
        public int OtherItemMaxCount;
    }

    [Tooltip("Настройки специальных квестов доставки")]
    [SerializeField]
    private List<SpechialCarQuest> specialCarQuests = new List<SpechialCarQuest>();

    [Tooltip("Время генерации нового квеста в секундах")]
    public long NewCarQuestTime = 60L;

    [IdAttribute(typeof(TaskDatabase))]
    [Tooltip("Генератор машинки")]
    [SerializeField]
    private int carGenerator = 1;

    [SerializeField]
    [ExpressionArgument("L", 0, "Уровень игрока")]
    private Expression cooldown = new Expression("L * 10");

    /// <summary>
    /// Saves the active quest as "carqst", the deleted quests with their times as "delquests", the
    /// arrival time as "t", and the non-deleted board quests as "carquest".
    /// </summary>
    public override JsonObject Serialize()
    {
        var data = base.Serialize();
        if (ActiveCarQuest != null)
        {
            data["carqst"] = ActiveCarQuest.Serialize();
        }

        JsonArray serializedDelCarQuests = new JsonArray();
        foreach (var de in DeletedCarQuestsManager)
        {
            JsonObject dataDeleted = new JsonObject();
            dataDeleted.Add("qtime", de.Value);
            dataDeleted.Add("delq", de.Key.Serialize());
            serializedDelCarQuests.Add(dataDeleted);
        }
        data.Add("delquests", serializedDelCarQuests);

        data.Add("t", NextArriveTime);


        JsonArray arrayData = new JsonArray();
        foreach (var item in CarQuests)
        {
            if (DeletedCarQuestsManager.ContainsKey(item)) //Пропускаем удалённые.
            {
                continue;
            }
            JsonObject dataObj = new JsonObject();
            dataObj.Add("carq", item.Serialize());
            arrayData.Add(dataObj);
        }
        data.Add("carquest", arrayData);
        return data;
    }

    /// <summary>
    /// A saved active quest clears the board before the rest is read. Deleted quests are read in
    /// reverse order and added both to the manager and the board, and the saved board quests
    /// follow. base.Deserialize runs last.
    /// </summary>
    public override void Deserialize(JsonObject _data)
    {
        if (JSONHelper.Get(_data, "carqst", (JsonObject)null) != null)
        {
            ActiveCarQuest = new CarQuestInfo();
            ActiveCarQuest.Deserialize(JSONHelper.Get(_data, "carqst", (JsonObject)null), Player);
            carQuests.Clear();
        }

        DeletedCarQuestsManager.Clear();

        var deletedQuests = JSONHelper.Get(_data, "delquests", (JsonArray)null);
        if (deletedQuests != null)
        {
            for (int i = deletedQuests.Count - 1; i >= 0; i--)
            {
                var handledData = (JsonObject)deletedQuests[i];
                var carQuest = new CarQuestInfo();
                carQuest.Deserialize(JSONHelper.Get(handledData, "delq", (JsonObject)null), Player);
                DeletedCarQuestsManager.Add(carQuest, JSONHelper.Get(handledData, "qtime", 0L));
                carQuests.Add(carQuest);
            }
        }

        NextArriveTime = JSONHelper.Get(_data, "t", 0L);

        var carQ = JSONHelper.Get(_data, "carquest", (JsonArray)null);
        if (carQ != null)
        {
            for (int i = 0; i < carQ.Count; i++)
            {
                var dataObj = (JsonObject)carQ[i];
                var carQItem = new CarQuestInfo();
                carQItem.Deserialize(JSONHelper.Get(dataObj, "carq", (JsonObject)null), Player);
                carQuests.Add(carQItem);
            }
        }
        base.Deserialize(_data);
    }
}
