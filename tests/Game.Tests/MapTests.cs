using Mimenia.SDK.GUI;
using Pathfinding;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class MapTests : EngineTest {
    static GraphNode NodeAt(Vector3 _position) {
        return AstarPath.active.astarData.gridGraph.GetNodesInArea(new Bounds(_position, new Vector3(0.5f, 1, 0.5f)))[0];
    }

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
        new GameObject("Grass").transform.position = new Vector3(-6.5f, 0, -6.5f);
        host.Execute("wait 0.1");
        Assert.Same(house, NodeAt(house.transform.position).mapObject);
        Assert.False(NodeAt(house.transform.position).Walkable);

        host.Execute("tap House");
        host.Execute("wait 0.1");
        Assert.Same(house, Map.instance.Selected);

        host.Execute("tap Grass");
        host.Execute("wait 0.1");
        Assert.Null(Map.instance.Selected);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ADropOnATakenPlaceIsPutBackAndADropOnAFreeOneMovesTheCells() {
        var host = StartGame();
        host.Execute("wait 1");
        var shed = Place("Shed", new Vector3(0.5f, 0, 0.5f));
        var barn = Place("Barn", new Vector3(3.5f, 0, 0.5f));
        host.Execute("wait 0.1");
        int accepted = 0, cancelled = 0;

        barn.StartDrag(() => accepted++, () => cancelled++);
        Map.instance.DragTo(new Vector3(0.7f, 0, 0.2f));
        Assert.False(Map.instance.DragAccept());
        Assert.Equal((0, 1), (accepted, cancelled));
        Assert.Equal(new Vector3(3.5f, 0, 0.5f), barn.transform.position);
        Assert.Same(shed, NodeAt(shed.transform.position).mapObject);

        barn.StartDrag(() => accepted++, () => cancelled++);
        Map.instance.DragTo(new Vector3(6.2f, 0, 0.9f));
        Assert.True(Map.instance.DragAccept());
        Assert.Equal((1, 1), (accepted, cancelled));
        Assert.Equal(new Vector3(6.5f, 0, 0.5f), barn.transform.position);
        Assert.True(NodeAt(new Vector3(3.5f, 0, 0.5f)).Walkable);
        Assert.Same(barn, NodeAt(barn.transform.position).mapObject);
        Assert.Null(Map.instance.CurrenltyDragged);
    }

    [Fact]
    public void ALockedAreaBesideTheOpenOneIsBoughtByATapAndStaysOpen() {
        var host = StartGame();
        host.Execute("wait 1");
        new GameObject("Field").transform.position = new Vector3(6, 0, 6);
        host.Execute("tap Field");
        host.Execute("screen");
        Assert.Contains("UIExtendBigAreaInterface/Items/Item(Clone)/Count \"100/72\"", Output.ToString());

        host.Execute("tap UI/UIExtendBigAreaInterface/Ok");
        Assert.True(AreaManager.instance[1].Unlocked);
        Assert.False(GUIManager.IsWindowOpened<UIExtendBigAreaInterface>());
        host.Execute("quit");

        StartGame().Execute("wait 1");
        Assert.True(AreaManager.instance[1].Unlocked);
        Assert.False(AreaManager.instance[2].Unlocked);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnAreaAboveThePlayersLevelShowsTheLevelAndNoPrice() {
        var host = StartGame();
        host.Execute("wait 1");
        new GameObject("Meadow").transform.position = new Vector3(6, 0, -6);
        host.Execute("tap Meadow");
        host.Execute("screen");
        Assert.Contains("\"Level 3 needed\"", Output.ToString());
        Assert.False(GUIManager.IsWindowOpened<UIExtendBigAreaInterface>());
    }

    [Fact]
    public void AUnitWalksAroundAWallOfMapObjectsToItsPoint() {
        var host = StartGame();
        host.Execute("wait 1");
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
        for (int i = 0; i < 1000 && !stopped; i++) {
            Engine.Step();
            farthest = Mathf.Max(farthest, Mathf.Abs(walker.transform.position.z));
        }
        Assert.True(stopped);
        Assert.True(farthest > 6);
        Assert.True((walker.transform.position - new Vector3(1.5f, 0, 0.5f)).magnitude < 0.2f);
    }
}
