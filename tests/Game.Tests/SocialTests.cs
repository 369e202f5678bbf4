/*
 * Tests the offer wall, the social quests window, stacked level-up windows, friends' visits and
 * gifts, the server banner and rewarded video. Each test starts from EngineTest's fresh engine,
 * and this class's constructor also resets the static state of the outside services. A test writes
 * a save into the preferences, starts the game, drives it with host commands such as tap, wait and
 * screen, then checks the player's items, static flags and the printed screen. The tests also
 * change those services' statics directly, for example by awarding currency or setting a user id
 * or a friends list.
 */
using Facebook.Unity;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.SocialPlatforms;
using TapjoyUnity;
using UnityEngine.StandIn;
using Xunit;

public class SocialTests : EngineTest {
    /// <summary>The outside services as on a fresh install: nothing connected, signed in, sent or filled.</summary>
    public SocialTests() {
        // The tests below set these statics (NoFill, FB.TestUserId, FB.TestGraph, the Responder,
        // the friends list), so resetting them here keeps one test's values from reaching the
        // next.
        Tapjoy.Reset();
        FB.Reset();
        WebRequests.Responder = null;
        GoogleMobileAds.Api.RewardBasedVideoAd.NoFill = false;
        SocialManager.friends.Clear();
    }

    /// <summary>A town at level 5 with 100 coins and 5 gems, past the start tutorial.</summary>
    GameHost StartAtLevel5() {
        // Item ids 1 and 2 get 100 and 5, the coins and gems the summary names. The gem counts
        // asserted later start from these 5; for example, the first quest's reward gives 5 + 10 =
        // 15.
        UnityEngine.PlayerPrefs.SetString(Player.SaveKey, "{\"tut\": {\"p\": {\"tut_start\": 1}}, \"plr\": {\"lv\": 5}, \"itm\": {\"c\": {\"1\": 100, \"2\": 5}}}");
        UnityEngine.PlayerPrefs.Save();
        return StartGame();
    }

    /// <summary>
    /// Output is cleared before the screen command so the returned text holds only this dump.
    /// Without the Clear, DoesNotContain would still match windows printed by earlier dumps.
    /// </summary>
    string Screen(GameHost host) {
        Output.GetStringBuilder().Clear();
        host.Execute("screen");
        return Output.ToString();
    }

    [Fact]
    public void FreeGemsOpensTheOfferWallWhoseEarningsComeAsGemsInTheGiftWindow() {
        var host = StartPastTutorial();
        Tapjoy.Connect(); // as the plug-in does when the game loads, which the constructor's reset undid
        host.Execute("tap UIMainInterface/FreeGems");
        host.Execute("wait 6");
        Assert.Contains("Default", TJPlacement.Shown);
        // Opening the wall pays nothing by itself; the gems are still the 5 that the start gives.
        Assert.Equal(5, (int) Player.Current.Items.Gems.Count);

        // An award of 7 gives 5 + 7 = 12 gems and opens the gift window with a count of 7.
        Tapjoy.AwardCurrency(7);
        host.Execute("wait 1");
        Assert.Equal(12, (int) Player.Current.Items.Gems.Count);
        var screen = Screen(host);
        Assert.Contains("UIGemsGift/Title \"A gift for you!\"", screen);
        Assert.Contains("UIGemsGift/Rewards/Item(Clone)/Count \"7\"", screen);

        host.Execute("tap UI/UIGemsGift/Take");
        host.Execute("wait 1");
        Assert.DoesNotContain("UIGemsGift", Screen(host));
        // A balance query after the gift is taken does not pay the 7 again, so the gems stay at
        // 12.
        Tapjoy.GetCurrencyBalance();
        Assert.Equal(12, (int) Player.Current.Items.Gems.Count);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheSocialQuestsHintShowsAtATapAlsoWhenTheWindowOpensAgain() {
        var host = StartAtLevel5();
        host.Execute("tap UIMainInterface/Facebook");
        host.Execute("tap UI/UISuperFriendly/Close");
        // The second opening is the case under test: the hint must still show on a window that was
        // closed and then opened again.
        host.Execute("tap UIMainInterface/Facebook");
        host.Execute("tap UI/UISuperFriendly/HintButton");
        Assert.Contains("UISuperFriendly/Hint \"Install the game we show and get the gems\"", Screen(host));
    }

    [Fact]
    public void FromLevel5TheSocialQuestsOpenAndPayInTurn() {
        var host = StartAtLevel5();
        host.Execute("tap UIMainInterface/Facebook");
        host.Execute("wait 1");
        Assert.Contains("UISuperFriendly/Quests/Quest1/Button/Text \"Sign in with Facebook\"", Screen(host));

        // With no user id the sign-in fails and the stage stays at 0. With "u1" it succeeds, and
        // the same button turns into the reward button.
        FB.TestUserId = null;
        host.Execute("tap UI/UISuperFriendly/Quests/Quest1/Button");
        Assert.Equal(0, UISuperFriendly.QuestStage);
        FB.TestUserId = "u1";
        host.Execute("tap UI/UISuperFriendly/Quests/Quest1/Button");
        Assert.Contains("Quest1/Button/Text \"Take the reward\"", Screen(host));

        host.Execute("tap UI/UISuperFriendly/Quests/Quest1/Button");
        host.Execute("wait 1");
        // The first quest pays 10 gems, so 5 + 10 = 15, and the stage moves to 1.
        Assert.Equal(1, UISuperFriendly.QuestStage);
        Assert.Equal(15, (int) Player.Current.Items.Gems.Count);
        host.Execute("tap UI/UIGemsGift/Take");
        host.Execute("wait 1");
        var screen = Screen(host);
        Assert.DoesNotContain("UIGemsGift", screen);
        Assert.Contains("Quest2/Button/Text \"Visit our forum\"", screen);
        Assert.Contains("Quest3/Button/Text \"Invite 3 friends\"", screen);

        host.Execute("tap UI/UISuperFriendly/Quests/Quest2/Button");
        Assert.Equal("http://127.0.0.1/forum", UnityEngine.Application.lastOpenedURL);
        // The forum quest becomes payable only after the game gets focus back from the opened
        // link; this message plays that return.
        GUIManager.Instance.GetWindow<UISuperFriendly>().gameObject.SendMessage("OnApplicationFocus", true);
        host.Execute("tap UI/UISuperFriendly/Quests/Quest2/Button");
        host.Execute("tap UI/UIGemsGift/Take");
        host.Execute("wait 1");
        Assert.Equal(2, UISuperFriendly.QuestStage);
        // The second quest pays 5: 15 + 5 = 20, at stage 2.
        Assert.Equal(20, (int) Player.Current.Items.Gems.Count);

        // The first tap sends the invite request. Then a graph with three friends and a new login
        // make the quest payable: 20 + 20 = 40, at stage 3.
        host.Execute("tap UI/UISuperFriendly/Quests/Quest3/Button");
        Assert.Equal("request:Come and build a port town with me!", Assert.Single(FB.Sent));
        FB.TestGraph["me/friends"] = "{\"data\": [{\"id\": \"f1\", \"name\": \"Ann\"}, {\"id\": \"f2\"}, {\"id\": \"f3\"}]}";
        SocialManager.FacebookLogin(null);
        GUIManager.Instance.OpenWindow<UISuperFriendly>();
        host.Execute("tap UI/UISuperFriendly/Quests/Quest3/Button");
        Assert.Equal(3, UISuperFriendly.QuestStage);
        Assert.Equal(40, (int) Player.Current.Items.Gems.Count);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void EachLevelUpWindowShowsTheNewLevelItsRewardAndNews() {
        var host = StartPastTutorial();
        // Two levels at once.
        Player.Current.Items.AddItem(Player.Current.Items.Experience.id, Player.Current.ExpNeedToLevel(3), null, Mimenia.SDK.Plugins.StatisticTag.NONE);
        host.Execute("wait 1");
        Assert.Equal(3, Player.Current.level);
        var screen = Screen(host);
        Assert.Contains("UILevelUpInterface/Level \"Level 2!\"", screen);
        Assert.Contains("UILevelUpInterface/Rewards/Item(Clone)/Count \"50\"", screen);
        Assert.Contains("UILevelUpInterface/News/Item1/Label \"New\"", screen);

        host.Execute("tap UI/UILevelUpInterface/Close");
        host.Execute("wait 1");
        Assert.Contains("UILevelUpInterface/Level \"Level 3!\"", Screen(host));
        host.Execute("tap UI/UILevelUpInterface/Close");
        host.Execute("wait 1");
        Assert.DoesNotContain("UILevelUpInterface", Screen(host));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SignedInFromTheFriendsWindowAVisitPaysTheFriendsGiftUpToTheDailyLimit() {
        var host = StartPastTutorial();
        var home = Player.Current;
        // Each gift of the 40 coins' pack, of today's 75 (level 1).
        home.GetComponent<FriendReward>().Packs.RemoveAt(0);
        host.Execute("tap UIMainInterface/Friends");
        host.Execute("tap UI/UIFriendsInterface/Facebook");
        var screen = Screen(host);
        Assert.Contains("UIFriendsInterface/Friends/Friend(Clone)/Name \"Ann\"", screen);
        Assert.Contains("UIFriendsInterface/Friends/Friend(Clone)/Name \"Cid\"", screen);

        // A visit to the friend at that place of the list, whose gift a tap collects, and home again with the shop button.
        void VisitAndCollect(int _friend, System.Action _inTheirTown) {
            host.Execute("tap UI/UIFriendsInterface/Friends/Friend(Clone)#" + _friend + "/Visit");
            host.Execute("wait 3");
            _inTheirTown();
            // Its random place may lie under the mine's collider, which a tap there hits first.
            UnityEngine.GameObject.Find("FriendGift(Clone)").transform.position = new UnityEngine.Vector3(-6, 0, 4);
            TapOnMap(host, "FriendGift(Clone)");
            host.Execute("wait 3");
            // The shop button tap leads home, as the Same check after it shows, and then the
            // friends list is opened again for the next visit.
            host.Execute("tap UIMainInterface/Shop");
            host.Execute("wait 2");
            Assert.Same(home, Player.Active);
            host.Execute("tap UIMainInterface/Friends");
        }
        // The home town's clicker, collected, is due at once: it comes only home, once the town's buildings have taken their cells.
        var clicker = ClickerManager.Instance.temps[0];
        // A period of 0 makes the clicker due at once. The wait lets it show, and OnTap collects
        // it before the visit.
        clicker.Period = 0;
        host.Execute("wait 1");
        clicker.Shown.OnTap();
        VisitAndCollect(1, () => {
            Assert.Equal(("10002", 5), (Player.Active.UserId, Player.Active.level));
            // In the friend's town the home clicker is not shown.
            Assert.Null(clicker.Shown);
        });
        host.Execute("wait 1");
        // Back home the clicker shows again, on a cell that holds no other object.
        Assert.Null(MapSimple.Instance.GetObject(clicker.Shown.transform.position));
        // The first gift pays the full pack: 100 + 40 = 140.
        Assert.Equal(140, (int) home.Items.Coins.Count);
        Assert.Contains("Friend(Clone)/Level \"5\"", Screen(host));
        // Bob's pays what is left of the day's coins, which the home town's save kept.
        VisitAndCollect(2, () => { });
        // Bob's gift is trimmed to what is left of the day's 75: 75 − 40 = 35, so 140 + 35 = 175.
        Assert.Equal(175, (int) home.Items.Coins.Count);
        // Trimmed in the gift alone: the pack keeps its 40 for the days to come.
        Assert.Equal(40, (int) home.GetComponent<FriendReward>().Packs[0].Rewards[0].Count);
        // The third friend's town fails to load. A dialog shows, the home town stays active, and
        // only one Player exists.
        host.Execute("tap UI/UIFriendsInterface/Friends/Friend(Clone)#3/Visit");
        host.Execute("wait 3");
        Assert.Contains("\"Your friend's town could not be found.\"", Screen(host));
        Assert.Same(home, Player.Active);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Player>());
        host.Execute("tap UI/UIDialog/Buttons/Button0");
        // FB.Sent holds one feed post for each of the two visited friends and a come-back post for
        // the third.
        Assert.Equal(new[] { "feed:10002:I found a gift in my friend's port town!", "feed:10003:I found a gift in my friend's port town!", "feed:10004:Your town misses you: come back!" }, FB.Sent);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheServersBannerShowsAndCachesAndAnUnlistedOnePaysGems() {
        var host = StartAtLevel5();
        // The wait lets the router fetch the banner list and its picture before the picture file
        // is compared.
        host.Execute("wait 11");
        // Its picture cached as the server's file.
        Assert.Equal(System.IO.File.ReadAllBytes(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Servers", "banners", "harbour.png")),
            System.IO.File.ReadAllBytes(System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "twist", "h1")));
        host.Execute("tap UIMainInterface/Facebook");
        host.Execute("wait 1");
        Assert.Contains("UISuperFriendly/Banner/Reward \"10\"", Screen(host));
        host.Execute("tap UI/UISuperFriendly/Banner");
        Assert.Equal("http://127.0.0.1/store/harbour", UnityEngine.Application.lastOpenedURL);
        host.Execute("tap UI/UISuperFriendly/Close");
        // After 300 seconds of waiting, the quit window opens with the banner as a button.
        host.Execute("wait 300");
        Assert.Contains("QuitWindow/Banner [button]", Screen(host));
        host.Execute("tap UI/QuitWindow/Close");

        WebRequests.Responder = www => "name\tchecksum\tlink\tart\n"; // the server's list without it
        // When asked again, the router sees the banner gone from the list, counts the game as
        // installed and pays the 10 gems it showed: 5 + 10 = 15.
        Mimenia.SDK.BannerRouter.BannerRouter.SetEvent(Mimenia.SDK.BannerRouter.RouterEvent.ASKBANNERS);
        host.Execute("wait 11");
        Assert.Contains("UIDialog/Text \"You installed 1 of our games: here are your gems!\"", Screen(host));
        host.Execute("tap UI/UIDialog/Buttons/Button0");
        Assert.Equal(15, (int) Player.Current.Items.Gems.Count);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FromLevel5AWatchedVideoPaysAMissingGoodAndAFailedLoadOffersNone() {
        var host = StartAtLevel5();
        // The first round has no fill, so no Video button shows and the window is closed. The
        // second round has fill, so the video is watched and pays the missing good. Each round
        // waits 8 seconds before the mine's Ok opens the window.
        foreach (var noFill in new[] { true, false }) {
            GoogleMobileAds.Api.RewardBasedVideoAd.NoFill = noFill;
            host.Execute("wait 8");
            TapOnMap(host, "mine");
            host.Execute("tap UI/UIMine/Ok");
            Assert.Equal(!noFill, Screen(host).Contains("UINeedResourcesInterface/Video [button]"));
            host.Execute(noFill ? "tap UI/UINeedResourcesInterface/Close" : "tap UI/UINeedResourcesInterface/Video");
        }
        // Only the watched round paid, so exactly one of item 20 is held.
        Assert.Equal(1, Player.Current.Items.ItemCount(20));
        Assert.Empty(Engine.Exceptions);
    }
}
