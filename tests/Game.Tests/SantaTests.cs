/*
 * The tests run the sleds, Santa and the snowman, whose orders are premade. Give adds an order's
 * goods without delivering it. SledsShown creates the sleds, delivers their first order and
 * collects its rewards, and that collection brings Santa. Santa's and the snowman's orders are
 * delivered by dragging the first need's icon onto the mob in UIMobsInterface. Tests check the
 * results through entity views, quest state, item counts and a save and reload.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>The sleds and Santa, and the snowman: their premade orders, delivered through the citizens' window.</summary>
public class SantaTests : EngineTest {
    /// <summary>
    /// Give only adds the goods; delivering stays with the caller.
    /// </summary>
    static void Give(QuestInfo _order) {
        foreach (var task in _order.tasks)
            Player.Current.Items.AddItem(task.itemID, task.itemCount, null, Mimenia.SDK.Plugins.StatisticTag.NONE, Mimenia.SDK.Items.ProcessMethod.DirectCount);
    }

    static EntitySanta SledsShown(GameHost _host) {
        // The sleds (entity 130) are created at a fixed place and given a view; the wait lets it
        // settle before the first order is delivered.
        var sleds = (EntitySleds)EntityBase.Create(EntityDatabase.instance[130], new Vector3(-6.5f, 0, 0.5f));
        sleds.ViewObjectCreate();
        _host.Execute("wait 1");
        Give(sleds.Tasks[0]);
        sleds.TryCompleteQuest(sleds.Tasks[0]);
        CollectOnTheSleds(_host);
        // Santa exists only once the sleds' rewards have been collected, so he is looked up after
        // that.
        return Player.Current.Entities.GetEntity<EntitySanta>();
    }

    /// <summary>The sleds pend an order's rewards (their data's DoPendRewards): collected once the sleigh is back (a tap, or the board's own call where people walking by could take the tap), they bring Santa.</summary>
    static void CollectOnTheSleds(GameHost _host, bool _tap = false) {
        // Waiting 5 s lets the sleigh come back before its rewards are taken.
        _host.Execute("wait 5");
        if (_tap)
            TapOnMap(_host, "sleds");
        else
            Player.Current.Entities.GetEntity<EntitySleds>().TakeRewards();
        _host.Execute("wait 3");
        // Collecting can raise a level, so any level-up windows are closed before the test goes
        // on.
        CloseLevelUps(_host);
    }

    void Deliver(GameHost _host, EntitySanta _santa) {
        Give(_santa.Quest);
        TapOnMap(_host, "santa");
        // Dropping the first need's icon onto the mob picture delivers Santa's current order.
        _host.Execute("drag UI/UIMobsInterface/Needs/Items/Item0/Icon UI/UIMobsInterface/Mob");
    }

    [Fact]
    public void SledsBoughtInTheShopBringSantaWhosePremadeOrdersPayThroughTheCitizensWindow() {
        var host = StartPastTutorial();
        host.Execute("tap UIMainInterface/Shop");
        host.Execute("wait 1");
        host.Execute("tap UI/ShopWindow/Tabs/Special");
        host.Execute("wait 1");
        host.Execute("drag UI/ShopWindow/Scroll/Items/Item5/Dragger UI/ShopWindow/Scroll/Items/Item0/Dragger");
        host.Execute("wait 1");
        host.Execute("screen");
        // The sleds' entry is found by its Name in the screen dump, so the test does not depend on
        // where the entry sits in the list.
        var item = System.Text.RegularExpressions.Regex.Match(Output.ToString(), @"(UI/ShopWindow/Scroll/Items/Item\d+/Dragger)/Name ""Sleds""");
        Assert.True(item.Success);
        // Dropping the entry on the first area and confirming buys the sleds.
        host.Execute("drag " + item.Groups[1].Value + " Map/Areas/Area0");
        host.Execute("tap UI/UIConfirmBuyEntity/Ok");
        host.Execute("wait 12");
        TapOnMap(host, "sleds");
        host.Execute("wait 10");
        // Before the sleds' orders have been delivered, Santa does not exist.
        Assert.Null(Player.Current.Entities.GetEntity<EntitySanta>());
        // The sleds cost 40 of the 100 coins.
        Assert.Equal(60, Player.Current.Items.ItemCount(1));
        var sleds = Player.Current.Entities.GetEntity<EntitySleds>();
        // The goods of every sleds order are added so that Send can deliver the one chosen.
        foreach (var order in sleds.Tasks)
            Give(order);
        TapOnMap(host, "sleds");
        host.Execute("wait 1");
        host.Execute("tap UI/UIOrdersInterface/Detail/Send");
        // Sending leaves the rewards pending until they are collected.
        Assert.True(sleds.GotRewards);
        CollectOnTheSleds(host, true);
        Assert.False(sleds.GotRewards);

        var santa = Player.Current.Entities.GetEntity<EntitySanta>();
        var first = santa.Quest;
        host.Execute("wait 5");
        Assert.Equal(QuestComplexity.Premade, first.complex);
        TapOnMap(host, "santa");
        Output.GetStringBuilder().Clear();
        host.Execute("screen");
        Assert.Contains("UI/UIMobsInterface/Name \"Santa\"", Output.ToString());
        // The need's count shows the wheat held over the 2 the order asks.
        Assert.Contains("UI/UIMobsInterface/Needs/Items/Item0/Count \"" + Player.Current.Items.ItemCount(10) + "/2\"", Output.ToString());
        int coins = Player.Current.Items.ItemCount(1), wheat = Player.Current.Items.ItemCount(10), level = Player.Current.level;
        host.Execute("drag UI/UIMobsInterface/Needs/Items/Item0/Icon UI/UIMobsInterface/Mob");
        // Its 25 coins, and a level's when its experience raises one (that of the sleds' orders before it is random).
        Assert.Equal(coins + 25 + (Player.Current.level > level ? (int)PlayerExperience.instance.levels[level].reward.Find(r => r.id == 1).Count : 0), Player.Current.Items.ItemCount(1));
        // The delivery takes the order's 2 wheat.
        Assert.Equal(wheat - 2, Player.Current.Items.ItemCount(10));
        Assert.Equal(QuestState.Complete, first.state);
        // He asks for the next premade order at once.
        Assert.Equal(11, santa.Quest.tasks[0].itemID);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SantasProgressSurvivesASaveHisOrdersCantBeRejectedAndHeAsksNothingOnceTheyAreDone() {
        var host = StartPastTutorial();
        var santa = SledsShown(host);
        Assert.NotNull(santa.ViewObject);
        var first = santa.Quest;
        // Santa's order cannot be rejected, and the same quest stays his.
        Assert.False(santa.TryRejectQuest());
        Assert.Same(first, santa.Quest);
        Deliver(host, santa);
        Player.Current.Save(true);

        host = StartGame();
        // Generator 130's premade quests are checked after the reload: the first is complete and
        // the second is not.
        var generator = TaskDatabase.instance[130];
        santa = Player.Current.Entities.GetEntity<EntitySanta>();
        Assert.NotNull(santa.ViewObject);
        Assert.Equal(11, santa.Quest.tasks[0].itemID);
        // The second premade order is active again after the reload.
        Assert.Contains(santa.Quest, Player.Current.Tasks.ActiveQuests);
        Assert.True(Player.Current.Tasks.QuestIsComplete(generator.PremadeQuests[0]));
        Assert.False(Player.Current.Tasks.QuestIsComplete(generator.PremadeQuests[1]));

        int gems = Player.Current.Items.ItemCount(2);
        Deliver(host, santa);
        // The last premade order pays 5 gems. After it Santa has no quest and the generator has no
        // premade order left.
        Assert.Equal(gems + 5, Player.Current.Items.ItemCount(2));
        Assert.Null(santa.Quest);
        Assert.False(Player.Current.Tasks.GotPremade(generator));
        host.Execute("wait 1");
        TapOnMap(host, "santa");
        Output.GetStringBuilder().Clear();
        host.Execute("screen");
        // A tap on Santa after that opens no citizens' window.
        Assert.DoesNotContain("UIMobsInterface", Output.ToString());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnOrderDeliveredOnTheSledsTakesSantaAwayUntilItsRewardsAreCollected() {
        var host = StartPastTutorial();
        var santa = SledsShown(host);
        var sleds = Player.Current.Entities.GetEntity<EntitySleds>();
        Give(sleds.Tasks[0]);
        sleds.TryCompleteQuest(sleds.Tasks[0]);
        // A delivery on the sleds hides Santa's view, and the sleds are unavailable until 5 s have
        // passed.
        Assert.Null(santa.ViewObject);
        Assert.False(sleds.IsAvailable);
        host.Execute("wait 5");
        Assert.True(sleds.IsAvailable);
        // Once the sleds are available again Santa is still hidden; he comes back only when the
        // rewards are collected.
        Assert.Null(santa.ViewObject);
        CollectOnTheSleds(host);
        Assert.NotNull(santa.ViewObject);
        // The same Santa entity returns, and no second one is made.
        Assert.Same(santa, Player.Current.Entities.GetEntity<EntitySanta>());
        Assert.Single(Player.Current.Entities.GetEntities<EntitySanta>());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheSnowmanOfTheTownAsksItsPremadeOrdersThroughTheCitizensWindowAndItsProgressSurvivesASave() {
        var host = StartPastTutorial();
        host.Execute("wait 1");
        TapOnMap(host, "snowman");
        // The snowman's first order is delivered right after start.
        host.Execute("drag UI/UIMobsInterface/Needs/Items/Item0/Icon UI/UIMobsInterface/Mob");
        // From 100 coins and 10 wheat, the order pays 30 coins and takes 3 wheat.
        Assert.Equal(130, Player.Current.Items.ItemCount(1));
        Assert.Equal(7, Player.Current.Items.ItemCount(10));
        Player.Current.Save(true);

        StartGame().Execute("wait 1");
        var snowman = Player.Current.Entities.GetEntity<EntitySnowman>();
        Assert.NotNull(snowman.ViewObject);
        // After the reload the snowman still shows and asks for its next premade order (item 11).
        Assert.Equal(11, snowman.Quest.tasks[0].itemID);
        Assert.Empty(Engine.Exceptions);
    }
}
