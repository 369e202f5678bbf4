using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using UnityEngine;

public static partial class Extensions
{
    /// <summary>
    /// The kinds of things on the map that give an item.
    /// </summary>
    [Flags]
    public enum ProducerType
    {
        Entity = 1,
        Clicker = 2,
        NPC = 4,
        CristmasTree = 8,
        Achievement = 16
    }

    /// <summary>
    /// Something on the map that gives an item: its kind and its view.
    /// </summary>
    public class Producer
    {
        public ProducerType Type;
        public GameObject Object;
    }

    /// <summary>
    /// What on the current player's map gives the item, of the kinds in _types: the buildings whose
    /// jobs make it (Entity), the people whose orders pay it (NPC), the clickers that drop it
    /// (Clicker). Only those the map shows.
    /// </summary>
    public static List<Producer> GetProducers(this Item _item, ProducerType _types)
    {
        var producers = new List<Producer>();
        var player = Mimenia.SDK.Player.Current;
        if (_item == null || player == null)
            return producers;

        foreach (EntityBase entity in player.Entities.GetEntities<EntityBase>())
        {
            if (entity.ViewGameObject == null)
                continue;

            if ((_types & ProducerType.Entity) != 0 && Makes(entity.EntityData, _item.id))
                producers.Add(new Producer { Type = ProducerType.Entity, Object = entity.ViewGameObject });

            var npc = entity as EntityNPC;
            if ((_types & ProducerType.NPC) != 0 && npc != null && npc.Quest != null
                && npc.Quest.rewards.Contains(_r => _r.itemID == _item.id))
                producers.Add(new Producer { Type = ProducerType.NPC, Object = entity.ViewGameObject });
        }

        if ((_types & ProducerType.Clicker) != 0 && ClickerManager.Instance != null)
            foreach (ClickerObject clicker in ClickerManager.Instance.GetShown(_item.id))
                producers.Add(new Producer { Type = ProducerType.Clicker, Object = clicker.gameObject });

        return producers;
    }

    /// <summary>
    /// The entities of the database whose jobs make the item.
    /// </summary>
    public static List<EntityData> GetProducerTypes(this Item _item)
    {
        var types = new List<EntityData>();
        if (_item == null || EntityDatabase.instance == null)
            return types;
        foreach (EntityData data in EntityDatabase.instance.entries)
            if (Makes(data, _item.id))
                types.Add(data);
        return types;
    }

    private static bool Makes(EntityData _data, int _itemId)
    {
        if (_data == null || _data.Owner == null)
            return false;
        var jobs = _data.GetSettings<ComponentJobQueueSettings>();
        return jobs != null && jobs.GetRecipe(_itemId) != null;
    }
}
