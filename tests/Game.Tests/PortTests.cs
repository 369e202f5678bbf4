/*
 * Tests the port and the wharf, entities made from entries 41 and 42 of the entity database,
 * placed on the map and driven by taps and "wait" steps. RepairedPort makes a port, shows it, and
 * accepts its repair dialog, after which its first ship is already out. A port's cycle runs: the
 * ship docks, a tap collects its cargo, three single-task requests appear three seconds later,
 * filled boxes send the ship off for 60 seconds, and each box left empty adds 300 seconds that
 * gems from the speed-up window can cut. A wharf's ship docks for about 60 seconds, is away about
 * 120, can be boosted back, and its return time becomes a notification on quit.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>The port: its ship, the requests in its boxes and the cargo collected.</summary>
public class PortTests : EngineTest {
    /// <summary>A port on the map, repaired through its dialog; its first ship is on its way.</summary>
    static EntityPort RepairedPort(GameHost _host) {
        // Entry 41 is a port; the cast fails on anything else.
        var port = (EntityPort)EntityBase.Create(EntityDatabase.instance[41], new Vector3(-6, 0, 6));
        port.ViewObjectCreate();
        // Lets a second of game time pass before the tap reaches the port.
        _host.Execute("wait 1");
        TapOnMap(_host, "port");
        // The dialog's first button repairs the port.
        _host.Execute("tap UI/UIDialog/Buttons/Button0");
        return port;
    }

    [Fact]
    public void ARepairedPortsShipArrivesWithItsCargoWhichATapCollects() {
        var host = StartPastTutorial();
        var port = RepairedPort(host);
        Assert.True(port.IsRepaired);
        Assert.True(port.IsSent);
        // The first trip counts all three requests as done.
        Assert.Equal(3, port.CompleteRequests);
        Assert.False(port.Ship.available);
        host.Execute("wait 6");
        Assert.True(port.Ship.available);
        // The ship docks at (-6, 0, 3), three units from the port at z 6.
        Assert.Equal(new Vector3(-6, 0, 3), port.Ship.transform.position);
        CloseLevelUps(host);

        int coins = Player.Current.Items.ItemCount(1);
        TapOnMap(host, "port");
        Assert.True(port.IsCollected);
        Assert.False(port.IsSent);
        // Collecting the cargo pays coins.
        Assert.True(Player.Current.Items.ItemCount(1) > coins);
        host.Execute("wait 3");
        Assert.Equal(3, port.Requests.Length);
        // Three new requests come, each with one task.
        Assert.All(port.Requests, r => Assert.Single(r.BaseQuest.tasks));
        Assert.Equal(0, port.CompleteRequests);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheBoxesFilledSendTheShipWhichComesBackAfterItsCooldownWithTheRewards() {
        var host = StartPastTutorial();
        var port = RepairedPort(host);
        host.Execute("wait 6");
        CloseLevelUps(host);
        TapOnMap(host, "port");
        host.Execute("wait 3");
        CloseLevelUps(host);

        foreach (var request in port.Requests)
            Player.Current.Items.AddItem(request.Item.id, request.Item.Count, null, Mimenia.SDK.Plugins.StatisticTag.NONE, Mimenia.SDK.Items.ProcessMethod.NoCheck);
        var need = port.Requests[0].Item;
        int held = Player.Current.Items.ItemCount(need.id);
        TapOnMap(host, "port/Boxes/Box0");
        Assert.True(port.Requests[0].IsComplete);
        // Filling a box takes exactly the count it asks for.
        Assert.Equal(held - need.Count, Player.Current.Items.ItemCount(need.id));
        // The ship leaves only when all three boxes are filled.
        Assert.False(port.IsSent);
        TapOnMap(host, "port/Boxes/Box1");
        TapOnMap(host, "port/Boxes/Box2");
        Assert.True(port.IsSent);
        Assert.Equal(1, port.SendCount);
        // A full load is away 60 seconds.
        Assert.Equal(60, port.SecondsTillArrival);
        host.Execute("wait 10");
        Assert.False(port.Ship.available);
        // Ten seconds out, the ship has sailed off past x -20.
        Assert.True(port.Ship.transform.position.x < -20);

        host.Execute("wait 60");
        Assert.True(port.Ship.available);
        // Back home, its cargo waits for a tap.
        Assert.False(port.IsCollected);
        CloseLevelUps(host);
        TapOnMap(host, "port");
        Assert.True(port.IsCollected);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AShipSentWithABoxLeftEmptyIsBroughtBackEarlyWithGemsFromTheSpeedUpWindow() {
        var host = StartPastTutorial();
        var port = RepairedPort(host);
        host.Execute("wait 6");
        CloseLevelUps(host);
        TapOnMap(host, "port");
        host.Execute("wait 3");
        CloseLevelUps(host);

        var need = port.Requests[0].Item;
        Player.Current.Items.AddItem(need.id, need.Count, null, Mimenia.SDK.Plugins.StatisticTag.NONE, Mimenia.SDK.Items.ProcessMethod.NoCheck);
        TapOnMap(host, "port/Boxes/Box0");
        Assert.False(port.IsSent);
        // A second tap on the filled box brings a dialog whose first button sends the ship with
        // two boxes empty.
        TapOnMap(host, "port/Boxes/Box0");
        host.Execute("tap UI/UIDialog/Buttons/Button0");
        Assert.True(port.IsSent);
        // Each empty box adds 300 seconds: 60 + 2 * 300 = 660.
        Assert.Equal(60 + 2 * 300, port.SecondsTillArrival);
        host.Execute("wait 10");
        TapOnMap(host, "port");
        var window = GUIManager.Instance.GetWindow<UISpeedUpShip>();
        Assert.True(window.IsOpened);
        // Closed, it opens again on the next tap.
        host.Execute("tap UI/UISpeedUpShip/Close");
        // Closed, the window opens again on the next tap.
        TapOnMap(host, "port");
        Assert.True(window.IsOpened);

        int price = GamePricing.SpeedUpPrice(port.SecondsTillArrival);
        // DirectCount adds exactly the price, so the gems before the tap cover it.
        Player.Current.Items.AddItem(2, price, null, Mimenia.SDK.Plugins.StatisticTag.NONE, Mimenia.SDK.Items.ProcessMethod.DirectCount);
        int gems = Player.Current.Items.ItemCount(2);
        host.Execute("tap UI/UISpeedUpShip/Now");
        Assert.Equal(gems - price, Player.Current.Items.ItemCount(2));
        // Paying brings the arrival to zero.
        Assert.Equal(0, port.SecondsTillArrival);
        host.Execute("wait 6");
        // The window closes once the ship is back.
        Assert.False(window.IsOpened);
        Assert.True(port.Ship.available);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void APortsRequestsAndItsShipsTripSurviveASave() {
        var host = StartPastTutorial();
        var port = RepairedPort(host);
        host.Execute("wait 6");
        CloseLevelUps(host);
        TapOnMap(host, "port");
        host.Execute("wait 3");
        var item = port.Requests[1].Item;
        // Saves at once, so the next start reads this state.
        Player.Current.Save(true);

        host = StartGame();
        port = Player.Current.Entities.GetEntity<EntityPort>();
        Assert.True(port.IsRepaired);
        Assert.Equal(3, port.Requests.Length);
        Assert.Equal(item.id, port.Requests[1].Item.id);
        Assert.Equal((int)item.Count, (int)port.Requests[1].Item.Count);
        // The request's quest is active again after loading.
        Assert.Contains(port.Requests[1].BaseQuest, Player.Current.Tasks.ActiveQuests);
        Assert.False(port.IsSent);
        host.Execute("wait 6");
        // The ship still comes back after loading.
        Assert.True(port.Ship.available);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void APortWhoseViewGoesRightAfterItsCargoIsCollectedStillGetsNewRequests() {
        var host = StartPastTutorial();
        var port = RepairedPort(host);
        host.Execute("wait 6");
        CloseLevelUps(host);
        TapOnMap(host, "port");
        // The town hidden (a visit) before the next requests come, 2 seconds after the cargo.
        port.ViewObjectDestroy();
        host.Execute("wait 3");
        port.ViewObjectCreate();
        host.Execute("wait 3");
        // The requests are still reset, so the port is ready again.
        Assert.Equal(0, port.CompleteRequests);
        Assert.True(port.IsCollected);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ATutorialStartsThePortsShipAndWaitsUntilItsCargoIsCollected() {
        var host = StartPastTutorial();
        var tutorial = new GameObject("PortTutorial");
        // Kept inactive so every stage and action is in place before the tutorial starts.
        tutorial.SetActive(false);
        tutorial.AddComponent<Mimenia.SDK.Tutorial.Tutorial>().SavegameKey = "tut_port";
        var wait = new GameObject("Wait");
        wait.transform.SetParent(tutorial.transform);
        wait.AddComponent<Mimenia.SDK.Tutorial.TutorialStage>();
        // The first stage waits three seconds.
        wait.AddComponent<TutorialActionWait>().Seconds = 3;
        var ship = new GameObject("Ship");
        ship.transform.SetParent(tutorial.transform);
        var stage = ship.AddComponent<Mimenia.SDK.Tutorial.TutorialStage>();
        // The second stage starts the port's ship and waits until its cargo is collected.
        ship.AddComponent<TutorialActionStartShip>().DeskType = TutorialActionStartShip.Kind.Port;
        ship.AddComponent<TutorialActionPortCollect>();
        tutorial.SetActive(true);
        string ended = null;
        Mimenia.SDK.Tutorial.Tutorial.OnGlobalTutorialEnd += _key => ended = _key;
        Player.Current.Load();

        var port = RepairedPort(host);
        // The ship stage acts on this port.
        stage.Targets.Add(port);
        host.Execute("wait 6");
        Assert.True(port.Ship.available);
        // The ship has docked but the tutorial ends only at the collecting tap.
        Assert.Null(ended);
        CloseLevelUps(host);
        TapOnMap(host, "port");
        Assert.Equal("tut_port", ended);
        Assert.Empty(Engine.Exceptions);
    }
}

/// <summary>The wharf: its flying ship calls, waits, leaves and comes back on its times.</summary>
public class WharfTests : EngineTest {
    [Fact]
    public void TheWharfsWindowBarShowsTheShareOfTheWaitPassed() {
        var host = StartPastTutorial();
        // Entry 42 is a wharf; the cast fails on anything else.
        var wharf = (EntityWharf)EntityBase.Create(EntityDatabase.instance[42], new Vector3(-6, 0, -4));
        wharf.ViewObjectCreate();
        host.Execute("wait 30");
        TapOnMap(host, "wharf");
        // Thirty of the ship's roughly 60 seconds at the wharf put the bar at about half.
        Assert.InRange(GameObject.Find("UI/UIWharf/Bar").GetComponent<ExpSlider>().value, 0.4f, 0.6f);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheWharfsShipCallsLeavesAfterItsWaitAndTheWindowBringsItBackEarly() {
        var host = StartPastTutorial();
        var wharf = (EntityWharf)EntityBase.Create(EntityDatabase.instance[42], new Vector3(-6, 0, -4));
        wharf.ViewObjectCreate();
        host.Execute("wait 3");
        Assert.True(wharf.Ship.available);
        Assert.True(wharf.IsTask);
        // Three seconds in, the ship is docked with 55 to 60 seconds of its wait left.
        Assert.InRange(wharf.SecondsTillArrival, 55, 60);
        // Its ship asks its data's three requests, one good each, of the ships' generator.
        Assert.Equal(3, wharf.Requests.Length);
        Assert.All(wharf.Requests, r => Assert.Equal(41, r.BaseQuest.OwnerID));
        TapOnMap(host, "wharf");
        var window = GUIManager.Instance.GetWindow<UIWharf>();
        Assert.True(window.IsOpened);
        // No Boost button is shown while the ship is docked.
        Assert.Null(GameObject.Find("UI/UIWharf/Boost"));
        host.Execute("tap UI/UIWharf/Close");
        // Docked in the save, it still leaves after its wait.
        Player.Current.Save(true);
        host = StartGame();
        wharf = Player.Current.Entities.GetEntity<EntityWharf>();
        window = GUIManager.Instance.GetWindow<UIWharf>();
        Assert.True(wharf.IsTask);

        // After the restart, the ship leaves at the end of its wait and is away 115 to 120
        // seconds.
        host.Execute("wait 62");
        Assert.False(wharf.Ship.available);
        Assert.False(wharf.IsTask);
        Assert.Equal(1, wharf.SendCount);
        Assert.InRange(wharf.SecondsTillArrival, 115, 120);
        host.Execute("wait 1");
        TapOnMap(host, "wharf");
        Assert.True(window.IsOpened);
        host.Execute("tap UI/UIWharf/Boost");
        // Boost closes the window, and the ship is back within three seconds.
        Assert.False(window.IsOpened);
        host.Execute("wait 3");
        Assert.True(wharf.Ship.available);
        Assert.True(wharf.IsTask);
        // Its time is a reminder when the game quits.
        int left = wharf.SecondsTillArrival;
        host.Execute("quit");
        var reminder = Assert.Single(Mimenia.Native.LocalNotifications.Scheduled);
        Assert.Equal("The ship is back in port with its cargo.", reminder.Text);
        // The reminder fires at about now plus the seconds left, within -2 to +1 seconds.
        Assert.InRange((reminder.FireTime - System.DateTime.Now).TotalSeconds, left - 2, left + 1);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AWharfShownAgainGivesItsShipOneBatchOfRequests() {
        var host = StartPastTutorial();
        var wharf = (EntityWharf)EntityBase.Create(EntityDatabase.instance[42], new Vector3(-6, 0, -4));
        wharf.ViewObjectCreate();
        // A second show of the wharf does not add a second batch: only three quests owned by 41
        // are active.
        wharf.ViewObjectCreate();
        host.Execute("wait 3");
        Assert.Equal(3, Player.Current.Tasks.ActiveQuests.FindAll(q => q.OwnerID == 41).Count);
        Assert.Empty(Engine.Exceptions);
    }
}
