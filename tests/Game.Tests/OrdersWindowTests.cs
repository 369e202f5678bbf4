/*
 * Builds an orders board on the map and drives its orders window. It covers listing and sending an
 * order, deleting one, and a tutorial stage that brings the board's car. ShowBoard creates the
 * board entity and its view and waits for it to settle on the map. Each test starts past the
 * tutorial, taps the board or selects an order, and reads back window and order state.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>The orders window of the board: its list, an order's details, delivery and rejection.</summary>
public class OrdersWindowTests : EngineTest {
    /// <summary>
    /// Entity 6 is created as an EntityBoard. The half-second wait lets its view come up before it
    /// is tapped.
    /// </summary>
    static EntityBoard ShowBoard(GameHost _host) {
        var board = (EntityBoard)EntityBase.Create(EntityDatabase.instance[6], new Vector3(4, 0, 4));
        board.ViewObjectCreate();
        _host.Execute("wait 0.5");
        return board;
    }

    [Fact]
    public void ATapOnTheBoardListsItsOrdersAndSendDeliversTheSelectedOne() {
        var host = StartPastTutorial();
        var board = ShowBoard(host);
        TapOnMap(host, "board");
        host.Execute("wait 1");
        var window = GUIManager.Instance.GetWindow<UIOrdersInterface>();
        Assert.True(window.IsOpened);
        // The list shows one row per order on the board.
        Assert.Equal(board.Tasks.Length, window.GetComponentInChildren<GUIList>().count);
        var order = board.Tasks[0];
        foreach (var task in order.tasks)
            Player.Current.Items.AddItem(task.itemID, task.itemCount, null, Mimenia.SDK.Plugins.StatisticTag.NONE, Mimenia.SDK.Items.ProcessMethod.DirectCount);
        window.SelectOrder(order);

        host.Execute("tap UI/UIOrdersInterface/Detail/Send");
        Assert.Equal(Mimenia.SDK.Quests.QuestState.Complete, order.state);
        host.Execute("wait 1");
        Assert.False(window.IsOpened);
        // After sending, the window closes and the board reports not available while its order is
        // out.
        Assert.False(board.IsAvailable);
        // The levels that its experience may raise, closed while the car is away.
        for (int i = 0; i < 2; i++) {
            host.Execute("tap UI/UILevelUpInterface/Close");
            host.Execute("wait 0.5");
        }
        TapOnMap(host, "board");
        host.Execute("wait 1");
        Assert.True(window.IsOpened);
        // Reopened while the board is unavailable, the window hides its send button.
        Assert.False(window.detailPanel.sendButton.gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnOrderDeletedInTheWindowShowsItsWaitWithItsGemPrice() {
        var host = StartPastTutorial();
        var board = ShowBoard(host);
        TapOnMap(host, "board");
        host.Execute("wait 1");
        var order = board.Tasks[0];
        GUIManager.Instance.GetWindow<UIOrdersInterface>().SelectOrder(order);
        host.Execute("tap UI/UIOrdersInterface/Detail/Delete");
        host.Execute("wait 1");
        Assert.True(order.time > 0);
        Assert.True(GameObject.Find("UI/UIOrdersInterface/Timer").activeSelf);
        // The timer's price is the speed-up price for a 60 s wait on a Bundle quest.
        Assert.Equal(GamePricing.SpeedUpPrice(60, Mimenia.SDK.Quests.QuestType.Bundle).ToString(), GameObject.Find("UI/UIOrdersInterface/Timer/SpeedUp/Price").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ATutorialBringsTheBoardsCarWithAGiftAndPointsAtTheSendButton() {
        var host = StartPastTutorial();
        var board = ShowBoard(host);
        var tutorial = new GameObject("OrdersTutorial");
        // The tutorial is built inactive so all its stage parts are set before it starts.
        tutorial.SetActive(false);
        tutorial.AddComponent<Mimenia.SDK.Tutorial.Tutorial>().SavegameKey = "tut_orders";
        var stage = new GameObject("Orders");
        stage.transform.SetParent(tutorial.transform);
        stage.AddComponent<Mimenia.SDK.Tutorial.TutorialStage>();
        var start = stage.AddComponent<TutorialActionStartShip>();
        start.DeskType = TutorialActionStartShip.Kind.Board;
        start.Rewards = new[] { new Mimenia.SDK.Items.Item(1, 20) };
        stage.AddComponent<TutorialActionTargetUIOrders>().SendButton = true;
        stage.AddComponent<TutorialActionWait>().Seconds = 60;
        tutorial.SetActive(true);
        // Saving and loading again is what starts the new tutorial under its key.
        Player.Current.Save(true);
        Player.Current.Load();
        host.Execute("wait 1");

        board = Player.Current.Entities.GetEntity<EntityBoard>();
        Assert.True(board.GotRewards);
        // While the stage points at the send button, CheckUINoChild returns false for the button
        // and true for the HUD.
        Assert.False(GameCamera.CheckUINoChild(GUIManager.Instance.GetWindow<UIOrdersInterface>().detailPanel.sendButton.gameObject));
        Assert.True(GameCamera.CheckUINoChild(GameObject.Find("HUD")));
        Assert.Empty(Engine.Exceptions);
    }
}
