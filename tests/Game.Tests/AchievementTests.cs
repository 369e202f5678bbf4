/*
 * Drives a started game through a host that runs text commands: "tap" a UI path, "wait" some
 * seconds, "screen" to dump the UI into Output. Each game is first loaded from save JSON written
 * to PlayerPrefs. The tests then read achievement progress, levels and item counts straight from
 * Player.Current, and most end by checking that Engine.Exceptions stayed empty. StartWithHall and
 * Screen are the shared steps, and after a restart a test fetches its achievement again through
 * Achievement(_index).
 */
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.SocialPlatforms;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// The achievements (Player.Achievements, from level 3): 0 opens areas (1, 2, 3; 5 gems first),
/// 1 builds houses, 2 collects bread (id 12), 3 orders of the board, 4 counts the garbage cleared, 5 the daily bonus's row, 6 friends; the hall of fame (entity 80) shows one ready. And the roulette.
/// </summary>
public class AchievementTests : EngineTest {
    /// <summary>
    /// Reads through Player.Current on every call, so a call made after StartGame sees the reloaded
    /// player and not an achievement object held from before.
    /// </summary>
    static Achievement Achievement(int _index) { return Player.Current.Achievements.Achivements[_index]; }

    /// <summary>
    /// Output is cleared first, so the returned string holds only this one dump and a missing path
    /// can't be satisfied by an earlier screen.
    /// </summary>
    string Screen(GameHost host) {
        Output.GetStringBuilder().Clear();
        host.Execute("screen");
        return Output.ToString();
    }

    /// <summary>Past the start tutorial at level _level, with the hall of fame in town.</summary>
    GameHost StartWithHall(int _level = 3) {
        // The save marks tut_start as passed, sets the player level from _level and places entity
        // 80 at x 6, z -6. It is saved before StartGame so that the load reads it.
        PlayerPrefs.SetString(Player.SaveKey, "{\"tut\": {\"p\": {\"tut_start\": 1}}, \"plr\": {\"lv\": " + _level + "}, \"ent\": {\"e\": [{\"eid\": 80, \"x\": 6, \"z\": -6}]}}");
        PlayerPrefs.Save();
        var host = StartGame();
        host.Execute("wait 1");
        return host;
    }

    [Fact]
    public void AnAreaBoughtCountsAndTheFinishedAchievementPaysThroughItsWindow() {
        var host = StartWithHall();
        // Item 1 is the coin count (see the reward test below); these 200 coins let the area
        // purchase below go through.
        Player.Current.Items.AddItem(1, 200, null, StatisticTag.NONE);
        Assert.DoesNotContain("hall/Bubbles", Screen(host));
        TapOnMap(host, "Map/Areas/Area1");
        host.Execute("tap UI/UIExtendBigAreaInterface/Ok");
        Assert.Equal(1, Achievement(0).progress);

        // Done, it shows over the hall; a tap on that opens the window, the done one first.
        Assert.Contains("hall/Bubbles 1/Icon(Clone)", Screen(host));
        TapOnMap(host, "hall/Bubbles 1/Icon(Clone)");
        host.Execute("wait 1");
        var screen = Screen(host);
        // The done count rises from 0/21 to 1/21 once a reward is taken, so it counts rewards
        // taken, not achievements ready.
        Assert.Contains("UIAchievementInterface/DoneCount \"0/21\"", screen);
        Assert.Contains("Lines/Line0/Title \"Pioneer\"", screen);
        Assert.Contains("Lines/Line0/Take [button]", screen);
        Assert.Contains("Lines/Line1/Progress/Score \"0/1\"", screen);

        int gems = Player.Current.Items.ItemCount(2);
        host.Execute("tap UI/UIAchievementInterface/Scroll/Lines/Line0/Take");
        host.Execute("wait 1");
        // The first level's reward is 5 of item 2. The level then becomes 1 with a target of 2
        // areas, so at 1/2 there is nothing to take and the bubble over the hall goes away.
        Assert.Equal(gems + 5, Player.Current.Items.ItemCount(2));
        Assert.Equal(1, Achievement(0).level);
        screen = Screen(host);
        Assert.Contains("UIAchievementInterface/DoneCount \"1/21\"", screen);
        Assert.Contains("Description \"Open 2 areas\"", screen);
        Assert.Contains("Progress/Score \"1/2\"", screen);
        Assert.DoesNotContain("Take [button]", screen);
        Assert.DoesNotContain("hall/Bubbles", screen);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void EachAchievementCountsOnlyItsOwnEvents() {
        var host = StartWithHall();
        var items = Player.Current.Items;
        // Two bread added, then 3 of item 10 and one bread removed: progress stays 2, so other
        // items don't count and a removal does not lower it.
        items.AddItem(12, 2, null, StatisticTag.NONE);
        items.AddItem(10, 3, null, StatisticTag.NONE);
        items.RemoveItem(12, 1, null, StatisticTag.NONE);
        Assert.Equal(2, Achievement(2).progress);

        // A house built counts; a bakery (a factory) does not.
        EntityBuilder.CreateStatic(EntityDatabase.instance[1], new Vector3(-6, 0, 4)).Build();
        EntityBuilder.CreateStatic(EntityDatabase.instance[2], new Vector3(-6, 0, -4)).Build();
        Assert.Equal(1, Achievement(1).progress);

        // Each stage of the map's garbage (entity 92, a Clicker) cleared counts.
        var garbage = (EntityCollectable)Player.Current.Entities.GetEntityByID(92);
        // The two collects run with two of item 21 in stock and a second's wait between them. Each
        // stage cleared adds one, so the progress is 2.
        items.AddItem(21, 2, null, StatisticTag.NONE);
        garbage.Collect(false);
        host.Execute("wait 1");
        garbage.Collect(false);
        Assert.Equal(2, Achievement(4).progress);

        // An order of the board delivered (a Bundle order).
        Player.Current.level = 5;
        var board = (EntityBoard)EntityBase.Create(EntityDatabase.instance[6], new Vector3(4, 0, 4));
        foreach (var task in board.Tasks[0].tasks)
            items.AddItem(task.itemID, task.itemCount, null, StatisticTag.NONE, ProcessMethod.NoCheck);
        board.TryCompleteQuest(board.Tasks[0]);
        Assert.Equal(1, Achievement(3).progress);

        // The friends' count, once signed in.
        FB.TestUserId = "u1";
        FB.TestGraph["me/friends"] = "{\"data\": [{\"id\": \"f1\"}, {\"id\": \"f2\"}]}";
        SocialManager.FacebookLogin(null);
        // The sign-in state and the test graph are reset before the assertions, so that no later
        // test starts signed in. The progress of 2 comes from the two entries in the friends data.
        FB.LogOut(); FB.TestUserId = null; FB.TestGraph.Clear(); SocialManager.friends.Clear();
        Assert.Equal(2, Achievement(6).progress);
        // The areas achievement is still 0, so none of the events above leaked into it.
        Assert.Equal(0, Achievement(0).progress);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheDailyBonusRowCountsFromTheFirstLoad() {
        // The bonus taken yesterday at the third day of its row: today is the fourth.
        long yesterday = Mimenia.SDK.Tools.Clocks.ToTime(System.DateTime.Now.AddDays(-1));
        PlayerPrefs.SetString(Player.SaveKey, "{\"tut\": {\"p\": {\"tut_start\": 1}}, \"ent\": {\"e\": [{\"eid\": 8, \"p\": 2, \"t\": " + yesterday + "}]}}");
        PlayerPrefs.Save();
        StartGame();
        Assert.Equal(3, Achievement(5).progress);
        // Progress 3 is already enough for done, so the first target of this achievement is at
        // most 3.
        Assert.True(Achievement(5).done);
    }

    [Fact]
    public void BelowItsLevelProgressCountsButNothingShowsAndTheWindowStaysShut() {
        // Level 2 is below the level achievements need. Five bread still make achievement 2 done,
        // but no bubble shows and OpenWindow leaves the window shut.
        var host = StartWithHall(2);
        Player.Current.Items.AddItem(12, 5, null, StatisticTag.NONE);
        Assert.True(Achievement(2).done);
        Assert.DoesNotContain("hall/Bubbles", Screen(host));
        GUIManager.Instance.OpenWindow<UIAchievementInterface>();
        Assert.False(GUIManager.Instance.GetWindow<UIAchievementInterface>().IsOpened);

        // The level-up shows the achievement ready.
        Player.Current.level = 3;
        Assert.Contains("hall/Bubbles 1/Icon(Clone)", Screen(host));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ProgressLevelsAndTheLastRewardTakenSurviveASave() {
        StartWithHall();
        // With 60 bread, the four GetReward calls together pay 90 coins and leave level 2 with
        // RewardDone set. Save(true) then StartGame reload the game, and the same three values
        // must come back. GetDoneAchievementLevel gives -1 because nothing is ready to take.
        Player.Current.Items.AddItem(12, 60, null, StatisticTag.NONE, ProcessMethod.NoCheck);
        var baker = Achievement(2);
        int coins = Player.Current.Items.ItemCount(1);
        baker.GetReward();
        baker.GetReward();
        baker.GetReward();
        baker.GetReward();
        Assert.True(baker.RewardDone);
        Assert.Equal(coins + 90, Player.Current.Items.ItemCount(1));
        Player.Current.Save(true);

        StartGame();
        baker = Achievement(2);
        Assert.Equal((60, 2, true), (baker.progress, baker.level, baker.RewardDone));
        Assert.Equal(-1, Player.Current.Achievements.GetDoneAchievementLevel());
    }

    [Fact]
    public void TheRouletteSpinsOnceAnOpeningAndPaysTheSectorItStopsOn() {
        var host = StartWithHall();
        var roulette = GUIManager.Instance.OpenWindow<UIRoulette>();
        host.Execute("wait 1");
        Assert.Contains("UIRoulette/Wheel/Sectors/Item(Clone)/Count \"+100\"", Screen(host));
        // Counts before the spin, indexed like the sectors, so the won sector's gain can be
        // checked by LastSector.
        var before = roulette.sectors.Select(s => Player.Current.Items.ItemCount(s.id)).ToArray();

        host.Execute("tap UI/UIRoulette/Spin");
        host.Execute("wait 1");
        Assert.True(UIRoulette.rolling);
        // The wheel turns; its icons stay upright.
        Assert.True(GameObject.Find("UI/UIRoulette/Wheel").transform.rotation != Quaternion.identity);
        Assert.True(GameObject.Find("UI/UIRoulette/Wheel/Sectors/Item(Clone)").transform.rotation == Quaternion.identity);
        // A Close tap during the spin is ignored: the window stays open while rolling.
        host.Execute("tap UI/UIRoulette/Close");
        Assert.True(roulette.IsOpened);

        host.Execute("wait 4");
        Assert.False(UIRoulette.rolling);
        var won = roulette.sectors[roulette.LastSector];
        // After four more seconds the spin has stopped and exactly the stopped sector's count was
        // added to its item. The Spin button is gone, so there is one spin per opening, and Close
        // now works.
        Assert.Equal(before[roulette.LastSector] + won.Count, Player.Current.Items.ItemCount(won.id));
        Assert.DoesNotContain("UIRoulette/Spin", Screen(host));
        host.Execute("tap UI/UIRoulette/Close");
        Assert.False(roulette.IsOpened);
        Assert.Empty(Engine.Exceptions);
    }
}
