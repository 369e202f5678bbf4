using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>The sleds and Santa, and the snowman: their premade orders, delivered through the citizens' window.</summary>
public class SantaTests : EngineTest {
    static void Give(QuestInfo _order) {
        foreach (var task in _order.tasks)
            Player.Current.Items.AddItem(task.itemID, task.itemCount, null, Mimenia.SDK.Plugins.StatisticTag.NONE, Mimenia.SDK.Items.ProcessMethod.DirectCount);
    }

    static EntitySanta SledsShown(GameHost _host) {
        var sleds = EntityBase.Create(EntityDatabase.instance[130], new Vector3(-6.5f, 0, 0.5f));
        sleds.ViewObjectCreate();
        _host.Execute("wait 1");
        return Player.Current.Entities.GetEntity<EntitySanta>();
    }

    void Deliver(GameHost _host, EntitySanta _santa) {
        Give(_santa.Quest);
        _host.Execute("tap santa");
        _host.Execute("drag UI/UIMobsInterface/Needs/Items/Item0/Icon UI/UIMobsInterface/Mob");
    }

    [Fact]
    public void SledsBoughtInTheShopBringSantaWhosePremadeOrdersPayThroughTheCitizensWindow() {
        var host = StartPastTutorial();
        host.Execute("tap UIMainInterface/Shop");
        host.Execute("wait 1");
        host.Execute("tap UI/ShopWindow/Tabs/Special");
        host.Execute("wait 1");
        host.Execute("screen");
        var item = System.Text.RegularExpressions.Regex.Match(Output.ToString(), @"(UI/ShopWindow/Scroll/Items/Item\d+/Dragger)/Name ""Sleds""");
        Assert.True(item.Success);
        host.Execute("drag " + item.Groups[1].Value + " Map/Areas/Area0");
        host.Execute("tap UI/UIConfirmBuyEntity/Ok");
        host.Execute("wait 12");
        host.Execute("tap sleds");
        host.Execute("wait 10");

        var santa = Player.Current.Entities.GetEntity<EntitySanta>();
        var first = santa.Quest;
        Assert.Equal(QuestComplexity.Premade, first.complex);
        host.Execute("tap santa");
        Output.GetStringBuilder().Clear();
        host.Execute("screen");
        Assert.Contains("UI/UIMobsInterface/Name \"santa\"", Output.ToString());
        Assert.Contains("UI/UIMobsInterface/Needs/Items/Item0/Count \"10/2\"", Output.ToString());
        // The sleds cost 40 of the 100 coins.
        Assert.Equal(60, Player.Current.Items.ItemCount(1));
        host.Execute("drag UI/UIMobsInterface/Needs/Items/Item0/Icon UI/UIMobsInterface/Mob");
        Assert.Equal(85, Player.Current.Items.ItemCount(1));
        Assert.Equal(8, Player.Current.Items.ItemCount(10));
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
        Assert.False(santa.TryRejectQuest());
        Assert.Same(first, santa.Quest);
        Deliver(host, santa);
        Player.Current.Save(true);

        host = StartGame();
        var generator = TaskDatabase.instance[130];
        santa = Player.Current.Entities.GetEntity<EntitySanta>();
        Assert.NotNull(santa.ViewObject);
        Assert.Equal(11, santa.Quest.tasks[0].itemID);
        Assert.Contains(santa.Quest, Player.Current.Tasks.ActiveQuests);
        Assert.True(Player.Current.Tasks.QuestIsComplete(generator.PremadeQuests[0]));
        Assert.False(Player.Current.Tasks.QuestIsComplete(generator.PremadeQuests[1]));

        int gems = Player.Current.Items.ItemCount(2);
        Deliver(host, santa);
        Assert.Equal(gems + 5, Player.Current.Items.ItemCount(2));
        Assert.Null(santa.Quest);
        Assert.False(Player.Current.Tasks.GotPremade(generator));
        host.Execute("wait 1");
        host.Execute("tap santa");
        Output.GetStringBuilder().Clear();
        host.Execute("screen");
        Assert.DoesNotContain("UIMobsInterface", Output.ToString());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnOrderDeliveredOnTheSledsTakesSantaAwayUntilTheSleighIsBack() {
        var host = StartPastTutorial();
        var santa = SledsShown(host);
        var sleds = Player.Current.Entities.GetEntity<EntitySleds>();
        Give(sleds.Tasks[0]);
        sleds.TryCompleteQuest(sleds.Tasks[0]);
        Assert.Null(santa.ViewObject);
        Assert.False(sleds.IsAvailable);
        host.Execute("wait 5");
        Assert.True(sleds.IsAvailable);
        Assert.NotNull(santa.ViewObject);
        Assert.Same(santa, Player.Current.Entities.GetEntity<EntitySanta>());
        Assert.Single(Player.Current.Entities.GetEntities<EntitySanta>());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheSnowmanOfTheTownAsksItsPremadeOrdersThroughTheCitizensWindowAndItsProgressSurvivesASave() {
        var host = StartPastTutorial();
        host.Execute("wait 1");
        host.Execute("tap snowman");
        host.Execute("drag UI/UIMobsInterface/Needs/Items/Item0/Icon UI/UIMobsInterface/Mob");
        Assert.Equal(130, Player.Current.Items.ItemCount(1));
        Assert.Equal(7, Player.Current.Items.ItemCount(10));
        Player.Current.Save(true);

        StartGame().Execute("wait 1");
        var snowman = Player.Current.Entities.GetEntity<EntitySnowman>();
        Assert.NotNull(snowman.ViewObject);
        Assert.Equal(11, snowman.Quest.tasks[0].itemID);
        Assert.Empty(Engine.Exceptions);
    }
}
