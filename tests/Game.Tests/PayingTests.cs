using UnityEngine.StandIn;
using Xunit;

public class PayingTests : EngineTest {
    [Fact]
    public void ANoticeStartsFadingOnTheNextMapClickAndHidesBeforeItsDelayIsOver() {
        var host = StartGame();
        host.Execute("wait 1");
        SoaringText.instance.Init(5, 1f);
        host.Execute("screen");
        Assert.Contains("SoaringText/Text \"Level 5 needed\"", Output.ToString());

        InputSimulator.PressMouse(0);
        InputSimulator.ReleaseMouse(0);
        host.Execute("wait 1.2");
        Assert.False(SoaringText.instance.IsActive());
        Assert.Empty(Engine.Exceptions);
    }
}
