using System.IO;
using UnityEngine.StandIn;
using Xunit;

// The engine stand-in is one static world: the tests take turns in it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from a fresh engine, as a fresh start of the game.</summary>
public abstract class EngineTest {
    protected EngineTest() {
        Engine.Reset();
        UnityEngine.PlayerPrefs.DeleteAll();
        UnityEngine.PlayerPrefs.Save();
        File.Delete(ProfileServer.KeepPath);
        // The banner router's countdown to its window is static: each test's start arms it anew, as a fresh program's does.
        typeof(Mimenia.SDK.BannerRouter.BannerRouter).GetField("_timer", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, float.MaxValue);
        // So is the special offer running, which the main screen's button shows as it wakes: a fresh program has none.
        Mimenia.SDK.IAP.SpecialOffers.Offer = null;
        Mimenia.SDK.IAP.SpecialOffers.Timeout = -1;
    }

    /// <summary>Starts the game as the host does, writing what it prints into Output.</summary>
    protected GameHost StartGame() {
        var host = new GameHost(Output);
        host.Start();
        return host;
    }

    /// <summary>A new player who has played the start tutorial, so that no window of it opens.</summary>
    protected GameHost StartPastTutorial() {
        UnityEngine.PlayerPrefs.SetString(Mimenia.SDK.Player.SaveKey, "{\"tut\": {\"p\": {\"tut_start\": 1}}}");
        UnityEngine.PlayerPrefs.Save();
        return StartGame();
    }

    protected static Mimenia.SDK.Items.PlayerItems Items { get { return Mimenia.SDK.Player.Current.Items; } }

    /// <summary>Puts an entity of that id on the map beside the middle, with its view, and lets a frame show it.</summary>
    protected static Mimenia.SDK.Entities.EntityBase Place(GameHost _host, int _id) {
        var entity = Mimenia.SDK.Entities.EntityBase.Create(EntityDatabase.instance[_id], new UnityEngine.Vector3(-6, 0, 4));
        entity.ViewObjectCreate();
        _host.Execute("wait 0.1");
        return entity;
    }

    /// <summary>A tap on an object of the map. The town's people stand anywhere (the snowman, Santa stop where they took their
    /// order), before or behind others, and what stands before takes the tap: the others' colliders are off while it is made.</summary>
    protected static void TapOnMap(GameHost _host, string _path) {
        var target = UnityEngine.GameObject.Find(_path);
        var aside = Mimenia.SDK.Player.Current.Entities.GetEntities<Mimenia.SDK.Entities.EntityBase>().FindAll(n => target != null && n.ViewObject != null && n.ViewObject.GetComponent<UnityEngine.Collider>() != null && !target.transform.IsChildOf(n.ViewObjectTransform))
            .ConvertAll(n => n.ViewObject.GetComponent<UnityEngine.Collider>());
        aside.ForEach(c => c.enabled = false);
        _host.Execute("tap " + _path);
        aside.ForEach(c => c.enabled = true);
    }

    /// <summary>Closes the level-up windows that the rewards opened, as a player does.</summary>
    protected static void CloseLevelUps(GameHost _host) {
        for (int i = 0; i < 5 && Mimenia.SDK.GUI.GUIManager.Instance.GetWindow<UILevelUpInterface>().IsOpened; i++) {
            _host.Execute("tap UI/UILevelUpInterface/Close");
            _host.Execute("wait 1");
        }
    }

    protected readonly StringWriter Output = new StringWriter();
}
