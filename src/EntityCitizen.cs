using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using UnityEngine;

/// <summary>
/// A citizen that walks about the open areas of the town and gives orders of its generator
/// (MainGenerator: the task database entry of its filter, "tasks"): it takes one when it can
/// (CanTakeQuest), stops where it is and greets the player; a tap on it opens the citizens' window.
/// </summary>
[RequireComponent(typeof(ComponentFilter))]
public class EntityCitizen : EntityNPC
{
    /// <summary>
    /// The generator of the citizen's orders.
    /// </summary>
    protected TaskData MainGenerator { get; private set; }

    /// <summary>
    /// Where the citizen walks; null while it walks about the town.
    /// </summary>
    public Vector3? Target { get; set; }

    protected override void Init()
    {
        base.Init();

        MainGenerator = EntityData.GetValue<TaskData>("tasks");
        // A citizen stays in the town only while the map shows it.
        IsTemporary = true;
    }

    /// <summary>
    /// The citizen may take an order: it has none.
    /// </summary>
    protected virtual bool CanTakeQuest()
    {
        return Quest == null && MainGenerator != null;
    }

    /// <summary>
    /// Takes an order of its generator when it can, and stops to give it.
    /// </summary>
    protected void TakeQuest()
    {
        if (!CanTakeQuest())
            return;

        Quest = Player.Tasks.AddQuest(MainGenerator);
        if (Quest != null)
            TrySendToQuest(false);
    }

    public override bool TrySendToQuest(bool _instant)
    {
        if (Quest == null || unit == null)
            return false;

        if (_instant || !unit.IsMoving)
        {
            isMoving = false;
            OnStop(null);
        }
        else
        {
            isMoving = true;
        }

        return true;
    }

    /// <summary>
    /// Walks to _target, or about the open areas when it is null.
    /// </summary>
    protected void StartMoving(Vector3? _target)
    {
        if (unit == null)
            return;

        base.StartMoving();
        Target = _target;
        if (Target.HasValue)
            unit.Move(Target.Value);
        else
            unit.MoveAroundGlobal();
    }

    protected override void StartMoving()
    {
        StartMoving(Target);
    }

    /// <summary>
    /// Stops and plays _state (a greeting), then walks on unless idle or holding an order.
    /// </summary>
    protected void PlayHello(UnitAppearance.AnimationState _state)
    {
        if (unit == null || ViewObject == null)
            return;

        unit.StopWalking();
        if (_state != null && unit.appearance != null)
            unit.appearance.TriggerState(_state.Value);
        unit.CallTimeout(() =>
        {
            if (unit != null && Quest == null && CurrentEntityState != EntityState.IDLE)
                StartMoving(null);
        }, Random.Range(unit.WaitMin, unit.WaitMax));
    }

    /// <summary>
    /// Shown, it sets out about the town and takes an order; shown while its player loads (the
    /// town's entities come before its open areas), it sets out once the player has loaded.
    /// </summary>
    protected override void OnViewEnable()
    {
        base.OnViewEnable();

        if (!Player.Loaded)
        {
            ViewObject.StartCoroutine(SetOutWhenLoaded());
            return;
        }

        if (CurrentEntityState != EntityState.IDLE)
            StartMoving(null);
        TakeQuest();
    }

    private System.Collections.IEnumerator SetOutWhenLoaded()
    {
        yield return new WaitUntil(() => Player.Loaded);
        if (CurrentEntityState != EntityState.IDLE)
            StartMoving(null);
        TakeQuest();
    }
}
