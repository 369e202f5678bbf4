/*
 * Tests the map's vehicles: the order board (database entry 6) with its Car3D, and the delivery
 * station (entry 40) with its helicopter. An order is filled by adding to the player the items its
 * tasks ask for. The test then advances time with host "wait" commands and samples the vehicle's
 * position to check its route. Along the way it checks the available flag, ReturnTime, and the
 * reward and view state on its return. The last test saves the game and starts again to check that
 * the station's orders and the order under way persist.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>The vehicles: the board's delivery car, the delivery station's helicopter.</summary>
public class VehicleTests : EngineTest {
    /// <summary>The order board on the map with its car, for a player at the last level.</summary>
    static EntityBoard ShowBoard() {
        Player.Current.level = 5;
        // The board sits at (4,0,4). Creating its view is what places the car, which the tests
        // then find parked at (4,0,2).
        var board = (EntityBoard)EntityBase.Create(EntityDatabase.instance[6], new Vector3(4, 0, 4));
        board.ViewObjectCreate();
        return board;
    }

    /// <summary>
    /// Adds each task's item in exactly the requested count with DirectCount, so TryCompleteQuest
    /// finds the order in the slot filled.
    /// </summary>
    static void Deliver(EntityBoard _board, int _slot) {
        foreach (var task in _board.Tasks[_slot].tasks)
            Player.Current.Items.AddItem(task.itemID, task.itemCount, null, Mimenia.SDK.Plugins.StatisticTag.NONE, Mimenia.SDK.Items.ProcessMethod.DirectCount);
        _board.TryCompleteQuest(_board.Tasks[_slot]);
    }

    [Fact]
    public void AnOrderDeliveredSendsTheBoardsCarAlongItsRouteAndBack() {
        var host = StartPastTutorial();
        var board = ShowBoard();
        var car = (Car3D)board.Vehicle;
        Assert.NotNull(car);
        Assert.True(board.IsAvailable);
        var parking = car.transform.position;
        Assert.Equal(new Vector3(4, 0, 2), parking);

        bool back = false;
        board.OnAvailable += () => back = true;
        Deliver(board, 0);
        Assert.False(board.IsAvailable);
        // Samples the car's smallest x over 20 steps of 0.1 s. The farthest point of its route
        // must be x = -4, to one decimal place.
        float farthest = parking.x;
        for (int i = 0; i < 20; i++) {
            host.Execute("wait 0.1");
            farthest = Mathf.Min(farthest, car.transform.position.x);
        }
        Assert.Equal(-4f, farthest, 1);
        Assert.False(board.IsAvailable);
        // Two seconds later the car is back at exactly its parking spot, OnAvailable has fired and
        // the board accepts orders again.
        Assert.Contains("box", AudioController.Played);
        host.Execute("wait 2");
        Assert.True(back);
        Assert.True(board.IsAvailable);
        Assert.Equal(parking, car.transform.position);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ACarSentToADeliveryTargetDrivesThereOnTheRoadsAndComesBack() {
        var host = StartPastTutorial();
        var board = ShowBoard();
        var car = (Car3D)board.Vehicle;
        // The board's data names one target, the farm, which takes one of its orders.
        int slot = System.Array.FindIndex(board.Tasks, q => q.questGiver == 0);
        Assert.Single(board.Tasks, q => q.questGiver == 0);

        Deliver(board, slot);
        float nearest = float.MaxValue;
        // Steps of 0.2 s for up to 20 s, stopping once the board is available again, while
        // tracking how close the car gets to the farm at (-8,0,-8). It must pass within 0.5 of the
        // farm and end within 0.5 of its parking spot.
        for (int i = 0; i < 100 && !board.IsAvailable; i++) {
            host.Execute("wait 0.2");
            nearest = Mathf.Min(nearest, Vector3.Distance(car.transform.position, new Vector3(-8, 0, -8)));
        }
        Assert.True(nearest < 0.5f);
        Assert.True(board.IsAvailable);
        Assert.True(Vector3.Distance(new Vector3(4, 0, 2), car.transform.position) < 0.5f);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ABusyCarCannotBeSentAgainUntilItIsBack() {
        var host = StartPastTutorial();
        var board = ShowBoard();
        var car = board.Vehicle;
        // A second Send while the car is out leaves ReturnTime unchanged. Five seconds later the
        // car is available and ReturnTime reads -1.
        car.Send();
        Assert.False(car.available);
        long due = car.ReturnTime;
        car.Send();
        Assert.Equal(due, car.ReturnTime);
        host.Execute("wait 5");
        Assert.True(car.available);
        Assert.Equal(-1, car.ReturnTime);
    }

    [Fact]
    public void TheDeliveryHelicopterArrivesFliesAnOrderOutAndBackAndItsRewardIsCollectedWithATap() {
        var host = StartPastTutorial();
        Player.Current.level = 5;
        // The station sits at (-6,0,-6), and its helicopter waits on the pad at (-6,0,-8). After 2
        // seconds the station offers three orders.
        var station = (EntityDelivery)EntityBase.Create(EntityDatabase.instance[40], new Vector3(-6, 0, -6));
        station.ViewObjectCreate();
        var heli = station.Vehicle;
        var pad = new Vector3(-6, 0, -8);
        host.Execute("wait 2");
        Assert.True(heli.available);
        Assert.Equal(pad, heli.transform.position);
        Assert.Equal(3, station.CarQuests.Count);
        // The 10 wheat a new player holds bring a special order of its data.
        Assert.Contains(station.CarQuests, q => q.IsSpecialQuest && q.tasks[0].Item.id == 10);

        var order = station.CarQuests.Find(q => !q.IsSpecialQuest);
        // NoCheck adds the requested items directly, and CloseLevelUps clears any level-up windows
        // before the readiness checks.
        foreach (var task in order.tasks)
            Player.Current.Items.AddItem(task.Item.id, task.Item.Count, null, Mimenia.SDK.Plugins.StatisticTag.NONE, Mimenia.SDK.Items.ProcessMethod.NoCheck);
        CloseLevelUps(host);
        Assert.True(order.IsReady());
        // The station's TextMesh shows how many of its orders are ready, here counted with the
        // same IsReady test.
        Assert.Equal(station.CarQuests.FindAll(q => q.IsReady()).Count.ToString(), station.ViewObject.GetComponentInChildren<TextMesh>().text);

        station.ActiveCarQuest = order;
        // Ten seconds after the start the helicopter is away, west of x = -20. By 60 seconds it is
        // back with a reward waiting, shown by the Present child.
        station.StartQuest();
        Assert.True(station.NextArriveTime > 0);
        host.Execute("wait 10");
        Assert.False(heli.available);
        Assert.True(heli.transform.position.x < -20);
        host.Execute("wait 50");
        Assert.True(heli.available);
        Assert.True(station.CanTakeReward);
        Assert.True(station.ViewObject.transform.Find("Present").gameObject.activeSelf);

        int coins = Player.Current.Items.ItemCount(1);
        TapOnMap(host, "delivery");
        host.Execute("wait 3");
        // Its coins, and a level's when its experience raises one.
        Assert.Contains(Player.Current.Items.ItemCount(1) - coins, new[] { order.GetCoinReward(), order.GetCoinReward() + 250 });
        // Collecting the reward completes the order's quest and hides Present again.
        Assert.Equal(Mimenia.SDK.Quests.QuestState.Complete, order.quest.state);
        Assert.False(station.CanTakeReward);
        Assert.False(station.ViewObject.transform.Find("Present").gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheDeliveryOrdersAndTheOneUnderWaySurviveASave() {
        var host = StartPastTutorial();
        var station = (EntityDelivery)EntityBase.Create(EntityDatabase.instance[40], new Vector3(-6, 0, -6));
        station.ViewObjectCreate();
        host.Execute("wait 2");
        var order = station.CarQuests[1];
        station.ActiveCarQuest = station.CarQuests[0];
        station.StartQuest();
        long due = station.NextArriveTime;
        // Saves with one order started and NextArriveTime recorded, then StartGame loads that
        // save. The station is found again by its type.
        Player.Current.Save(true);

        host = StartGame();
        station = Player.Current.Entities.GetEntity<EntityDelivery>();
        Assert.Equal(due, station.NextArriveTime);
        Assert.NotNull(station.ActiveCarQuest);
        // The order is matched by Number, not by position, and must keep its name, coin reward,
        // first item and active quest.
        var loaded = station.CarQuests.Find(q => q.Number == order.Number);
        Assert.Equal(order.Name, loaded.Name);
        Assert.Equal(order.GetCoinReward(), loaded.GetCoinReward());
        Assert.Equal(order.tasks[0].Item.id, loaded.tasks[0].Item.id);
        Assert.Contains(loaded.quest, Player.Current.Tasks.ActiveQuests);
        Assert.Empty(Engine.Exceptions);
    }
}
