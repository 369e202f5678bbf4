/*
 * Drives the window manager and the bank through the game host's text commands ("tap", "wait",
 * "screen") and checks window state and the screen dump. Calls passed to CallInQueue are held
 * while a window is open and run once it has closed. The bank tests follow one page of bundles
 * through a tab switch and a store purchase. Every test ends with no engine exceptions where that
 * is checked.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class GuiTests : EngineTest {
    [Fact]
    public void WindowOpensFromItsViewAndATapOnTheBackgroundClosesIt() {
        var host = StartGame();
        var calls = 0;
        var window = GUIManager.Instance.OpenWindow<SampleWindow>();
        // The call is queued behind the open window, so it must not run yet.
        GUIManager.Instance.CallInQueue(() => calls++);
        Assert.True(window.IsOpened);
        Assert.Equal(0, calls);
        host.Execute("wait 1");
        // The screen command writes each visible element by path, marking buttons with [button].
        host.Execute("screen");
        Assert.Contains("UI/SampleWindow/Close [button]", Output.ToString());

        host.Execute("tap UI/WindowBackground");
        Assert.False(window.IsOpened);
        // Right after the tap the window reports not opened but still closing. Only after the
        // close finishes is it deactivated and the queued call run once.
        Assert.True(window.isClosing);
        host.Execute("wait 1");
        Assert.False(window.gameObject.activeSelf);
        Assert.Equal(1, calls);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AWindowThatClosesOnlyByHandStaysOnABackgroundTapAndHoldsTheQueue() {
        var host = StartGame();
        var window = GUIManager.Instance.GetWindow<SampleWindow>();
        window.Settings = WindowBase.WindowSettings.ManualCloseOnly;
        window.Open();
        var bank = GUIManager.Instance.GetWindow<UIBank>();
        // With another window open, the bank reports that it cannot be opened with these
        // arguments.
        Assert.False(bank.CanBeOpened(false, true));
        var opened = false;
        GUIManager.Instance.CallInQueue(() => opened = true);

        // ManualCloseOnly ignores the background tap, so both the window and the queued call stay
        // put until the Close button is tapped.
        host.Execute("tap UI/WindowBackground");
        host.Execute("wait 1");
        Assert.True(window.IsOpened);
        Assert.False(opened);

        host.Execute("tap UI/SampleWindow/Close");
        host.Execute("wait 1");
        Assert.True(opened);
        Assert.False(window.gameObject.activeSelf);
    }

    [Fact]
    public void BankOpensOnAPageAndListsThatPagesBundles() {
        var host = StartGame();
        UIBank.ShowPage(2, StatisticTag.DIRECT_FOLLOW);
        host.Execute("wait 1");
        host.Execute("screen");
        var gems = Output.ToString();
        Assert.Contains("UI/UIBank/Title \"Buy gems\"", gems);
        Assert.Contains("UI/UIBank/Items/Item(Clone)/Count \"300\"", gems);
        // The store's price of each bundle.
        Assert.Contains("UI/UIBank/Items/Item(Clone)/Price \"$4.99\"", gems);
        Assert.DoesNotContain("\"600\"", gems);

        host.Execute("tap UI/UIBank/Tabs/Coins");
        host.Execute("wait 1");
        host.Execute("screen");
        // Output keeps everything written so far, so only the text after the first dump is checked
        // for the coins page.
        var coins = Output.ToString().Substring(gems.Length);
        Assert.Contains("UI/UIBank/Items/Item(Clone)/Count \"600\"", coins);
        Assert.DoesNotContain("\"300\"", coins);

        host.Execute("tap UI/UIBank/Close");
        Assert.False(GUIManager.IsWindowOpened<UIBank>());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ABundleTappedStaysUnpaidUntilTheStoreReportsItPaid() {
        var host = StartGame();
        UIBank.ShowPage(2, StatisticTag.DIRECT_FOLLOW);
        host.Execute("wait 1");
        host.Execute("tap UI/UIBank/Items/Item(Clone)");
        // A tap only starts a purchase: the item 2 count stays at its starting 5 until the store
        // reports payment.
        Assert.Equal(5, Player.Current.Items.ItemCount(2));

        VirtualGood bought = null;
        System.Action<VirtualGood> listener = _good => bought = _good;
        PlayerItems.OnGlobalPurchased += listener;
        var good = BankBundles.getByTag("gems_small");
        PlayerItems.Purchase(good.tag);
        // The listener is removed before the asserts, so this static event keeps no handler from
        // this test.
        PlayerItems.OnGlobalPurchased -= listener;
        Assert.Same(good, bought);
        // Paying for the bundle adds 50 of item 2 (5 to 55) and raises BuySum to 1.
        Assert.Equal(55, Player.Current.Items.ItemCount(2));
        Assert.Equal(1, BankBundles.BuySum);
        // Tags are matched whole: "gems" finds nothing even though "gems_small" exists.
        Assert.Null(BankBundles.getByTag("gems"));
    }
}
