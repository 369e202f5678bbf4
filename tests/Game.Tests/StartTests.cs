/*
 * Tests a game start from the game loader: the scenes it loads, that a second loader loads none
 * again, and that the host's text commands print screens, advance game time and stop on quit.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

public class StartTests : EngineTest {
    static string[] SceneNames() { return Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name).ToArray(); }

    [Fact]
    public void GameLoaderLoadsEachSceneOnceAndTheScreenPrints() {
        var host = StartGame();
        Assert.Equal(new[] { "Main", "DevelopUI", "main decor" }, SceneNames());
        Assert.True(SceneManager.GetSceneByName("main decor").isLoaded);

        // A second loader added after the start must not load the scenes again, so the count stays
        // at three after a step.
        new GameObject("second").AddComponent<GameLoader>();
        Engine.Step();
        Assert.Equal(3, SceneManager.sceneCount);

        Assert.True(host.Execute("screen"));
        Assert.True(host.Execute("wait 5"));
        Assert.True(host.Execute("screen"));
        Assert.False(host.Execute("quit"));
        var text = Output.ToString();
        // Splitting on the header gives one piece more than its occurrences, so two screen
        // commands give three pieces.
        Assert.Equal(2, text.Split("== screen").Length - 1);
        Assert.Contains("scene DevelopUI", text);
        Assert.True(Time.time >= 5f);
        Assert.Empty(Engine.Exceptions);
    }
}
