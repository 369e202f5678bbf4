/*
 * Manages a port that holds a set of item requests built from generated quests, sends a ship once
 * they are done or skippable, and pays out their rewards when the ship is back. Generate fills
 * Requests with BoxCount quests from the task generator. A tap goes to OnSelect(bool), which
 * either offers SendShip or, when the ship is back, calls TakeRewards. SendShip sets
 * NextArriveTime from the Cooldown expression and starts a per-second coroutine on the view; when
 * the time is reached it summons the ship, and ShipReturn decides whether rewards await
 * collection. TakeRewards grants the rewards and regenerates the requests two seconds later. Send
 * counters, arrival time, the sent flag and the requests are saved under short JSON keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using Mimenia.SDK;
using Mimenia.SDK.Plugins.PushNotifications;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Plugins;

/// <summary>
/// Порт, выдает квесты на льготных условиях и отправляет лодку
/// </summary>
[RequireComponent(typeof(ComponentMapObject))]
public class EntityPort : EntityRepairable, ISender
{
    /// <summary>
    /// Заявка на товар
    /// </summary>
    public class Request
    {
        /// <summary>
        /// Предмет
        /// </summary>
        public Item Item;

        /// <summary>
        /// Выполнен?
        /// </summary>
        public bool IsComplete;

        /// <summary>
        /// Кол-во очков опыта
        /// </summary>
        public short ExpReward;

        /// <summary>
        /// Награда за выполнение
        /// </summary>
        public Item[] Rewards;

        /// <summary>
        /// Квест-основа
        /// </summary>
        public QuestInfo BaseQuest;

        public Request(QuestInfo _quest)
        {
            // Only the first task's item is kept on the request; any further tasks stay only in
            // BaseQuest.
            if(_quest.tasks.Count > 1)
                Debug.LogWarning("Train got a task with " + _quest.tasks.Count + " requests. Only first item saved.");

            // A quest with no tasks leaves Item null.
            Item = _quest.tasks.Count > 0 ? _quest.tasks[0].Item : null;
            BaseQuest = _quest;

            List<Item> items = new List<Item>(_quest.rewards.Count);
            foreach(QuestReward reward in _quest.rewards)
            {
                // A reward whose item is the experience item sets ExpReward to its count, and a
                // later one overwrites an earlier one. Every other reward adds its Item to Rewards
                // without its count.
                if(reward.Item.id == ItemDatabase.instance.expId)
                {
                    ExpReward = (short)reward.itemCount;
                }
                else
                {
                    items.Add(reward.Item);
                }
            }
            Rewards = items.ToArray();
        }

        public Request(JsonObject _data, Player _player)
        {
            Deserialize(_data, _player);
        }

        /// <summary>
        /// Uses the keys "i", "c", "e", "r" and "q". "c" is written only when true, because
        /// Deserialize reads a missing "c" as false.
        /// </summary>
        public JsonObject Serialize()
        {
            JsonObject result = new JsonObject();
            result["i"] = Item.Serialize();
            if(IsComplete)
                result["c"] = true;
            result["e"] = this.ExpReward;
            var rew = new JsonArray(Rewards.Length);
            for(int i = 0; i < Rewards.Length; i++)
                rew.Add(Rewards[i].Serialize());
            result["r"] = rew;
            result["q"] = BaseQuest.Serialize();

            return result;
        }

        /// <summary>
        /// A missing "r" gives an empty Rewards array. The quest is registered again in the
        /// player's task list and marked as a boat quest, so _player must be supplied.
        /// </summary>
        public void Deserialize(JsonObject _data, Player _player)
        {
            Item = new Item(JSONHelper.Get<JsonObject>(_data, "i", null));
            IsComplete = JSONHelper.Get<bool>(_data, "c", false);
            ExpReward = JSONHelper.Get<short>(_data, "e", 0);

            JsonArray tmpRew = JSONHelper.Get<JsonArray>(_data, "r", null);
            if(tmpRew != null)
            {
                Rewards = new Item[tmpRew.Count];
                // Fills by index from the end, which keeps the saved order.
                for(int i = tmpRew.Count - 1; i >= 0; i--)
                    Rewards[i] = new Item((JsonObject)tmpRew[i]);
            }
            else
                Rewards = new Item[0];

            BaseQuest = _player.Tasks.AddQuest(JSONHelper.Get<JsonObject>(_data, "q", null));
            BaseQuest.type = QuestType.Boat;
        }
    }

    [Header("Tasks")]

    /// <summary>
    /// Генератор заявок
    /// </summary>
    [SerializeField, Id(typeof(TaskDatabase))]
    int requestGenerator;

    /// <summary>
    /// Кол-во отправок за сегодня
    /// </summary>
    [NonSerialized]
    public int SendCountToday;

    /// <summary>
    /// Кол-во отправок всего
    /// </summary>
    [NonSerialized]
    public int SendCount;

    /// <summary>
    /// Время окончания таймера
    /// </summary>
    [NonSerialized]
    public long NextArriveTime;

    /// <summary>
    /// Корабль отправлен?
    /// </summary>
    bool isSent;

    #region Private Fields

    /// <summary>
    /// Обертка для клика
    /// </summary>
    protected ComponentMapObjectData map;

    /// <summary>
    /// Таймер ожидания возвращения
    /// </summary>
    Coroutine waitRoutine;

    /// <summary>
    /// Контроллер корабля
    /// </summary>
    DeskShipController shipController;

    /// <summary>
    /// Аниматор корпуса порта
    /// </summary>
    Animator anim;

    /// <summary>
    /// Заявки порта
    /// </summary>
    public Request[] Requests = new Request[0];

    #endregion

    #region Field

    /// <summary>
    /// Кол-во позиций заявок
    /// </summary>
    public int BoxCount = 3;

    #endregion

    #region Properties

    /// <summary>
    /// Уровень
    /// </summary>
    public int Level { get { return RepairInfo.Level; } }

    /// <summary>
    /// Запросы
    /// </summary>
    public TaskData RequestGenerator { get { return TaskDatabase.instance[requestGenerator]; } }

    /// <summary>
    /// With the default formula, sending with C = 2 and I = 1 gives min(60 + 120 + 300, 18000) =
    /// 480 seconds. The cap of 18000 is reached at large counts. The default formula does not use
    /// c.
    /// </summary>
    [ExpressionArgument("C", 0, "Суммарное количество отправленных кораблей")]
    [ExpressionArgument("I", 0, "Количество заказов, которые не были завершены перед отправкой")]
    [ExpressionArgument("c", 0, "Количество кораблей, отплавленных за сегодня")]
    [SerializeField]
    Expression cooldown = new Expression("min( 60 + C * 60 + I * 300, 18000)");

    /// <summary>
    /// Время перезарядки
    /// </summary>
    public int Cooldown
    {
        get
        {
            return cooldown.EvaluateToInt(new Expression.Arg("C", (float)SendCount), new Expression.Arg("c", (float)SendCountToday), new Expression.Arg("I", (float)(Requests.Length - CompleteRequests)));
        }
    }

    /// <summary>
    /// До прибытия
    /// </summary>
    public int SecondsTillArrival { get { return NextArriveTime > 0 ? Mathf.Max(0, (int)(NextArriveTime - Clocks.time)) : 0; } }

    /// <summary>
    /// Корабль отправлен?
    /// </summary>
    public bool IsSent
    {
        get { return isSent; }
        // Setting true removes this object's clickable override on the map. Setting false
        // registers a non-clickable override for this object at priority 99.
        set
        {
            isSent = value;
            if(value)
                map.IsClickableReset(this);
            else
                map.IsClickableSet(this, false, 99);
        }
    }

    /// <summary>
    /// Количество выполненных заданий
    /// </summary>
    public int CompleteRequests
    {
        get
        {
            int result = 0;
            for(int i = Requests.Length - 1; i >= 0; i--)
            {
                if(Requests[i].IsComplete)
                    result++;
            }
            return result;
        }
    }

    #endregion

    #region Events

    /// <summary>
    /// Генерируют корабль
    /// </summary>
    public event Action OnGenerate;

    /// <summary>
    /// Квест заказа был выполнен
    /// </summary>
    public event Action<Request> OnRequestComplete;

    /// <summary>
    /// Выполнены все заявки и корабль может отправляться
    /// </summary>
    public event Action OnShipSend;

    /// <summary>
    /// Сигнал о том, что пришла лодка
    /// </summary>
    public event Action OnGotReward;

    #endregion

    /// <summary>
    /// Taken from the view in OnViewEnable and set to null in OnViewDisable, so members that use
    /// Ship depend on the view being active.
    /// </summary>
    public Helicopter Ship { get; private set; }

    /// <summary>
    /// Вызывается после того, как награды забраны
    /// </summary>
    public event Action OnRewardTaken;

    /// <summary>
    /// Сигнал о возвращении корбаля какого-нибудь
    /// </summary>
    public event Action OnShipReturn;

    #region Properties

    /// <summary>
    /// Доступен?
    /// </summary>
    public bool IsAvailible { get { return Level <= Player.level && IsRepaired; } }

    /// <summary>
    /// Награды забраны?
    /// </summary>
    public bool IsCollected { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// The OnSelect method group binds to the OnSelect(bool) overload, because this event's
    /// handlers take a bool and return a bool, as the base class's lambda shows.
    /// </summary>
    protected override void Init()
    {
        base.Init();

        map = GetData<ComponentMapObjectData>();
        map.IsDraggable = false;

        map.OnSelectFirst += OnSelect;
    }

    public override void Start()
    {
        base.Start();
        // Removing the handler before adding it keeps DidRepaired attached at most once, whether
        // Start or Deserialize runs first.
        OnRepaired -= DidRepaired;
        OnRepaired += DidRepaired;
    }

    /// <summary>
    /// Runs on every assignment of true to IsRepaired. It does nothing while the repair job or its
    /// drop is still pending. Otherwise it force-generates requests, marks all of them complete,
    /// completes their quests and summons the ship, as if a trip had just finished.
    /// </summary>
    void DidRepaired()
    {
        if(!IsRepaired || IsRepairing)
            return;

        Generate(true);
        foreach (var request in Requests)
        {
            request.IsComplete = true;
            Player.Tasks.QuestComplete(request.BaseQuest);
        }

        IsSent = true;
        IsCollected = false;
        Ship.Summon(ShipReturn);
    }

    void OnSelect()
    {
        map.OnObjectSelect();
    }

    /// <summary>
    /// Сделан выбор и этот объект выбран?
    /// </summary>
    /// <param name="isCurrent">Текущий объект был выбран?</param>
    /// <returns>Этим объектом интересуется?</returns>
    public bool OnSelect(bool isCurrent)
    {
        if(!isCurrent)
            return false;

        if(Level > Player.level)
        {
            SoaringText.instance.Init(Level);
            return false;
        }

        if(!IsRepaired)
            return false;

        if(Ship == null)
            return false;

        if(Ship.available)
        {
            // A ship that is available while IsSent is set has returned, so the tap collects
            // rewards.
            if(IsSent)
            {
                TakeRewards();
                return true;
            }

            // Щаг 1. Изъять инструменты
            List<Item> listTools = new List<Item>(Requests.Length);
            foreach(var request in Requests)
            {
                if(!request.IsComplete)
                    continue;

                // For each completed request, picks its first Tool reward, or its first reward if
                // it has none, to preview in the send dialog.
                listTools.Add(Array.Find(request.Rewards, t => t.Category == ItemCategory.Tool)
                    ?? request.Rewards.First());
            }


            // Шаг 2. Всё готово, окно
            bool canSend = true;
            // Sending is allowed only when every request is either complete or has a skippable
            // quest. Otherwise the tap is still consumed but no dialog opens.
            foreach(var request in Requests)
            {
                if(request.IsComplete || request.BaseQuest.IsSkipable)
                    continue;

                canSend = false;
                break;
            }
            if(canSend)
            {
                // The text receives the number of completed requests, the total and the cooldown
                // formatted as time. Cooldown is evaluated with the same counts SendShip will use
                // if nothing changes before the button is pressed.
                UIDialog.Show("sendheli_title".Localize(), Language.Get("sendheli_text", listTools.Count.ToString(), Requests.Length.ToString(), Clocks.SecToTime(Cooldown)), listTools,
                    new UIDialog.ButtonInfo("sendheli".Localize(), () => SendShip(), UIDialog.ButtonType.Blue),
                    new UIDialog.ButtonInfo("cancel".Localize(), null, UIDialog.ButtonType.Red)
                );
            }
            return true;
        }
        else
        {
            // While the ship is away, a hint is shown only if the arrival time is negative or
            // already passed.
            if(NextArriveTime < 0 || NextArriveTime < Clocks.time)
            {
                SoaringText.instance.Init(Language.Get("heli_wait"));
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true if at least one request is complete. An empty Requests gives false.
    /// </summary>
    public bool HaveCompleteQuests()
    {
        foreach(Request request in Requests)
        {
            if(request.IsComplete)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Попытка забрать сгенерированные квесты
    /// </summary>
    public bool TakeRewards()
    {
        if(IsCollected)
            return false;

        List<Item> items = new List<Item>();
        // Builds a deduplicated list of the item rewards of completed requests for the capacity
        // check. Experience is not part of this list.
        foreach(Request request in Requests)
        {
            if(request.IsComplete)
                PlayerItems.AddItemsToListWithoutDuplicates(request.Rewards, items);

        }
        // If the items do not fit, the storage-extension window opens and nothing is granted.
        if(!Player.Items.CanAddItems(items, ProcessMethod.Reject))
        {
            UIExtendStorageInterface.Show(items);
            return false;
        }

        // Заносим награды
        foreach(Request request in Requests)
        {
            if(!request.IsComplete)
                continue;

            // The extra slot is for the experience item added when ExpReward is positive.
            List<Item> rewards = new List<Item>(request.Rewards.Length + 1);
            rewards.AddRange(request.Rewards);
            if(request.ExpReward > 0)
                rewards.Add(new Item(ItemDatabase.instance.exp, request.ExpReward));

            // Rewards drop from the ship box matching the request, or from the ship when no box is
            // found. Experience drops without a floating icon.
            var box = shipController.GetBox(request);
            var go = box != null ? box.gameObject : Ship.gameObject;
            foreach(var reward in rewards)
            {
                Player.Items.AddItem(reward, go, StatisticTag.ADD_FROM_BOAT_POST, ProcessMethod.Drop, reward.id == ItemDatabase.instance.expId ? DisplayType.NoFloatingIcon : DisplayType.Normal);
            }
        }

        // State is reset before OnRewardTaken so that listeners already see the rewards as
        // collected.
        IsSent = false;
        IsCollected = true;
        OnRewardTaken.Execute();

        // Started on the player, so it keeps running if the view is disabled before the
        // 2 seconds are up.
        Player.StartCoroutine(WaitAndGenerate());
        return true;
    }

    /// <summary>
    /// Clearing Requests before Generate skips its quest-cancelling loop, so the quests just
    /// completed are not cancelled.
    /// </summary>
    IEnumerator WaitAndGenerate()
    {
        yield return new WaitForSeconds(2f);

        Requests = null;
        Generate(false);
        OnGotReward.Execute();
    }

    /// <summary>
    /// Отправить корабль без ожидания
    /// </summary>
    public void ForceStart()
    {
        Ship.SpeedUp(ShipReturn);
    }

    /// <summary>
    /// An empty Requests gives true. Deserialize uses this as the default for the sent flag.
    /// </summary>
    bool IsAllCompleted()
    {
        foreach(var request in Requests)
        {
            if(!request.IsComplete)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Создает заказы
    /// </summary>
    /// <param name="_forced">Перезаписать существующие заявки?</param>
    public void Generate(bool _forced = false)
    {
        if(!IsAvailible && !_forced)
            return;

        if(Requests != null)
        {
            foreach(var request in Requests)
            {
                Player.Tasks.QuestCancel(request.BaseQuest);
            }
        }

        // Вычисляем время отправки
        NextArriveTime = 0;

        Requests = new Request[BoxCount];
        for(int i = 0; i < Requests.Length; i++)
        {
            var quest = Player.Tasks.AddQuest(RequestGenerator);
            Requests[i] = new Request(quest);
        }

        OnGenerate.Execute();
    }

    /// <summary>
    /// Попытка отправить корабль
    /// </summary>
    public bool TrySendShip()
    {
        foreach(var request in Requests)
        {
            if(!request.IsComplete)
                return false;
        }
        return SendShip();
    }

    bool SendShip()
    {
        // A set timer blocks another send. The timer is cleared only by Generate, or by ShipReturn
        // when nothing was completed.
        if(NextArriveTime > 0)
            return false;

        IsSent = true;

        // When nothing is complete, fresh requests replace the old ones before leaving. All of
        // them then count as incomplete, so with BoxCount 3 and C = 0 the default cooldown is 60 +
        // 900 = 960 seconds.
        if(CompleteRequests == 0)
        {
            Requests = null;
            Generate(false);
        }

        // Вычисляем время отправки
        NextArriveTime = Clocks.time + Cooldown;
        SendCount++;
        SendCountToday++;

        // Отправить на задание
        Ship.ReturnTime = NextArriveTime;
        Ship.Send();

        OnShipSend.Execute();
        StartWaitTimer();

        // Plays the engine sound for eight seconds in a coroutine owned by the ship.
        Ship.StartCoroutine(PlaySound());

        //Включить аниматор
        if(anim != null)
            anim.SetBool("IsEnabled", true);

        return true;
    }

    /// <summary>
    /// Попытка мгновенно вернуть корабль
    /// </summary>
    /// <returns>Успешно?</returns>
    public bool SpeedUp()
    {
        // Only acts while a trip is still timed. Moving NextArriveTime to now and stopping the
        // wait timer keeps RWaitForTime from summoning the ship a second time.
        if(SecondsTillArrival <= 0)
            return false;

        NextArriveTime = Clocks.time;
        if(Ship != null)
            Ship.SpeedUp(ShipReturn);
        StopWaitTimer();

        if(Ship != null)
            Ship.StopCoroutine(PlaySound());
        AudioController.Stop("car_engine");

        return true;
    }

    #region CooldownTimer

    /// <summary>
    /// Останавливает таймер на ожидание
    /// </summary>
    void StopWaitTimer()
    {
        // The routine was started on ViewObject, so it can only be stopped there. The handle is
        // cleared even when the view is gone.
        if(waitRoutine != null && ViewObject != null)
            ViewObject.StopCoroutine(waitRoutine);
        waitRoutine = null;
    }

    IEnumerator PlaySound()
    {
        AudioController.Play("car_engine");
        yield return new WaitForSeconds(8);
        AudioController.Stop("car_engine");
    }

    /// <summary>
    /// Стартом ожидание до прибытия
    /// </summary>
    void StartWaitTimer()
    {
        // Without a view no timer runs. OnViewEnable starts it again later.
        if(ViewObject == null)
            return;

        // Any running routine is replaced, so at most one waits at a time.
        if(waitRoutine != null)
            ViewObject.StopCoroutine(waitRoutine);
        waitRoutine = ViewObject.StartCoroutine(RWaitForTime());
    }

    IEnumerator RWaitForTime()
    {
        // Waits one frame, then checks the clock once a second. The ship is summoned only after
        // Clocks.time reaches NextArriveTime, so a timer resumed after a pause returns the ship at
        // once.
        yield return null;
        WaitForSeconds waiter = new WaitForSeconds(1);
        while(Clocks.time < NextArriveTime)
        {
            yield return waiter;
        }

        waitRoutine = null;
        Ship.Summon(ShipReturn);
    }

    #endregion

    protected override void OnViewEnable()
    {
        base.OnViewEnable();

        // View components are looked up again on each enable, because OnViewDisable clears them.
        shipController = GetViewComponentInChildren<DeskShipController>();
        Ship = GetViewComponentInChildren<Helicopter>();
        anim = GetViewComponentInChildren<Animator>();

        if(Ship != null)
            Ship.OnTapAction += OnSelect;

        // The port's animator runs only while a trip is still timed.
        if(anim != null)
            anim.SetBool("IsEnabled", IsAvailible && Clocks.time < NextArriveTime);

        if(IsAvailible && Ship != null)
        {
            // If the arrival time has already passed, including an unset timer of 0, the ship is
            // sped up at once. Otherwise waiting resumes.
            if(Clocks.time > NextArriveTime)
            {
                Ship.SpeedUp(ShipReturn);
            }
            else
            {
                StartWaitTimer();
            }
        }
    }

    /// <summary>
    /// Корабль пришел!
    /// </summary>
    public void ShipReturn()
    {
        //Выключить аниматор
        if(anim != null)
            anim.SetBool("IsEnabled", false);

        // With completed requests the ship waits for TakeRewards. With none, the trip is closed
        // right away: marked collected and not sent, and the timer is cleared so that SendShip can
        // run again.
        if(CompleteRequests > 0)
            IsCollected = false;
        else
        {
            IsCollected = true;
            IsSent = false;
            NextArriveTime = 0;
        }

#pragma warning disable 612, 618
        if(OnShipReturn != null)
            OnShipReturn.Execute();
#pragma warning restore 612, 618
    }

    /// <summary>
    /// Stopping the timer here means no return happens while the view is hidden. OnViewEnable
    /// checks the clock again when the view comes back.
    /// </summary>
    protected override void OnViewDisable()
    {
        shipController = null;
        Ship = null;
        StopWaitTimer();
    }

    /// <summary>
    /// Uses the keys "rew" for requests, "s" and "st" for counts, "a" for arrival and "snt" for the
    /// sent flag. "a" and "snt" are written only when set.
    /// </summary>
    public override JsonObject Serialize()
    {
        JsonObject result = base.Serialize();

        JsonArray rewards = new JsonArray(Requests.Length);
        foreach(var request in Requests)
            rewards.Add(request.Serialize());

        result["rew"] = rewards;
        result["s"] = SendCount;
        if(!Player.IsDateChangedNow)
            result["st"] = SendCountToday;
        if(NextArriveTime > 0)
            result["a"] = NextArriveTime;
        if(IsSent)
            result["snt"] = true;

        return result;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);

        NextArriveTime = JSONHelper.Get<long>(_data, "a", 0);
        SendCount = JSONHelper.Get<int>(_data, "s", 0);
        // The daily count starts over when the player's date has changed.
        SendCountToday = Player.IsDateChanged ? 0 : JSONHelper.Get<int>(_data, "st", 0);

        JsonArray tmpRewards = JSONHelper.Get<JsonArray>(_data, "rew", null);
        if(tmpRewards != null)
        {
            Requests = new Request[tmpRewards.Count];
            for(int i = tmpRewards.Count - 1; i >= 0; i--)
                Requests[i] = new Request((JsonObject)tmpRewards[i], Player);
        }
        else
        {
            // A save without requests gets a fresh forced set.
            Requests = new Request[0];
            Generate(true);
        }
        // Older saves without "snt" count as sent when all requests are complete.
        IsSent = JSONHelper.Get<bool>(_data, "snt", IsAllCompleted());

        OnRepaired -= DidRepaired;
        OnRepaired += DidRepaired;
    }

    #endregion

    #region Push Notifications

    /// <summary>
    /// Создание pn
    /// </summary>
    /// <returns>сообщение</returns>
    public Message PushMessage()
    {
        // Returns a notification for the seconds remaining, or null when no trip is timed.
        int arr = SecondsTillArrival;
        if(SecondsTillArrival > 0)
            return new Message("port", arr, "NOTIF_PORT");
        return null;
    }

    #endregion
}
