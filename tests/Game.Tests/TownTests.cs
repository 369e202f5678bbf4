/*
 * Tests the map's default entities and buildings bought from the shop: taps and drags through host
 * commands and TapOnMap drive repairs, digs, garbage clearing, sowing and buying. The assertions
 * read entity state, inventory counts and screen dumps. Many tests then call
 * Player.Current.Save(true) and StartGame to check what a reload keeps. A default entity left
 * untouched is not written to the save, yet comes back at its default place; one that has changed
 * is saved, and a removed one stays gone.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// The map's default entities, each town's from the start: a broken lighthouse (entity 90, id 90)
/// repaired for 2 planks and 30 coins in 20 s, a broken mine (entity 91, id 91) repaired for 20
/// coins and a plank, then dug for the same for 2 nails, and a garbage pile (entity 92, id 92)
/// cleared in three stages, a nail each.
/// </summary>
public class TownTests : EngineTest {
    /// <summary>
    /// Returns only the text printed by this one screen command, by noting the output's length
    /// before it. It neither waits nor clears, so game time does not move on.
    /// </summary>
    string Screen(GameHost _host) {
        int start = Output.ToString().Length;
        _host.Execute("screen");
        return Output.ToString().Substring(start);
    }

    [Fact]
    public void TheBrokenLighthouseIsRepairedFromItsDialogAndATapOnItsDropEndsTheRepair() {
        var host = StartPastTutorial();
        // The cast throws unless the entity with id 90 is an EntityRepairable.
        var lighthouse = (EntityRepairable)Player.Current.Entities.GetEntityByID(90);
        bool repaired = false;
        // The handler only records that the repaired event fired, so the test can tell it apart
        // from the state the tap sets later.
        lighthouse.OnRepaired += () => repaired = true;
        TapOnMap(host, "lighthouse");
        host.Execute("wait 1");
        var dialog = Screen(host);
        Assert.Contains("UI/UIDialog/Title \"Lighthouse\"", dialog);
        Assert.Contains("UI/UIDialog/Buttons/Button0/Text \"Repair\"", dialog);
        // Coins and planks are read just before paying, so the checks below see only the repair's
        // cost of 30 coins and 2 planks.
        int coins = (int)Items.Coins.Count, planks = Items.ItemCount(20);
        host.Execute("tap UI/UIDialog/Buttons/Button0");
        Assert.Equal(coins - 30, (int)Items.Coins.Count);
        Assert.Equal(planks - 2, Items.ItemCount(20));
        Assert.True(lighthouse.IsRepairing);
        // It is repaired under a tent.
        Assert.NotNull(lighthouse.ViewObject.GetComponent<TentGenerator>());

        // Tapped while it is being repaired, the lighthouse opens the progress window rather than
        // its dialog.
        TapOnMap(host, "lighthouse");
        Assert.True(GUIManager.Instance.GetWindow<UIProgressInterface>().IsOpened);
        // A wait of 21 s is longer than the 20 s repair, so the repaired event has fired by now.
        host.Execute("wait 21");
        Assert.True(repaired);
        // The repair ends only with this tap on its drop; the level and the repaired state are
        // checked after it.
        TapOnMap(host, "lighthouse");
        // Its 10 experience points make level 2.
        Assert.Equal(2, Player.Current.level);
        Assert.True(lighthouse.IsRepaired && !lighthouse.IsRepairing);
        // The tent opens, and the lighthouse stands in its place.
        host.Execute("wait 8");
        Assert.Null(lighthouse.ViewObject.GetComponent<TentGenerator>());
        Assert.True(lighthouse.ViewObject.GetComponentInChildren<Animator>().GetBool("IsRepaired"));
        Assert.Empty(Engine.Exceptions);

        // Repaired it stays, saved.
        Player.Current.Save(true);
        // StartGame rebuilds the game from the save, so the entity is fetched again instead of
        // using the old reference.
        StartGame();
        Assert.True(((EntityRepairable)Player.Current.Entities.GetEntityByID(90)).IsRepaired);
    }

    [Fact]
    public void TheBrokenMineIsRepairedFromItsWindowThenDigsNailsThatATapCollects() {
        var host = StartPastTutorial();
        var mine = (EntityMine)Player.Current.Entities.GetEntityByID(91);
        TapOnMap(host, "mine");
        var screen = Screen(host);
        // The window shows the repair's cost: 20 coins and one plank.
        Assert.Contains("UI/UIMine/Coins/Count \"20\"", screen);
        Assert.Contains("UI/UIMine/Items/Item(Clone)/Count \"1\"", screen);
        int coins = (int)Items.Coins.Count;
        host.Execute("tap UI/UIMine/Ok");
        Assert.Equal(coins - 20, (int)Items.Coins.Count);
        Assert.True(mine.IsRepairing);
        host.Execute("wait 31");
        // Unlike the lighthouse, the mine counts as repaired at the end of the wait with no tap,
        // and it leaves no drop.
        Assert.True(mine.IsRepaired);
        Assert.False(mine.jobs.GotDrop());

        // Repaired, the same window starts a dig; its end leaves two nails to collect.
        TapOnMap(host, "mine");
        host.Execute("tap UI/UIMine/Ok");
        Assert.True(mine.IsWorking());
        host.Execute("wait 33");
        // At the end of the dig the animator's ready flag marks nails waiting to be collected.
        Assert.True(mine.ViewObject.GetComponentInChildren<Animator>().GetBool("ready"));
        // The tap lands on the drop bubble, which holds the nails.
        Assert.Contains("mine/Bubbles ind/Drop(Clone)", Screen(host));
        TapOnMap(host, "mine");
        // Collecting gives the two nails and clears the ready flag.
        Assert.Equal(2, Items.ItemCount(21));
        Assert.False(mine.ViewObject.GetComponentInChildren<Animator>().GetBool("ready"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnUntouchedMineIsNotSavedAndComesBackAtItsPlaceARepairedOneIsSaved() {
        StartPastTutorial();
        var mine = (EntityMine)Player.Current.Entities.GetEntityByID(91);
        Assert.True(mine.IsDefault);
        // An untouched default entity serializes to null, so it is left out of the save.
        Assert.Null(mine.Serialize());
        Assert.Equal(new Vector3(-10.5f, 0, -7.5f), EntitiesController.GetDefaultPosition(91));
        // Id 7 has no default position, so the lookup gives null.
        Assert.Null(EntitiesController.GetDefaultPosition(7));

        // Setting the flag directly makes the mine differ from its default, so this time it is
        // saved.
        mine.IsRepaired = true;
        Player.Current.Save(true);
        StartGame();
        mine = (EntityMine)Player.Current.Entities.GetEntityByID(91);
        Assert.True(mine.IsRepaired && mine.IsDefault);
        // After the reload it still counts as a default entity and stands at its default position.
        Assert.Equal(new Vector3(-10.5f, 0, -7.5f), mine.ViewObjectPosition);
        // New entities take ids above the defaults'.
        Assert.True(EntityBase.Create(EntityDatabase.instance[1], Vector3.zero).ID > 92);
    }

    [Fact]
    public void TheGarbageIsClearedANailAStageKeepsItsStageSavedAndOnceGoneStaysGone() {
        var host = StartPastTutorial();
        var garbage = (EntityGarbage)Player.Current.Entities.GetEntityByID(92);
        // The map data decides whether taps reach the garbage; the checks below follow its
        // IsClickable.
        var map = garbage.GetData<ComponentMapObjectData>();
        Items.AddItem(21, 3, null, StatisticTag.NONE);
        Assert.Null(garbage.Serialize());
        TapOnMap(host, "garbage");
        host.Execute("wait 1");
        // Dragging the nail from the window onto the garbage on the map spends one nail and one
        // stage: lives go from 3 to 2.
        host.Execute("drag UI/UIGarbageInterface/Recipes/Item(Clone) garbage");
        Assert.Equal(2, garbage.Lives);
        // The tool's effect plays; taps wait for it (5 s) and for the stage's animation.
        Assert.NotNull(GameObject.Find("Hammer(Clone)"));
        // Taps are blocked from the drag onward: still blocked at 4.6 s, open again at 5.6 s, by
        // when the hammer is gone.
        Assert.False(map.IsClickable);
        host.Execute("wait 0.1");
        Assert.True(garbage.ViewObject.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Harvest_2"));
        host.Execute("wait 4.5");
        Assert.False(map.IsClickable);
        host.Execute("wait 1");
        Assert.True(map.IsClickable);
        Assert.Null(GameObject.Find("Hammer(Clone)"));

        Player.Current.Save(true);
        // The save holds the garbage under its entity id with its two lives left.
        Assert.Contains("{\"eID\":92,\"lv\":2}", PlayerPrefs.GetString(Player.SaveKey));
        host = StartGame();
        garbage = (EntityGarbage)Player.Current.Entities.GetEntityByID(92);
        Assert.Equal(2, garbage.Lives);
        Assert.Equal(new Vector3(-7.5f, 0, -10.5f), garbage.ViewObjectPosition);

        EntityGarbage removed = null;
        // The static event reports the garbage that was removed, so the test can check it is this
        // one.
        EntityGarbage.OnRemoved += _g => removed = _g;
        // Two more stages take its lives from 2 to 0; the removal follows once the effects have
        // played out during the wait.
        garbage.Collect(false);
        garbage.Collect(false);
        host.Execute("wait 6");
        Assert.Same(garbage, removed);
        Player.Current.Save(true);
        StartGame();
        // A removed default entity is not brought back from the defaults on the next load.
        Assert.Null(Player.Current.Entities.GetEntityByID(92));
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>Opens the shop's production tab; the path of the workshop's item.</summary>
    string TheWorkshopInTheShop(GameHost _host) {
        _host.Execute("tap UIMainInterface/Shop");
        _host.Execute("tap UI/ShopWindow/Tabs/Factories");
        // The workshop's place in the shop list is not fixed, so the regex captures the Dragger
        // path of whichever item is named Workshop.
        var item = System.Text.RegularExpressions.Regex.Match(Screen(_host), @"(UI/ShopWindow/Scroll/Items/Item\d+/Dragger)/Name ""Workshop""");
        return item.Groups[1].Value;
    }

    [Fact]
    public void ABuildingDraggedOutOfTheShopWaitsForItsConfirmationThenIsPaidAndBuilt() {
        var host = StartPastTutorial();
        int coins = (int)Items.Coins.Count;
        // Dropping the workshop on the map only asks for confirmation: nothing is paid and no
        // entity of type 20 exists yet.
        host.Execute("drag " + TheWorkshopInTheShop(host) + " Map/Areas/Area0");
        var screen = Screen(host);
        Assert.Contains("UI/UIConfirmBuyEntity/Ok [button]", screen);
        Assert.Equal(coins, (int)Items.Coins.Count);
        Assert.Empty(Player.Current.Entities.GetEntities(EntityDatabase.instance[20]));

        host.Execute("tap UI/UIConfirmBuyEntity/Ok");
        host.Execute("wait 1");
        // The 50 coins are paid only on confirmation, and the building is there a second later.
        Assert.Equal(coins - 50, (int)Items.Coins.Count);
        Assert.Single(Player.Current.Entities.GetEntities(EntityDatabase.instance[20]));
        Assert.False(GUIManager.IsWindowOpened<UIConfirmBuyEntity>());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ATapOnTheGarbageOpensItsWindowAndItsNailDraggedOntoItClearsAStage() {
        var host = StartPastTutorial();
        var garbage = (EntityGarbage)Player.Current.Entities.GetEntityByID(92);
        Items.AddItem(21, 1, null, StatisticTag.NONE);
        TapOnMap(host, "garbage");
        host.Execute("wait 1");
        Assert.True(GUIManager.IsWindowOpened<UIGarbageInterface>());
        Assert.Contains("UI/UIGarbageInterface/Recipes/Item(Clone)/Count \"1\"", Screen(host));
        host.Execute("drag UI/UIGarbageInterface/Recipes/Item(Clone) garbage");
        // One drag clears one stage, 3 lives to 2, and spends the only nail held.
        Assert.Equal(2, garbage.Lives);
        Assert.Equal(0, Items.ItemCount(21));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheFieldIsSownWithAWheatGrowsThreeAndTheBasketHarvestsThem() {
        var host = StartPastTutorial();
        var field = (EntityPlant)Player.Current.Entities.GetEntityByID(94);
        // The field starts dead, that is, unsown.
        Assert.True(field.IsDead);
        TapOnMap(host, "field");
        host.Execute("wait 1");
        Assert.True(GUIManager.IsWindowOpened<UIPlantsInterface>());
        host.Execute("drag UI/UIPlantsInterface/Recipes/Item(Clone) field");
        // Sowing spends one wheat, 10 to 9, and starts a growing job with nothing yet to collect.
        Assert.Equal(9, Items.ItemCount(10));
        Assert.True(field.jobs.GotJob() && !field.IsCollectable);

        // Growing, a tap shows its progress.
        TapOnMap(host, "field");
        host.Execute("wait 1");
        Assert.True(GUIManager.Instance.GetWindow<UIProgressInterface>().IsOpened);
        // After 40 s of growing the field has a drop.
        host.Execute("wait 40");
        Assert.True(field.GotDrop());
        TapOnMap(host, "field");
        host.Execute("wait 1");
        host.Execute("drag UI/UIPlantsInterface/Recipes/Item(Clone) field");
        // The harvest brings 3 wheat, 9 + 3 = 12, and leaves the field dead again with 9 lives.
        Assert.Equal(12, Items.ItemCount(10));
        Assert.True(field.IsDead);
        Assert.Equal(9, field.Lives);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void NoCancelsTheBuyingForFreeAndTheEditModeShowsTheOtherBuildingsFoundations() {
        var host = StartPastTutorial();
        host.Execute("drag " + TheWorkshopInTheShop(host) + " Map/Areas/Area0");
        // The lighthouse's Foundation child shows whether other buildings' foundations are on.
        var foundation = Player.Current.Entities.GetEntityByID(90).ViewObject.transform.Find("Foundation").gameObject;
        Assert.False(foundation.activeSelf);
        // The edit mode button turns on the foundations of the buildings already placed.
        host.Execute("tap UI/UIConfirmBuyEntity/EditMode");
        Assert.True(foundation.activeSelf && Player.Current.Entities.FoundationsOn);

        host.Execute("tap UI/UIConfirmBuyEntity/No");
        host.Execute("wait 1");
        Assert.False(GUIManager.IsWindowOpened<UIConfirmBuyEntity>());
        // Declining costs nothing: the coins stay at 100 and neither the builder nor a workshop is
        // left on the map.
        Assert.Equal(100, (int)Items.Coins.Count);
        Assert.Null(Player.Current.Entities.GetEntity<EntityBuilder>());
        Assert.Empty(Player.Current.Entities.GetEntities(EntityDatabase.instance[20]));
        // Closing hides the foundations but keeps the edit mode for the next placing.
        Assert.False(foundation.activeSelf);
        Assert.True(Player.Current.Entities.FoundationsOn);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheMovedFieldIsBackAtItsPlaceOnTheNextLoad() {
        StartPastTutorial();
        // The field is moved away from its default place before saving.
        Player.Current.Entities.GetEntityByID(94).ViewObjectPosition = new Vector3(-4.5f, 0, -4.5f);
        Player.Current.Save(true);
        StartGame();
        // A default field comes back at its default position, so the move is not kept across a
        // reload.
        Assert.Equal(new Vector3(-7.5f, 0, -7.5f), Player.Current.Entities.GetEntityByID(94).ViewObjectPosition);
    }

    [Fact]
    public void OnlyAStoreableEntityIsPackedIntoTheStorageWhenAskedToCheck() {
        StartPastTutorial();
        var entities = Player.Current.Entities;
        var field = entities.GetEntityByID(94);
        // Asked to check first, packing fails because the field cannot be stored; with false it is
        // packed anyway.
        Assert.False(entities.AddEntityInStorage(field, true));
        Assert.True(entities.AddEntityInStorage(field, false));
        Assert.Null(entities.GetEntityByID(94));
        // The packed field leaves the map and is listed in the storage under its id, 94.
        Assert.Single(entities.GetEntitiesInStorage(94));
    }

    [Fact]
    public void ATutorialWaitingForTheRepairGoesOnOnlyOnceItsResultIsCollected() {
        var host = StartPastTutorial();
        var root = new GameObject("RepairTutorial");
        var stage = new GameObject("Stage");
        stage.transform.SetParent(root.transform);
        // The stage waits for the entities in its Targets to be repaired.
        stage.AddComponent<Mimenia.SDK.Tutorial.TutorialStage>();
        stage.AddComponent<TutorialConditionEntityRepaired>();
        // The lighthouse exists only once the player has loaded, so the handler adds it to the
        // stage's targets on load. It is subscribed before Load and removed afterwards, so later
        // loads add nothing more.
        System.Action<Player, bool> target = (_player, _first) => stage.GetComponent<Mimenia.SDK.Tutorial.TutorialStage>().Targets.Add(_player.Entities.GetEntityByID(90));
        Player.OnLoaded += target;
        var tutorial = root.AddComponent<Mimenia.SDK.Tutorial.Tutorial>();
        // The tutorial keeps its progress under this save key.
        tutorial.SavegameKey = "tut_repair";
        Player.Current.Load();
        host.Execute("wait 1");
        Player.OnLoaded -= target;

        var lighthouse = (EntityRepairable)Player.Current.Entities.GetEntityByID(90);
        Assert.True(lighthouse.TryRepair());
        host.Execute("wait 21");
        Assert.True(lighthouse.IsRepaired);
        // The repair is done, yet the tutorial has not gone on until its result is collected.
        Assert.Equal(0, Mimenia.SDK.Tutorial.Tutorials.PlayeCount(tutorial));
        TapOnMap(host, "lighthouse");
        // The tap collects the repair, and after the wait the tutorial has played once.
        host.Execute("wait 8");
        Assert.Equal(1, Mimenia.SDK.Tutorial.Tutorials.PlayeCount(tutorial));
        Assert.Empty(Engine.Exceptions);
    }
    [Fact]
    public void TheChristmasTreeFillsWithTheJoyOfTheSnowmansOrderAndATapPaysItsGeneratorsReward() {
        var host = StartPastTutorial();
        var tree = Player.Current.Entities.GetEntity<EntityChristmasTree>();
        // The tree needs 30 joy before its reward is ready.
        Assert.Equal(30, tree.JoyNeeded);
        var presents = tree.ViewObject.GetComponentsInChildren<ChristmasTreePresent>(true);
        Assert.False(presents[0].gameObject.activeSelf);
        // With no joy yet, the reward can't be taken and its first present stays hidden.
        Assert.False(tree.TryTakeReward());

        host.Execute("wait 1");
        TapOnMap(host, "snowman");
        // Dragging the snowman's first needed item onto it fills the order, whose joy, 30, meets
        // the tree's need.
        host.Execute("drag UI/UIMobsInterface/Needs/Items/Item0/Icon UI/UIMobsInterface/Mob");
        host.Execute("wait 3");
        Assert.Contains("HUD/Joy/Count \"30\"", Screen(host));
        Assert.True(tree.RewardReady);
        Assert.True(presents[0].gameObject.activeSelf);

        int planks = Items.ItemCount(20);
        TapOnMap(host, "christmastree");
        host.Execute("wait 3");
        // Taking the reward gives 2 planks and sets the joy back to 0.
        Assert.Equal(planks + 2, Items.ItemCount(20));
        Assert.Equal(0, tree.JoyCurrent);
        Assert.False(tree.RewardReady);
        // A decoration of its job queue's recipes turns a bread into joy.
        Items.AddItem(12, 1, null, StatisticTag.NONE, ProcessMethod.DirectCount);
        // The bread is spent for 10 joy; with the one bread gone, a second use fails.
        Assert.True(tree.UseDecoration(12));
        Assert.Equal(10, tree.JoyCurrent);
        Assert.False(tree.UseDecoration(12));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ATapOnALockedTileShowsTheLevelNeeded() {
        var host = StartPastTutorial();
        Assert.Equal(2, Player.Current.Entities.GetEntities<EntityLocked>().Count);
        TapOnMap(host, "locked");
        // The text names the level one past the last entry in the experience table.
        Assert.Contains("SoaringText/Text \"Level " + (PlayerExperience.instance.levels.Length + 1) + " needed\"", Screen(host));
        Player.Current.Save(true);
        StartGame();
        // Both locked tiles are still on the map after a save and reload.
        Assert.Equal(2, Player.Current.Entities.GetEntities<EntityLocked>().Count);
    }
}
