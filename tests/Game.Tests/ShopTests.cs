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
        host.Execute("tap UIMainInterface/Shop");
        host.Execute("tap UI/ShopWindow/Tabs/Factories");
        Assert.Contains("Dragger/Name \"Bakery\"", Screen(host));
        // The people of the town are not sold.
        host.Execute("tap UI/ShopWindow/Tabs/Special");
        Assert.DoesNotContain("Dragger/Name \"Customer\"", Screen(host));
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

    GameHost DragTheHouseOutOfTheShopOnto(string _area) {
        var host = StartPastTutorial();
        host.Execute("tap UIMainInterface/Shop");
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

        host.Execute("wait 11");
        Assert.True(site.IsComplete);
        host.Execute("tap house");
        host.Execute("wait 8");
        var screen = Screen(host);
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(screen, @"house \[on the map at \(-6\.5, 0\.0, 0\.5\)\]"));
        Assert.Null(Player.Current.Entities.GetEntity(_e => _e is EntityBuilder));
        Assert.Single(Player.Current.Entities.GetEntities(1));
        Assert.Empty(Engine.Exceptions);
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
    public void TheDailyBonusPaysTheDaysRewardOnceADay() {
        // Past the start tutorial, at level 5, with the daily bonus in town.
        PlayerPrefs.SetString(Player.SaveKey, "{\"tut\": {\"p\": {\"tut_start\": 1}}, \"plr\": {\"lv\": 5}, \"ent\": {\"e\": [{\"eid\": 8}]}}");
        PlayerPrefs.Save();
        var host = StartGame();

        UIMainInterface.MainInterface.ShowDaily();
        host.Execute("wait 4");
        var screen = Screen(host);
        Assert.Contains("Panel/Day \"Day 1\"", screen);
        Assert.Contains("Panel/Count \"50\"", screen);
        int coins = (int)Player.Current.Items.Coins.Count;
        host.Execute("tap UI/UIDailyBonus/Take");
        Assert.Equal(coins + 50, (int)Player.Current.Items.Coins.Count);

        UIMainInterface.MainInterface.ShowDaily();
        host.Execute("wait 3");
        Assert.DoesNotContain("UIDailyBonus", Screen(host));
        Assert.Empty(Engine.Exceptions);
    }
}
