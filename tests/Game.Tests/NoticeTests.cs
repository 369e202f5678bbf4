/*
 * Checks that a level notice stays through a tap on the HUD and fades after a raw mouse press and
 * release on the map.
 */
using UnityEngine.StandIn;
using Xunit;

public class NoticeTests : EngineTest {
    [Fact]
    public void ANoticeStartsFadingOnTheNextMapClickNotOnAUiTap() {
        var host = StartGame();
        host.Execute("wait 1");
        SoaringText.instance.Init(5, 0.5f);
        host.Execute("screen");
        Assert.Contains("SoaringText/Text \"Level 5 needed\"", Output.ToString());

        host.Execute("tap HUD/Coins");
        host.Execute("wait 0.7");
        Assert.True(SoaringText.instance.IsActive());

        // Pressing and releasing the mouse directly, with no UI element, counts as a map click.
        InputSimulator.PressMouse(0);
        InputSimulator.ReleaseMouse(0);
        host.Execute("wait 0.7");
        Assert.False(SoaringText.instance.IsActive());
        Assert.Empty(Engine.Exceptions);
    }
}
