using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using UnityEngine;
using Xunit;

/// <summary>Orders of the board (Player.Tasks) and the story quests (Player.Quests).</summary>
public class QuestTests : EngineTest {
    /// <summary>A board for a player at the last level, whose orders' experience then raises no level.</summary>
    static EntityBoard PlaceBoard() {
        Player.Current.level = 5;
        return (EntityBoard)EntityBase.Create(EntityDatabase.instance[6], new Vector3(4, 0, 4));
    }

    /// <summary>Gives the player the goods the order asks for and delivers it; the coins it paid.</summary>
    static int Deliver(EntityBoard _board, QuestInfo _order) {
        foreach (var task in _order.tasks)
            Player.Current.Items.AddItem(task.itemID, task.itemCount, null, Mimenia.SDK.Plugins.StatisticTag.NONE, Mimenia.SDK.Items.ProcessMethod.DirectCount);
        int coins = Player.Current.Items.ItemCount(1);
        _board.TryCompleteQuest(_order);
        return Player.Current.Items.ItemCount(1) - coins;
    }

    [Fact]
    public void ABoardsOrderDeliveredPaysItsRewardAndANewOrderTakesItsSlot() {
        StartPastTutorial();
        var board = PlaceBoard();
        Assert.Equal(3, board.Tasks.Length);
        var order = board.Tasks[0];
        Assert.False(order.ready);
        Assert.Contains(order, Player.Current.Tasks.ActiveQuests);

        int coinReward = order.rewards.Find(r => r.itemID == 1).itemCount;
        var held = order.tasks.ConvertAll(t => Player.Current.Items.ItemCount(t.itemID));
        Assert.Equal(coinReward, Deliver(board, order));
        Assert.Equal(QuestState.Complete, order.state);
        Assert.DoesNotContain(order, Player.Current.Tasks.ActiveQuests);
        Assert.Equal(held, order.tasks.ConvertAll(t => Player.Current.Items.ItemCount(t.itemID)));
        Assert.NotNull(board.Tasks[0]);
        Assert.NotSame(order, board.Tasks[0]);
    }

    [Fact]
    public void AStoryQuestsProgressSurvivesASaveAndPaysWhenMet() {
        var host = StartPastTutorial();
        var quest = QuestDatabase.Instance[1];
        Assert.True(Player.Current.Quests.IsPlayingOrComplete(quest));
        var board = PlaceBoard();
        Deliver(board, board.Tasks[0]);
        Player.Current.Save(true);

        StartGame();
        board = Player.Current.Entities.GetEntity<EntityBoard>();
        int gems = Player.Current.Items.ItemCount(2);
        Deliver(board, board.Tasks[1]);
        Assert.Equal(gems + 5, Player.Current.Items.ItemCount(2));
        Player.Current.Save(true);
        StartGame();
        Assert.True(Player.Current.Quests.IsPlayingOrComplete(quest));
        Assert.Null(GameObject.Find("board_orders"));
    }
}
