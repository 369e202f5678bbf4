using Mimenia.SDK;
using TapjoyUnity;
using UnityEngine.StandIn;
using Xunit;

public class SocialTests : EngineTest {
    public SocialTests() { Tapjoy.Reset(); }

    string Screen(GameHost host) {
        Output.GetStringBuilder().Clear();
        host.Execute("screen");
        return Output.ToString();
    }

    [Fact]
    public void OfferWallEarningsComeAsGemsInTheGiftWindow() {
        var host = StartGame();
        Tapjoy.AwardCurrency(7);
        host.Execute("wait 1");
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
}
