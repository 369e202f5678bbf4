/*
 * Quest goal that finishes when every circus order is complete; it checks at start and after each
 * order completion, and drops its handler on end. NumberComplete only sets the shown target and
 * caps the shown count. With 9 orders and NumberComplete 5, progress reads 5 of 5 from the fifth
 * order on, while completion still waits for all nine.
 */
using Mimenia.SDK;
using Mimenia.SDK.Quests;
using UnityEngine;

public class QuestLogicCircusComplete : QuestLogic
{
    public const string Name = "Quests/EntityCircus/CompleteTasks";

    public int NumberComplete = 5; 

    protected override void OnStart()
    {
        EntityCircus circus = Player.Current.Entities.GetEntity<EntityCircus>();
        if (circus.IsAllComplete)
            Complete();
        else
            circus.OnTaskComplete += CheckComplete;
    }

    private void CheckComplete(EntityCircus _circus, QuestInfo _questInfo)
    {
        if (_circus.IsAllComplete)
        {
            _circus.OnTaskComplete -= CheckComplete;
            Complete();
        }
    }

    protected override void OnEnd()
    {
        EntityCircus circus = Player.Current.Entities.GetEntity<EntityCircus>();
        if (circus != null)
        {
            circus.OnTaskComplete -= CheckComplete;
        }
    }

    public override QuestActions.Objective GetObjectivesInfo()
    {
        EntityCircus circus = Player.Current.Entities.GetEntity<EntityCircus>();
        return new QuestActions.Objective(this, "QuestCircusComplete", circus.EntityData.icon, Mathf.Min(circus.TasksComplete, NumberComplete), NumberComplete);
    }

    public override void Show()
    {
        ShowObject(Player.Current.Entities.GetEntity<EntityCircus>());
    }
}
