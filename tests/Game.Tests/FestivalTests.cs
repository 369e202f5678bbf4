using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using UnityEngine;
using Xunit;

/// <summary>The festival: goods sold there pay their takings once its time has passed.</summary>
public class FestivalTests : EngineTest {
    [Fact]
    public void GoodsSoldAtTheFestivalPayTheirTakingsByATapOnceItsTimeHasPassed() {
        // The festival stands in each town from the start.
        var host = StartPastTutorial();
        var festival = FestivalManager.Instance;
        // The first offer: the fixed goods first, then others up to its size.
        Assert.Equal(4, festival.Items.Count);
        Assert.Equal(10, festival.Items[0].id);
        Assert.Equal(5, (int)festival.Items[0].Count);
        Assert.True(festival.IsAvailable);

        var goods = new List<Item> { new Item(10, 4) };
        int wheat = Player.Current.Items.ItemCount(10), coins = Player.Current.Items.ItemCount(1);
        int wait = festival.GetWaitTime(goods);
        Assert.True(festival.Sell(goods));
        Assert.Equal(wheat - 4, Player.Current.Items.ItemCount(10));
        Assert.Equal(7, festival.RewardCount);
        Assert.False(festival.IsAvailable);

        TapOnMap(host, "festival");
        Assert.Equal(coins, Player.Current.Items.ItemCount(1));
        host.Execute("wait " + (wait + 2));
        Assert.True(festival.IsAvailable);
        TapOnMap(host, "festival");
        Assert.Equal(coins + 7, Player.Current.Items.ItemCount(1));
        Assert.False(festival.GotReward());
        // The reward plays the fireworks over the screen, five of them, then they go out.
        host.Execute("wait 1.2");
        Assert.Equal(5, GameObject.Find("UI/Fireworks").transform.childCount);
        host.Execute("wait 6");
        Assert.False(FestivalFireworks.Instance.gameObject.activeSelf);
        Assert.Empty(UnityEngine.StandIn.Engine.Exceptions);
    }

    [Fact]
    public void AGoodOfTheFestivalsOfferIsBoughtForItsPriceAndAnEmptySaleStartsNothing() {
        StartPastTutorial();
        var festival = FestivalManager.Instance;
        var offer = festival.Items[1];
        int price = (int)festival.GetBuyPrice(offer).Count, held = Player.Current.Items.ItemCount(offer.id);
        int coins = Player.Current.Items.ItemCount(1);
        Assert.Equal(FestivalManager.Result.Success, festival.CanBuy(offer));
        Assert.True(festival.Buy(offer));
        Assert.True(offer.IsBought);
        Assert.Equal(coins - price, Player.Current.Items.ItemCount(1));
        Assert.Equal(held + (int)offer.Count, Player.Current.Items.ItemCount(offer.id));
        Assert.Equal(FestivalManager.Result.NotInTheList, festival.CanBuy(new FestivalManager.ItemFlagged(10, 1)));

        Assert.False(festival.Sell(new List<Item>()));
        Assert.True(festival.IsAvailable);
    }
    [Fact]
    public void TheCircusOrdersInItsBoxesPayEachRewardStepOnceAndItsClownTakesTheShowPathWhenAllAreDone() {
        var host = StartPastTutorial();
        host.Execute("wait 1");
        var circus = Player.Current.Entities.GetEntity<EntityCircus>();
        // The clown shows from level 3.
        var clown = Player.Current.Entities.GetEntity<EntityCircusNPC>();
        Assert.Null(clown.ViewObject);
        // The level-up shows it; until the round is done it walks its normal path (x -4), off the customers' route (x -2..0).
        Player.Current.level = 3;
        for (int i = 0; i < 5; i++) {
            host.Execute("wait 2");
            Assert.InRange(clown.ViewObject.transform.position.x, -4.5f, -3.5f);
        }
        var view = circus.ViewObject.GetComponent<EntityCircusView>();
        Assert.Equal(4, circus.Tasks.Length);
        Assert.Same(circus.Tasks[3], view.GetBox(3).Quest);
        var walk = typeof(EntityCustomer).GetField("walkPath", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        System.Func<UnitPath> show = () => clown.ViewObject.GetComponent<EntityCircusNPCSettings>().ShowPath.Path;
        Assert.NotSame(show(), walk.GetValue(clown));

        var steps = new List<int>();
        for (int i = 0; i < 4; i++) {
            foreach (var task in circus.Tasks[i].tasks)
                Items.AddItem(task.itemID, task.itemCount, null, Mimenia.SDK.Plugins.StatisticTag.NONE, ProcessMethod.DirectCount);
            var reward = circus.Rewards[i < 2 ? 0 : 1].tasks[0];
            int held = Items.ItemCount(reward.itemID);
            CloseLevelUps(host);
            TapOnMap(host, "circus/Boxes/P" + i + "/Box(Clone)");
            Assert.Equal(Mimenia.SDK.Quests.QuestState.Complete, circus.Tasks[i].state);
            if (Items.ItemCount(reward.itemID) >= held + reward.itemCount)
                steps.Add(i);
        }
        // The first step pays at the second order, the second at the fourth; a step paid pays no more.
        Assert.Equal(new[] { 1, 3 }, steps);
        Assert.True(circus.IsAllComplete);
        Assert.Same(show(), walk.GetValue(clown));
        // The show path stays before the circus as the clown walks it: it stops within its step of a place of it.
        host.Execute("wait 60");
        var at = clown.ViewObject.transform.position;
        Assert.InRange((show().GetNearest(at).WorldCenter - at).magnitude, 0, 1.5f);
        CloseLevelUps(host);
        TapOnMap(host, "circus");
        host.Execute("screen");
        Assert.Contains("SoaringText/Text \"The circus comes back tomorrow\"", Output.ToString());
        Assert.Empty(UnityEngine.StandIn.Engine.Exceptions);
    }
    [Fact]
    public void TheTraderRepairedSellsItsStockBuysGoodsRestocksTakesARequestAndIsHired() {
        var host = StartPastTutorial();
        var trader = Player.Current.Entities.GetEntity<EntityTrader>();
        Assert.False(trader.IsRepaired);
        TapOnMap(host, "trader");
        host.Execute("wait 1");
        host.Execute("tap UI/UIDialog/Buttons/Button0");
        host.Execute("wait 1");
        Assert.True(trader.IsRepaired);
        Assert.Equal(80, (int)Items.Coins.Count);
        TapOnMap(host, "trader");
        host.Execute("wait 1");
        var window = Mimenia.SDK.GUI.GUIManager.Instance.GetWindow<UINewFestivalInterface>();
        Assert.True(window.IsOpened);

        // A good of its stock, bought for its price; with too few coins the bank opens and nothing is bought.
        var good = trader.Items[0];
        int price = (int)trader.GetBuyPrice(good).Count, held = Items.ItemCount(good.id);
        host.Execute("tap UI/UINewFestivalInterface/Items/Box(Clone)#1");
        Assert.True(good.IsBought);
        Assert.Equal(80 - price, (int)Items.Coins.Count);
        Assert.Equal(held + (int)good.Count, Items.ItemCount(good.id));
        Items.RemoveItem(1, (int)Items.Coins.Count, null, Mimenia.SDK.Plugins.StatisticTag.NONE);
        Assert.False(trader.Buy(trader.Items[1]));
        Assert.False(trader.Items[1].IsBought);
        Assert.Equal(EntityTrader.Result.NotEnoughMoney, trader.CanBuy(trader.Items[1]));
        Assert.True(Mimenia.SDK.GUI.GUIManager.IsWindowOpened<UIBank>());

        // Goods sold: taken at once, paid at once for a speed-up in gems; a slot past the last takes nothing.
        Items.AddItem(2, 20, null, Mimenia.SDK.Plugins.StatisticTag.NONE, ProcessMethod.DirectCount);
        TapOnMap(host, "trader");
        host.Execute("wait 1");
        host.Execute("tap UI/UINewFestivalInterface/Tabs/Tab1");
        host.Execute("wait 1");
        host.Execute("tap UI/UINewFestivalInterface/Items/Box(Clone)#1");
        host.Execute("wait 1");
        host.Execute("tap UI/UINewStorage/Items/Item(Clone)#1");
        host.Execute("tap UI/UINewStorage/LoadGoods/Up");
        host.Execute("tap UI/UINewStorage/LoadGoods/Send");
        host.Execute("wait 1");
        var sold = new Item(trader.SellingGetItem(0));
        int held2 = Items.ItemCount(sold.id);
        window.AddItem(new Item(11, 1), trader.MaxSellItems);
        Assert.Single(trader.GetItemsSelling());
        host.Execute("tap UI/UINewFestivalInterface/Action");
        Assert.Equal(held2 - (int)sold.Count, Items.ItemCount(sold.id));
        Assert.False(trader.IsAvailable);
        // While it sells, a tap shows its wait with a speed-up for gems.
        int gems = Items.ItemCount(2);
        TapOnMap(host, "trader");
        host.Execute("wait 1");
        host.Execute("tap UI/UIProgressInterface/SpeedUp");
        host.Execute("wait 1");
        Assert.Equal(gems - 2, Items.ItemCount(2));
        Assert.True(trader.IsPendingReward);
        host.Execute("tap UI/UINewFestivalInterface/Close");
        host.Execute("wait 1");
        TapOnMap(host, "trader");
        Assert.Equal((int)trader.GetSellPrice(sold).Count, (int)Items.Coins.Count);

        // The restock for gems, then a request: the next stock brings the good asked for.
        var before = trader.Items[0];
        TapOnMap(host, "trader");
        host.Execute("wait 1");
        host.Execute("tap UI/UINewFestivalInterface/Tabs/Tab0");
        host.Execute("wait 1");
        host.Execute("tap UI/UINewFestivalInterface/Action");
        host.Execute("tap UI/UINewFestivalInterface/Close");
        Assert.NotSame(before, trader.Items[0]);
        Assert.Equal(gems - 2 - 5, Items.ItemCount(2));
        TapOnMap(host, "trader");
        host.Execute("wait 1");
        host.Execute("tap UI/UINewFestivalInterface/Request");
        host.Execute("wait 1");
        host.Execute("tap UI/UINewStorage/Items/Item(Clone)#1");
        host.Execute("tap UI/UINewStorage/LoadGoods/Send");
        host.Execute("wait 1");
        Assert.NotNull(trader.ItemRequested);
        Assert.Equal(gems - 2 - 5 - 1, Items.ItemCount(2));
        int asked = trader.ItemRequested.id;
        trader.GenerateItems();
        Assert.Equal(asked, trader.Items[0].id);
        Assert.Null(trader.ItemRequested);

        // Hired, it finds goods once a timeout.
        trader.Hire(trader.HirePrices[0]);
        Assert.True(trader.IsHired);
        Assert.Equal(2, trader.Search(ItemDatabase.instance[11]).Length);
        Assert.Null(trader.Search(ItemDatabase.instance[11]));
        Assert.Empty(UnityEngine.StandIn.Engine.Exceptions);
    }
}
