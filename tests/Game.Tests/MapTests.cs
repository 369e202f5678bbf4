/*
 * Plays the map through the host: placing, selecting, dragging and moving map objects, buying and
 * clearing locked areas, unit pathing, yard wandering, entity tap voting and camera zoom on
 * rotation. MapObjects are placed at cell centres (values ending in .5), so NodeAt finds one grid
 * node under them. A short wait after placing lets an object take its cells before the grid is
 * read. Saves and restarts check that area unlocks and entity flips persist.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Pathfinding;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class MapTests : EngineTest {
    static GraphNode NodeAt(Vector3 _position) {
        // The box is half a cell wide, so when centred on a cell centre it holds one node. It
        // takes the first node and throws if the area has none.
        return AstarPath.active.astarData.gridGraph.GetNodesInArea(new Bounds(_position, new Vector3(0.5f, 1, 0.5f)))[0];
    }

    /// <summary>
    /// A bare MapObject on a new object, placed but not yet holding cells until a frame passes.
    /// </summary>
    static MapObject Place(string _name, Vector3 _position) {
        var go = new GameObject(_name);
        go.transform.position = _position;
        return go.AddComponent<MapObject>();
    }

    [Fact]
    public void AMapObjectTakesItsCellIsSelectedByATapAndDeselectedByATapBesideIt() {
        var host = StartGame();
        host.Execute("wait 1");
        var house = Place("House", new Vector3(2.5f, 0, 3.5f));
        host.Execute("wait 0.1");
        Assert.Same(house, NodeAt(house.transform.position).mapObject);
        // The placed object is written into its node and makes that node unwalkable.
        Assert.False(NodeAt(house.transform.position).Walkable);

        TapOnMap(host, "House");
        host.Execute("wait 0.1");
        Assert.Same(house, Map.instance.Selected);
        var frame = GameObject.Find("Map/Selection/Frame");
        Assert.True(frame.activeSelf);

        TapOnMap(host, "Map/Areas/Area0");
        host.Execute("wait 0.5");
        Assert.Null(Map.instance.Selected);
        Assert.False(frame.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ADropOnATakenPlaceOrOnLockedLandIsPutBackAndADropOnAFreeOneMovesTheCells() {
        var host = StartGame();
        host.Execute("wait 1");
        var shed = Place("Shed", new Vector3(-5.5f, 0, 0.5f));
        var barn = Place("Barn", new Vector3(-8.5f, 0, 0.5f));
        host.Execute("wait 0.1");
        int accepted = 0, cancelled = 0;

        // The first point falls in the shed's cell, which spans x -6 to -5 and z 0 to 1. The
        // second falls on locked land. Each drop is refused, the barn is put back and the cancel
        // callback runs.
        foreach (var taken in new[] { new Vector3(-5.3f, 0, 0.2f), new Vector3(6.2f, 0, 0.9f) }) {
            barn.StartDrag(() => accepted++, () => cancelled++);
            Map.instance.DragTo(taken);
            Assert.False(Map.instance.DragAccept());
            Assert.Equal(new Vector3(-8.5f, 0, 0.5f), barn.transform.position);
        }
        Assert.Equal((0, 2), (accepted, cancelled));
        Assert.Same(shed, NodeAt(shed.transform.position).mapObject);

        // Dragged by the finger and let go over a free place, it is put down there.
        new GameObject("Spot").transform.position = new Vector3(-2.2f, 0, 0.9f);
        barn.StartDrag(() => accepted++, () => cancelled++);
        host.Execute("drag Barn Spot");
        // A finger drag over a free spot calls accept once and snaps the barn to the centre of the
        // cell, (-2.5, 0, 0.5). It frees the old cell and leaves nothing being dragged.
        Assert.Equal((1, 2), (accepted, cancelled));
        Assert.Equal(new Vector3(-2.5f, 0, 0.5f), barn.transform.position);
        Assert.True(NodeAt(new Vector3(-8.5f, 0, 0.5f)).Walkable);
        Assert.Same(barn, NodeAt(barn.transform.position).mapObject);
        Assert.Null(Map.instance.CurrenltyDragged);
    }

    [Fact]
    public void AMovedObjectsOldCellsAreFreeAgainForTheClickers() {
        var host = StartGame();
        host.Execute("wait 1");
        // The private visibleNodes array is read by reflection, and its element 0 is the list of
        // free cells whose count is watched.
        var cells = typeof(MapSimple).GetField("visibleNodes", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        var free = (System.Collections.IList)((System.Array)cells.GetValue(MapSimple.Instance)).GetValue(0);
        int count = free.Count;
        var barn = Place("Barn", new Vector3(-8.5f, 0, 0.5f));
        host.Execute("wait 0.1");
        int taken = count - free.Count;
        Assert.True(taken > 0);
        barn.StartDrag(null, null);
        Map.instance.DragTo(new Vector3(-2.2f, 0, 0.9f));
        Assert.True(Map.instance.DragAccept());
        // After the move the free count is the same as before it: the old cells return and the new
        // ones are taken.
        Assert.Equal(count - taken, free.Count);
    }

    [Fact]
    public void ALockedAreaBesideTheOpenOneIsBoughtByATapClearedByAMowerAndStaysOpen() {
        var host = StartPastTutorial();
        host.Execute("wait 1");
        // Each locked area has its fence, floor and price tag, as the editor made them.
        var borders = GameObject.Find("Map/Areas/borders").transform;
        Assert.NotNull(borders.Find("Area1|Area0"));
        Assert.NotNull(borders.Find("Area1floor"));
        TapOnMap(host, "Map/Areas/Area1");
        host.Execute("screen");
        // Both locked areas carry a price tag of 72. The window shows the coins held against the
        // coins needed as 100/72.
        Assert.Contains("Map/Areas/borders/Area1tag/Price \"72\"", Output.ToString());
        Assert.Contains("Map/Areas/borders/Area2tag/Price \"72\"", Output.ToString());
        Assert.Contains("UIExtendBigAreaInterface/Items/Item(Clone)/Count \"100/72\"", Output.ToString());

        // Paid, the area is cleared for a quarter of a second a cell by a mower walking in it.
        host.Execute("tap UI/UIExtendBigAreaInterface/Ok");
        var area = AreaManager.instance[1];
        // Paying takes 72 of the 100 coins, leaving 28. The area stays locked until the clearing
        // is done.
        Assert.Equal(28, (int)Player.Current.Items.Coins.Count);
        Assert.False(area.Unlocked);
        host.Execute("wait 0.1");
        var mower = GameObject.Find("mower").transform;
        float walked = 0;
        // Until game time 11 every step must keep the mower inside the area, and the distance it
        // covers is summed.
        for (var last = mower.position; Time.time < 11; last = mower.position) {
            Engine.Step();
            walked += (mower.position - last).magnitude;
            Assert.True(area.IsInside(mower.position));
        }
        Assert.True(walked > 5);

        // After the clearing time a tap on the area unlocks it and the mower goes.
        host.Execute("wait 27");
        TapOnMap(host, "Map/Areas/Area1");
        Assert.True(area.Unlocked);
        host.Execute("wait 1");
        Assert.Null(GameObject.Find("mower"));
        // Open, its border goes but for the fence it shares with the locked one.
        foreach (var name in new[] { "Area1tag", "Area1floor", "Area1|Area0", "Area1" })
            Assert.False(borders.Find(name)?.gameObject.activeSelf ?? false);
        Assert.True(borders.Find("Area1|Area2").gameObject.activeSelf);
        host.Execute("quit");

        // A fresh start must read the unlock from the save: area 1 stays open and area 2 keeps its
        // tag.
        StartGame().Execute("wait 1");
        Assert.True(AreaManager.instance[1].Unlocked);
        Assert.False(AreaManager.instance[2].Unlocked);
        borders = GameObject.Find("Map/Areas/borders").transform;
        Assert.False(borders.Find("Area1tag").gameObject.activeSelf);
        Assert.True(borders.Find("Area2tag").gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnAreaAboveThePlayersLevelShowsTheLevelAndNoPrice() {
        var host = StartGame();
        host.Execute("wait 1");
        TapOnMap(host, "Map/Areas/Area2");
        host.Execute("screen");
        Assert.Contains("\"Level 3 needed\"", Output.ToString());
        Assert.False(GUIManager.IsWindowOpened<UIExtendBigAreaInterface>());
    }

    [Fact]
    public void AUnitWalksAroundAWallOfMapObjectsToItsPoint() {
        var host = StartGame();
        host.Execute("wait 1");
        // The cells run z from -5.5 to 5.5 at x = -3.5, so the wall spans z -6 to 6 between the
        // walker and its target.
        for (int z = -6; z < 6; z++)
            Place("Wall" + z, new Vector3(-3.5f, 0, z + 0.5f));
        var walker = new GameObject("Walker");
        walker.transform.position = new Vector3(-8.5f, 0, 0.5f);
        var unit = walker.AddComponent<TownUnit>();
        unit.MoveAroundWithNavigator = true;
        host.Execute("wait 0.1");
        bool stopped = false;
        unit.OnStop += _u => stopped = true;

        Assert.True(unit.Move(new Vector3(1.5f, 0, 0.5f)));
        float farthest = 0;
        // Steps are capped at 1000. A path round the wall's end is shown by the walker reaching
        // |z| > 6.
        for (int i = 0; i < 1000 && !stopped; i++) {
            Engine.Step();
            farthest = Mathf.Max(farthest, Mathf.Abs(walker.transform.position.z));
        }
        Assert.True(stopped);
        Assert.True(farthest > 6);
        Assert.True((walker.transform.position - new Vector3(1.5f, 0, 0.5f)).magnitude < 0.2f);
    }

    [Fact]
    public void AYardAnimalWandersInsideItsYardWhereverTheYardStands() {
        var host = StartGame();
        host.Execute("wait 1");
        var yard = new GameObject("Yard");
        yard.transform.position = new Vector3(6, 0, 6);
        // The yard's box spans 5 to 7 on x and z. The checks allow half a unit beyond it on each
        // side.
        yard.AddComponent<BoxCollider>().size = new Vector3(2, 1, 2);
        var animal = new GameObject("Animal");
        animal.transform.SetParent(yard.transform, false);
        var unit = animal.AddComponent<YardUnit>();
        unit.appearance = animal.AddComponent<UnitAppearance2D>();
        unit.AutomaticWalkTarget = yard;
        bool moved = false;
        for (int i = 0; i < 30; i++) {
            host.Execute("wait 1");
            moved |= animal.transform.localPosition != Vector3.zero;
            Assert.InRange(animal.transform.position.x, 4.5f, 7.5f);
            Assert.InRange(animal.transform.position.z, 4.5f, 7.5f);
        }
        Assert.True(moved);
    }

    [Fact]
    public void AnEntitysTapFollowsItsStrongestClickableVoteAndItsFirstHandlerAndItsMirroringIsSaved() {
        var host = StartGame();
        host.Execute("wait 1");
        var house = EntityBase.Create(EntityDatabase.instance[1], new Vector3(-6, 0, 4));
        house.ViewObjectCreate();
        var map = house.GetData<ComponentMapObjectData>();
        host.Execute("wait 0.1");

        // A false vote of weight 1 is enough to stop selection while it is the only vote.
        map.IsClickableSet(this, false, 1);
        TapOnMap(host, "house");
        Assert.Null(Map.instance.Selected);
        // A true vote of weight 5 outweighs it, so the tap now reaches the select handlers.
        map.IsClickableSet(map, true, 5);
        bool asked = false;
        // The handler records the flag it is given and returns false, and the tap then selects the
        // object.
        map.OnSelectFirst += _first => { asked = _first; return false; };
        TapOnMap(host, "house");
        Assert.True(asked);
        Assert.Same(map.mapObject, Map.instance.Selected);

        // Once a second handler returning true is added, the next tap selects nothing.
        map.OnSelectFirst += _first => true;
        Map.instance.Selected.Deselect();
        TapOnMap(host, "house");
        Assert.Null(Map.instance.Selected);

        map.mapObject.IsFlipped = true;
        Player.Current.Save(true);
        StartGame();
        // The flip is saved and read back under the entity's id "house" after a restart.
        Assert.True(Player.Current.Entities.GetEntity("house").GetData<ComponentMapObjectData>().IsFlipped);
    }
    [Fact]
    public void TurningTheDeviceSetsTheCamerasZoomLimitsForPortraitAndBackForLandscape() {
        var host = StartPastTutorial();
        // The camera is orthographic: its zoom is its half height of view.
        float Distance() { return GameCamera.instance.camera.orthographicSize; }
        host.Execute("wait 1");
        // With precision 1 the sizes are compared to one decimal place. The first turn goes to
        // portrait (19 to 26).
        Assert.Equal(19, Distance(), 1);
        host.Execute("turn");
        host.Execute("wait 1");
        Assert.Equal(26, Distance(), 1);
        GameCamera.instance.Zoom(GameCamera.ZoomLevel.Close, false);
        // The portrait close zoom is Lerp(12, 40, 0.35) = 12 + 28 × 0.35 = 21.8.
        Assert.Equal(Mathf.Lerp(12, 40, 0.35f), Distance(), 1);
        host.Execute("turn");
        host.Execute("wait 1");
        Assert.Equal(19, Distance(), 1);
        GameCamera.instance.Zoom(GameCamera.ZoomLevel.Close, false);
        // Back in landscape the close zoom is Lerp(8, 30, 0.25) = 8 + 22 × 0.25 = 13.5.
        Assert.Equal(Mathf.Lerp(8, 30, 0.25f), Distance(), 1);
    }
}
