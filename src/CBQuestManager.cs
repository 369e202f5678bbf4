using System;
using Mimenia.SDK;
using Mimenia.SDK.Quests;

/// <summary>
/// The game's story quests: the SDK's QuestManager, which also tells when an order quest
/// (QuestActionsOrder) begins.
/// </summary>
public class CBQuestManager : QuestManager
{
    public static event Action<QuestActionsOrder> OnQuestBegin;

    protected override void QuestBegun(QuestActions _actions)
    {
        var order = _actions as QuestActionsOrder;
        if (order != null)
            OnQuestBegin.Execute(order);
    }
}
