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
        Tapjoy.Reset();
        FB.LogOut(); FB.TestUserId = null; FB.Sent.Clear(); FB.TestGraph.Clear();
        WebRequests.Responder = null;
        GoogleMobileAds.Api.RewardBasedVideoAd.TestFill = false;
        SocialManager.friends.Clear();
    }

    string Screen(GameHost host) {
        Output.GetStringBuilder().Clear();
        host.Execute("screen");
        return Output.ToString();
    }

    [Fact]
    public void OfferWallEarningsComeAsGemsInTheGiftWindow() {
        var host = StartPastTutorial();
        Tapjoy.AwardCurrency(7);
        Mimenia.SDK.Plugins.TapjoyMimenia.ShowOffers();
        host.Execute("wait 0.5");
        Assert.Contains("SoaringText/Text \"No internet connection\"", Screen(host));
        Assert.Equal(5, (int) Player.Current.Items.Gems.Count);

        Tapjoy.Connect();
        host.Execute("wait 1");
        Assert.Equal(12, (int) Player.Current.Items.Gems.Count);
        var screen = Screen(host);
        Assert.Contains("UIGemsGift/Title \"A gift for you!\"", screen);
        Assert.Contains("UIGemsGift/Rewards/Item(Clone)/Count \"7\"", screen);

        host.Execute("tap UI/UIGemsGift/Take");
        host.Execute("wait 1");
        Assert.DoesNotContain("UIGemsGift", Screen(host));
        Tapjoy.GetCurrencyBalance();
        Assert.Equal(12, (int) Player.Current.Items.Gems.Count);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SuperFriendlyQuestsPayInTurn() {
        var host = StartPastTutorial();
        GUIManager.Instance.OpenWindow<UISuperFriendly>();
        host.Execute("wait 1");
        Assert.Contains("UISuperFriendly/Quests/Quest1/Button/Text \"Sign in with Facebook\"", Screen(host));

        host.Execute("tap UI/UISuperFriendly/Quests/Quest1/Button");
        Assert.Equal(0, UISuperFriendly.QuestStage);
        FB.TestUserId = "u1";
        host.Execute("tap UI/UISuperFriendly/Quests/Quest1/Button");
        Assert.Contains("Quest1/Button/Text \"Take the reward\"", Screen(host));

        host.Execute("tap UI/UISuperFriendly/Quests/Quest1/Button");
        host.Execute("wait 1");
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
        GUIManager.Instance.GetWindow<UISuperFriendly>().gameObject.SendMessage("OnApplicationFocus", true);
        host.Execute("tap UI/UISuperFriendly/Quests/Quest2/Button");
        host.Execute("tap UI/UIGemsGift/Take");
        host.Execute("wait 1");
        Assert.Equal(2, UISuperFriendly.QuestStage);
        Assert.Equal(20, (int) Player.Current.Items.Gems.Count);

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
    public void AFriendsTownWithoutASaveShowsTheErrorAndTheGameComesHome() {
        var host = StartPastTutorial();
        var home = Player.Current;
        FB.TestUserId = "u1";
        SocialManager.FacebookLogin(null);
        Players.LoadFriend("f1", "Ann");
        host.Execute("wait 1");
        var screen = Screen(host);
        Assert.Contains("\"Your friend's town could not be found.\"", screen);
        Assert.Same(home, Player.Active);
        Assert.True(home.Loaded);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Player>());

        host.Execute("tap UI/UIDialog/Buttons/Button0");
        Assert.StartsWith("feed:f1:", Assert.Single(FB.Sent));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void LevelUpWindowShowsTheNewLevelItsRewardAndNews() {
        var host = StartPastTutorial();
        Player.Current.LevelUp();
        host.Execute("wait 1");
        Assert.Equal(2, Player.Current.level);
        GUIManager.Instance.OpenWindowQueued<UILevelUpInterface>(false, false, true, true);
        host.Execute("wait 1");
        var screen = Screen(host);
        Assert.Contains("UILevelUpInterface/Level \"Level 2!\"", screen);
        Assert.Contains("UILevelUpInterface/Rewards/Item(Clone)/Count \"50\"", screen);
        Assert.Contains("UILevelUpInterface/News/Item1/Label \"New\"", screen);

        host.Execute("tap UI/UILevelUpInterface/Close");
        host.Execute("wait 1");
        Assert.DoesNotContain("UILevelUpInterface", Screen(host));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheServersBannerShowsAndAnInstalledOnePaysGems() {
        string config = "name\tchecksum\tlink\tart\tperc\nPort Two\tc1\thttp://127.0.0.1/store/two\tart/two.png\t10\n";
        WebRequests.Responder = www => www.url.EndsWith("/art/two.png") ? "png" : config;
        var host = StartPastTutorial();
        host.Execute("wait 11");
        GUIManager.Instance.OpenWindow<UISuperFriendly>();
        host.Execute("wait 1");
        Assert.Contains("UISuperFriendly/Banner/Reward \"10\"", Screen(host));
        host.Execute("tap UI/UISuperFriendly/Banner");
        Assert.Equal("http://127.0.0.1/store/two", UnityEngine.Application.lastOpenedURL);
        host.Execute("tap UI/UISuperFriendly/Close");

        config = "name\tchecksum\tlink\tart\n";
        Mimenia.SDK.BannerRouter.BannerRouter.SetEvent(Mimenia.SDK.BannerRouter.RouterEvent.ASKBANNERS);
        host.Execute("wait 11");
        Assert.Contains("UIDialog/Text \"You installed 1 of our games: here are your gems!\"", Screen(host));
        host.Execute("tap UI/UIDialog/Buttons/Button0");
        Assert.Equal(15, (int) Player.Current.Items.Gems.Count);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AWatchedRewardVideoIsOfferedFromLevel5AndOnlyWhenOneLoaded() {
        var host = StartPastTutorial();
        Player.Current.level = 5;
        host.Execute("wait 6");
        Assert.False(AdsMimenia.RewardVideoReady());

        GoogleMobileAds.Api.RewardBasedVideoAd.TestFill = true;
        host.Execute("wait 6");
        Assert.True(AdsMimenia.RewardVideoReady());
        bool? watched = null;
        AdsMimenia.ShowRewardVideo(_ok => watched = _ok);
        Assert.True(watched);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FriendsWindowListsTheFriendsAndAVisitToAMissingTownComesHome() {
        var host = StartPastTutorial();
        FB.TestUserId = "u1";
        FB.TestGraph["me/friends"] = "{\"data\": [{\"id\": \"f1\", \"name\": \"Ann\"}]}";
        WebRequests.Responder = www => www.url.EndsWith("/profiles/") ? "{\"lv\": 7}" : null;
        UIFriendsInterface.Show();
        host.Execute("wait 1");
        Assert.Contains("UIFriendsInterface/Facebook [button]", Screen(host));
        host.Execute("tap UI/UIFriendsInterface/Facebook");
        var screen = Screen(host);
        Assert.DoesNotContain("UIFriendsInterface/Facebook", screen);
        Assert.Contains("UIFriendsInterface/Friends/Friend(Clone)/Name \"Ann\"", screen);
        Assert.Contains("UIFriendsInterface/Friends/Friend(Clone)/Level \"?\"", screen);

        host.Execute("tap UI/UIFriendsInterface/Friends/Friend(Clone)/Visit");
        host.Execute("wait 1");
        screen = Screen(host);
        Assert.Equal(7, SocialManager.friends[0].level);
        Assert.Contains("\"Your friend's town could not be found.\"", screen);
        Assert.DoesNotContain("UIFriendsInterface", screen);
        Assert.Empty(Engine.Exceptions);
    }
}
