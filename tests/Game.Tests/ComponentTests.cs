using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>Entities with the components their behaviour requires, as a yard and its animals use them.</summary>
public class ComponentTests : EngineTest {
    [Fact]
    public void AYardStartsWithItsAnimalsWhoseJobsRunAndComeBackFromTheSave() {
        StartGame();
        var yard = (EntityYard)EntityBase.Create(EntityDatabase.instance[3], Vector3.zero);
        // The sheepfold's own filter settings name the sheep and the least count, two.
        Assert.Equal(2, yard.Units.Count);
        EntityAnimal sheep = yard.Units[0];
        Assert.Same(EntityDatabase.instance[4], sheep.EntityData);
        Assert.Same(yard, sheep.Yard);
        // Shown, the yard shows its sheep in its view.
        EntityView view = yard.ViewObjectCreate();
        Assert.Same(view.ChildNode, sheep.ViewObject.Transform.parent);
        Assert.NotNull(view.GetComponent<MapObject>());

        EntityAnimal fed = null, produced = null;
        yard.OnFed += _a => fed = _a;
        yard.OnProduce += (_a, _job) => produced = _a;
        var jobs = sheep.GetData<ComponentJobQueueData>();
        jobs.AddJob(jobs.Settings.RecipeList[0]);
        Assert.Same(sheep, fed);
        Engine.Wait(4f);
        Assert.Null(produced);
        Engine.Wait(2f);
        Assert.Same(sheep, produced);
        Assert.True(jobs.GotDrop());

        // The yard keeps its animals by id; loaded back, it needs no new ones.
        Player.Current.Save(true);
        StartGame();
        var loaded = (EntityYard)Player.Current.Entities.GetEntity("sheepfold");
        Assert.Equal(2, Player.Current.Entities.GetEntities(EntityDatabase.instance[4]).Count);
        Assert.Equal(2, loaded.Units.Count);
        Assert.True(loaded.Units[0].GetData<ComponentJobQueueData>().GotDrop());
        Assert.False(loaded.Units[1].GetData<ComponentJobQueueData>().GotDrop());
    }

    [Fact]
    public void AFullYardTakesNoMoreAnimalsAndAnAnimalMovedLeavesItsYard() {
        StartGame();
        var first = (EntityYard)EntityBase.Create(EntityDatabase.instance[3], Vector3.zero);
        var second = (EntityYard)EntityBase.Create(EntityDatabase.instance[3], new Vector3(5, 0, 0));
        var extra = (EntityAnimal)EntityBase.Create(EntityDatabase.instance[4], Vector3.zero);
        first.UnitAdd(extra);
        // Three at most: a fourth is turned away.
        first.UnitAdd((EntityAnimal)EntityBase.Create(EntityDatabase.instance[4], Vector3.zero));
        Assert.Equal(3, first.Units.Count);

        // Moved, the animal leaves its yard and is fed for its new one only.
        second.UnitAdd(extra);
        Assert.Equal(2, first.Units.Count);
        Assert.Same(second, extra.Yard);
        EntityYard fedIn = null;
        first.OnFed += _a => fedIn = first;
        second.OnFed += _a => fedIn = second;
        var jobs = extra.GetData<ComponentJobQueueData>();
        jobs.AddJob(jobs.Settings.RecipeList[0]);
        Assert.Same(second, fedIn);
    }
}
