/*
 * Shows one required item's icon with a "held/needed" count for the current player, and colors the
 * count and picks an animation by whether the player holds enough. Init(Item) stores the item,
 * subscribes to the global items-updated event and draws. The event handler redraws only while the
 * object is active and only for a matching item id. OnEnable re-subscribes and replays the last
 * state, and OnDisable unsubscribes.
 */
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.DataBase.LocalStorage;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BoatBubble : GUIItem
{
    public Text  CountText;
    public SpriteRenderer  ItemImage;
    public Animation MyAnimation;
    private bool _enough;
    private Item _myItem;

    public bool  Active
    {
        set
        {
            gameObject.SetActive(value);
        }
    }

    public void Init(Item item)
    {
        // When the active player is not the current one, nothing is shown or subscribed, so the
        // bubble keeps its previous item and state.
        if (!Player.Active.IsCurrent()) return;

        Active = true;
        _myItem = item;
        
        
        // Removing before adding keeps a single subscription when Init is called again or after
        // OnEnable has already subscribed.
        PlayerItems.ItemsUpdatedEventGlobal -= PlayerItemsOnItemsUpdatedEventGlobal;
        PlayerItems.ItemsUpdatedEventGlobal += PlayerItemsOnItemsUpdatedEventGlobal;

        Init();
    }

    
    
    private void Init()
    {
        ItemImage.sprite = _myItem.Data.icon;
        int total = (int)_myItem.Count;
        int has = Player.Current.Items.ItemCount(_myItem.id);
        
        // Example: needed 3 and held 5 shows "5/3" in GoodColor and plays ClickIcoAnim; held 2
        // shows "2/3" in BadColor and plays ClickIcoStop.
        _enough = total <= has;
        
        CountText.color = _enough ? GoodColor : BadColor;
        CountText.text = has + "/" + total;
        
        MyAnimation.Play(_enough ? "ClickIcoAnim" : "ClickIcoStop");
    }
    

    void PlayerItemsOnItemsUpdatedEventGlobal(Player player, int pId, int pCount, StatisticTag pStatisticTag)
    {
        // Unity's equality reports a destroyed component as null, so a handler still attached to
        // the static event removes itself here.
        if (this == null)
        {
            Debug.LogError("Event called from destroyed object...");
            PlayerItems.ItemsUpdatedEventGlobal -= PlayerItemsOnItemsUpdatedEventGlobal;
            return;
        }


        if (gameObject.activeSelf)
        {
            if (_myItem != null && _myItem.id == pId)
            {
                Init();
                
            }
            
        }

        
    }

    private void OnEnable()
    {
        // This replays the stored _enough, which is false until Init has run once.
        MyAnimation.Play(_enough ? "ClickIcoAnim" : "ClickIcoStop");
        if (Player.Active.IsCurrent())
        {
            PlayerItems.ItemsUpdatedEventGlobal -= PlayerItemsOnItemsUpdatedEventGlobal;
            PlayerItems.ItemsUpdatedEventGlobal += PlayerItemsOnItemsUpdatedEventGlobal;
        }
        

    }

    private void OnDisable()
    {
        PlayerItems.ItemsUpdatedEventGlobal -= PlayerItemsOnItemsUpdatedEventGlobal;
    }
}
