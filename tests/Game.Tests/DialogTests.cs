/*
 * Checks that UIDialog runs the chosen button's callback and closes, that a queued dialog opens
 * only after the one before closes, and that closing without a choice runs just the button marked
 * to be called on close.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine.StandIn;
using Xunit;

public class DialogTests : EngineTest {
    [Fact]
    public void EachButtonRunsItsCallbackAndAQueuedDialogOpensWhenTheOneBeforeCloses() {
        var host = StartGame();
        var pressed = "";
        UIDialog.Show("Sell?", "Sell the wheat", new[] { new Item(10, 3) },
            new UIDialog.ButtonInfo("Yes", () => pressed += "yes", UIDialog.ButtonType.Blue),
            new UIDialog.ButtonInfo("No", () => pressed += "no", UIDialog.ButtonType.Red));
        UIDialog.ShowQueued("Next", "Second dialog", new UIDialog.ButtonInfo("Ok", () => pressed += "ok"));
        host.Execute("wait 1");
        host.Execute("screen");
        // Output is never cleared in this test, so the second dump is taken below as the text
        // after the first one's length.
        var first = Output.ToString();
        Assert.Contains("UI/UIDialog/Title \"Sell?\"", first);
        Assert.Contains("UI/UIDialog/Items/Item(Clone)/Count \"3\"", first);
        Assert.Contains("UI/UIDialog/Buttons/Button1/Text \"No\"", first);

        // Buttons are numbered from 0 in the order given, so Button1 is "No".
        host.Execute("tap UI/UIDialog/Buttons/Button1");
        Assert.Equal("no", pressed);
        host.Execute("wait 1");
        host.Execute("screen");
        var second = Output.ToString().Substring(first.Length);
        Assert.Contains("UI/UIDialog/Title \"Next\"", second);
        // The queued dialog has a single button, so no Button1 is left over from the first dialog.
        Assert.DoesNotContain("Button1", second);

        host.Execute("tap UI/UIDialog/Buttons/Button0");
        host.Execute("wait 1");
        // "no" from the first dialog, then "ok" from the queued one.
        Assert.Equal("nook", pressed);
        Assert.False(GUIManager.IsWindowOpened<UIDialog>());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ADialogClosedWithoutAChoiceRunsOnlyItsCallOnCloseButton() {
        var host = StartGame();
        var pressed = "";
        UIDialog.Show("Quit?", "", new UIDialog.ButtonInfo("Stay", () => pressed += "stay", _callOnClose: true),
            new UIDialog.ButtonInfo("Quit", () => pressed += "quit"));
        // A tap on the background closes the dialog and runs only the Stay callback, which is
        // marked to be called on close.
        host.Execute("tap UI/WindowBackground");
        host.Execute("wait 1");
        Assert.Equal("stay", pressed);
        Assert.False(GUIManager.IsWindowOpened<UIDialog>());

        UIDialog.Show("Quit?", "", new UIDialog.ButtonInfo("Stay", () => pressed += "stay", _callOnClose: true));
        host.Execute("tap UI/UIDialog/Buttons/Button0");
        host.Execute("tap UI/WindowBackground");
        // One "stay" comes from the dialog closed by the background and one from the button.
        // Closing by the button does not run the close callback again, and the later background
        // tap adds nothing.
        Assert.Equal("staystay", pressed);
    }
}
