/*
 * Exercises the payment path: each test starts a game past the tutorial, calls Pay with a price,
 * and reads the outcome from the accepted and declined counters, the player's item counts and the
 * text the host's "screen" command prints. Pay hands Payment two callbacks that bump those
 * counters, so a test can tell a payment accepted at once from one held open until a window is
 * tapped, or one declined. The expected numbers are worked from the starting stock in the class
 * summary.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine.StandIn;
using Xunit;

/// <summary>A new profile holds 100 coins, 5 gems and 3 planks (id 20, 5 coins each).</summary>
public class PayingTests : EngineTest {
    /// <summary>
    /// Bumped only by the callbacks Pay passes; xUnit builds a fresh instance per test, so both
    /// start at zero in every test.
    /// </summary>
    int accepted, declined;

    /// <summary>
    /// Lets three seconds of game time pass, then returns only this screen dump, because the
    /// captured output is cleared before "screen" runs.
    /// </summary>
    string Screen(GameHost host) {
        host.Execute("wait 3");
        Output.GetStringBuilder().Clear();
        host.Execute("screen");
        return Output.ToString();
    }

    void Pay(params Item[] price) {
        // The first callback counts an accepted payment and the second a declined one; a test
        // compares them as a pair, e.g. (1, 0).
        Payment.Pay(price, StatisticTag.NONE, () => accepted++, () => declined++, null);
    }

    [Fact]
    public void PayWithEnoughCoinsTakesThem() {
        var host = StartPastTutorial();
        // Coins are held, so the payment is accepted at once: 100 - 30 = 70 coins on the HUD, and
        // no window opens.
        Pay(new Item(1, 30));
        Assert.Equal(1, accepted);
        Assert.True(Payment.DidPaid);
        Assert.Contains("HUD/Coins/Count \"70\"", Screen(host));
        // DidPaid is true straight after the payment and reads false again once Screen has let
        // time pass.
        Assert.False(Payment.DidPaid);
        Assert.False(GUIManager.Instance.AnyWindowsOpened(false));
    }

    [Fact]
    public void MissingGoodsAreOfferedForTheirGemPriceAndOkBuysAndPays() {
        var host = StartPastTutorial();
        // Only 3 of the 5 planks are held, so 2 are missing and offered for a gem price of 2;
        // nothing is taken or accepted until Ok is tapped.
        Pay(new Item(20, 5), new Item(1, 10));
        var screen = Screen(host);
        Assert.Contains("UI/UINeedResourcesInterface/Items/Item(Clone)/Count \"2\"", screen);
        Assert.Contains("UI/UINeedResourcesInterface/Ok/Price \"2\"", screen);
        Assert.Equal(0, accepted);

        host.Execute("tap UI/UINeedResourcesInterface/Ok");
        screen = Screen(host);
        Assert.Equal((1, 0), (accepted, declined));
        // After Ok: coins 100 - 10 = 90, gems 5 - 2 = 3, and the 3 held planks plus the 2 bought
        // are all spent.
        Assert.Contains("HUD/Coins/Count \"90\"", screen);
        Assert.Contains("HUD/Gems/Count \"3\"", screen);
        Assert.Equal(0, Player.Current.Items.ItemCount(20));
        Assert.DoesNotContain("UINeedResourcesInterface", screen);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TooFewGemsOpenTheBankOnTheGemsPage() {
        var host = StartPastTutorial();
        // 20 - 3 held = 17 planks missing, priced 17 gems, more than the 5 held, so Ok opens the
        // bank's gems page, declines, and takes nothing.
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
        var host = StartPastTutorial();
        var items = Player.Current.Items;
        // Empties coins and planks so both the coin case and the missing-goods case can be seen
        // from nothing.
        items.RemoveItems(new[] { new Item(1, 100), new Item(20, 3) }, null, StatisticTag.NONE);
        // With no coins at all, the bank's coins page opens at once and the payment is declined.
        Pay(new Item(1, 10));
        Assert.Contains("UI/UIBank/Title \"Buy coins\"", Screen(host));
        Assert.Equal((0, 1), (accepted, declined));

        Pay(new Item(20, 1));
        Assert.Contains("UI/UINeedResourcesInterface/Ok/Price \"1\"", Screen(host));
        // Closing the missing-goods window declines the payment, making two declines.
        host.Execute("tap UI/UINeedResourcesInterface/Close");
        Assert.Equal((0, 2), (accepted, declined));
        // An empty price is accepted at once with no window.
        Pay();
        Assert.Equal((1, 2), (accepted, declined));
        Assert.Equal((0, 0, 5), (items.ItemCount(1), items.ItemCount(20), items.ItemCount(2)));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FromLevelTwoTheGemOfferShowsInsteadOfTheBankUntilItsBundleIsBought() {
        var host = StartPastTutorial();
        var items = Player.Current.Items;
        // Adding ten of item 4 brings the player to level 2, as the next line asserts.
        items.AddItem(4, 10, null, StatisticTag.NONE);
        Assert.Equal(2, Player.Current.level);
        CloseLevelUps(host);
        // Lets the offer that begins at level 2 start before paying.
        host.Execute("wait 6");
        // 50 gems with 5 held: from level two the gem offer opens in place of the bank.
        Pay(new Item(2, 50));
        var screen = Screen(host);
        // The sale halves the old price: $4.99 becomes $2.49.
        Assert.Contains("UI/UISuperOfferInterface/Sale \"-50%\"", screen);
        Assert.Contains("UI/UISuperOfferInterface/OldPrice \"$4.99\"", screen);
        Assert.Contains("UI/UISuperOfferInterface/Buy/Price \"$2.49\"", screen);

        host.Execute("tap UI/UISuperOfferInterface/Buy");
        // Tapping Buy only closes the window; no gems arrive until the store's purchase completes.
        Assert.False(GUIManager.IsWindowOpened<UISuperOfferInterface>());
        // 6 gems are the starting 5 plus the level-2 reward of 1.
        Assert.Equal(6, items.ItemCount(2));
        // Completing the purchase for the offer's good gives 300 gems (6 to 306) and ends the
        // offer.
        PlayerItems.Purchase(SpecialOffers.Offer.myGood.tag);
        Assert.Null(SpecialOffers.Offer);
        Assert.Equal(306, items.ItemCount(2));
        Pay(new Item(2, 500));
        // With the offer's bundle bought, a gem shortfall opens the bank again.
        Assert.Contains("UI/UIBank/Title \"Buy gems\"", Screen(host));
        Assert.Empty(Engine.Exceptions);
    }
    [Fact]
    public void TheOfferBegunAtLevelTwoShowsItsButtonWhichOpensItsWindowUntilTheOfferEnds() {
        var host = StartPastTutorial();
        Player.Current.Items.AddItem(4, 10, null, StatisticTag.NONE);
        CloseLevelUps(host);
        host.Execute("wait 6");
        // The offer begins: its window opens, and the main screen's button shows the time left.
        Assert.True(GUIManager.IsWindowOpened<UISuperOfferInterface>());
        // The timer starts at one hour.
        Assert.Contains("UIMainInterface/SpecialOffer/Timer \"1:00:00\"", Screen(host));
        host.Execute("tap UI/UISuperOfferInterface/Close");
        Assert.False(GUIManager.IsWindowOpened<UISuperOfferInterface>());
        // The main screen's button reopens the closed offer window.
        host.Execute("tap UIMainInterface/SpecialOffer");
        Assert.True(GUIManager.IsWindowOpened<UISuperOfferInterface>());

        // It ends (its bundle paid) while its window is open: the window closes and the button goes.
        PlayerItems.Purchase(SpecialOffers.Offer.myGood.tag);
        Assert.Null(SpecialOffers.Offer);
        // The window and the button go only after a further second of game time.
        host.Execute("wait 1");
        Assert.False(GUIManager.IsWindowOpened<UISuperOfferInterface>());
        Assert.DoesNotContain("UIMainInterface/SpecialOffer", Screen(host));
        Assert.Empty(Engine.Exceptions);
    }
}
