/*
 * The tests run board orders and story quests on a fresh profile. Each one places a board for a
 * player at level 5, adds goods and delivers orders through TryCompleteQuest, or rejects them
 * through TryRejectQuest. The results are read from rewards, quest state and the player's active
 * quest lists. Several tests save with Save(true) and restart with StartGame to check that slots,
 * wait times and progress are restored.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using UnityEngine;
using Xunit;

/// <summary>Orders of the board (Player.Tasks) and the story quests (Player.Quests).</summary>
public class QuestTests : EngineTest {
    /// <summary>A board for a player at the last level, whose orders' experience then raises no level.</summary>
    static EntityBoard PlaceBoard() {
        // The level is set before Create, so everything the board does when it is made already
        // sees level 5.
        Player.Current.level = 5;
        return (EntityBoard)EntityBase.Create(EntityDatabase.instance[6], new Vector3(4, 0, 4));
    }

    /// <summary>Gives the player the goods the order asks for and delivers it; the coins it paid.</summary>
    static int Deliver(EntityBoard _board, QuestInfo _order) {
        // The order's goods are added first, so a delivery never fails for lack of them.
        foreach (var task in _order.tasks)
            Player.Current.Items.AddItem(task.itemID, task.itemCount, null, Mimenia.SDK.Plugins.StatisticTag.NONE, Mimenia.SDK.Items.ProcessMethod.DirectCount);
        int coins = Player.Current.Items.ItemCount(1);
        _board.TryCompleteQuest(_order);
        // The coins after the delivery less the coins before it give what the order paid, which is
        // 0 when nothing was paid.
        return Player.Current.Items.ItemCount(1) - coins;
    }

    [Fact]
    public void ABoardsOrderDeliveredPaysItsRewardAndANewOrderTakesItsSlot() {
        StartPastTutorial();
        // The orders of a level (1) differ in price, as each order's random R gives.
        var coins = new System.Collections.Generic.HashSet<string>();
        // Ten orders made by generator 0 collect their coin rewards as strings, and at least two
        // distinct values must appear.
        for (int i = 0; i < 10; i++)
            coins.Add(TaskDatabase.instance[0].Generate().rewards.Find(r => r.itemID == 1).itemCount.ToString());
        Assert.True(coins.Count > 1);
        var board = PlaceBoard();
        // The board offers three order slots, and each new order is on the player's active task
        // list.
        Assert.Equal(3, board.Tasks.Length);
        var order = board.Tasks[0];
        Assert.False(order.ready);
        Assert.Contains(order, Player.Current.Tasks.ActiveQuests);
        // The board's view marks each slot's order: waiting for goods, then ready once they are held.
        var icons = board.ViewObjectCreate().GetComponent<EntityBoardView>().Icons;
        Assert.EndsWith("active", icons[0].sprite.name);
        foreach (var task in order.tasks)
            Player.Current.Items.AddItem(task.itemID, task.itemCount, null, Mimenia.SDK.Plugins.StatisticTag.NONE, Mimenia.SDK.Items.ProcessMethod.NoCheck);
        Assert.EndsWith("ready", icons[0].sprite.name);

        int coinReward = order.rewards.Find(r => r.itemID == 1).itemCount;
        // The counts are recorded after the goods have been added. Deliver adds them again and
        // completion takes the same amount, so the counts end as before.
        var held = order.tasks.ConvertAll(t => Player.Current.Items.ItemCount(t.itemID));
        Assert.Equal(coinReward, Deliver(board, order));
        Assert.Equal(QuestState.Complete, order.state);
        Assert.DoesNotContain(order, Player.Current.Tasks.ActiveQuests);
        Assert.Equal(held, order.tasks.ConvertAll(t => Player.Current.Items.ItemCount(t.itemID)));
        // A new order fills slot 0 in place of the one delivered.
        Assert.NotNull(board.Tasks[0]);
        Assert.NotSame(order, board.Tasks[0]);
    }

    [Fact]
    public void AStoryQuestsProgressSurvivesASaveAndPaysWhenMet() {
        StartPastTutorial();
        // Quest 1 is already running on a fresh profile.
        var quest = QuestDatabase.Instance[1];
        Assert.True(Player.Current.Quests.IsPlayingOrComplete(quest));
        var board = PlaceBoard();
        Deliver(board, board.Tasks[0]);
        // One delivery is saved, and StartGame then reloads the profile from that save.
        Player.Current.Save(true);

        var host = StartGame();
        board = Player.Current.Entities.GetEntity<EntityBoard>();
        // At the last level, whose level-up gems would not mix with the quest's.
        Player.Current.level = 7;
        int gems = Player.Current.Items.ItemCount(2);
        Deliver(board, board.Tasks[1]);
        // The quest pays 5 gems on the second delivery.
        Assert.Equal(gems + 5, Player.Current.Items.ItemCount(2));
        // The quest's reward shows on the HUD and the main screen.
        host.Execute("wait 3");
        host.Execute("screen");
        // The "screen" command writes each element's text to Output, where the gem count is looked
        // up.
        Assert.Contains("HUD/Gems/Count \"" + (gems + 5) + "\"", Output.ToString());
        Assert.Contains("UIMainInterface/Gems/Count \"" + (gems + 5) + "\"", Output.ToString());
        Player.Current.Save(true);
        StartGame();
        // Quest 1 is still running or complete after a second save and reload.
        Assert.True(Player.Current.Quests.IsPlayingOrComplete(QuestDatabase.Instance[1]));
        Assert.Null(GameObject.Find("board_orders"));
    }

    [Fact]
    public void AQuestBeginsOnlyOnceItsLevelAndItsRequiredQuestAreReached() {
        StartPastTutorial();
        var next = QuestDatabase.Instance[2];
        Assert.False(Player.Current.Quests.IsPlayingOrComplete(next));
        var board = PlaceBoard();
        // Placing the board does not yet start quest 2; it starts only after two deliveries.
        Assert.False(Player.Current.Quests.IsPlayingOrComplete(next));
        Deliver(board, board.Tasks[0]);
        Deliver(board, board.Tasks[1]);
        Assert.True(Player.Current.Quests.IsPlayingOrComplete(next));
    }

    [Fact]
    public void ARejectedOrderWaitsInItsSlotAcrossASaveThenANewOrderTakesIt() {
        var host = StartPastTutorial();
        var board = PlaceBoard();
        board.ViewObjectCreate();
        var order = board.Tasks[0];
        // A rejected order stays in its slot but leaves the active quests.
        Assert.True(board.TryRejectQuest(order));
        Assert.Same(order, board.Tasks[0]);
        Assert.DoesNotContain(order, Player.Current.Tasks.ActiveQuests);
        Player.Current.Save(true);

        host = StartGame();
        board = Player.Current.Entities.GetEntity<EntityBoard>();
        // After the reload the rejected order still has time left to wait and is still inactive,
        // while the other two slots stay active.
        Assert.True(board.Tasks[0].time > 0);
        Assert.DoesNotContain(board.Tasks[0], Player.Current.Tasks.ActiveQuests);
        Assert.Equal(2, Player.Current.Tasks.ActiveQuests.FindAll(q => q.OwnerID == 0).Count);
        // 301 s is past the 300 s wait; its time then reads -1 and the order is active again,
        // which makes three.
        host.Execute("wait 301");
        Assert.Equal(-1, board.Tasks[0].time);
        Assert.Equal(3, Player.Current.Tasks.ActiveQuests.FindAll(q => q.OwnerID == 0).Count);
    }

    [Fact]
    public void AnOrderOfAnUnskippableGeneratorCannotBeRejected() {
        StartPastTutorial();
        // The flag is cleared before the board is placed, so the board's orders come from a
        // generator that cannot be skipped.
        TaskDatabase.instance[0].Skipable = false;
        var board = PlaceBoard();
        Assert.False(board.TryRejectQuest(board.Tasks[0]));
        // A failed rejection starts no wait, so the time stays -1 and the order stays active.
        Assert.Equal(-1, board.Tasks[0].time);
        Assert.Contains(board.Tasks[0], Player.Current.Tasks.ActiveQuests);
    }

    [Fact]
    public void AnOrderWithoutItsGoodsAsksToBuyThemAndPaysNothingUntilThen() {
        StartPastTutorial();
        var board = PlaceBoard();
        var order = board.Tasks[0];
        foreach (var task in order.tasks)
            Player.Current.Items.RemoveItem(task.itemID, Player.Current.Items.ItemCount(task.itemID), null, Mimenia.SDK.Plugins.StatisticTag.NONE);
        int coins = Player.Current.Items.ItemCount(1);
        board.TryCompleteQuest(order);
        // Delivering without the goods opens the buy window, pays no coins and leaves the order
        // active.
        Assert.True(Mimenia.SDK.GUI.GUIManager.Instance.GetWindow<UINeedResourcesInterface>().IsOpened);
        Assert.Equal(coins, Player.Current.Items.ItemCount(1));
        Assert.Equal(QuestState.Active, order.state);
    }

    [Fact]
    public void AnOrderDraggedOutOfTheMobsMenuAndDroppedOnItsCitizenCompletesIt() {
        var host = StartPastTutorial();
        // A citizen Mob with index 1 is placed at a fixed point for the drag to end on.
        var mob = new GameObject("Citizen").AddComponent<Mob>();
        mob.transform.position = new Vector3(2, 0, 2);
        mob.index = 1;
        host.Execute("wait 0.1");
        int completed = -1;
        // These handlers replace UIEventManager's callbacks; completed records the index the drop
        // reports, or keeps -1 if none.
        UIEventManager.onUnitOrderComplete = _index => completed = _index;
        UIEventManager.onMobMenuDragEnd = () => { };

        UIEventManager.onMobMenuDragStart(1);
        // The drag runs from the HUD onto the mob, and ending on it reports order completion for
        // index 1.
        Assert.True(UnityEngine.StandIn.Pointer.Drag(GameObject.Find("HUD"), mob.gameObject));
        host.Execute("wait 0.1");
        Assert.Equal(1, completed);
    }

    [Fact]
    public void TheWaitOfARejectedOrderIsBoughtWithGemsForTheTimeLeft() {
        StartPastTutorial();
        var board = PlaceBoard();
        var order = board.Tasks[0];
        board.TryRejectQuest(order);
        // Twenty gems are added so the price can be paid.
        Player.Current.Items.AddItem(2, 20, null, Mimenia.SDK.Plugins.StatisticTag.NONE, Mimenia.SDK.Items.ProcessMethod.DirectCount);
        int gems = Player.Current.Items.ItemCount(2);
        board.SpeedUp(order);
        // The price is the one for 300 s, the wait a rejected order starts with; paying it ends
        // the wait and makes the order active again.
        Assert.Equal(gems - GamePricing.SpeedUpPrice(300), Player.Current.Items.ItemCount(2));
        Assert.Equal(-1, board.Tasks[0].time);
        Assert.Contains(board.Tasks[0], Player.Current.Tasks.ActiveQuests);
    }

    [Fact]
    public void TheVoteWindowOpensTheStoreOnAVoteAndStaysShutDuringACutscene() {
        var host = StartPastTutorial();
        bool voted = false;
        UIVoteInterface.Show(() => voted = true);
        // Vote runs the callback and opens the app's store link; Close runs neither and shuts the
        // window.
        host.Execute("tap UI/UIVoteInterface/Vote");
        Assert.True(voted);
        Assert.Equal(Mimenia.SDK.Config.BundleManager.AppLink(), Application.lastOpenedURL);

        voted = false;
        UIVoteInterface.Show(() => voted = true);
        host.Execute("tap UI/UIVoteInterface/Close");
        Assert.False(voted);
        Assert.False(Mimenia.SDK.GUI.GUIManager.Instance.GetWindow<UIVoteInterface>().IsOpened);

        // With the Cutscene flag set on the QuestActions of board_orders, Show does not open the
        // window.
        GameObject.Find("board_orders").GetComponent<QuestActions>().Cutscene = true;
        UIVoteInterface.Show(() => voted = true);
        Assert.False(Mimenia.SDK.GUI.GUIManager.Instance.GetWindow<UIVoteInterface>().IsOpened);
    }
}
