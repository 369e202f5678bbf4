using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using UnityEngine;
using Xunit;

/// <summary>The town's people: customers that take orders, tourists and their trade zones.</summary>
public class CitizenTests : EngineTest {
    static void Give(QuestInfo _order) {
        foreach (var task in _order.tasks)
            Player.Current.Items.AddItem(task.itemID, task.itemCount, null, Mimenia.SDK.Plugins.StatisticTag.NONE, Mimenia.SDK.Items.ProcessMethod.DirectCount);
    }

    string Screen(GameHost host) {
        Output.GetStringBuilder().Clear();
        host.Execute("screen");
        return Output.ToString();
    }

    [Fact]
    public void ACustomerTakesAnOrderAndATapThenADragOfItsGoodsDeliversIt() {
        var host = StartPastTutorial();
        host.Execute("wait 5");
        var customer = Player.Current.Entities.GetEntity<EntityCustomer>();
        var order = customer.Quest;
        Assert.NotNull(order);
        Assert.Contains(order, Player.Current.Tasks.ActiveQuests);
        Assert.True(customer.IsWaitingForQuest);

        TapOnMap(host, "customer");
        host.Execute("screen");
        Assert.Contains("UI/UIMobsInterface/Name \"customer\"", Output.ToString());
        var held = order.tasks.ConvertAll(t => Player.Current.Items.ItemCount(t.itemID));
        Give(order);
        int coins = Player.Current.Items.ItemCount(1);
        host.Execute("drag UI/UIMobsInterface/Needs/Items/Item0/Icon UI/UIMobsInterface/Mob");
        // (The order's experience may raise a level, whose reward pays coins too.)
        Assert.True(Player.Current.Items.ItemCount(1) >= coins + order.rewards.Find(r => r.itemID == 1).itemCount);
        Assert.Equal(QuestState.Complete, order.state);
        Assert.Null(customer.Quest);
        Assert.Equal(held, order.tasks.ConvertAll(t => Player.Current.Items.ItemCount(t.itemID)));
        Assert.Empty(UnityEngine.StandIn.Engine.Exceptions);
    }

    [Fact]
    public void ATouristWalksToATradeZoneAndItsOrderIsDeliveredThroughTheCitizensWindow() {
        var host = StartPastTutorial();
        var zone = EntityBase.Create(EntityDatabase.instance[63], new Vector3(-6, 0, -6));
        zone.ViewObjectCreate();
        host.Execute("wait 10");
        var tourist = Player.Current.Entities.GetEntity<EntityTourist>();
        var order = tourist.Quest;
        Assert.NotNull(order);
        Assert.Equal(61, order.OwnerID);
        Assert.False(Player.Current.Entities.GetEntity<EntityTradeZone>().CanGetTask());
        Assert.True((tourist.ViewObjectWorldPosition - new Vector3(-6, 0, -6)).magnitude < 2);

        // Later leaves it its order and its zone, which its delivery then frees.
        TapOnMap(host, "tourist");
        host.Execute("tap UI/UIMobsInterface/Wait");
        host.Execute("wait 10");
        Assert.Same(order, tourist.Quest);
        TapOnMap(host, "tourist");
        Give(order);
        host.Execute("drag UI/UIMobsInterface/Needs/Items/Item0/Icon UI/UIMobsInterface/Mob");
        Assert.Equal(QuestState.Complete, order.state);
        Assert.Equal(1, tourist.QuestsComplete);
        Assert.True(Player.Current.Entities.GetEntity<EntityTradeZone>().CanGetTask());

        // It takes the zone's next order, and after the last (MaxTaskAsked, 2) goes home.
        host.Execute("wait 10");
        Assert.NotNull(tourist.Quest);
        TapOnMap(host, "tourist");
        Give(tourist.Quest);
        host.Execute("drag UI/UIMobsInterface/Needs/Items/Item0/Icon UI/UIMobsInterface/Mob");
        host.Execute("wait 5");
        Assert.Equal(EntityState.MOVE, tourist.CurrentEntityState);
        // A customer's order rejected on its way does not turn it back.
        Player.Current.Entities.GetEntity<EntityCustomer>().TryRejectQuest();
        host.Execute("wait 1");
        Assert.Equal(EntityState.MOVE, tourist.CurrentEntityState);
        Assert.Empty(UnityEngine.StandIn.Engine.Exceptions);
    }

    [Fact]
    public void ATouristSentHomeWithAnOrderWalksHome() {
        var host = StartPastTutorial();
        EntityBase.Create(EntityDatabase.instance[63], new Vector3(-6, 0, -6)).ViewObjectCreate();
        host.Execute("wait 10");
        var tourist = Player.Current.Entities.GetEntity<EntityTourist>();
        Assert.NotNull(tourist.Quest);
        tourist.Leave();
        host.Execute("wait 20");
        Assert.Null(tourist.Quest);
        Assert.True((tourist.ViewObjectWorldPosition - CitizenSpawner.Instance.mobs[0].HomePoint).magnitude < 2);
        Assert.Empty(UnityEngine.StandIn.Engine.Exceptions);
    }

    [Fact]
    public void ATouristWhoseZoneIsRemovedTakesNoMoreOrdersFromIt() {
        var host = StartPastTutorial();
        var zone = EntityBase.Create(EntityDatabase.instance[63], new Vector3(-6, 0, -6));
        zone.ViewObjectCreate();
        host.Execute("wait 10");
        var tourist = Player.Current.Entities.GetEntity<EntityTourist>();
        Assert.NotNull(tourist.Quest);
        zone.Destroy();
        TapOnMap(host, "tourist");
        host.Execute("tap UI/UIMobsInterface/No");
        host.Execute("wait 20");
        Assert.Null(tourist.Quest);
        Assert.Empty(UnityEngine.StandIn.Engine.Exceptions);
    }

    [Fact]
    public void ARejectedOrderFreesTheCustomersPlaceAndItWaitsItsCooldownForTheNext() {
        var host = StartPastTutorial();
        // Its next order asks two goods, and the one after that one good again.
        var citizenOrders = TaskDatabase.instance.Settings.Find(c => c.Category == QuestType.Citizen);
        citizenOrders.TaskPositionsMax = new Expression("2");
        host.Execute("wait 5");
        var customer = Player.Current.Entities.GetEntity<EntityCustomer>();
        var order = customer.Quest;
        TapOnMap(host, "customer");
        host.Execute("tap UI/UIMobsInterface/No");
        Assert.Null(customer.Quest);
        Assert.DoesNotContain(order, Player.Current.Tasks.ActiveQuests);
        Assert.False(CustomerSpawner.IsActive(customer));
        host.Execute("wait 20");
        Assert.Null(customer.Quest);
        host.Execute("wait 10");
        Assert.NotNull(customer.Quest);
        Assert.NotSame(order, customer.Quest);
        TapOnMap(host, "customer");
        Assert.Contains("UIMobsInterface/Needs/Items/Item1/Count", Screen(host));
        citizenOrders.TaskPositionsMax = new Expression("1");
        host.Execute("tap UI/UIMobsInterface/No");
        host.Execute("wait 30");
        // Its window keeps no slot of the order before.
        TapOnMap(host, "customer");
        Assert.DoesNotContain("Needs/Items/Item1", Screen(host));
    }

    [Fact]
    public void ACustomersOrderSurvivesASaveAndNoMoreCustomersThanThePoolHoldsTakeOrders() {
        var host = StartPastTutorial();
        Player.Current.level = 2;
        host.Execute("wait 5");
        var customer = Player.Current.Entities.GetEntity<EntityCustomer>();
        var order = customer.Quest;
        Player.Current.Save(true);

        StartGame();
        customer = Player.Current.Entities.GetEntity<EntityCustomer>();
        Assert.Equal(order.Serialize().ToString(), customer.Quest.Serialize().ToString());
        Assert.Contains(customer.Quest, Player.Current.Tasks.ActiveQuests);
        Assert.True(CustomerSpawner.IsActive(customer));

        // The fisherman (from level 2) takes the pool's second place; a third customer waits.
        var third = (EntityCustomer)EntityBase.Create(EntityDatabase.instance[60], new Vector3(-8, 0, 0));
        third.ViewObjectCreate();
        Assert.NotNull(Player.Current.Entities.GetEntity<EntityFisherman>().Quest);
        Assert.Null(third.Quest);
        Assert.False(CustomerSpawner.CanTakePosition(third));
    }

    [Fact]
    public void ATutorialStepPointsAtTheCitizensWindowsGoodsAndModel() {
        var host = StartPastTutorial();
        var root = new GameObject("MobTutorial");
        root.SetActive(false);
        root.AddComponent<Mimenia.SDK.Tutorial.Tutorial>().SavegameKey = "tut_mobs";
        var stageObject = new GameObject("Stage");
        stageObject.transform.SetParent(root.transform);
        var stage = stageObject.AddComponent<Mimenia.SDK.Tutorial.TutorialStage>();
        stageObject.AddComponent<TutorialActionTargetMobUI>();
        stageObject.AddComponent<TutorialActionWait>().Seconds = 60;
        root.SetActive(true);
        Player.Current.Load();
        host.Execute("wait 1");

        var window = Mimenia.SDK.GUI.GUIManager.Instance.GetWindow<UIMobsInterface>();
        Assert.Equal(new[] { window.needs, window.mobParent }, stage.UITargets);
        Assert.True(GameCamera.CheckUINoChild(GameObject.Find("UIMainInterface/Shop")));
        Assert.False(GameCamera.CheckUINoChild(window.needs));
    }

    [Fact]
    public void AClickerAppearsOnAnOpenAreaGivesItsGoodsToATapAndComesBackAfterItsPeriod() {
        var host = StartPastTutorial();
        // The map's template: two fish every minute.
        var template = ClickerManager.Instance.temps[0];
        Assert.Equal(new[] { 0 }, ClickerManager.Instance.GetProducer(11));
        Assert.Empty(ClickerManager.Instance.GetProducer(10));
        // None in the frame of the load: the town's buildings take their cells on the map as they start, the frame after.
        Assert.Null(template.Shown);

        host.Execute("wait 1");
        Assert.Single(new Item(11, 1).GetProducers(Extensions.ProducerType.Clicker));
        // On a free cell of the open area that the camera sees: none on, behind or under a building, or past the town's edge.
        // The town's people stand anywhere, before it or not: their colliders are off for the tap, the buildings' stay on.
        void Collect() {
            var position = template.Shown.transform.position;
            Assert.True(position.IsInside(AreaManager.instance[0].ZoneBorder) && MapSimple.Instance.GetObject(position) == null);
            var shown = template.Shown;
            var people = System.Array.ConvertAll(Object.FindObjectsOfType<Unit>(), _unit => _unit.GetComponent<Collider>());
            System.Array.ForEach(people, _collider => _collider.enabled = false);
            host.Execute("tap Clicker(Clone)");
            System.Array.ForEach(people, _collider => _collider.enabled = true);
            Assert.False(ReferenceEquals(template.Shown, shown));
        }
        int fish = Items.ItemCount(11);
        Collect();
        Assert.Equal(fish + 2, Items.ItemCount(11));
        Assert.Null(template.Shown);
        host.Execute("wait 50");
        Assert.Null(template.Shown);
        host.Execute("wait 11");
        Assert.NotNull(template.Shown);
        // Many more, each at once after the last is collected.
        template.Period = 0;
        for (int i = 0; i < 100; i++) {
            Collect();
            host.Execute("wait 0.1");
        }
        // The map's cells are the town's: its east column is on the map, and area 2's edge does not take area 1's first row.
        Assert.Equal(1, AreaManager.FindArea(new Vector3(11.5f, 0, 0.5f))?.Index);
    }
}
