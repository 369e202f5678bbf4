using Mimenia.SDK;
using UnityEngine;
using Xunit;

/// <summary>The player's entities as the save keeps them, and the buying rules of EntityData that count them.</summary>
public class EntityTests : EngineTest {
    [Fact]
    public void SavedEntitiesLoadBackAndCountTowardsTheShopPackLimits() {
        StartGame();
        var save = JsonObject.FromJson(PlayerPrefs.GetString(Player.SaveKey));
        save["ent"] = JsonObject.FromJson("{\"e\":[{\"eid\":1},{\"eid\":1},{\"eid\":1},{\"eid\":99}]}");
        PlayerPrefs.SetString(Player.SaveKey, save.ToJson());
        PlayerPrefs.Save();
        StartGame();

        var house = EntityDatabase.instance[1];
        Assert.Equal(3, Player.Current.Entities.GetEntities(house).Count);
        Assert.IsType<EntityDefault>(Player.Current.Entities.GetEntities(house)[0]);
        // The first pack's limit of three is reached; the next pack waits for level 3.
        Assert.Equal(EntityData.CanBuyResult.FailInsufficientLevel, (EntityData.CanBuyResult)house.CanBuy());
        Assert.Equal(120, (int)house.GetPrice().Count);
        Player.Current.level = 3;
        Assert.Equal(EntityData.CanBuyResult.Success, (EntityData.CanBuyResult)house.CanBuy());

        // The bakery needs two houses and five people: the three houses' two each.
        var bakery = EntityDatabase.instance[2];
        Assert.Equal(6, Player.Current.Population.Value);
        Assert.Equal(EntityData.CanBuyResult.Success, (EntityData.CanBuyResult)bakery.CanBuy());

        Player.Current.Save();
        // The three houses are saved (beside the map's broken lighthouse, kept as a default entity).
        var saved = (JsonArray)JsonObject.FromJson(PlayerPrefs.GetString(Player.SaveKey)).Get<JsonObject>("ent")["e"];
        Assert.Equal(3, saved.FindAll(_e => ((JsonObject)_e).Get("eid", 0) == 1).Count);
    }
}
