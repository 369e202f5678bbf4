using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>The home player as the start makes it: its save, items, storages, experience and custom data.</summary>
public class PlayerTests : EngineTest {
    const int Wheat = 10, Fish = 11, Planks = 20, Nails = 21;

    Player Start() {
        StartGame();
        Engine.RunFrames(3);
        Assert.True(Player.Current.Loaded);
        return Player.Current;
    }

    /// <summary>A restart, as the host makes one: the prefs written to disk, a new host and engine.</summary>
    Player Restart() {
        PlayerPrefs.Save();
        return Start();
    }

    [Fact]
    public void FirstStartMakesANewProfileThatTheNextStartLoads() {
        Assert.False(Player.HaveSaves);
        var player = Start();
        Assert.True(player.IsNewProfile);
        Assert.Equal(1, player.level);
        Assert.Equal(100, (int)player.Items.Coins.Count);
        Assert.Equal(10, player.Items.ItemCount(Wheat));

        player.Items.AddItem(Fish, 4, null, StatisticTag.NONE);
        player.level = 3;
        player.Save();
        var id = player.UserId;

        player = Restart();
        Assert.False(player.IsNewProfile);
        Assert.Equal(3, player.level);
        Assert.Equal(id, player.UserId);
        Assert.Equal(4, player.Items.ItemCount(Fish));
        Assert.Equal(5, (int)player.Items.Gems.Count);
        Assert.Empty(Engine.Exceptions);
    }
}
