using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine.StandIn;
using Xunit;

/// <summary>A new profile holds 100 coins, 5 gems and 3 planks (id 20, 5 coins each).</summary>
public class PayingTests : EngineTest {
    int accepted, declined;

    string Screen(GameHost host) {
        host.Execute("wait 3");
        Output.GetStringBuilder().Clear();
        host.Execute("screen");
        return Output.ToString();
    }

    void Pay(params Item[] price) {
        Payment.Pay(price, StatisticTag.NONE, () => accepted++, () => declined++, null);
    }

    [Fact]
    public void PayWithEnoughCoinsTakesThem() {
        var host = StartGame();
        Pay(new Item(1, 30));
        Assert.Equal(1, accepted);
        Assert.True(Payment.DidPaid);
        Assert.Contains("HUD/Coins/Count \"70\"", Screen(host));
        Assert.False(Payment.DidPaid);
        Assert.False(GUIManager.Instance.AnyWindowsOpened(false));
    }

    [Fact]
    public void MissingGoodsAreOfferedForTheirGemPriceAndOkBuysAndPays() {
        var host = StartGame();
        Pay(new Item(20, 5), new Item(1, 10));
        var screen = Screen(host);
        Assert.Contains("UI/UINeedResourcesInterface/Items/Item(Clone)/Count \"2\"", screen);
        Assert.Contains("UI/UINeedResourcesInterface/Ok/Price \"2\"", screen);
        Assert.Equal(0, accepted);

        host.Execute("tap UI/UINeedResourcesInterface/Ok");
        screen = Screen(host);
        Assert.Equal((1, 0), (accepted, declined));
        Assert.Contains("HUD/Coins/Count \"90\"", screen);
        Assert.Contains("HUD/Gems/Count \"3\"", screen);
        Assert.Equal(0, Player.Current.Items.ItemCount(20));
        Assert.DoesNotContain("UINeedResourcesInterface", screen);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TooFewGemsOpenTheBankOnTheGemsPage() {
        var host = StartGame();
        Pay(new Item(20, 20));
        Assert.Contains("UI/UINeedResourcesInterface/Ok/Price \"17\"", Screen(host));
        host.Execute("tap UI/UINeedResourcesInterface/Ok");
        var screen = Screen(host);
        Assert.Contains("UI/UIBank/Title \"Buy gems\"", screen);
        Assert.DoesNotContain("UINeedResourcesInterface", screen);
        Assert.Equal((0, 1), (accepted, declined));
        Assert.Equal(3, Player.Current.Items.ItemCount(20));
        Assert.Equal(5, Player.Current.Items.ItemCount(2));
    }

    [Fact]
    public void PayingWithNothingTakesNothing() {
        var host = StartGame();
        var items = Player.Current.Items;
        items.RemoveItems(new[] { new Item(1, 100), new Item(20, 3) }, null, StatisticTag.NONE);
        Pay(new Item(1, 10));
        Assert.Contains("UI/UIBank/Title \"Buy coins\"", Screen(host));
        Assert.Equal((0, 1), (accepted, declined));

        Pay(new Item(20, 1));
        Assert.Contains("UI/UINeedResourcesInterface/Ok/Price \"1\"", Screen(host));
        host.Execute("tap UI/UINeedResourcesInterface/Close");
        Assert.Equal((0, 2), (accepted, declined));
        Pay();
        Assert.Equal((1, 2), (accepted, declined));
        Assert.Equal((0, 0, 5), (items.ItemCount(1), items.ItemCount(20), items.ItemCount(2)));
        Assert.Empty(Engine.Exceptions);
    }
}
