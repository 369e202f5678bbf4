/*
 * Moves tourist NPCs between shared tourist targets. Each tourist picks a free target, walks to
 * it, takes a quest from it on arrival and lingers nearby. After completing or rejecting the
 * quest, it either walks on to another target or goes home once its quest count reaches the
 * spawner's limit. Three static collections are shared by all tourists: allTargets lists every
 * known target, freeTargets those nobody holds, and TargetConnections maps each held target to its
 * tourist; SendTo, FreeCurrentTarget and OnLoaded keep them in step. Save data keeps only the
 * target's ID and the first task's item, and OnLoaded rebuilds the quest from them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using UnityEngine;
using Random = UnityEngine.Random;

public class EntityTourist : EntityNPC
{
    private static List<ITouristTarget> freeTargets = new List<ITouristTarget>();
    private static List<ITouristTarget> allTargets = new List<ITouristTarget>();
    private Vector3 homePoint;

    static EntityTourist()
    {
        // These are seeded from the current player's entities when the class is first used. Later
        // targets arrive through OnCreated, and a player load clears all three collections.
        freeTargets.AddRange(Player.Current.Entities.GetEntities<ITouristTarget>());
        allTargets.AddRange(freeTargets);
        Player.OnBeforeLoad += (_player, _b) =>
        {
            freeTargets.Clear();
            allTargets.Clear();
            TargetConnections.Clear();
        };
        OnEntityCreate += OnCreated;
        OnEntityDestroy += OnDestroyed;
    }

    public static EntityTourist GetTourist(ITouristTarget _target)
    {
        return TargetConnections.GetOrDefault(_target);
    }

    private static Dictionary<ITouristTarget, EntityTourist> TargetConnections =
        new Dictionary<ITouristTarget, EntityTourist>();

    private ITouristTarget currentTarget;

    protected override void Init()
    {
        base.Init();
        Player.OnLoaded += OnLoaded;
    }

    private static void OnCreated(EntityBase _entityBase)
    {
        var target = _entityBase as ITouristTarget;
        if (target != null)
        {
            freeTargets.Add(target);
            allTargets.Add(target);
        }
    }

    private static void OnDestroyed(EntityBase _entityBase, bool _b)
    {
        if (_b) return;
        var target = _entityBase as ITouristTarget;
        if (target != null)
        {
            TargetConnections.Remove(target);
            freeTargets.Remove(target);
            allTargets.Remove(target);
        }
    }

    private void FreeCurrentTarget()
    {
        // Does nothing until Player.Loaded is true, so calls made during loading keep
        // currentTarget and its links.
        if (!Player.Loaded) return;
        if (currentTarget != null)
        {
            currentTarget.OnTaskChanged -= OnTaskChanged;
            TargetConnections.Remove(currentTarget);
            // A target destroyed meanwhile has left the lists and stays out of them.
            if (allTargets.Contains(currentTarget))
                freeTargets.Add(currentTarget);
            currentTarget = null;
        }
    }

    public void SendTo(ITouristTarget _target, bool _sendTo = true)
    {
        // Releases the old target back to the free list and drops its link before claiming the new
        // one. When the new target is the same one, it is added and removed again and ends up
        // claimed.
        var lastTarg = currentTarget;
        if (lastTarg != null) lastTarg.OnTaskChanged -= OnTaskChanged;
        currentTarget = _target;
        if (lastTarg != null)
        {
            freeTargets.Add(lastTarg);
            TargetConnections.Remove(lastTarg);
        }

        TargetConnections.Replace(currentTarget, this);
        currentTarget.OnTaskChanged += OnTaskChanged;
        freeTargets.Remove(currentTarget);
        if (Quest != null)
            Player.Tasks.QuestCancel(Quest);
        Quest = currentTarget.GetTask();
        if (Quest != null)
        {
            Player.Tasks.AddQuest(Quest);
            if (Quest.tasks.Count > 0)
                SetFeedingImage(Quest.tasks.First().Data.icon);
        }

        if (_sendTo)
            TrySendToQuest(false);
    }

    /// <summary>
    /// Counts both completed and rejected quests. WalkAround sends the tourist home and resets this
    /// to 0 once it reaches QuestsMax, and Serialize saves it under "r" when it is above zero.
    /// </summary>
    public int QuestsComplete { get; private set; }

    public int QuestsMax
    {
        get { return CitizenSpawner.Instance.MaxTaskAsked; }
    }

    private void TakeQuest(bool _sendTo = true)
    {
        // Nothing happens while a quest is held, while a completion animation runs or once the
        // limit is reached.
        if (Quest != null || animRoutine != null || QuestsComplete >= QuestsMax) return;
        // The target it walked to (claimed by TrySendToQuest), else a free one that has a task.
        var target = currentTarget ?? freeTargets.FindAll(t=>t.CanGetTask()).GetRandom();
        if (target != null)
            SendTo(target, _sendTo);
    }

    private void OnTaskChanged()
    {
        if (currentTarget == null) return;
        // The item of the current first task is passed to the target as the preferred item, so a
        // replacement task can keep the same item when the target honours it.
        ItemData item = null;
        if (Quest != null && Quest.tasks.Count > 0)
            item = Quest.tasks.First().Data;
        if (Quest != null)
            Player.Tasks.QuestCancel(Quest);
        Quest = currentTarget.GetTask(item);
        Player.Tasks.AddQuest(Quest);
        onQuestRemind.Execute(this, Quest);
    }

    public override bool TrySendToQuest(bool _instant)
    {
        // allTargets minus freeTargets counts the held targets. With 5 targets and 3 free, 2 are
        // held, so a MaxAskingMob of 2 returns false here, even for a tourist that already holds
        // one of those two.
        if (allTargets.Count - freeTargets.Count >= CitizenSpawner.Instance.MaxAskingMob) return false;
        // The target it holds (SendTo's, or the one it walked from when a window closed on it), else
        // a free one.
        currentTarget = currentTarget ?? freeTargets.GetRandom();
        freeTargets.Remove(currentTarget);
        if (currentTarget == null) return false;

        CurrentEntityState = EntityState.NONE;
        // A pending timer from OnStop would otherwise issue its own Move later.
        if (onStopResume != null)
        {
            unit.StopCoroutine(onStopResume);
            onStopResume = null;
        }

        if (!_instant)
        {
            isMoving = unit.Move(currentTarget.GetTargetPosition());
            if (!isMoving)
                OnStop(unit);
        }
        else
        {
            // The instant branch places the view on the target, stops there and raises both
            // arrival events itself.
            ViewObjectPosition = currentTarget.GetTargetPosition();
            unit.Move(currentTarget.GetTargetPosition());
            isMoving = false;
            OnStop(unit);
            onGlobalArrived.Execute(this);
            onArrived.Execute(this);
        }

        return true;
    }

    protected override void OnStop(Unit _unit)
    {
        base.OnStop(unit);
        if (onStopResume == null)
        {
            // In the default state, a stop after TrySendToQuest claims the target it walked to,
            // and that target's quest, through TakeQuest. With no quest, the tourist simply stays
            // where it is.
            if (CurrentEntityState == default(EntityState))
                TakeQuest(false);
            if (Quest == null) return;
            // While a quest is open, the tourist waits 8 to 15 seconds, then walks back to its
            // target, or near a random target when it has none. A failed move calls OnStop again,
            // which schedules the next wait, so it keeps loitering.
            onStopResume = unit.CallTimeout(() =>
            {
                onStopResume = null;
                if (currentTarget != null)
                {
                    if (!unit.Move(currentTarget.GetTargetPosition()))
                    {
                        isMoving = false;
                        OnStop(unit);
                    }
                }
                else
                {
                    var target = allTargets.GetRandom();
                    if (target == null || !unit.Move(target.GetTargetNearPosition()))
                    {
                        isMoving = false;
                        OnStop(unit);
                    }
                }
            }, Random.Range(8f, 15f));
        }
    }

    public void Leave()
    {
        // Any open quest is rejected first. An entity without a view has nowhere to walk, so it is
        // destroyed at once.
        TryRejectQuest();
        if (ViewObject == null)
        {
            this.Destroy();
            return;
        }

        IsTemporary = true;
        // The walk-around that the rejection started would stop it next frame.
        if (animRoutine != null)
            ViewObject.StopCoroutine(animRoutine);
        animRoutine = null;
        CurrentEntityState = EntityState.ATTACK;
        FreeCurrentTarget();
        unit.Move(homePoint);
    }

    protected override void CompleteQuest()
    {
        base.CompleteQuest();
        FreeCurrentTarget();
        // Cancelling the timer keeps OnStop's loitering from walking the tourist back after the
        // quest is done.
        if (onStopResume != null)
        {
            unit.StopCoroutine(onStopResume);
            onStopResume = null;
        }
    }

    public override bool TryCompleteQuest()
    {
        // Captured before the base call because completion can run CompleteQuest, which frees and
        // nulls currentTarget.
        ITouristTarget t = currentTarget;
        if (!base.TryCompleteQuest())
            return false;
        QuestsComplete++;
        CurrentEntityState = EntityState.IDLE;
        if (unit != null)
        {
            unit.Stop();
            if (t != null)
            {
                unit.appearance.TurnToward(((EntityBase)t).ViewObjectWorldPosition);
                // The target's completion coroutine, such as the trade zone's joy animation, runs
                // inside WalkAround before the tourist moves on.
                animRoutine = ViewObject.StartCoroutineSafe(WalkAround(t.TaskComplete(this)));
            }
        }
        else if (t != null)
        {
            t.TaskComplete(this);
        }

        return true;
    }

    protected override DisplayType GetRewardVisibility(QuestReward _reward)
    {
        // Secondary-currency rewards are shown as a drop; every other reward follows the base
        // rule.
        if (_reward.itemID == ItemDatabase.instance.secondaryCurrency.id)
            return DisplayType.Drop;
        return base.GetRewardVisibility(_reward);
    }

    public override bool TryRejectQuest()
    {
        if (!base.TryRejectQuest())
            return false;
        QuestsComplete++;
        if (unit != null)
        {
            unit.Stop();
            // Like a completion, a rejection counts toward QuestsMax and starts WalkAround.
            animRoutine = ViewObject.StartCoroutineSafe(WalkAround());
        }

        return true;
    }

    private IEnumerator WalkAround(IEnumerator _previousActions = null)
    {
        if (_previousActions != null)
            yield return ViewObject.StartCoroutineSafe(_previousActions);
        yield return null;

        TryRejectQuest();
        animRoutine = null;
        // With QuestsMax 3, the third completed or rejected quest makes the tourist free its
        // target, walk to homePoint and start counting from 0 again.
        if (QuestsComplete >= QuestsMax)
        {
            CurrentEntityState = EntityState.MOVE;
            FreeCurrentTarget();
            unit.Move(homePoint);
            QuestsComplete = 0;
        }
        else
        {
            // It hears its unit's stops again (the citizens' window stopped it) and, its target freed (a
            // rejected order's too), walks to its next order.
            FreeCurrentTarget();
            ApplyOnStop();
            if (!TrySendToQuest(false))
            {
                CurrentEntityState = EntityState.IDLE;
                OnStop(unit);
            }
        }
    }

    public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
    {
        Player.OnLoaded -= OnLoaded;
        FreeCurrentTarget();
        base.Destroy(_isClearing, _removeViewObject);
    }

    private Coroutine onStopResume;
    private Coroutine animRoutine;
    private SpriteSetter setter;

    public void SetFeedingImage(Sprite _sprite)
    {
        if (setter != null)
            setter.Set(_sprite);
    }

    protected override void OnViewEnable()
    {
        // Home is the HomePoint of the spawner's mob entry whose entity ID matches this one. Leave
        // and WalkAround walk back there.
        homePoint = CitizenSpawner.Instance.mobs.ToList().Find(x => x.Entity.id == EntityData.id).HomePoint;
        OnGlobalSold += EntityTourist_OnGlobalCompleted;
        OnGlobalRejected += EntityTourist_OnGlobalCompleted;
        setter = ViewObject.GetComponent<SpriteSetter>();

        if (setter != null && Quest != null && Quest.tasks.Count > 0)
            SetFeedingImage(Quest.tasks.First().Data.icon);

        base.OnViewEnable();
        unit.MoveAroundWithNavigator = true;
        // With no target to claim, the tourist idles and runs WalkAround, which frees its slot
        // after a frame and tries TrySendToQuest again.
        if (!TrySendToQuest(false))
        {
            CurrentEntityState = EntityState.IDLE;
            animRoutine = unit.StartCoroutine(WalkAround());
        }
        else
        {
            CurrentEntityState = EntityState.NONE;
        }

        Map.BeforeDragEnd += MapOnBeforeDragEnd;
    }

    /// <summary>
    /// When any other NPC's quest is sold or rejected, a tourist with neither a quest nor a target
    /// tries again to claim one, since a target may have been freed.
    /// </summary>
    private void EntityTourist_OnGlobalCompleted(EntityNPC entityNPC, QuestInfo questInfo)
    {
        // One walking home (MOVE while its unit moves) goes on home.
        if (entityNPC != this)
            if (Quest == null && currentTarget == null && (CurrentEntityState != EntityState.MOVE || !unit.IsMoving))
                TrySendToQuest(false);
    }

    /// <summary>
    /// When the object being dragged on the map is this tourist's target, the tourist walks again
    /// to the target's position as the drag ends.
    /// </summary>
    private void MapOnBeforeDragEnd(ref bool _showConfirm)
    {
        if (currentTarget != null && (bool)Map.instance.CurrenltyDragged &&
            ReferenceEquals(Map.instance.CurrenltyDragged.View.Entity, currentTarget))
        {
            unit.Move(currentTarget.GetTargetPosition());
        }
    }

    protected override void OnViewDisable()
    {
        base.OnViewDisable();
        // Freeing the target and rejecting the quest keep a hidden tourist from holding a target
        // slot.
        FreeCurrentTarget();
        TryRejectQuest();
        if (animRoutine != null)
            ViewObject.StopCoroutine(animRoutine);
        animRoutine = null;
        Map.BeforeDragEnd -= MapOnBeforeDragEnd;
        OnGlobalSold -= EntityTourist_OnGlobalCompleted;
        OnGlobalRejected -= EntityTourist_OnGlobalCompleted;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        // The saved quest is not restored directly; OnLoaded rebuilds it from the saved target and
        // item.
        Quest = null;
        QuestsComplete = JSONHelper.Get(_data, "r", QuestsComplete);
    }

    private void OnLoaded(Mimenia.SDK.Player _player, bool _b)
    {
        // Player.OnLoaded is shared, so each tourist reacts only to its own player's load.
        if (_player != Player) return;
        if (JSONData != null && JSONData.ContainsKey("trg"))
        {
            FreeCurrentTarget();
            currentTarget = Player.Entities.GetEntityByID(JSONHelper.Get<ushort>(JSONData, "trg")) as ITouristTarget;
        }

        if (currentTarget != null)
        {
            // Another tourist can also be linked to this target. That one loses its quest, target
            // and timer here, and at the end TakeQuest gives it another free target that can give
            // a task.
            var previousTourist = TargetConnections.GetOrDefault(currentTarget);
            if (previousTourist == this)
                previousTourist = null;
            if (previousTourist != null)
            {
                previousTourist.MoveStop();
                Player.Tasks.QuestCancel(previousTourist.Quest);
                previousTourist.Quest = null;
                previousTourist.isMoving = false;
                previousTourist.FreeCurrentTarget();
                if (previousTourist.onStopResume != null)
                {
                    previousTourist.unit.StopCoroutine(previousTourist.onStopResume);
                    previousTourist.onStopResume = null;
                }
            }

            // The saved item under "itm", or -1 when absent, is offered as the preferred item for
            // the rebuilt quest.
            var item = ItemDatabase.instance[JSONHelper.Get<int>(JSONData, "itm", -1)];
            if (Quest != null)
                Player.Tasks.QuestCancel(Quest);
            Quest = currentTarget.GetTask(item);
            // A target that gives no task is dropped, leaving the tourist free.
            if (Quest == null)
            {
                currentTarget = null;
                return;
            }

            Player.Tasks.AddQuest(Quest);
            freeTargets.Remove(currentTarget);
            TargetConnections.Replace(currentTarget, this);
            currentTarget.OnTaskChanged += OnTaskChanged;
            if (previousTourist != null) previousTourist.TakeQuest();
        }
    }

    public override JsonObject Serialize()
    {
        // Quest is cleared around base.Serialize so the base output omits it. Only the first
        // task's item, the count and the target ID are written.
        QuestInfo quest = Quest;
        Quest = null;
        JsonObject result = base.Serialize();
        Quest = quest;
        if (Quest != null && Quest.tasks.Count > 0)
            result["itm"] = Quest.tasks.First().Data.id;
        if (QuestsComplete > 0)
            result["r"] = QuestsComplete;
        var targ = currentTarget as EntityBase;
        if (targ != null)
            result["trg"] = targ.ID;
        return result;
    }

    protected override EntityState OnStateChanged(EntityState _newState)
    {
        if (ViewObject == null || IsInitializing)
            return _newState;
        switch (_newState)
        {
            case EntityState.IDLE:
                // Entering IDLE while the view is shown stops the unit and rejects any open quest,
                // which also counts toward QuestsMax.
                unit.Stop();
                TryRejectQuest();
                break;
        }

        return _newState;
    }

    protected override void StartMoving()
    {
        TrySendToQuest(false);
        base.StartMoving();
    }
}

/// <summary>
/// Anything a tourist can visit. CanGetTask says whether it accepts a new tourist, and GetTask
/// produces the quest. OnTaskChanged makes the holding tourist refresh its quest. The two positions
/// give where to stand and where to loiter, and TaskComplete runs when a quest there is done.
/// </summary>
public interface ITouristTarget : IEntity
{
    bool CanGetTask();
    QuestInfo GetTask(ItemData _preferedItem = null);
    event Action OnTaskChanged;
    Vector3 GetTargetPosition();
    Vector3 GetTargetNearPosition();
    IEnumerator TaskComplete(EntityTourist _target);
}
