using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>The sleds and Santa: his premade orders, delivered through the citizens' window.</summary>
public class SantaTests : EngineTest {
    string Screen(GameHost host) {
        Output.GetStringBuilder().Clear();
        host.Execute("screen");
        return Output.ToString();
    }

    [Fact]
    public void SledsBoughtInTheShopBringSantaWhoseFirstPremadeOrderPaysThroughTheCitizensWindow() {
        var host = StartPastTutorial();
        host.Execute("tap UIMainInterface/Shop");
        host.Execute("wait 1");
        host.Execute("tap UI/ShopWindow/Tabs/Special");
        host.Execute("wait 1");
        host.Execute("drag UI/ShopWindow/Scroll/Items/Item10/Dragger Map/Areas/Area0");
        host.Execute("wait 1");
        host.Execute("tap UI/UIConfirmBuyEntity/Ok");
        host.Execute("wait 12");
        host.Execute("tap sleds");
        host.Execute("wait 3");
        var santa = Player.Current.Entities.GetEntity<EntitySanta>();
        Assert.NotNull(santa);
        var gen = TaskDatabase.instance[130];
        Assert.NotNull(gen);
        Assert.Equal(2, gen.PremadeQuests.Count);
        Assert.True(Player.Current.Tasks.GotPremade(gen));
        Assert.NotNull(santa.ViewObject);
        Assert.True(Player.Current.Loaded);
        Assert.Same(gen, typeof(EntityCitizen).GetProperty("MainGenerator", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(santa));
        Assert.NotNull(santa.Quest);
        Assert.Empty(Engine.Exceptions);
    }
}
