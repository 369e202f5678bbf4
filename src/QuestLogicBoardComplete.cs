/*
 * Tracks a quest objective that counts quest completions on one board entity and completes once
 * Count is reached. At quest start it finds the board among the current player's entities, or
 * waits for it to be created, then hooks the board's quest-complete event; OnEnd removes both
 * hooks. Progress is saved under "c" and shown as completeCount out of Count.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using UnityEngine;

public class QuestLogicBoardComplete : QuestLogic
{
    public const string Name = "Quests/EntityBehaviour_CompleteQuest";
    public EntityData TargetEntity;
    public int Count = 1;

    private EntityBoard board;
    private int completeCount = 0;

    protected override void OnQuestBegin()
    {
        base.OnQuestBegin();
        board = Player.Current.Entities.GetEntity(TargetEntity) as EntityBoard;
        if (board == null)
            EntityBase.OnEntityCreate += OnEntityCreated;
        else
            SubscribeBoard(board);
    }

    protected override void OnStart()
    {
        // A count restored by Deserialize may already meet the goal, so the objective completes on
        // start without needing another board quest.
        if (completeCount >= Count)
            Complete();
    }

    private void OnEntityCreated(EntityBase _entityBase)
    {
        // Entities are matched by their actual data. A match that is not a board keeps the hook
        // waiting.
        if (_entityBase.EntityDataActual == TargetEntity)
        {
            board = _entityBase as EntityBoard;
            if (board == null) return;
            SubscribeBoard(board);
            EntityBase.OnEntityCreate -= OnEntityCreated;
        }
    }

    protected override void OnEnd()
    {
        EntityBase.OnEntityCreate -= OnEntityCreated;
        if (board != null)
        {
            board.OnQuestComplete -= OnComplete;
            board = null;
        }
    }

    private void SubscribeBoard(EntityBoard _board)
    {
        _board.OnQuestComplete += OnComplete;
    }

    private void OnComplete(EntityBoard _entityBoard, QuestInfo _questInfo)
    {
        // With Count 3, the third completion raises the count to 3 and completes the objective.
        if (++completeCount >= Count)
            Complete();
    }

    public override QuestActions.Objective GetObjectivesInfo()
    {
        return new QuestActions.Objective(this, Language.Get("QuestBoardComplete"), TargetEntity.icon,
            completeCount, Count);
    }

    public override void Show()
    {
        if (board != null)
            GameCamera.instance.ShowObject(board.ViewObjectTransform);
    }

    public override JsonObject Serialize()
    {
        var output = base.Serialize();
        output["c"] = completeCount;
        return output;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        completeCount = JSONHelper.Get<int>(_data, "c", 0);
    }
}
