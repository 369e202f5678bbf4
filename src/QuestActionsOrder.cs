using Mimenia.SDK;

/// <summary>
/// A story quest of orders (its objectives are orders delivered): its beginning is told by
/// CBQuestManager.OnQuestBegin, as it may bring the people premade orders to give.
/// </summary>
public class QuestActionsOrder : QuestActions
{
}
