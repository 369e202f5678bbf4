using Mimenia.SDK;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>The main screen: its level, the shop it opens, the daily bonus.</summary>
public class ShopTests : EngineTest {
    string Screen(GameHost host) {
        Output.GetStringBuilder().Clear();
        host.Execute("screen");
        return Output.ToString();
    }

    [Fact]
    public void MainScreenShowsTheLevelAndItsShopButtonListsTheBuildings() {
        var host = StartPastTutorial();
        var screen = Screen(host);
        Assert.Contains("UIMainInterface/Level/Number \"1\"", screen);
        Assert.Contains("UIMainInterface/Coins/Count \"100\"", screen);

        host.Execute("tap UIMainInterface/Shop");
        screen = Screen(host);
        Assert.Contains("UI/ShopWindow/Scroll/Items/Item0/Dragger/Name \"House\"", screen);
        Assert.Contains("UI/ShopWindow/Scroll/Items/Item0/Dragger/Price \"50\"", screen);
        host.Execute("tap UI/ShopWindow/Close");

        Player.Current.LevelUp();
        host.Execute("wait 1");
        screen = Screen(host);
        Assert.Contains("UIMainInterface/Level/Number \"2\"", screen);
        Assert.Contains("UIMainInterface/Shop/New/Count \"2\"", screen);
        // The level-up window takes every tap until it closes.
        host.Execute("tap UI/UILevelUpInterface/Close");
        host.Execute("wait 1");
        host.Execute("tap UIMainInterface/Shop");
        host.Execute("tap UI/ShopWindow/Tabs/Factories");
        Assert.Contains("Dragger/Name \"Bakery\"", Screen(host));
        // The people of the town are not sold.
        host.Execute("tap UI/ShopWindow/Tabs/Special");
        Assert.DoesNotContain("Dragger/Name \"Customer\"", Screen(host));
        // Six rows show; scrolled, the last entries come into view, each keeping its row while the tab is open.
        Assert.DoesNotContain("Item7/Dragger/Name", Screen(host));
        host.Execute("drag UI/ShopWindow/Scroll/Items/Item5/Dragger UI/ShopWindow/Scroll/Items/Item0/Dragger");
        host.Execute("wait 1");
        screen = Screen(host);
        Assert.Contains("UI/ShopWindow/Scroll/Items/Item7/Dragger/Name \"Festival\"", screen);
        Assert.Contains("UI/ShopWindow/Scroll/Items/Item2/Dragger/Name \"Port\"", screen);
        Assert.DoesNotContain("Item0/Dragger", screen);
        host.Execute("tap UI/ShopWindow/Close");

        // With the houses it needs, the bakery waits for the people it needs.
        Place(host, 1);
        Place(host, 1);
        host.Execute("tap UIMainInterface/Shop");
        host.Execute("tap UI/ShopWindow/Tabs/Factories");
        Assert.Contains("Dragger/Description \"Not enough people", Screen(host));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheLanguageChosenInTheSettingsIsKeptAndOneWithoutStringsShowsEnglish() {
        var host = StartPastTutorial();
        host.Execute("tap UIMainInterface/Settings");
        host.Execute("tap UI/UISettingsInterface/Languages/Language1");
        host.Execute("quit");
        host = StartGame();
        Assert.Equal(LanguageCode.RU, Language.CurrentLanguage);
        Assert.Contains("UIMainInterface/CityName \"My town\"", Screen(host));
        // It is kept with the game's preferences, not in the program.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        StartGame();
        Assert.Equal(LanguageCode.EN, Language.CurrentLanguage);
    }

    [Fact]
    public void AtLevelSixTheRatingPromptComes() {
        PlayerPrefs.SetString(Player.SaveKey, "{\"tut\": {\"p\": {\"tut_start\": 1}}, \"plr\": {\"lv\": 5}}");
        PlayerPrefs.Save();
        var host = StartGame();
        Items.AddItem(4, 170, null, Mimenia.SDK.Plugins.StatisticTag.NONE);
        Assert.Equal(6, Player.Current.level);
        host.Execute("tap UI/UILevelUpInterface/Close");
        Items.AddItem(1, 1, null, Mimenia.SDK.Plugins.StatisticTag.NONE);
        host.Execute("wait 6");
        Assert.True(Mimenia.SDK.GUI.GUIManager.IsWindowOpened<UIVoteInterface>());
    }

    GameHost DragTheHouseOutOfTheShopOnto(string _area, string _tab = "Houses") {
        var host = StartPastTutorial();
        host.Execute("tap UIMainInterface/Shop");
        host.Execute("tap UI/ShopWindow/Tabs/" + _tab);
        host.Execute("drag UI/ShopWindow/Scroll/Items/Item0/Dragger Map/Areas/" + _area);
        host.Execute("wait 1");
        // The drop waits for the confirm prompt.
        Assert.Equal(100, (int)Player.Current.Items.Coins.Count);
        host.Execute("tap UI/UIConfirmBuyEntity/Ok");
        host.Execute("wait 1");
        return host;
    }

    [Fact]
    public void AHouseDraggedOutOfTheShopIsPaidBuiltAndOpenedByATap() {
        var host = DragTheHouseOutOfTheShopOnto("Area0");
        Assert.Equal(50, (int)Player.Current.Items.Coins.Count);
        var site = (EntityBuilder)Player.Current.Entities.GetEntity(_e => _e is EntityBuilder);
        Assert.False(site.IsComplete);
        // Tapped while it builds, it is selected; once built, a tap still opens it.
        TapOnMap(host, "house");

        host.Execute("wait 11");
        Assert.True(site.IsComplete);
        TapOnMap(host, "house");
        host.Execute("wait 8");
        var screen = Screen(host);
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(screen, @"house \[on the map at \(-5\.5, 0\.0, 0\.5\)\]"));
        Assert.Null(Player.Current.Entities.GetEntity(_e => _e is EntityBuilder));
        Assert.Single(Player.Current.Entities.GetEntities(1));
        // Its two people move in.
        Assert.Equal(2, Player.Current.Population.Value);

        // Built, it is moved: dropped on a taken place it goes back; on free land, through the confirm.
        host.Execute("drag house field");
        Assert.Contains("house [on the map at (-5.5, 0.0, 0.5)]", Screen(host));
        new GameObject("Spot").transform.position = new Vector3(-2.2f, 0, 4.9f);
        host.Execute("drag house Spot");
        host.Execute("tap UI/UIConfirmBuyEntity/Ok");
        Assert.Equal("(-2.5, 0.0, 4.5)", Player.Current.Entities.GetEntities(1)[0].ViewObjectPosition.ToString());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ASheepfoldSiteWhoseModelIsTheTentsChildIsBuiltWhereItWasDropped() {
        var host = DragTheHouseOutOfTheShopOnto("Area0", "Factories");
        Assert.Contains("sheepfold [on the map at (-5.5, 0.0, 0.5)]", Screen(host));
    }

    [Fact]
    public void ASiteDroppedOnLockedLandStaysOnTheFingerUnpaidUntilDroppedOnFreeLand() {
        var host = DragTheHouseOutOfTheShopOnto("Area1");
        Assert.Equal(100, (int)Player.Current.Items.Coins.Count);
        Assert.NotNull(Map.instance.CurrenltyDragged);

        host.Execute("drag tent Map/Areas/Area0");
        host.Execute("tap UI/UIConfirmBuyEntity/Ok");
        host.Execute("wait 1");
        Assert.Null(Map.instance.CurrenltyDragged);
        Assert.Equal(50, (int)Player.Current.Items.Coins.Count);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ASiteBuildingWhenTheGameQuitsIsANotificationAtItsFinishWhichAStartClears() {
        var host = DragTheHouseOutOfTheShopOnto("Area0");
        var site = Player.Current.Entities.GetEntity<EntityBuilder>();
        long left = site.GetData<Mimenia.SDK.Entities.ComponentJobQueueData>().GetCurrentJob().endingTime - Mimenia.SDK.Tools.Clocks.time;
        host.Execute("quit");
        var reminder = Assert.Single(Mimenia.Native.LocalNotifications.Scheduled);
        Assert.Equal("Your House is built! Come and see it.", reminder.Text);
        Assert.InRange((reminder.FireTime - System.DateTime.Now).TotalSeconds, left - 2, left + 1);
        StartGame();
        Assert.Empty(Mimenia.Native.LocalNotifications.Scheduled);

        // Once its time has passed, the site has nothing left to remind of.
        host = DragTheHouseOutOfTheShopOnto("Area0");
        host.Execute("wait " + (left + 1));
        host.Execute("quit");
        Assert.Empty(Mimenia.Native.LocalNotifications.Scheduled);
    }

    /// <summary>A start past the start tutorial at that level, the daily bonus taken last at that place of its row that many days ago.</summary>
    GameHost StartDaily(int level, int place = 0, int daysAgo = -1) {
        string daily = daysAgo < 0 ? "" : ", \"ent\": {\"e\": [{\"eid\": 8, \"id\": 97, \"p\": " + place + ", \"t\": " + (Mimenia.SDK.Tools.Clocks.time - 86400 * daysAgo) + "}]}";
        PlayerPrefs.SetString(Player.SaveKey, "{\"tut\": {\"p\": {\"tut_start\": 1}}, \"plr\": {\"lv\": " + level + "}" + daily + "}");
        PlayerPrefs.Save();
        var host = StartGame();
        host.Execute("wait 4");
        return host;
    }

    /// <summary>Takes the bonus shown, and tells what it paid.</summary>
    int Take(GameHost host) {
        int coins = (int)Player.Current.Items.Coins.Count, gems = (int)Player.Current.Items.Gems.Count;
        host.Execute("tap UI/UIDailyBonus/Take");
        host.Execute("wait 1");
        return (int)Player.Current.Items.Coins.Count - coins + 1000 * ((int)Player.Current.Items.Gems.Count - gems);
    }

    [Fact]
    public void TheDailyBonusShowsFromLevel5AndPaysTheDaysRewardOnceADayInARow() {
        // Each town holds the daily bonus; a start shows it from level 5.
        Assert.DoesNotContain("UIDailyBonus", Screen(StartDaily(4)));
        var host = StartDaily(5);
        var screen = Screen(host);
        Assert.Contains("Panel/Day \"Day 1\"", screen);
        Assert.Contains("Panel/Count \"50\"", screen);
        Assert.Equal(50, Take(host));
        Assert.DoesNotContain("UIDailyBonus", Screen(host));
        host.Execute("quit");
        // Taken today: it does not show again.
        host = StartGame();
        host.Execute("wait 4");
        Assert.DoesNotContain("UIDailyBonus", Screen(host));

        // The next calendar day gives the next reward; a missed day starts the row again.
        Assert.Equal(100, Take(StartDaily(5, 0, 1)));
        Assert.Equal(1000, Take(StartDaily(5, 1, 1)));
        Assert.Equal(50, Take(StartDaily(5, 3, 2)));
        Assert.Equal(50, Take(StartDaily(5, 4, 1)));
        Assert.Empty(Engine.Exceptions);
    }
}
