using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Plugins;
using UnityEngine.Purchasing;
using UnityEngine.StandIn;
using Xunit;

public class PluginTests : EngineTest {
    [Fact]
    public void ABankBundleTappedIsPaidOnlyWhenTheStoreCompletesItsPurchase() {
        var host = StartPastTutorial();
        UIBank.ShowPage(2, StatisticTag.DIRECT_FOLLOW);
        host.Execute("wait 1");
        host.Execute("tap UI/UIBank/Items/Item(Clone)");
        var sku = BankBundles.getByTag("gems_small").tag;
        Assert.Equal(new[] { sku }, UnityPurchasing.Pending);
        host.Execute("wait 60");
        Assert.Equal(5, Player.Current.Items.ItemCount(2));

        Assert.True(UnityPurchasing.TestPay(sku));
        Assert.Equal(55, Player.Current.Items.ItemCount(2));
        Assert.Empty(UnityPurchasing.Pending);
        Assert.False(UnityPurchasing.TestPay(sku));
        Assert.Equal(55, Player.Current.Items.ItemCount(2));
        Assert.Empty(Engine.Exceptions);
    }
}
