/*
 * A customer NPC takes a quest from the player's task list, claims a position through
 * CustomerSpawner and then walks to, or is placed at, a spot on its quest path to wait; without a
 * quest it wanders its walk path. A static registry, fed by the NPC create and destroy events,
 * lets every quest pool change offer a quest to each idle-handed customer or re-send the ones that
 * have one. Completing a quest starts a cooldown deadline, nextTimer, which a coroutine polls
 * before calling TakeQuest again; the deadline is saved under "nxt". The IDLE entity state works
 * as a pause: it blocks taking quests and moving, and entering it rejects the current quest.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;

/// <summary>
/// Init reads ComponentFilterSettings from this component to find the database entry used as the
/// quest generator.
/// </summary>
[RequireComponent(typeof(ComponentFilter))]
public class EntityCustomer : EntityNPC
{
    /// <summary>
    /// Path this customer wanders when it has no quest to wait for; set through SetPath.
    /// </summary>
    protected UnitPath walkPath;
    /// <summary>
    /// Path whose positions are the spots where a customer waits with its quest; set through
    /// SetPath and used without a null check.
    /// </summary>
    protected UnitPath questPath;

    /// <summary>
    /// Absolute Clocks.time deadline before which CanTakeQuest refuses; 0 means no cooldown, which
    /// always passes the check.
    /// </summary>
    private long nextTimer = 0;
    /// <summary>
    /// Running doTimer coroutine, or null; StartTimer only starts a new one when this is null.
    /// </summary>
    private Coroutine timer = null;

    private ComponentAnimatorData anim;

    /// <summary>
    /// Shared by all customers and kept current by the handlers added in the static constructor.
    /// </summary>
    private static List<EntityCustomer> customers = new List<EntityCustomer>();

    public int ShowLevel { get; private set; }
    public int QuestLevel { get; private set; }

    /// <summary>
    /// A quarter of the pool cooldown, e.g. QuestPoolCooldown 100 gives 25 and 30 gives
    /// RoundToInt(7.5) = 8.
    /// </summary>
    int QuestWaitTime
    {
        get { return Mathf.RoundToInt(CustomerSpawner.QuestPoolCooldown * 0.25f); }
    }

    byte MaxCustomers
    {
        get { return CustomerSpawner.MaxCustomers; }
    }

    /// <summary>
    /// A customer only counts as waiting while the spawner still treats it as active.
    /// </summary>
    public override bool IsWaitingForQuest
    {
        get { return (base.IsWaitingForQuest && CustomerSpawner.IsActive(this)); }
    }

    public TaskData Generator { get; private set; }

    static EntityCustomer()
    {
        OnNPCCreate += (_npc) =>
                       {
                           EntityCustomer _customer = _npc as EntityCustomer;

                           if (_customer != null)
                           {
                               customers.Add(_customer);
                           }
                       };

        OnNPCDestroy += (_npc) =>
                        {
                            EntityCustomer _customer = _npc as EntityCustomer;

                            if (_customer != null)
                            {
                                customers.Remove(_customer);
                            }
                        };

        // Visits customers in shuffled order, so the same customer does not always get the first
        // free position.
        CustomerSpawner.OnQuestPoolChanged += (_i) =>
                                              {
                                                  foreach (var customer in customers.ToList().Shuffle())
                                                  {
                                                      if (customer.Quest == null)
                                                      {
                                                          customer.TakeQuest();
                                                      }
                                                      else
                                                      {
                                                          customer.TrySendToQuest(false);
                                                      }
                                                  }
                                              };
    }

    /// <summary>
    /// Leaves Generator null and logs an error when the filter holds no database entry;
    /// QuestAddQuest would then get a null generator.
    /// </summary>
    protected override void Init()
    {
        base.Init();

        anim = GetData<ComponentAnimatorData>();

        var filter = GetSettings<ComponentFilterSettings>();

        var database = filter.GetValue<FilterDatabaseLocalData>();

        if (database == null)
        {
            Debug.LogError("EntityCustomer must have filter of type FilterDatabase");
            Generator = null;
        }
        else
        {
            Generator = database.Entry as TaskData;
        }

        ShowLevel = Mimenia.SDK.FilterValues.GetValue<int>(EntityData, "ShowLevel", 0);
        // QuestLevel is raised to at least ShowLevel, e.g. ShowLevel 5 with QuestLevel 3 gives 5,
        // so a quest never comes before the customer can be seen.
        QuestLevel = Mathf.Max(ShowLevel, Mimenia.SDK.FilterValues.GetValue<int>(EntityData, "QuestLevel", 0));

        // Unsubscribed in Destroy.
        Player.OnLevelUp += OnLevelUp;
    }

    /// <summary>
    /// A level up can pass ShowLevel, so the view is created again, and can pass QuestLevel, so the
    /// customer is sent to its quest.
    /// </summary>
    private void OnLevelUp(Player _player)
    {
        ViewObjectCreate();
        TrySendToQuest(false);
    }

    /// <summary>
    /// All five must hold: no quest, cooldown passed, player level at least QuestLevel, a free
    /// spawner position, and a state other than IDLE.
    /// </summary>
    protected virtual bool CanTakeQuest()
    {
        return (Quest == null
                && nextTimer <= Clocks.time
                && Player.level >= QuestLevel
                && CustomerSpawner.CanTakePosition(this)
                && CurrentEntityState != EntityState.IDLE);
    }

    private void TakeQuest()
    {
        if (!CanTakeQuest())
        {
            return;
        }

        // The quest is added before the position is taken, and both happen only after CanTakeQuest
        // has seen a free position.
        Quest = Player.Tasks.AddQuest(Generator);

        CustomerSpawner.TakePosition(this);

        TrySendToQuest(ViewObject == null);
    }

    /// <summary>
    /// The happy animation plays only when the base class reports the quest as completed.
    /// </summary>
    public override bool TryCompleteQuest()
    {
        if (base.TryCompleteQuest())
        {
            PlayHappy();
            return true;
        }

        return false;
    }

    protected override void CompleteQuest()
    {
        // Clearing the deadline first makes StartTimer compute a fresh one from now instead of
        // keeping an old value.
        nextTimer = 0;
        StartTimer();

        base.CompleteQuest();

        // The position is freed after the base completion, so another customer can take it for the
        // next pool change.
        CustomerSpawner.FreePosition(this);
    }

    protected void PlayHappy()
    {
        if (ViewObject != null)
        {
            ViewObject.StartCoroutineSafe(PlayHappyRoutine());
        }
    }

    /// <summary>
    /// One frame is yielded after the state switch before the animator timing is read; the wait
    /// then covers the rest of the clip plus two full lengths before walking resumes from the first
    /// walk position, unless the customer became IDLE.
    /// </summary>
    private IEnumerator PlayHappyRoutine()
    {
        unit.StopWalking();
        anim.SwitchToState("Happy");
        yield return null;

        yield return new WaitForSeconds(anim.TimeTillAnimationEnd + anim.AnimationLength*2);

        if (CurrentEntityState != EntityState.IDLE)
        {
            unit.MoveAround(walkPath, walkPath.GetFirst());
        }
    }

    /// <summary>
    /// Returns false when IDLE, below QuestLevel, without a view, without a quest or inactive in
    /// the spawner. Non-instant: if the current position already lies in a quest spot the arrival
    /// events fire at once, otherwise the unit walks and isMoving lets OnStop finish the arrival.
    /// Instant: the view jumps to a random point of a random spot.
    /// </summary>
    public override bool TrySendToQuest(bool _instant)
    {
        if (CurrentEntityState == EntityState.IDLE)
        {
            return false;
        }

        if (Player.level < QuestLevel
            || ViewObject == null
            || Quest == null
            || !CustomerSpawner.IsActive(this))
        {
            return false;
        }

        if (!_instant)
        {
            var target = questPath.GetOverlapping(ViewObjectPosition);

            if (target == null)
            {
                unit.MoveAround(questPath);
                isMoving = true;
            }
            else
            {
                unit.MoveAround(questPath, target);

                isMoving = false;
                map.IsClickableReset(this);
                onGlobalArrived.Execute(this);
                onArrived.Execute(this);
            }
        }
        else
        {
            UnitPathPosition position = questPath.GetRandom();

            ViewObjectPosition = position.GetRandomPoint();

            unit.MoveAround(questPath, position);

            isMoving = false;
            map.IsClickableReset(this);
            onGlobalArrived.Execute(this);
            onArrived.Execute(this);
        }

        return true;
    }

    public void SetPath(UnitPath _questPath, UnitPath _walkPath)
    {
        walkPath = _walkPath;
        questPath = _questPath;
    }

    /// <summary>
    /// A positive deadline is kept, so a value loaded from "nxt" is not pushed further out.
    /// </summary>
    private void StartTimer()
    {
        if (nextTimer <= 0)
        {
            nextTimer = Clocks.time + QuestWaitTime;
        }

        if (CurrentEntityState != EntityState.IDLE)
        {
            this.map.IsClickableSet(this, false, 5);
        }

        if (timer == null)
        {
            // Runs on Controller rather than on the view object.
            timer = Controller.StartCoroutineSafe(doTimer());
        }
    }

    /// <summary>
    /// Waits one frame, then checks once a second with a single reused WaitForSeconds; TakeQuest
    /// runs once the deadline passes, and if it fails nothing here retries it.
    /// </summary>
    private IEnumerator doTimer()
    {
        yield return null;

        WaitForSeconds waiter = new WaitForSeconds(1f);

        while (nextTimer > Clocks.time)
        {
            yield return waiter;
        }

        TakeQuest();

        nextTimer = 0;
        timer = null;
    }

    /// <summary>
    /// Arrival is finished only when the walk ended inside a quest spot; stopping elsewhere returns
    /// early, also skipping the reminder.
    /// </summary>
    protected override void OnStop(Unit _unit)
    {
        if (isMoving)
        {
            var target = questPath.GetOverlapping(ViewObjectPosition);

            if (target == null)
            {
                return;
            }

            isMoving = false;
            map.IsClickableReset(this);
            onGlobalArrived.Execute(this);
            onArrived.Execute(this);
            // The bell plays only for a walked arrival, not for the instant ones in
            // TrySendToQuest.
            AudioController.Play("bell");
        }

        if (IsWaitingForQuest)
        {
            onQuestRemind.Execute(this, Quest);
        }
    }

    /// <summary>
    /// Below ShowLevel no view exists, which also makes TrySendToQuest return false.
    /// </summary>
    protected override GameObject ViewObjectInstantiate(EntityData _entity)
    {
        if (Player.level < ShowLevel)
        {
            return null;
        }

        return base.ViewObjectInstantiate(_entity);
    }

    public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
    {
        if (timer != null)
        {
            // The handle is not cleared here.
            Controller.StopCoroutine(timer);
        }

        Player.OnLevelUp -= OnLevelUp;

        base.Destroy(_isClearing, _removeViewObject);
    }

    /// <summary>
    /// When not IDLE, tries to take a quest, claims the spawner position for an existing quest, and
    /// places the customer straight at its spot; failing that it is placed on a random walk
    /// position with clicks disabled.
    /// </summary>
    protected override void OnViewEnable()
    {
        base.OnViewEnable();

        if (CurrentEntityState != EntityState.IDLE)
        {
            TakeQuest();
            if (Quest != null && CustomerSpawner.CanTakePosition(this))
            {
                CustomerSpawner.TakePosition(this, true);
            }
            if (!TrySendToQuest(true))
            {
                if (walkPath != null)
                {
                    map.IsClickableSet(this, false, 5);

                    UnitPathPosition position = walkPath.GetRandom();

                    if (position != null)
                    {
                        ViewObjectPosition = position.GetRandomPoint();
                        unit.MoveAround(walkPath, position);
                    }
                }
            }
        }
    }

    protected override void OnViewDisable()
    {
        base.OnViewDisable();

        // The quest is kept; only the spawner position is released.
        CustomerSpawner.FreePosition(this);
    }

    public void PlayHello(Sprite needsIcon = null)
    {
        unit.StopWalking();
        unit.appearance.TriggerState("Hello");
        // The icon is only used as a flag: a reminder fires when both a quest and an icon are
        // given.
        if (Quest != null && needsIcon != null)
        {
            onQuestRemind.Execute(this, Quest);
        }
    }

    /// <summary>
    /// Movement does nothing while IDLE; a failed quest send falls back to walking to a random walk
    /// position.
    /// </summary>
    protected override void StartMoving()
    {
        if (CurrentEntityState == EntityState.IDLE)
        {
            return;
        }

        base.StartMoving();

        if (!TrySendToQuest(false) && walkPath != null)
        {
            map.IsClickableSet(this, false, 5);

            UnitPathPosition position = walkPath.GetRandom();

            if (position != null)
            {
                unit.MoveAround(walkPath, position);
            }
        }
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);

        // Cleared first so no earlier value survives into StartTimer.
        nextTimer = 0;

        if (Quest != null)
        {
            // A loaded quest is kept only if its position can be retaken; otherwise it is
            // cancelled so the customer starts without one.
            if (CustomerSpawner.CanTakePosition(this, true))
            {
                CustomerSpawner.TakePosition(this, true);
            }
            else
            {
                Player.Tasks.QuestCancel(Quest);
                Quest = null;
            }
        }
        else
        {
            // A missing "nxt" yields the current time, so doTimer finds the deadline passed after
            // its first frame and tries TakeQuest at once.
            nextTimer = JSONHelper.Get(_data, "nxt", Clocks.time);
            StartTimer();
        }
    }

    public override JsonObject Serialize()
    {
        JsonObject _entry = base.Serialize();

        // A passed or zero deadline is not written, so loading falls back to the current time.
        if (nextTimer >= Clocks.time)
        {
            _entry["nxt"] = nextTimer;
        }

        return _entry;
    }

    protected override EntityState OnStateChanged(EntityState _newState)
    {
        // Leaving IDLE drops the cooldown and its coroutine so a quest can be taken at once; this
        // runs before the base state change.
        if (CurrentEntityState == EntityState.IDLE
            && _newState != EntityState.IDLE)
        {
            nextTimer = 0;

            if (timer != null)
            {
                Controller.StopCoroutine(timer);
            }

            timer = null;
        }

        return base.OnStateChanged(_newState);
    }

    protected override void OnAfterStateChanged(EntityState _newState)
    {
        // Nothing happens without a view or while initializing.
        if (ViewObject == null || IsInitializing)
        {
            return;
        }

        switch (_newState)
        {
            case EntityState.IDLE:

                unit.Stop();
                TryRejectQuest();

                map.IsClickableReset(this);

                break;

            default:

                StartMoving();

                // Quests are only taken after the player has finished loading.
                if (Player.Loaded)
                {
                    TakeQuest();
                    TrySendToQuest(false);
                }

                break;
        }
    }
}
