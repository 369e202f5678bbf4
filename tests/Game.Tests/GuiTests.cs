using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class GuiTests : EngineTest {
    [Fact]
    public void WindowOpensFromItsViewAndATapOnTheBackgroundClosesIt() {
        var host = StartGame();
        var calls = 0;
        var window = GUIManager.Instance.OpenWindow<SampleWindow>();
        GUIManager.Instance.CallInQueue(() => calls++);
        Assert.True(window.IsOpened);
        Assert.Equal(0, calls);
        host.Execute("wait 1");
        host.Execute("screen");
        Assert.Contains("UI/SampleWindow/Close [button]", Output.ToString());

        host.Execute("tap UI/WindowBackground");
        Assert.False(window.IsOpened);
        Assert.True(window.isClosing);
        host.Execute("wait 1");
        Assert.False(window.gameObject.activeSelf);
        Assert.Equal(1, calls);
        Assert.Empty(Engine.Exceptions);
    }
}
