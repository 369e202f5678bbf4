/*
 * Tests the storage windows with host commands, reading one screen dump after each step: the barn
 * and warehouse lists, their fill counts and tabs, selling a stack, paying an upgrade with goods
 * or gems, and a full storage opening the extend window. Each test starts past the tutorial with
 * the profile summed up below.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// A new profile's barn holds 10 wheat (id 10, 2 coins each) of 50 places; its warehouse 3 planks
/// (id 20) of 30, and takes tools (nails, id 21) too; an upgrade of the warehouse costs 2 nails.
/// </summary>
public class StorageTests : EngineTest {
    /// <summary>
    /// Waits 3 s so that fill bars and windows settle, empties the output, then prints a single
    /// screen dump. Every call moves game time on by 3 s.
    /// </summary>
    string Screen(GameHost host) {
        host.Execute("wait 3");
        Output.GetStringBuilder().Clear();
        host.Execute("screen");
        return Output.ToString();
    }


    [Fact]
    public void ATapOnTheIndicatorListsTheGoodsByCategoryWithTheFillBar() {
        var host = StartPastTutorial();
        // Two nails go to the warehouse, which takes tools, so that it shows a second tab.
        Items.AddItem(21, 2, null, StatisticTag.NONE);
        host.Execute("tap HUD/Storages/StorageIndicator(Clone)");
        var screen = Screen(host);
        Assert.Contains("UI/UINewStorage/Title/Name \"Barn\"", screen);
        Assert.Contains("UI/UINewStorage/Fill/Count \"10/50\"", screen);
        Assert.Contains("UI/UINewStorage/Items/Item(Clone)/Count \"10\"", screen);
        // The barn holds only one category of goods, so it shows no tabs.
        Assert.DoesNotContain("Tabs/Tab", screen);

        host.Execute("tap UI/UINewStorage/Right");
        screen = Screen(host);
        // The warehouse's fill counts every good in it: 3 planks plus the 2 nails give 5 of 30.
        Assert.Contains("UI/UINewStorage/Fill/Count \"5/30\"", screen);
        Assert.Contains("UI/UINewStorage/Tabs/Tab0/Label \"Materials\"", screen);
        Assert.Contains("UI/UINewStorage/Items/Item(Clone)/Count \"3\"", screen);
        // The tools tab lists only the nails, so the planks' count of 3 must be gone from the
        // list.
        host.Execute("tap UI/UINewStorage/Tabs/Tab1");
        screen = Screen(host);
        Assert.Contains("UI/UINewStorage/Items/Item(Clone)/Count \"2\"", screen);
        Assert.DoesNotContain("Count \"3\"", screen);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SwitchingStorageWhileTheBarFillsShowsTheNewStoragesFill() {
        var host = StartPastTutorial();
        host.Execute("tap HUD/Storages/StorageIndicator(Clone)");
        // Opening and closing the window first means the reopened window animates the barn's bar
        // from the old 10 to the new 20.
        GUIManager.Instance.GetWindow<UINewStorage>().Close();
        Items.AddItem(10, 10, null, StatisticTag.NONE);
        // Reopened, the barn's bar fills from 10 to 20; the warehouse, seen first, has nothing to fill.
        host.Execute("tap HUD/Storages/StorageIndicator(Clone)");
        // Right is tapped at once, while the barn's bar is still filling.
        host.Execute("tap UI/UINewStorage/Right");
        Assert.Contains("UI/UINewStorage/Fill/Count \"3/30\"", Screen(host));
    }

    [Fact]
    public void SellingAStackTurnsItIntoCoins() {
        var host = StartPastTutorial();
        host.Execute("tap HUD/Storages/StorageIndicator(Clone)");
        // The wheat is the barn's only stack, so this is the one item in the list.
        host.Execute("tap UI/UINewStorage/Items/Item(Clone)");
        host.Execute("tap UI/UIItemHint/Sell");
        var screen = Screen(host);
        // The sale window starts at half the stack, 5 of 10, at 2 coins each: 5 × 2 = 10.
        Assert.Contains("UI/UISaleItem/Count \"5/10\"", screen);
        Assert.Contains("UI/UISaleItem/Sell/Price \"10\"", screen);

        // Up raises the amount to 6, so the sale brings 6 × 2 = 12 coins and leaves 10 − 6 = 4
        // wheat.
        host.Execute("tap UI/UISaleItem/Up");
        host.Execute("tap UI/UISaleItem/Sell");
        screen = Screen(host);
        // The 112 fits a start of 100 coins plus the 12 from the sale.
        Assert.Contains("HUD/Coins/Count \"112\"", screen);
        Assert.Contains("UI/UINewStorage/Fill/Count \"4/50\"", screen);
        Assert.Contains("HUD/Storages/StorageIndicator(Clone)/Count \"4/50\"", screen);
        // The sale window closes once the sale is made.
        Assert.DoesNotContain("UISaleItem", screen);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ExtendingPaysTheUpgradeAndRaisesTheCapacity() {
        var host = StartPastTutorial();
        Items.AddItem(21, 2, null, StatisticTag.NONE);
        // Storages[1] is the warehouse: it holds the 3 planks of 30.
        UINewStorage.Show(Items.Storages[1]);
        host.Execute("tap UI/UINewStorage/Extend");
        var screen = Screen(host);
        Assert.Contains("UI/UIExtendStorageInterface/Text \"Upgrade the storage to 50 places?\"", screen);
        // The count reads held over needed: both nails the upgrade costs are present.
        Assert.Contains("UI/UIExtendStorageInterface/Items/Item(Clone)/Count \"2/2\"", screen);

        host.Execute("tap UI/UIExtendStorageInterface/Extend");
        screen = Screen(host);
        // The upgrade spends both nails, so the warehouse is back to its 3 planks, now of 50.
        Assert.Contains("UI/UINewStorage/Fill/Count \"3/50\"", screen);
        Assert.Contains("HUD/Storages/StorageIndicator(Clone)/Count \"3/50\"", screen);
        Assert.Equal(0, Items.ItemCount(21));
        Assert.Equal(50, Items.Storages[1].Size);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnUpgradeShortOfGoodsBuysThemForGems() {
        var host = StartPastTutorial();
        // Only one of the two nails is present, so the upgrade is short by one.
        Items.AddItem(21, 1, null, StatisticTag.NONE);
        UIExtendStorageInterface.Show(Items.Storages[1]);
        host.Execute("tap UI/UIExtendStorageInterface/Extend");
        // The missing nail is offered for 1 gem.
        Assert.Contains("UI/UINeedResourcesInterface/Ok/Price \"1\"", Screen(host));
        host.Execute("tap UI/UINeedResourcesInterface/Ok");
        var screen = Screen(host);
        Assert.Contains("UI/UINewStorage/Fill/Count \"3/50\"", screen);
        Assert.Contains("HUD/Gems/Count \"4\"", screen);
        // The nail held and the one bought are both spent by the upgrade.
        Assert.Equal(0, Items.ItemCount(21));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AFullStorageOpensTheExtendWindow() {
        var host = StartPastTutorial();
        // 10 wheat plus 40 make 50 of 50, so not even one more wheat fits.
        Items.AddItem(10, 40, null, StatisticTag.NONE);
        var wheat = new[] { new Item(10, 1) };
        // Without canInterrut the check only answers and opens no window.
        Assert.False(Items.CanAddItems(wheat));
        Assert.False(GUIManager.IsWindowOpened<UIExtendStorageInterface>());

        // With canInterrut the same failing check also opens the extend window for the full barn.
        Assert.False(Items.CanAddItems(wheat, canInterrut: true));
        var screen = Screen(host);
        Assert.Contains("UI/UIExtendStorageInterface/Title/Name \"Barn\"", screen);
        Assert.Contains("UI/UIExtendStorageInterface/Fill/Count \"50/50\"", screen);
    }

    [Fact]
    public void AnEmptyStorageListsNothing() {
        var host = StartPastTutorial();
        // Removing all 10 wheat leaves the barn empty at 0 of 50.
        Items.RemoveItem(10, 10, null, StatisticTag.NONE);
        // Exactly 50 wheat fit an empty barn, and a check that passes opens no window even with
        // canInterrut.
        Assert.True(Items.CanAddItems(new[] { new Item(10, 50) }, canInterrut: true));
        host.Execute("tap HUD/Storages/StorageIndicator(Clone)");
        var screen = Screen(host);
        Assert.Contains("UI/UINewStorage/Fill/Count \"0/50\"", screen);
        Assert.DoesNotContain("Item(Clone)", screen);
        Assert.DoesNotContain("UIExtendStorageInterface", screen);
        Assert.Empty(Engine.Exceptions);
    }
}
