/*
 * Tests the home player's profile: its first start and save, storage limits and item events,
 * storage upgrades, experience and level rewards, custom data hooks, plugin platform filtering,
 * date change detection, and the move of an old game's save into the new profile. Start starts a
 * game and insists the player has loaded; Restart writes PlayerPrefs to disk first, so the only
 * state a restarted game sees is what was saved. Item ids 1 and 2 are coins and gems, as the
 * asserts on Coins and Gems show, and the constants name the other goods. The numbers expected
 * come from a new profile: level 1, 100 coins, 5 gems, 10 wheat, 3 planks.
 */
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
        // Later steps read the player right away, so an unloaded player fails here rather than in
        // a confusing assert.
        Assert.True(Player.Current.Loaded);
        return Player.Current;
    }

    /// <summary>A restart, as the host makes one: the prefs written to disk, a new host and engine.</summary>
    Player Restart() {
        PlayerPrefs.Save();
        return Start();
    }

    [Fact]
    public void FirstStartMakesANewProfileThatQuittingSavesForTheNextStart() {
        // No save may exist yet, so this start has to make a new profile.
        Assert.False(Player.HaveSaves);
        var host = StartGame();
        var player = Player.Current;
        Assert.True(player.IsNewProfile);
        Assert.Equal(1, player.level);
        Assert.Equal(100, (int)player.Items.Coins.Count);
        Assert.Equal(10, player.Items.ItemCount(Wheat));

        // The fish are added with NoSave, yet they come back after quitting, so quitting itself
        // writes the save.
        player.Items.AddItem(Fish, 4, null, StatisticTag.NONE, ProcessMethod.NoSave);
        player.level = 3;
        var id = player.UserId;
        Assert.False(host.Execute("quit"));

        player = Start();
        Assert.False(player.IsNewProfile);
        Assert.Equal(3, player.level);
        // The user id is kept across starts.
        Assert.Equal(id, player.UserId);
        Assert.Equal(4, player.Items.ItemCount(Fish));
        Assert.Equal(5, (int)player.Items.Gems.Count);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void StorageCapacityRejectsOrDropsAndEachChangeRaisesTheEvents() {
        var items = Start().Items;
        var changes = new List<int>();
        items.ItemsUpdatedEvent += (id, count, tag) => changes.Add(count);
        int global = 0;
        System.Action<Player, int, int, StatisticTag> onGlobal = (p, id, count, tag) => global++;
        PlayerItems.ItemsUpdatedEventGlobal += onGlobal;

        // The wheat storage holds 50 and 10 are held, so adding 45 would make 55.
        Assert.Equal(50, items.GetStorage(Wheat).Size);
        Assert.False(items.CanAddItem(Wheat, 45));
        // Reject refuses the whole add and leaves wheat at 10.
        Assert.False(items.AddItem(Wheat, 45, null, StatisticTag.NONE, ProcessMethod.Reject));
        Assert.Equal(10, items.ItemCount(Wheat));
        // Drop fills the storage to 50, throwing away the 5 that do not fit, and still reports
        // false.
        Assert.False(items.AddItem(Wheat, 45, null, StatisticTag.NONE, ProcessMethod.Drop));
        Assert.Equal(50, items.ItemCount(Wheat));
        // With room for one fish, the tight lookup returns the fish storage itself.
        Assert.Same(items.GetStorage(Fish), items.GetStorageTight(Fish, 1, ProcessMethod.Full));
        // NoCheck adds without testing capacity.
        Assert.True(items.AddItem(Fish, 5, null, StatisticTag.NONE, ProcessMethod.NoCheck));
        Assert.True(items.RemoveItems(new[] { new Item(Wheat, 5), new Item(Fish, 5) }, null, StatisticTag.NONE));
        PlayerItems.ItemsUpdatedEventGlobal -= onGlobal;

        // Each change is reported once with its signed count: +40 wheat (only what fitted), +5
        // fish, then -5 wheat and -5 fish; the global event fires for each of the four.
        Assert.Equal(new[] { 40, 5, -5, -5 }, changes);
        Assert.Equal(4, global);
        Assert.Equal(45, items.GetStorage(Wheat).CurrentAmount);
    }

    [Fact]
    public void RemovingMoreThanIsHeldFailsAndChangesNothing() {
        var items = Start().Items;
        int changes = 0;
        items.ItemsUpdatedEvent += (id, count, tag) => changes++;

        // Counts of the same id are summed: 6 + 5 = 11 wheat against 10 held, so the check fails.
        Assert.False(items.CanRemoveItems(new[] { new Item(Wheat, 6), new Item(Wheat, 5) }));
        // The coins are held but no nails, so the whole removal fails and the coins stay at 100.
        Assert.False(items.RemoveItems(new[] { new Item(1, 10), new Item(Nails, 1) }, null, StatisticTag.NONE));
        Assert.False(items.RemoveItem(Wheat, 11, null, StatisticTag.NONE));
        Assert.Equal(100, (int)items.Coins.Count);
        Assert.Equal(10, items.ItemCount(Wheat));
        // Failed removals raise no events.
        Assert.Equal(0, changes);
    }

    [Fact]
    public void AStorageUpgradesOnlyWhenThePriceIsHeld() {
        var items = Start().Items;
        var barn = items.GetStorage("barn");
        // The price is not held with no nails, so the barn keeps its size and the planks stay at
        // 3.
        Assert.False(barn.TryUpgrade());
        Assert.Equal(50, barn.Size);
        Assert.Equal(3, items.ItemCount(Planks));

        items.AddItem(Nails, 1, null, StatisticTag.NONE);
        // With one nail the upgrade goes through: 50 to 75, and 2 of the 3 planks are spent.
        Assert.True(barn.TryUpgrade());
        Assert.Equal(75, barn.Size);
        Assert.Equal(1, items.ItemCount(Planks));
        // The next upgrade costs more: 2 and 4.
        Assert.Equal(new[] { 2, 4 }, barn.UpgradePrice().ConvertAll(i => (int)i.Count));
        // The new size is saved.
        Assert.Equal(75, Restart().Items.GetStorage("barn").Size);
    }

    [Fact]
    public void EnoughExperienceRaisesSeveralLevelsAndGrantsEachReward() {
        var player = Start();
        var levels = new List<int>();
        System.Action<Player> onLevelUp = p => levels.Add(p.level);
        Player.OnLevelUp += onLevelUp;
        // Between EffectDelayBegin and EffectDelayEnd, the effects are gathered and returned
        // together.
        player.Items.EffectDelayBegin();
        // 105 experience covers the needs of levels 1 to 3 (10 + 30 + 60 = 100), leaving 5 at
        // level 4.
        player.Items.AddItem(ItemDatabase.instance.expId, 105, null, StatisticTag.EXPERIENCE);
        var effects = player.Items.EffectDelayEnd();
        Player.OnLevelUp -= onLevelUp;

        Assert.Equal(new[] { 2, 3, 4 }, levels);
        Assert.Equal(5, (int)player.Items.Experience.Count);
        // Each level reward is added: 50, 80 and 120 coins, 1, 2 and 3 gems, and nails.
        Assert.Equal(100 + 50 + 80 + 120, (int)player.Items.Coins.Count);
        Assert.Equal(5 + 1 + 2 + 3, (int)player.Items.Gems.Count);
        Assert.Equal(2, player.Items.ItemCount(Nails));
        // Level 4 needs 100, of which 5 are held: 95 to go.
        Assert.Equal(95, player.ExpNeedToLevel());
        // The delayed effects hold the experience as a single entry of 105.
        Assert.Contains(effects.Stack, e => e.ID == ItemDatabase.instance.expId && e.Count == 105);
        Assert.Equal(4, Restart().level);
    }

    [Fact]
    public void CustomDataSurvivesASaveAndALoad() {
        int loaded = -1;
        // A key can be subscribed only once: the first call returns true and a second with the
        // same key returns false.
        Assert.True(PlayerData.SerializationSubscribe<int>("test_hook", p => p.level * 10, (p, v) => loaded = v));
        Assert.False(PlayerData.SerializationSubscribe<int>("test_hook", p => 0, null));
        var player = Start();
        // Nothing was saved under the key yet, so the load callback gets 0.
        Assert.Equal(0, loaded);
        PlayerData.Set("note", "hello");
        PlayerData.Set("gone", 5);
        // Clearing a key removes it before the save.
        PlayerData.ClearData("gone");
        player.level = 2;
        player.Save();

        Restart();
        // The hook is registered on PlayerData statically, so it is removed once its load has been
        // seen.
        PlayerData.SerializationUnsubscribe("test_hook");
        // The saved value is level 2 times 10.
        Assert.Equal(20, loaded);
        Assert.Equal("hello", PlayerData.Get<string>("note"));
        // A cleared int key reads back as 0, and after ClearData() a string reads null.
        Assert.Equal(0, PlayerData.Get<int>("gone"));
        PlayerData.ClearData();
        Assert.Null(PlayerData.Get<string>("note"));
    }

    [Fact]
    public void APluginMissingThePlatformBitIsDestroyedAtAwake() {
        GameObject Make(string platforms) {
            // Builds a one-component object whose Plugin lists the platforms it runs on.
            var view = AssetReader.Read("plugin", "{ \"name\": \"p\", \"components\": [ { \"type\": \"" + typeof(Plugin).Name + "\", \"platforms\": \"" + platforms + "\" } ] }");
            return (GameObject)Object.Instantiate(view);
        }
        var other = Make("IOS, AMAZON");
        var own = Make("ANDROID, XIAOMI");
        // One engine step runs Awake, where the plugin whose list lacks the running platform
        // destroys its object; Unity's == null then reports the destroyed one.
        Engine.Step();
        Assert.True(other == null);
        Assert.False(own == null);
    }

    [Fact]
    public void ASaveFromTheDayBeforeCountsAsADateChange() {
        var player = Start();
        Assert.False(player.IsDateChanged);
        Assert.False(player.IsTimeReachedOffline(System.DateTime.Now.Hour));
        // Moves the saved time under the player's short-name key back one day (24 * 3600 seconds),
        // so the next start sees a save from the day before.
        var save = JsonObject.FromJson(PlayerPrefs.GetString(Player.SaveKey));
        var own = (JsonObject)save[Player.NameShort];
        own["t"] = (long)own["t"] - 24 * 3600;
        PlayerPrefs.SetString(Player.SaveKey, save.ToJson());

        player = Restart();
        Assert.True(player.IsDateChanged);
        Assert.True(player.IsTimeReachedOffline(System.DateTime.Now.Hour));
        // IsDateChangedNow holds only until the next save, while IsDateChanged stays true for the
        // session.
        Assert.True(player.IsDateChangedNow);
        player.Save();
        Assert.False(player.IsDateChangedNow);
        Assert.True(player.IsDateChanged);
    }

    [Fact]
    public void AHiddenFarmSavesItsItemsAndKeepsItsOtherPartsAsLastSaved() {
        var player = Start();
        PlayerData.Set("note", "home");
        player.Save();
        // Once the player is disabled, custom data set later is not saved, but the 20 coins still
        // are: the restart shows "home" and 100 + 20 coins.
        player.SetEnabled(false);
        PlayerData.Set("note", "friend's");
        player.Items.AddItem(1, 20, null, StatisticTag.FRIEND_REWARD);

        player = Restart();
        Assert.Equal("home", PlayerData.Get<string>("note"));
        Assert.Equal(120, (int)player.Items.Coins.Count);
    }

    /// <summary>The save an earlier version of the game left: PlayerPrefs "data" (and "work_data").</summary>
    static void OldSave(int _level, string _entities) {
        // The old JSON profile: level, a total experience of 400, 20 wheat and the given entities.
        var profile = "{\"lang\": \"en\", \"ver\": \"1.4.2\", \"profile\": {\"level\": " + _level + ", \"experience\": 400}, "
            + "\"items\": [{\"type\": \"wheat\", \"count\": 20}], \"entities\": " + _entities + "}";
        PlayerPrefs.SetString("data", profile);
        PlayerPrefs.SetString("work_data", "1");
        PlayerPrefs.Save();
    }

    [Fact]
    public void AnOldProfileComesUpInTheNewOneWithItsLevelAndItemsAndItsKeysGo() {
        OldSave(6, "[]");
        // One second lets the moved profile come up before it is checked.
        StartGame().Execute("wait 1");
        var player = Player.Current;
        // It stands at its level with no level-up of its own.
        Assert.Equal(6, player.level);
        Assert.False(Mimenia.SDK.GUI.GUIManager.Instance.GetWindow<UILevelUpInterface>().IsOpened);
        // The old experience was the total: the needs of levels 1 to 5 (10 + 30 + 60 + 100 + 150) are taken off.
        Assert.Equal(50, (int)player.Items.Experience.Count);
        // The old 20 wheat are added to the new profile's 10.
        Assert.Equal(30, player.Items.ItemCount(Wheat));
        // Both old keys are deleted once moved.
        Assert.False(PlayerPrefs.HasKey("data"));
        Assert.False(PlayerPrefs.HasKey("work_data"));
        // The first quest is started or done.
        Assert.True(player.Quests.IsPlayingOrComplete((QuestData)QuestDatabase.Instance.entries[0]));
        Assert.Equal(6, Restart().level);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnOldProfileBelowLevelFiveStartsFreshAndItsKeysGo() {
        // Below level 5 the old profile is dropped: level 1 and the default 10 wheat, with its
        // keys still deleted.
        OldSave(4, "[]");
        var player = Start();
        Assert.Equal(1, player.level);
        Assert.Equal(10, player.Items.ItemCount(Wheat));
        Assert.False(PlayerPrefs.HasKey("data"));
        Assert.False(PlayerPrefs.HasKey("work_data"));
    }

    [Fact]
    public void AnOldProfilesEntitiesTakeTheirMappedIdsAndADefaultOneIsMoved() {
        // The bakery's old ID 1001 becomes entity 1, and the lighthouse keeps ID 90.
        OldSave(6, "[{\"asset\": \"bakery\", \"ID\": 1001, \"X\": -2, \"Z\": -1, \"slotAvail\": 2}, {\"asset\": \"lighthouse\", \"ID\": 90, \"X\": -2.5, \"Z\": -2.5}]");
        var player = Start();
        var bakery = player.Entities.GetEntityByID(Mimenia.SDK.Entities.EntityID.GetValue(1));
        Assert.Equal("bakery", bakery.EntityData.name);
        Assert.NotNull(bakery.ViewObject);
        // Old coordinates are scaled by 4: X -2, Z -1 become (-8, 0, -4).
        Assert.Equal(new Vector3(-8, 0, -4), bakery.ViewObjectPosition);
        // Old slotAvail 2 comes up as 3 queue slots.
        Assert.Equal(3, bakery.GetData<Mimenia.SDK.Entities.ComponentJobQueueData>().GetQueueSlots());
        Assert.Single(player.Entities.GetEntities<EntityRepairable>(), e => !(e is EntityTrader));
        // The lighthouse's scaled place (-10, 0, -10) is not kept; it sits at (-9, 0, -9).
        Assert.Equal(new Vector3(-9, 0, -9), player.Entities.GetEntityByID(90).ViewObjectPosition);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnOldProfilesBrokenLighthouseStaysBroken() {
        OldSave(6, "[{\"asset\": \"lighthouse\", \"ID\": 90, \"X\": -2.5, \"Z\": -2.5, \"state\": \"broken\"}]");
        var player = Start();
        // An old "broken" state comes up as not repaired.
        Assert.False(((EntityRepairable)player.Entities.GetEntityByID(90)).IsRepaired);
    }
}
