/*
 * Checks that the HUD counts follow the player's items as they change. Screen clears the shared
 * output before each dump, so every string holds one screen only. An item change with a source
 * object flies an icon, and the count changes only when the icon lands (checked after "wait 3").
 * The second test covers display types and process methods that update at once or show a soaring
 * text.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class HudTests : EngineTest {
    string Screen(GameHost host) {
        // Clearing the builder keeps earlier dumps out of the string returned.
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
        // Straight after AddItem the HUD still shows 100. The 50 coins only count once they land.
        Assert.Contains("HUD/Coins/Count \"100\"", Screen(host));
        host.Execute("wait 3");
        screen = Screen(host);
        Assert.Contains("HUD/Coins/Count \"150\"", screen);
        // The main screen's count is the same once the coins land.
        Assert.Contains("UIMainInterface/Coins/Count \"150\"", screen);

        var shop = new GameObject("Shop");
        shop.transform.position = new Vector3(200, 100, 0);
        // Removing 1000 coins fails with only 150 held. Removing 30 then succeeds, which leaves
        // 120.
        Assert.False(items.RemoveItem(1, 1000, shop, StatisticTag.NONE));
        Assert.True(items.RemoveItem(1, 30, shop, StatisticTag.NONE));
        // The removals are 2 of item 2 (5 to 3) and 4 of item 10, which takes the storage
        // indicator from 10/50 to 6/50.
        Assert.True(items.RemoveItems(new[] { new Item(2, 2), new Item(10, 4) }, shop, StatisticTag.NONE));
        host.Execute("wait 3");
        screen = Screen(host);
        Assert.Contains("HUD/Coins/Count \"120\"", screen);
        Assert.Contains("HUD/Gems/Count \"3\"", screen);
        Assert.Contains("HUD/Storages/StorageIndicator(Clone)/Count \"6/50\"", screen);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AChangeThatFliesNoIconShowsAtOnceAndSoaringTextTellsTheGain() {
        var host = StartPastTutorial();
        var items = Player.Current.Items;
        var shop = new GameObject("Shop");
        // Hidden and NoFloatingIcon fly nothing, so each added gem shows at once: 5 becomes 6 and
        // then 7.
        items.AddItem(2, 1, shop, StatisticTag.NONE, ProcessMethod.NoCheck, DisplayType.Hidden);
        Assert.Contains("HUD/Gems/Count \"6\"", Screen(host));
        items.AddItem(2, 1, shop, StatisticTag.NONE, ProcessMethod.NoCheck, DisplayType.NoFloatingIcon);
        Assert.Contains("HUD/Gems/Count \"7\"", Screen(host));
        // DirectCount with no source updates the main interface at once, to 8.
        items.AddItem(2, 1, null, StatisticTag.NONE, ProcessMethod.DirectCount);
        Assert.Contains("UIMainInterface/Gems/Count \"8\"", Screen(host));

        items.AddItem(1, 10, shop, StatisticTag.NONE, ProcessMethod.SoaringText);
        var screen = Screen(host);
        // SoaringText shows the gain as text while the HUD keeps 100 until the coins arrive.
        Assert.Contains("SoaringText/Text \"+10 Coins\"", screen);
        Assert.Contains("HUD/Coins/Count \"100\"", screen);
        host.Execute("wait 3");
        Assert.Contains("HUD/Coins/Count \"110\"", Screen(host));
    }
}
