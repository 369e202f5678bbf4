/*
 * Moves an old cached profile into the current player. The cache holds string fields such as
 * "lang", "profile", "items", "entities" and "terrains", read after ServerDataTransfer loads it
 * under prefix. Profiles below level 5 are discarded. Otherwise the steps run in a fixed order:
 * level and experience, then custom data, items, entities, quests and tutorials, and map areas.
 * Both return paths of Load delete the old PlayerPrefs keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Plugins;
using UnityEngine;
using Mimenia.SDK.Tutorial;
using FTW;


public static class ProfileConverter
{
    /// <summary>
    /// Receives the count of the "last-id" item entry in UnserializeItems.
    /// </summary>
    private static int last_id = 0;

    /// <summary>
    /// True while the "data" key exists; both return paths of Load delete it.
    /// </summary>
    public static bool OldProfile
    {
        get { return PlayerPrefs.HasKey("data"); }
    }

    public static bool Load()
    {
        ServerDataTransfer.getDataFromPref(prefix, "data");
	    string serverLoaded = prefix;
        string lang = ServerDataTransfer.getCachedString(serverLoaded, "lang").ToLower();
        // Only four codes are mapped; any other value switches to English.
        switch (lang)
        {
            case "ru":
                Language.SwitchLanguage(LanguageCode.RU);
                break;
            case "jap":
                Language.SwitchLanguage(LanguageCode.JA);
                break;
            case "kor":
                Language.SwitchLanguage(LanguageCode.KO);
                break;
            case "po":
                Language.SwitchLanguage(LanguageCode.PT);
                break;
            default:
                Language.SwitchLanguage(LanguageCode.EN);
                break;
        }

        string profileDefault = ServerDataTransfer.getCachedString(serverLoaded, "profile");
        var profile = new JSONObject(profileDefault);

        int defaultLevel;
        if (profile.GetField("level") != null)
        {
            defaultLevel = (int)profile.GetField("level").n;
        }
        else
        {
            defaultLevel = 0;
        }

        // A missing level counts as 0. Any profile below level 5 is deleted without applying
        // anything, and false is returned.
        if (defaultLevel < 5)
        {
            PlayerPrefs.DeleteKey("data");
            PlayerPrefs.DeleteKey("work_data");
            return false;
        }

        string Version = ServerDataTransfer.getCachedString(serverLoaded, "ver");
        Player.Current.VersionSaving = new GameVersion(Version);

        string items = ServerDataTransfer.getCachedString(serverLoaded, "items");
        string terrains = ServerDataTransfer.getCachedString(serverLoaded, "terrains");

        string entities = ServerDataTransfer.getCachedString(serverLoaded, "entities");

        string store = ServerDataTransfer.getCachedString(serverLoaded, "store");
        string home = ServerDataTransfer.getCachedString(serverLoaded, "home");

        // The profile must go first because it sets Player.Current.level, which quest completion
        // and entity repair depend on. PlayerData.Deserialize(null) empties the custom data and
        // passes null to every registered deserializer.
        UnserializeProfile(profileDefault);
        Player.Current.GetComponent<PlayerData>().Deserialize(null);
        UnserializeItems(items);
        UnSerializeEntities(entities, store, home);
        UnserializeQuests();
        LoadMap(terrains);

        PlayerPrefs.DeleteKey("data");
        PlayerPrefs.DeleteKey("work_data");

        return true;
    }
    
    /// <summary>
    /// The stored experience is a lifetime total, so the thresholds of every completed level are
    /// subtracted and the result is clamped at 0. Example: level 3 with 500 experience,
    /// levels[1]=200 and levels[0]=100, leaves 200.
    /// </summary>
    private static void UnserializeProfile(string serializedProfile)
    {
        JSONObject profile = new JSONObject(serializedProfile);

        var xp = 0;
        var level = 0;

        if (profile.HasField("experience"))
        {
            xp = (int)profile.GetField("experience").n;
        }
        else
        {
            xp = 0;
        }

        if (profile.GetField("level") != null)
        {
            level = (int)profile.GetField("level").n;
        }
        else
        {
            level = 0;
        }

        Player.Current.level = level;

        //Calc level experience

        for (int a = level - 2; a >= 0; a--)
        {
            xp -= PlayerExperience.instance.levels[a].experience;
        }

        if (xp <= 0)
        {
            xp = 0;
        }

        Player.Current.Items.AddItem(ItemDatabase.instance.expId, xp, null, StatisticTag.PROFILE, ProcessMethod.DirectCount, DisplayType.Hidden);
    }

    /// <summary>
    /// Marks as complete every story quest whose Level is at or below the player's level. Every
    /// tutorial whose save key contains "tut" is marked as played once.
    /// </summary>
    private static void UnserializeQuests()
    {
        foreach (QuestData q in Player.Current.Quests.QuestsStory.Quests)
        {
            if (Player.Current.level >= q.Level)
            {
                Player.Current.Quests.QuestsStory.MarkComplete(q);
            }
        }

        foreach (Tutorial t in Tutorial.Existing)
        {
            if (t.SavegameKey.Contains("tut"))
            {
                Tutorials.PlayeCountSet(t, 1);
            }
        }
    }
    
    private static string prefix = "profile_FarmTown_";

    private static readonly string STORAGE_CAPACITY_NAME = "storage-cap";
    
    /// <summary>
    /// Only entries with a "type" are read. "storage-cap" resizes storage and "last-id" sets
    /// last_id. Any other name is looked up and added directly as a hidden count. Unknown names and
    /// exceptions are logged so the remaining entries still load.
    /// </summary>
    private static void UnserializeItems(string serializedItems)
    {
        JSONObject items = new JSONObject(serializedItems);
        foreach (JSONObject e in items.list)
        {
            if (e.HasField("type"))
            {
                string itemName = e.GetField("type").str.Trim();
                int itemCount = (int) e.GetField("count").n;
                if (string.IsNullOrEmpty(itemName))
                {
                    Debug.Log("empty item name in " + e);
                }
                else if (itemName == STORAGE_CAPACITY_NAME)
                {
                    UpdateStorage(itemCount);
                }
                else if (itemName == LAST_ID_NAME)
                {
                    last_id = itemCount;
                }
                else
                {
                    var data = ItemDatabase.instance.GetByName(itemName);
                    try
                    {
                        if (data != null)
                            Player.Current.Items.AddItem(data.id, itemCount, null, StatisticTag.PROFILE,
                                ProcessMethod.DirectCount, DisplayType.Hidden);
                        else
                            Debug.LogError("item not found: " + itemName);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError("Error loading " + itemName + ": " + ex.Message);
                    }
                }
            }
        }
    }

    private static readonly string LAST_ID_NAME = "last-id";

    private static void UpdateStorage(int cap)
    {
        Debug.Log("Storage cap " + cap);
        Player.Current.Items.RecalcStorage(cap);
    }


    /// <summary>
    /// Each enabled terrain number enables its owner area and every area whose OwnerIndex matches.
    /// Apply runs once after all entries.
    /// </summary>
    private static void LoadMap(string serializedMap)
    {
        //Named "terrains" at the new profile
        JSONObject profile = new JSONObject(serializedMap);
        foreach (JSONObject e in profile.list)
        {
            var num = (int)e.GetField("terrainNumber").n;
            var enabled = e.HasField("terrainEnabled") && e.GetField("terrainEnabled").b;
            if (enabled)
            {
                var owner = AreaManager.instance[num];
                if (owner != null)
                {
                    owner.Set(true, false);
                }

                foreach (var area in AreaManager.instance.Areas)
                {
                    if (area.OwnerIndex == num)
                    {
                        area.Set(true, false);
                    }
                }
            }
        }

        AreaManager.instance.Apply();
    }

    /// <summary>
    /// A case-insensitive exact name match returns at once. Otherwise one id is picked at random
    /// among names containing the name followed by "_". Example: "tree" with "tree_oak" and
    /// "tree_pine" returns either id. No match returns -1.
    /// </summary>
    private static int eid(string pName)
    {
        EntityDatabase ed = EntityDatabase.instance;
        List<int> eids = new List<int>();
        pName = pName.ToLower().Trim();
        foreach (var t in ed.entries)
        {
            if ((t != null) && !string.IsNullOrEmpty(t.name))
            {
                if (t.name.ToLower().Equals(pName))
                {
                    return t.id;
                }

                if (t.name.ToLower().Contains(pName + "_"))
                {
                    eids.Add(t.id);
                }
            }
        }

        if (eids.Count > 0)
        {
            return eids[UnityEngine.Random.Range(0, eids.Count)];
        }

        return -1;
    }

    /// <summary>
    /// Returns the recipe whose item name matches exactly, case included. Returns null when the
    /// entity has no job queue settings.
    /// </summary>
    private static ItemCraftData GetJob(EntityData ed, string pName)
    {
        ComponentJobQueueSettings jobSetts = ed.GetSettings<ComponentJobQueueSettings>();
        if (jobSetts == null)
        {
            return null;
        }

        foreach (var t in jobSetts.RecipeList)
        {
            if (t.Item.name.Equals(pName))
            {
                return t;
            }
        }

        return null;
    }

    /// <summary>
    /// One-shot handler: it unsubscribes, then returns home without the loading guard.
    /// </summary>
    private static void Loaded(EntitiesController obj)
    {
        EntitiesController.OnLoaded -= Loaded;
        Players.ReturnHome(false);
    }

    /// <summary>
    /// Clears the player's entities, then adds the store and home records to the entity list. Their
    /// IDs are replaced with the IDs of matching existing entities, and "Home" is renamed to
    /// "House". Each record is then placed, repaired and filled with drops. Legacy default entities
    /// that the profile does not list are destroyed afterwards.
    /// </summary>
    private static void UnSerializeEntities(string serializedEntities, string storageSerialized,
        string homeSerialized)
    {
        Player.Current.Entities.Deserialize(null);
        List<ushort> defs = new List<ushort>();
        JSONObject entities = new JSONObject(serializedEntities);
        JSONObject storage = new JSONObject(storageSerialized);
        //Modder it returns only lower case store name
        var storeEnt = Player.Current.Entities.GetEntity("store");
        if (storeEnt != null)
        {
            storage.SetField("ID", new JSONObject(storeEnt.ID));
        }

        entities.Add(storage);
        //Modder it returns store name home house name because of the remaked entity name (home -> house)
        JSONObject home = new JSONObject(homeSerialized.Replace("Home", "House"));
        var homeEnt = Player.Current.Entities.GetEntity("House");
        if (homeEnt != null)
        {
            home.SetField("ID", new JSONObject(homeEnt.ID));
        }

        entities.Add(home);
        foreach (JSONObject e in entities.list)
        {
            if (e.HasField("asset") && e.HasField("ID"))
            {
                string assetName = e.GetField("asset").str;
                int id = (int) e.GetField("ID").n;
                int entityId = eid(assetName);
                // Old coordinates are scaled by 4, then shifted by half the footprint below.
                // Example: X 2.5 with Size.x 3 becomes 10, then 11.
                int posX = (int) (e.GetField("X").n * 4);
                int posZ = (int) (e.GetField("Z").n * 4);
                string table;
                table = e.HasField("table") ? e.GetField("table").str : string.Empty;
                string state = "idle";
                if (e.HasField("state"))
                {
                    // ToString keeps the JSON quotes, which is why quotes are stripped from the
                    // item names below and from the state before it is compared with "broken".
                    state = e.GetField("state").ToString();
                    // The state is appended as the last table token, so it passes through the same
                    // token filter as the item names.
                    table += (";" + state);
                }

                string[] items = table.Split(';');
                // A missing slotAvail gives 1 slot.
                int slots = (e.HasField("slotAvail") ? (int) e.GetField("slotAvail").n : 0) + 1;
                if (entityId >= 0)
                {
                    EntityData entData = EntityDatabase.instance[entityId];
                    if (entData != null)
                    {
                        ComponentMapObjectSettings entSettings = entData.GetSettings<ComponentMapObjectSettings>();
                        if (entSettings != null)
                        {
                            posX = (int) (entSettings.Size.x * 0.5f + posX);
                            posZ = (int) (entSettings.Size.z * 0.5f + posZ);
                        }

                        // IDs below 1000 are default entities, resolved with the flag set and
                        // remembered in defs. Higher IDs are offset by 1000, so 1005 resolves from
                        // 5.
                        bool entDefault = id < 1000;
                        ushort actualID = entDefault
                            ? EntityID.GetValue((ushort) id, true)
                            : EntityID.GetValue((ushort) (id - 1000));
                        if (entDefault)
                        {
                            defs.Add(actualID);
                        }

                        EntityBase ent = Player.Current.Entities.GetEntityByID(actualID);
                        // A default entity must already exist and is skipped otherwise. A
                        // non-default entity is created at the computed position.
                        if (ent == null)
                        {
                            if (entDefault)
                            {
                                Debug.LogWarning("Default entity " + entData.name + "( " + id +
                                                 " ) is default, not does not exists within profile");
                                continue;
                            }

                            ent = EntityBase.Create(entData, new Vector3(posX, 0, posZ), actualID);
                        }
                        else
                        {
                            ent.ViewObjectPosition = new Vector3(posX, 0, posZ);
                        }

                        EntityDatabase.IUnlockable unlockable = ent as EntityDatabase.IUnlockable;
                        // Repair state is set only once the player has reached the unlock level.
                        // Any state other than "broken", with quotes stripped, counts as repaired.
                        if (unlockable != null && Player.Current.level >= unlockable.GetUnlockLevel())
                        {
                            unlockable.IsRepaired = state.Replace("\"", string.Empty) != "broken";
                        }

                        ComponentJobQueueData dataJobs = ent.GetData<ComponentJobQueueData>();
                        if (dataJobs != null)
                        {
                            dataJobs.SetSlotCount((byte) slots);

                            if (items.Length > 0)
                            {
                                List<EntityDrop> drops = new List<EntityDrop>();
                                foreach (string pName in items)
                                {
                                    string str = pName.ToLower().Trim().Replace("\"", string.Empty);
                                    // State words are never turned into drops. "dead" removes the
                                    // lives of a collectable. Each other token becomes one drop
                                    // with count 1.
                                    if (!string.IsNullOrEmpty(str) && str != "idle" && str != "experience" && str != "ready" && str != "dead")
                                    {
                                        var job =
                                            GetJob(entData, pName);

                                        ItemData data = ItemDatabase.instance.GetByName(str);
                                        if (data != null)
                                        {
                                            drops.Add(new EntityDrop(data, 1));
                                        }
                                        else
                                        {
                                            Debug.LogWarning("item " + pName + " not found ");
                                        }
                                    }else if (str == "dead" && ent is EntityCollectable)
                                    {
                                        (ent as EntityCollectable).ForceLivesRemove();
                                    }
                                }

                                if (drops.Count > 0)
                                {
                                    dataJobs.SetDrop(drops.ToArray());
                                }
                            }
                            else
                            {
                                Debug.LogWarning("entity " + ent.name + " have no table but have state " + table);
                            }
                        }
                    }
                    else
                    {
                        Debug.LogWarning("entity not found! " + assetName);
                    }
                }
                else
                {
                    Debug.LogWarning("entity not found " + assetName);
                }
            }
            else
            {
                Debug.LogWarning("stange entity " + e);
            }
        }

        // Entities were created with explicit IDs, so the max ID is recalculated before any new
        // ones are made.
        Player.Current.Entities.RecalculateMaxID();

        List<EntityBase> ents = Player.Current.Entities.GetEntities<EntityBase>();

        // Walks from the end and destroys legacy default entities whose ID is not in defs.
        // Defaults without Defaults data are left untouched.
        for (int a = ents.Count - 1; a >= 0; a--)
        {
            EntityBase ent = ents[a];
            if (ent.IsDefault)
            {
                if (ent.Defaults == null)
                {
                    continue;
                }

                if (ent.Defaults.IsLegacy)
                {
                    if (!defs.Contains(ent.ID))
                    {
                        ent.Destroy(false, true);
                    }
                }
            }
        }

        // Makes the daily entity visible again after the conversion.
        EntityDaily dailyent = Player.Current.Entities.GetEntity<EntityDaily>();
        if (dailyent != null)
        {
            dailyent.IsForcedHidden = false;
        }
    }
}
