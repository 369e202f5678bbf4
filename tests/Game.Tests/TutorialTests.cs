/*
 * Drives the game through the host's text commands ("wait" for seconds, "tap" on a UI path,
 * "screen" to dump the UI) and checks the start tutorial. Its stages run in a fixed order: a timed
 * wait with no window, a welcome dialog closed by its Next button, the bank window, the settings
 * window, and then nothing open. Restart starts a new game so that each check sees whether the
 * reached stage was kept. Other tests cover a reload in mid-stage, input limited to a stage's
 * targets, entity state events with a view veto, and dialogs chained through Next callbacks.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>The start tutorial (view Scenes/Tutorial): its stages one after another, saved with the player.</summary>
public class TutorialTests : EngineTest {
    /// <summary>
    /// Saves PlayerPrefs before StartGame, so the new game reads what the last run stored.
    /// </summary>
    GameHost Restart() {
        PlayerPrefs.Save();
        return StartGame();
    }

    [Fact]
    public void StagesRunOneAfterAnotherAndTheReachedStageSurvivesARestart() {
        var host = StartGame();
        // Two seconds in, the opening stage is still counting down and no window is open yet.
        host.Execute("wait 2");
        Assert.False(GUIManager.IsWindowOpened<UIBank>());
        host.Execute("wait 2");
        // The welcome dialog waits for its Next button.
        Assert.True(UITutorialInterface.IsOpen());
        host.Execute("screen");
        Assert.Contains("UI/UITutorialInterface/Panel/Bubble/Text \"Welcome to your port!", Output.ToString());
        Assert.False(GUIManager.IsWindowOpened<UIBank>());
        // Tapping Next ends the welcome step. A second later the dialog is gone, and the bank
        // window shows its close button, its title and at least one item's count.
        host.Execute("tap UI/UITutorialInterface/Panel/Bubble/Next");
        host.Execute("wait 1");
        Assert.False(UITutorialInterface.IsOpen());
        host.Execute("screen");
        Assert.Contains("UI/UIBank/Close [button]", Output.ToString());
        Assert.Contains("UI/UIBank/Title \"Buy ", Output.ToString());
        Assert.Contains("UI/UIBank/Items/Item(Clone)/Count", Output.ToString());

        // The bank is back within a second of the restart, so the tutorial resumed at the saved
        // stage instead of starting over. Ten more seconds reach the settings stage.
        host = Restart();
        host.Execute("wait 1");
        Assert.True(GUIManager.IsWindowOpened<UIBank>());
        host.Execute("wait 10");
        Assert.True(GUIManager.IsWindowOpened<UISettingsInterface>());

        // After a second restart and 15 seconds, no window is open, which marks the tutorial's
        // end, and no exception was logged during the run.
        host = Restart();
        host.Execute("wait 15");
        Assert.False(GUIManager.Instance.AnyWindowsOpened());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AReloadMidStageRestartsItsTimerInsteadOfSkippingAStage() {
        var host = StartGame();
        host.Execute("wait 2");
        // The player is reloaded 2 seconds in. Had the timer kept running, the dialog would be
        // open at 4 seconds, but it only opens by 6, so the reload restarted the stage's timer.
        Player.Current.Load();
        host.Execute("wait 2");
        Assert.False(UITutorialInterface.IsOpen());
        host.Execute("wait 2");
        Assert.True(UITutorialInterface.IsOpen());
        host.Execute("tap UI/UITutorialInterface/Panel/Bubble/Next");
        host.Execute("wait 1");
        Assert.True(GUIManager.IsWindowOpened<UIBank>());
        // Eight seconds into the bank stage the settings window is still closed, so the reload did
        // not skip a stage.
        host.Execute("wait 8");
        Assert.False(GUIManager.IsWindowOpened<UISettingsInterface>());
    }

    [Fact]
    public void AStagesTargetsRestrictInputOnlyUntilTheStageEnds() {
        var host = StartGame();
        // Adding HUD to the first stage's UITargets and recomputing the restrictions sets the
        // Clicks bit. CheckUINoChild then returns false for HUD/Coins, under HUD, and true for
        // SoaringText, outside it.
        var stage = GameObject.Find("Tutorial/Arrival").GetComponent<Mimenia.SDK.Tutorial.TutorialStage>();
        stage.UITargets.Add(GameObject.Find("HUD"));
        GameCamera.UpdateRestrictions();
        Assert.Equal(GameCamera.Restrictions.Clicks, GameCamera.GetRestrictions() & GameCamera.Restrictions.Clicks);
        Assert.False(GameCamera.CheckUINoChild(GameObject.Find("HUD/Coins")));
        Assert.True(GameCamera.CheckUINoChild(GameObject.Find("SoaringText")));
        host.Execute("wait 4");
        // The welcome dialog's step lets input go only to its Next button, until it is tapped.
        Assert.True(GameCamera.CheckUINoChild(GameObject.Find("HUD/Coins")));
        // A tap on the main screen is refused meanwhile, and the dialog still waits.
        host.Execute("tap UIMainInterface/Shop");
        Assert.Contains("can't tap UIMainInterface/Shop", Output.ToString());
        Assert.True(UITutorialInterface.IsOpen());
        host.Execute("tap UI/UITutorialInterface/Panel/Bubble/Next");
        host.Execute("wait 1");
        // Once Next is tapped and the stage ends, no restriction bit is left.
        Assert.Equal(GameCamera.Restrictions.None, GameCamera.GetRestrictions());
    }

    [Fact]
    public void AnEntitysStateChangeRaisesItsEventAndAVetoKeepsItsViewOff() {
        // StartPastTutorial keeps the tutorial's dialogs and restrictions out of the way of the
        // entity checks.
        StartPastTutorial();
        var house = Mimenia.SDK.Entities.EntityBase.Create(EntityDatabase.instance[1], Vector3.zero);
        Mimenia.SDK.Entities.EntityState raised = Mimenia.SDK.Entities.EntityState.NONE;
        // The handler records a state only when the event names this house, so events from other
        // entities leave raised unchanged.
        house.OnStateChangedEvent += (_entity, _state) => raised = _entity == house ? _state : raised;
        house.StateChange(Mimenia.SDK.Entities.EntityState.Working);
        Assert.Equal(Mimenia.SDK.Entities.EntityState.Working, raised);
        Assert.Equal(raised, house.CurrentEntityState);

        // The view is destroyed first so that ViewObjectCreate must build it again, and the
        // handler returning false vetoes that, giving null.
        house.ViewObjectDestroy();
        house.OnThisVisibilityConfirm += _entity => false;
        Assert.Null(house.ViewObjectCreate());
    }

    [Fact]
    public void ADialogsNextThatShowsTheNextDialogLeavesThatDialogsNextToAdvance() {
        var host = StartPastTutorial();
        bool first = false, second = false;
        // The first step's callback runs once, as a tutorial step completes once, and shows the next dialog.
        UITutorialInterface.Show("One", () => { if (!first) { first = true; UITutorialInterface.Show("Two", () => second = true); } });
        host.Execute("wait 1");
        host.Execute("tap UI/UITutorialInterface/Panel/Bubble/Next");
        host.Execute("wait 1");
        Assert.True(first);
        // The dialog is still open after the first Next because the callback showed "Two"; its own
        // Next then sets second.
        Assert.True(UITutorialInterface.IsOpen());
        host.Execute("tap UI/UITutorialInterface/Panel/Bubble/Next");
        Assert.True(second);
    }
}
