using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Mimenia.SDK;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine.Purchasing;
using UnityEngine.StandIn;
using Xunit;

public class PluginTests : EngineTest {
    public PluginTests() {
        // Signs out and clears the test user so no test starts signed in.
        FB.LogOut(); FB.TestUserId = null;
        // The sign-in handlers of the ProfileLoaders that earlier tests' games left (as the host's start will drop them).
        typeof(SocialManager).GetField("OnLogin", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        WebRequests.Responder = null;
    }

    string Screen(GameHost host) {
        Output.GetStringBuilder().Clear();
        host.Execute("screen");
        return Output.ToString();
    }

    [Fact]
    public void ABankBundleTappedIsPaidOnlyWhenTheStoreCompletesItsPurchase() {
        var host = StartPastTutorial();
        // Opens the bank on the gems page (2 is the gem id).
        UIBank.ShowPage(2, StatisticTag.DIRECT_FOLLOW);
        host.Execute("wait 1");
        host.Execute("tap UI/UIBank/Items/Item(Clone)");
        var sku = BankBundles.getByTag("gems_small").tag;
        // Tapping a bundle only starts the store purchase; its sku is pending, and a minute of
        // waiting pays nothing.
        Assert.Equal(new[] { sku }, UnityPurchasing.Pending);
        host.Execute("wait 60");
        Assert.Equal(5, Player.Current.Items.ItemCount(2));

        Assert.True(UnityPurchasing.TestPay(sku));
        // The completed purchase pays 50 gems: 5 + 50 = 55.
        Assert.Equal(55, Player.Current.Items.ItemCount(2));
        Assert.Empty(UnityPurchasing.Pending);
        // A second completion of the same sku fails and pays nothing.
        Assert.False(UnityPurchasing.TestPay(sku));
        Assert.Equal(55, Player.Current.Items.ItemCount(2));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AfterSignInTheSaveGoesToTheServerAndANewInstallMayTakeItBack() {
        StartPastTutorial();
        FB.TestUserId = "u1";
        SocialManager.FacebookLogin(null);
        // The 10 gems added after sign-in reach the server save, as the 15 seen later shows.
        Player.Current.Items.AddItem(2, 10, null, StatisticTag.NONE);

        FB.LogOut();
        // Signed out, a new start makes a fresh profile with 5 gems.
        var host = StartPastTutorial();
        Assert.Equal(5, Player.Current.Items.ItemCount(2));
        SocialManager.FacebookLogin(null);
        host.Execute("wait 1");
        var screen = Screen(host);
        Assert.Contains("There is a newer savegame", screen);
        // Accepting the newer save shows it in preview with 15 gems; the second Button0 ends the
        // preview.
        host.Execute("tap UI/UIDialog/Buttons/Button0");
        host.Execute("wait 6");
        Assert.Equal(15, Player.Current.Items.ItemCount(2));
        Assert.Contains("Preview Mode", Screen(host));
        host.Execute("tap UI/UIDialog/Buttons/Button0");
        Assert.Empty(Engine.Exceptions);
        UnityEngine.PlayerPrefs.Save();
        StartGame();
        // After a restart the cloud profile stays: user u1 with 15 gems.
        Assert.Equal(("u1", 15), (Player.Current.UserId, Player.Current.Items.ItemCount(2)));
    }

    [Fact]
    public void ACloudSaveWhoseServerStopsAnsweringLeavesTheLocalProfileAndTellsSo() {
        // The server offers a level-3 save with empty data.
        WebRequests.Responder = www => "{\"lv\": 3, \"t\": 0, \"data\": \"{}\"}";
        var host = StartPastTutorial();
        FB.TestUserId = "u1";
        SocialManager.FacebookLogin(null);
        host.Execute("wait 1");
        WebRequests.Responder = www => null; // the server no longer answers
        host.Execute("tap UI/UIDialog/Buttons/Button0");
        host.Execute("wait 4");
        Assert.True(Player.Current.Loaded);
        Assert.Equal(5, Player.Current.Items.ItemCount(2));
        // The load fails and the local profile, with its 5 gems, stays loaded.
        Assert.Contains("Failed to load profile", Screen(host));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AFriendVisitedWhileACloudSaveIsPreviewedLeavesTheLocalSave() {
        // The escaped inner string is the cloud save's own JSON.
        WebRequests.Responder = www => "{\"lv\": 3, \"t\": 0, \"data\": \"{\\\"itm\\\": {\\\"c\\\": {\\\"2\\\": 10}}}\"}";
        var host = StartPastTutorial();
        FB.TestUserId = "u1";
        SocialManager.FacebookLogin(null);
        host.Execute("wait 1");
        host.Execute("tap UI/UIDialog/Buttons/Button0");
        host.Execute("wait 1");
        Assert.Equal(15, Player.Current.Items.ItemCount(2));
        Players.LoadFriend("f1");
        host.Execute("wait 1");
        Players.ReturnHome();
        host.Execute("wait 1");
        // Back home after a friend's visit, the local save is loaded again: level 1 and 5 gems.
        Assert.Equal((1, 5), (Player.Current.level, Player.Current.Items.ItemCount(2)));
        host.Execute("tap UI/UILevelUpInterface/Close");
        host.Execute("wait 5");
        host.Execute("tap UI/UIDialog/Buttons/Button2"); // Cancel ends the preview and its save block
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheStatisticsTellAFirstSessionAndBehindTheRefusedLicenceLogNothing() {
        // Clears the record so only this test's logs are seen.
        Firebase.Analytics.FirebaseAnalytics.Logged.Clear();
        var host = StartGame();
        Assert.True(Statistics.FirstSession);
        host.Execute("wait 5");
        Player.Current.Items.AddItem(ItemDatabase.instance.expId, 20, null, StatisticTag.EXPERIENCE);
        Assert.True(Player.Current.level > 1);
        int gems = Player.Current.Items.ItemCount(2);
        // The purchase pays its 50 gems, yet, like the level-up, logs nothing.
        Mimenia.SDK.Items.PlayerItems.Purchase(BankBundles.getByTag("gems_small").tag);
        Assert.Equal(gems + 50, Player.Current.Items.ItemCount(2));
        Assert.Empty(Firebase.Analytics.FirebaseAnalytics.Logged);
        Player.Current.Save(true);

        StartGame();
        // After a save, the next start is no longer a first session.
        Assert.False(Statistics.FirstSession);
        Assert.Empty(Engine.Exceptions);
    }
}
