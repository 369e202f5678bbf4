using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

/// <summary>
/// Goods lying on the map (a good an order asks for that the player can get nowhere else): it
/// shows the item's icon, and a tap (its ClickerObject) gives the goods to the home player.
/// </summary>
[RequireComponent(typeof(ClickerObject))]
public class ItemObject : MonoBehaviour
{
    public Item Item { get; private set; }

    /// <summary>
    /// Lays _item at _position on the map.
    /// </summary>
    public static ItemObject Create(Item _item, Vector3 _position)
    {
        var view = new GameObject("ItemObject " + _item.name);
        view.layer = LayersManager.clickableLayer;
        view.transform.position = _position;
        view.AddComponent<BoxCollider>();
        view.AddComponent<SpriteRenderer>().sprite = _item.Data != null ? _item.Data.icon : null;

        var clicker = view.AddComponent<ClickerObject>();
        var itemObject = view.AddComponent<ItemObject>();
        itemObject.Item = new Item(_item);
        clicker.OnCollectThis += itemObject.Collect;
        return itemObject;
    }

    private void Collect()
    {
        Player.Current.Items.AddItems(new[] { Item }, gameObject, StatisticTag.QUEST, ProcessMethod.Drop);
    }
}
