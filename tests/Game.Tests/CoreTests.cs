/*
 * Checks the core tools on their own: the formula evaluator, localized strings with arguments, the
 * JSON round trip, and the clock's ticks and timed subscriptions.
 */
using System.Collections.Generic;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class CoreTests : EngineTest {
    [Fact]
    public void FormulasReadAsWrittenWithPowerAndFunctions() {
        var cooldown = new Expression("min( 60 + C * 60, 18000)");
        // C=2 gives 60+120=180. C=1000 gives 60060, which min caps at 18000.
        Assert.Equal(180, cooldown.EvaluateToInt(new Expression.Arg("C", 2)));
        Assert.Equal(18000, cooldown.EvaluateToInt(new Expression.Arg("C", 1000)));
        // R=1, L=10: 10^1.3≈19.95, plus 3 is 22.95, times 25 is 573.7, plus 50 is 623.7, which
        // gives 624. So EvaluateToInt rounds rather than truncates.
        Assert.Equal(624, new Expression("50 + 25*(R*3+L^1.3)").EvaluateToInt(new Expression.Arg("R", 1), new Expression.Arg("L", 10)));
        Assert.Equal(90, new Expression("45 + L * L * 5").EvaluateToInt(new Expression.Arg("L", 3)));
        // 100/1.1≈90.91 rounds to 91, and times 30 that is 2730.
        Assert.Equal(2730, new Expression("round(p / (1 + 0.1 * l)) * 30").EvaluateToInt(new Expression.Arg("p", 100), new Expression.Arg("l", 1)));
        Assert.Equal(0, new Expression(string.Empty).EvaluateToInt());
    }

    [Fact]
    public void LocalizedKeysFillTheirArgumentsAndSavedJsonReadsBack() {
        Assert.Equal("Level 7!", Language.Get("new_level", "7"));
        Assert.Equal("Repair", "repair".CapitalLocalize());
        // A key with no translation comes back as the key itself.
        Assert.Equal("unknown_key", "unknown_key".Localize());

        var data = JsonObject.FromJson(new JsonObject { { "n", 3 }, { "s", "a \"b\"" }, { "l", new JsonArray { 1.5, null } } }.ToJson());
        Assert.Equal(3, data.Get("n", 0));
        Assert.Equal("a \"b\"", data.Get("s", ""));
        Assert.Equal(1.5f, data.Get<JsonArray>("l")[0].Cast(0f));
        // Truncated JSON gives null rather than throwing.
        Assert.Null(JsonObject.FromJson("{ \"broken\": "));
    }

    [Fact]
    public void ClocksTickEachSecondAndCallSubscribersOnTime() {
        var ticks = 0;
        var called = new List<long>();
        Clocks.OnTick += () => ticks++;
        // Due three seconds on: nothing is called after 2 seconds, and after 4 the subscriber has
        // run exactly once, at the due time. Over 4 seconds the tick count must be between 3 and
        // 5.
        var due = Clocks.time + 3;
        Clocks.Subscribe(this, due, () => called.Add(Clocks.time));

        Engine.Wait(2f);
        Assert.Empty(called);
        Engine.Wait(2f);
        Assert.Equal(new[] { due }, called);
        Assert.InRange(ticks, 3, 5);
    }
}
