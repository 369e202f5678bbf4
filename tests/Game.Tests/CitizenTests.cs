using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using UnityEngine;
using Xunit;

/// <summary>The town's people: customers that take orders, tourists and their trade zones.</summary>
public class CitizenTests : EngineTest {
    static void Give(QuestInfo _order) {
        foreach (var task in _order.tasks)
            Player.Current.Items.AddItem(task.itemID, task.itemCount, null, Mimenia.SDK.Plugins.StatisticTag.NONE, Mimenia.SDK.Items.ProcessMethod.DirectCount);
    }

    [Fact]
    public void ACustomerTakesAnOrderAndATapThenADragOfItsGoodsDeliversIt() {
        var host = StartPastTutorial();
        host.Execute("wait 5");
        var customer = Player.Current.Entities.GetEntity<EntityCustomer>();
        var order = customer.Quest;
        Assert.NotNull(order);
        Assert.Contains(order, Player.Current.Tasks.ActiveQuests);
        Assert.True(customer.IsWaitingForQuest);

        host.Execute("tap customer");
        host.Execute("screen");
        Assert.Contains("UI/UIMobsInterface/Name \"customer\"", Output.ToString());
        var held = order.tasks.ConvertAll(t => Player.Current.Items.ItemCount(t.itemID));
        Give(order);
        int coins = Player.Current.Items.ItemCount(1);
        host.Execute("drag UI/UIMobsInterface/Needs/Items/Item0/Icon UI/UIMobsInterface/Mob");
        // (The order's experience may raise a level, whose reward pays coins too.)
        Assert.True(Player.Current.Items.ItemCount(1) >= coins + order.rewards.Find(r => r.itemID == 1).itemCount);
        Assert.Equal(QuestState.Complete, order.state);
        Assert.Null(customer.Quest);
        Assert.Equal(held, order.tasks.ConvertAll(t => Player.Current.Items.ItemCount(t.itemID)));
        Assert.Empty(UnityEngine.StandIn.Engine.Exceptions);
    }
}
