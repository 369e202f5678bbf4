using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class HudTests : EngineTest {
    string Screen(GameHost host) {
        Output.GetStringBuilder().Clear();
        host.Execute("screen");
        return Output.ToString();
    }

    [Fact]
    public void HudShowsTheSavedCountsAndTheFlyingItemsChangeThem() {
        var host = StartGame();
        var screen = Screen(host);
        Assert.Contains("HUD/Coins/Count \"100\"", screen);
        Assert.Contains("HUD/Gems/Count \"5\"", screen);
        Assert.Contains("HUD/Storages/StorageIndicator(Clone)/Count \"10/50\"", screen);

        var items = Player.Current.Items;
        items.AddItem(1, 50, null, StatisticTag.NONE);
        Assert.Contains("HUD/Coins/Count \"100\"", Screen(host));
        host.Execute("wait 3");
        Assert.Contains("HUD/Coins/Count \"150\"", Screen(host));

        var shop = new GameObject("Shop");
        shop.transform.position = new Vector3(200, 100, 0);
        Assert.False(items.RemoveItem(1, 1000, shop, StatisticTag.NONE));
        Assert.True(items.RemoveItem(1, 30, shop, StatisticTag.NONE));
        Assert.True(items.RemoveItems(new[] { new Item(2, 2), new Item(10, 4) }, shop, StatisticTag.NONE));
        host.Execute("wait 3");
        screen = Screen(host);
        Assert.Contains("HUD/Coins/Count \"120\"", screen);
        Assert.Contains("HUD/Gems/Count \"3\"", screen);
        Assert.Contains("HUD/Storages/StorageIndicator(Clone)/Count \"6/50\"", screen);
        Assert.Empty(Engine.Exceptions);
    }
}
