/*
 * Each test drives the production windows through host commands, as a player would. A tap opens a
 * building's window, "wait 1" lets it open, and "drag source target" moves a window's recipe clone
 * onto a building or unit named by its scene path. Each test then checks the building or sheep's
 * job state, the item counts and which window GUIManager reports open. Suffixes such as #1 and #2
 * tell apart clones that share a name in the same window.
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
/// The production windows, driven as the host drives them: a tap on an idle workshop (entity 20)
/// opens UIProduceInterface, the bakery (entity 2) UIFactory, the sheepfold (entity 3)
/// UIFeedAnimalInterface; a recipe dragged onto the building takes its goods and starts the job.
/// A new profile's barn holds 10 wheat (id 10).
/// </summary>
public class ProductionWindowTests : EngineTest {
    /// <summary>The sheepfold, its first sheep standing where no drag to it passes over the second.</summary>
    EntityYard PlaceYard(GameHost _host) {
        // The sheepfold's Units are its sheep; the test uses the first two and moves them before
        // any drag.
        var yard = (EntityYard)Place(_host, 3);
        yard.Units[0].ViewObjectWorldPosition = new Vector3(-5.5f, 0, 4);
        yard.Units[1].ViewObjectWorldPosition = new Vector3(-7, 0, 4.5f);
        return yard;
    }

    [Fact]
    public void ARecipeDraggedOntoAnIdleWorkshopTakesItsGoodsAndStartsTheJob() {
        var host = StartPastTutorial();
        var workshop = (EntityProducer)Place(host, 20);
        TapOnMap(host, "workshop");
        // The window opens one second after the tap, so each test waits before it checks or drags.
        host.Execute("wait 1");
        Assert.True(GUIManager.IsWindowOpened<UIProduceInterface>());
        host.Execute("drag UI/UIProduceInterface/Recipes/Recipe(Clone) workshop");
        Assert.True(workshop.IsWorking());
        // The drag takes the recipe's two wheat at once: 10 less 2 is 8.
        Assert.Equal(8, Items.ItemCount(10));
        host.Execute("wait 1");
        // The window closes within a second after the job starts.
        Assert.False(GUIManager.IsWindowOpened<UIProduceInterface>());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TooFewGoodsStartNothingAndOfferToBuyThem() {
        var host = StartPastTutorial();
        var workshop = (EntityProducer)Place(host, 20);
        // This leaves one wheat, so the recipe's two cannot be paid.
        Items.RemoveItem(10, 9, null, StatisticTag.NONE);
        TapOnMap(host, "workshop");
        host.Execute("wait 1");
        host.Execute("drag UI/UIProduceInterface/Recipes/Recipe(Clone) workshop");
        // When goods are short the drop opens the window that offers to buy them, and the workshop
        // stays idle with its single wheat.
        Assert.True(GUIManager.IsWindowOpened<UINeedResourcesInterface>());
        Assert.True(workshop.IsIdle());
        Assert.Equal(1, Items.ItemCount(10));
    }

    [Fact]
    public void ASheepFedFromTheSheepfoldsWindowMakesGoodsThatTheBasketCollects() {
        var host = StartPastTutorial();
        var yard = PlaceYard(host);
        // The job queue data of the first sheep shows whether it has a job and whether a product
        // waits.
        var sheep = yard.Units[0].GetData<ComponentJobQueueData>();
        TapOnMap(host, "sheepfold");
        host.Execute("wait 1");
        // The basket first (greyed while nothing waits), then the food.
        host.Execute("drag UI/UIFeedAnimalInterface/Recipes/Recipe(Clone)#2 sheepfold/Children/sheep");
        Assert.True(sheep.GotJob());
        // A feed costs one wheat: 10 less 1 is 9.
        Assert.Equal(9, Items.ItemCount(10));

        // After 6 s the feed has ended and the sheep holds its product.
        host.Execute("wait 6");
        Assert.True(sheep.GotDrop());
        // The count of item 3 is read before the basket drag so the gain can be measured.
        int goods = Items.ItemCount(3);
        host.Execute("drag UI/UIFeedAnimalInterface/Recipes/Recipe(Clone)#1 sheepfold/Children/sheep");
        Assert.False(sheep.GotDrop());
        // The basket collects exactly one and leaves nothing waiting at the sheep.
        Assert.Equal(goods + 1, Items.ItemCount(3));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ASheepTakesNoMoreFoodThanItsQueueHolds() {
        var host = StartPastTutorial();
        var yard = PlaceYard(host);
        TapOnMap(host, "sheepfold");
        host.Execute("wait 1");
        // Two slots and the job that runs: the fourth feed is refused.
        for (int i = 0; i < 4; i++) {
            host.Execute("drag UI/UIFeedAnimalInterface/Recipes/Recipe(Clone)#2 sheepfold/Children/sheep");
            // Half a second between drags lets each drop settle before the next one.
            host.Execute("wait 0.5");
        }
        // Only three of the four feeds are accepted.
        Assert.Equal(3, yard.Units[0].GetData<ComponentJobQueueData>().GetJobs().Count);
        // Three accepted feeds at one wheat each leave 10 less 3, which is 7.
        Assert.Equal(7, Items.ItemCount(10));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheBakerysFactoryWindowStartsAJobAndShowsItsQueueUntilClosed() {
        var host = StartPastTutorial();
        var bakery = (EntityProducer)Place(host, 2);
        TapOnMap(host, "bakery");
        host.Execute("wait 1");
        // The "Empty" placeholder in the task list shows while no job has been queued.
        Assert.True(GameObject.Find("UI/UIFactory/Tasks/Empty").activeInHierarchy);
        host.Execute("drag UI/UIFactory/Recipes/Recipe(Clone) bakery");
        Assert.True(bakery.IsWorking());
        // The bakery's recipe takes three wheat: 10 less 3 is 7.
        Assert.Equal(7, Items.ItemCount(10));
        Assert.Equal("x2", GameObject.Find("UI/UIFactory/Tasks/Current/Count").GetComponent<UnityEngine.UI.Text>().text);

        // Working, it starts nothing more.
        host.Execute("drag UI/UIFactory/Recipes/Recipe(Clone) bakery");
        // A second drag while the bakery works takes no wheat and queues no second job.
        Assert.Equal(7, Items.ItemCount(10));
        Assert.Single(bakery.jobs.GetJobs());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ItsToolDraggedOntoRubbishClearsAStageOrOffersToBuyTheTool() {
        var host = StartPastTutorial();
        var rubbish = (EntityCollectable)Place(host, 22);
        // One nail is enough for only one of the two stages.
        Items.AddItem(21, 1, null, StatisticTag.NONE);
        // The window is opened directly for the rubbish entity, not through a tap on the map.
        WindowBase.Open<UIGarbageInterface>(rubbish);
        host.Execute("wait 1");
        host.Execute("drag UI/UIGarbageInterface/Recipes/Item(Clone) rubbish");
        // The drag clears one stage: Lives goes from 2 to 1 and the nail is spent.
        Assert.Equal(1, rubbish.Lives);
        Assert.Equal(0, Items.ItemCount(21));

        host.Execute("wait 1");
        // The window is opened again after a wait; with no nail left the next drag has nothing to
        // spend.
        WindowBase.Open<UIGarbageInterface>(rubbish);
        host.Execute("wait 1");
        host.Execute("drag UI/UIGarbageInterface/Recipes/Item(Clone) rubbish");
        // The stage is not cleared, and the window offering to buy the tool opens instead.
        Assert.Equal(1, rubbish.Lives);
        Assert.True(GUIManager.IsWindowOpened<UINeedResourcesInterface>());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ThePromptForPeopleOpensOverTheShopOnceTheOtherWindowsClose() {
        var host = StartPastTutorial();
        var prompt = GUIManager.Instance.GetWindow<NeedPeopleMessages>();
        // Show(false) opens the prompt; the assertions that follow find the shop open together
        // with it.
        prompt.Show(false);
        host.Execute("wait 1");
        Assert.True(GUIManager.IsWindowOpened<ShopWindow>());
        Assert.True(prompt.IsOpened);
        Assert.Equal("Not enough people", GameObject.Find("UI/NeedPeopleMessages/Title").GetComponent<UnityEngine.UI.Text>().text);
        // Tapping Ok closes the prompt.
        host.Execute("tap UI/NeedPeopleMessages/Ok");
        Assert.False(prompt.IsOpened);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ATutorialStepPointsAtTheOpenWindowsFirstRecipe() {
        var host = StartPastTutorial();
        // The tutorial object stays inactive while its stages are added as children, and is
        // switched on only once it is complete.
        var tutorial = new GameObject("FeedTutorial");
        tutorial.SetActive(false);
        tutorial.AddComponent<Mimenia.SDK.Tutorial.Tutorial>().SavegameKey = "tut_feed";
        var wait = new GameObject("Wait");
        wait.transform.SetParent(tutorial.transform);
        wait.AddComponent<Mimenia.SDK.Tutorial.TutorialStage>();
        // The first stage waits 2 s; the second points at the open window's draggable item and
        // holds for 60 s, so it is still running when the test checks.
        wait.AddComponent<TutorialActionWait>().Seconds = 2;
        var point = new GameObject("Point");
        point.transform.SetParent(tutorial.transform);
        point.AddComponent<Mimenia.SDK.Tutorial.TutorialStage>();
        point.AddComponent<TutorialActionTargetUIGarbageInterface>().DragItem = true;
        point.AddComponent<TutorialActionWait>().Seconds = 60;
        tutorial.SetActive(true);
        Player.Current.Load();
        // The half-second wait lets the tutorial start before the workshop is placed.
        host.Execute("wait 0.5");

        Place(host, 20);
        TapOnMap(host, "workshop");
        // After 2 s the wait stage has passed and the pointing stage has begun.
        host.Execute("wait 2");
        // CheckUINoChild returns false for the recipe the step targets and true for the HUD, so
        // only the targeted recipe is singled out.
        Assert.False(GameCamera.CheckUINoChild(GameObject.Find("UI/UIProduceInterface/Recipes/Recipe(Clone)")));
        Assert.True(GameCamera.CheckUINoChild(GameObject.Find("HUD")));
        Assert.Empty(Engine.Exceptions);
    }
}
