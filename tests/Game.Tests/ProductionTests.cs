/*
 * Each test starts a fresh profile past the tutorial, places a production building by its entity
 * id and moves game time on with the host's "wait" command. The building's own queries (IsReady,
 * IsIdle, IsWorking, DropIsFull) and the player's item counts in Items show how far a job has got.
 * Steps must run in order: a job is started before time passes, and a tap collects only once the
 * wait has gone past the job's time. A tap on a working building opens its progress window, while
 * a tap on a ready building collects the product.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// The workshop (entity 20) makes a bread (id 12) of two wheat (id 10) in 30 s, two jobs at a
/// time, a third and fourth slot for 5 and 10 gems; the forge (entity 21) crafts three nails (id 21)
/// of a plank (id 20); rubbish (entity 22) is cleared in two stages, a nail each. A new profile's
/// barn holds 10 wheat of 50 places.
/// </summary>
public class ProductionTests : EngineTest {
    [Fact]
    public void AJobRunsItsTimeShowsItsProductOverTheBuildingAndATapCollectsItIntoStorage() {
        var host = StartPastTutorial();
        var workshop = (EntityProducer)Place(host, 20);
        Assert.True(workshop.StartJob(ItemDatabase.instance[12]));
        // The recipe's goods are taken when the job starts, not when it ends: 10 wheat less the
        // two it needs leaves 8.
        Assert.Equal(8, Items.ItemCount(10));
        TapOnMap(host, "workshop");
        // While the job runs, a tap opens the progress window instead of collecting anything.
        Assert.True(GUIManager.Instance.GetWindow<UIProgressInterface>().IsOpened);

        // 29 s is still short of the 30 s job, so it is not ready yet; the next 4 s bring the
        // total to 33 and the job ends.
        host.Execute("wait 29");
        Assert.False(workshop.IsReady());
        host.Execute("wait 4");
        // A finished product shows as a single icon bubble on the building's bubble node until it
        // is collected.
        Assert.Single(Bubbles.GetBubbles<IconBubble>(workshop.BubbleNode, true));
        // This second tap comes after the job has ended, so it moves the bread into storage and
        // the workshop turns idle.
        TapOnMap(host, "workshop");
        Assert.Equal(1, Items.ItemCount(12));
        Assert.True(workshop.IsIdle());
        // Engine.Exceptions holds the errors logged during the run, so an empty list means no step
        // threw.
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SpeedingUpAJobPaysItsGemsAndEndsIt() {
        var host = StartPastTutorial();
        var workshop = (EntityProducer)Place(host, 20);
        workshop.StartJob(ItemDatabase.instance[12]);
        TapOnMap(host, "workshop");
        // The gem count and the price are read while the job still runs, because the tap both
        // charges the price and ends the job.
        int gems = Items.Gems.Count, price = GamePricing.SpeedUpPrice(workshop.jobs);
        Assert.True(price > 0);
        host.Execute("tap UI/UIProgressInterface/SpeedUp");
        // The tap takes exactly the price that was read before it.
        Assert.Equal(gems - price, (int)Items.Gems.Count);
        Assert.True(workshop.IsReady());
        Assert.False(GUIManager.Instance.GetWindow<UIProgressInterface>().IsOpened);
    }

    [Fact]
    public void ACrafterHandsItsGoodsOverWhenTapped() {
        var host = StartPastTutorial();
        var forge = (EntityCrafter)Place(host, 21);
        // The forge's first recipe is queued directly through its job queue, with no window
        // involved.
        forge.jobs.AddJob(forge.jobs.Settings.RecipeList[0]);
        host.Execute("wait 21");
        TapOnMap(host, "forge");
        Assert.Equal(3, Items.ItemCount(21));
        // After the tap nothing waits at the forge to be collected.
        Assert.False(forge.jobs.GotDrop());
    }

    [Fact]
    public void RubbishIsClearedOneToolAStageAndGoesWithItsLastStage() {
        var host = StartPastTutorial();
        var rubbish = (EntityCollectable)Place(host, 22);
        // A new profile holds no nail, so the first stage cannot be cleared.
        Assert.False(rubbish.Collect(false));
        Items.AddItem(21, 2, null, StatisticTag.NONE);
        // The first Collect spends one of the two nails and brings Lives down to 1.
        Assert.True(rubbish.Collect(false));
        Assert.Equal(1, rubbish.Lives);
        Assert.True(rubbish.Collect(false));
        // The wait lets the last stage finish; after it both nails are gone and the entity has
        // left the player's entities.
        host.Execute("wait 6");
        Assert.Equal(0, Items.ItemCount(21));
        Assert.Null(Player.Current.Entities.GetEntity("rubbish"));
    }

    [Fact]
    public void AFullStorageKeepsTheProductAtTheBuildingAndOffersToExtend() {
        var host = StartPastTutorial();
        var workshop = (EntityProducer)Place(host, 20);
        workshop.StartJob(ItemDatabase.instance[12]);
        // After the job 8 wheat remain, and 42 more make 50, which fills the barn's 50 places and
        // leaves no room for the bread.
        Items.AddItem(10, 42, null, StatisticTag.NONE);
        host.Execute("wait 31");
        Assert.True(workshop.DropIsFull());
        TapOnMap(host, "workshop");
        // With storage full the tap leaves the bread at the workshop and offers to extend storage
        // instead.
        Assert.Equal(0, Items.ItemCount(12));
        Assert.True(workshop.IsReady());
        Assert.True(GUIManager.Instance.GetWindow<UIExtendStorageInterface>().IsOpened);
    }

    [Fact]
    public void TooFewGoodsOrGemsStartNothingAndBuyNoSlot() {
        var host = StartPastTutorial();
        var workshop = (EntityProducer)Place(host, 20);
        // 10 less 9 leaves one wheat, one short of the recipe's two.
        Items.RemoveItem(10, 9, null, StatisticTag.NONE);
        Assert.False(workshop.StartJob(ItemDatabase.instance[12]));
        // A start that fails takes nothing from storage.
        Assert.Equal(1, Items.ItemCount(10));
        Assert.False(workshop.IsWorking());

        // A new profile's 5 gems buy the third slot, not the fourth.
        Assert.True(workshop.jobs.SlotPurchase());
        Assert.False(workshop.jobs.SlotPurchase());
        // Two slots to begin with plus the one bought make 3.
        Assert.Equal(3, workshop.jobs.GetQueueSlots());
        Assert.Equal(0, (int)Items.Gems.Count);
    }
}
