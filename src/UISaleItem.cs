/*
 * A quantity picker for selling either a stack of items or several stored units for coins. Init
 * chooses which one, and Up and Down then change the amount between 1 and what the player owns,
 * updating the count text and price. SaleItem removes the goods, adds the coins and closes the
 * window. Closing always reopens the storage window.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using static Mimenia.SDK.Items.PlayerItems;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.Entities;

public class UISaleItem : WindowBase
{
    [SerializeField]
    private Button saleButton;
    [SerializeField]
    private Image itemImage;
    [SerializeField]
    private Text itemForLoadText;
    [SerializeField]
    private Text priceText;
    [SerializeField]
    private Button upButton;
    [SerializeField]
    private Button downButton;
    [SerializeField]
    private Button closeButton;

    /// <summary>
    /// Set in Awake, giving other code a handle to this window.
    /// </summary>
    public static UISaleItem Instance;
    private Item selectedItem;
    private EntityData selectedEntity;
    private int entityCount = 0;
    private Item priceItem;

    protected override void Awake ()
    {
        Instance = this;
        base.Awake ();
    }

    public override void OnOpen ()
    {
        saleButton.onClick.AddListener (SaleItem);
        upButton.onClick.AddListener (Up);
        downButton.onClick.AddListener (Down);
        closeButton.onClick.AddListener (() => Close ());
    }

    public override void OnClose ()
    {
        saleButton.onClick.RemoveAllListeners ();
        upButton.onClick.RemoveAllListeners ();
        downButton.onClick.RemoveAllListeners ();
        closeButton.onClick.RemoveAllListeners ();

        // Closing this window always reopens the storage window, on the storage of the goods sold.
        UINewStorage.Show (selectedItem != null ? Player.Current.Items.GetStorage (selectedItem.id) : null);
    }

    public void Init (Item item)
    {
        itemImage.sprite = item.Data.icon;
        double count = Player.Current.Items.ItemCount (item.id);
        // The picker starts at half the owned count, rounded down, or at 1 when exactly one is
        // owned. Owning 7 starts it at 3, and owning 0 starts it at 0.
        double allCount = count == 1 ? 1 : System.Math.Truncate (count / 2);
        itemForLoadText.text = string.Format ("{0}/{1}", allCount, count);
        priceText.text = (allCount * item.Data.BasicPrice).ToString ();
        selectedEntity = null;
        selectedItem = item;
        // The chosen amount is kept in the Count of the passed item, and the Up, Down and sale
        // steps all read it from there.
        selectedItem.Count = (int) allCount;
    }

    public void Init (EntityData entity)
    {
        itemImage.sprite = entity.icon;
        // count is the number of stored units that share this unit's id, and it is the upper limit
        // for entityCount.
        double count = Player.Current.Entities.GetEntitiesInStorage (entity.id).Count;
        double allCount = 1;
        itemForLoadText.text = string.Format ("{0}/{1}", allCount, count);

        Item price = entity.SellPrice ();

        int goodsCounter = Player.Current.Items.Coins.id;

        // Units sell for 75% of their sell price, paid in coins. A price in another item is first
        // converted at that item's BasicPrice: 3 items at BasicPrice 4 give 12 × 0.75 = 9 coins. A
        // price of 10 coins gives 7, because the cast truncates.
        priceItem = price.id != goodsCounter
            ? new Item (goodsCounter, (int) (price.Data.BasicPrice * (int)price.Count * 0.75f))
            : new Item (goodsCounter, (int) ((int)price.Count * 0.75f));

        priceText.text = (allCount * (int)priceItem.Count).ToString ();
        selectedItem = null;
        selectedEntity = entity;
        entityCount = 1;
    }

    void Up ()
    {
        if (selectedItem != null)
        {
            // The amount cannot rise above the owned count, which is read again on each press.
            if ((int) selectedItem.Count < Player.Current.Items.ItemCount (selectedItem.id))
            {
                selectedItem.Count++;
                itemForLoadText.text = string.Format ("{0}/{1}", selectedItem.Count,
                                                      Player.Current.Items.ItemCount (selectedItem.id));
                priceText.text = ((int) selectedItem.Count * selectedItem.Data.BasicPrice).ToString ();
            }
        }
        else if (selectedEntity != null)
        {
            int count = Player.Current.Entities.GetEntitiesInStorage (selectedEntity.id).Count;
            if (entityCount < count)
            {
                entityCount++;
                itemForLoadText.text = string.Format ("{0}/{1}", entityCount, count);
                priceText.text = (entityCount * (int) priceItem.Count).ToString ();
            }
        }
    }

    void Down ()
    {
        if (selectedItem != null)
        {
            // The amount never drops below 1.
            if ((int) selectedItem.Count > 1)
            {
                selectedItem.Count--;
                itemForLoadText.text = string.Format ("{0}/{1}", selectedItem.Count,
                                                      Player.Current.Items.ItemCount (selectedItem.id));
                priceText.text = ((int) selectedItem.Count * selectedItem.Data.BasicPrice).ToString ();
            }
        }
        else if (selectedEntity != null)
        {
            int count = Player.Current.Entities.GetEntitiesInStorage (selectedEntity.id).Count;
            if (entityCount > 1)
            {
                entityCount--;
                itemForLoadText.text = string.Format ("{0}/{1}", entityCount, count);
                priceText.text = (entityCount * (int) priceItem.Count).ToString ();
            }
        }
    }

    void SaleItem ()
    {
        if (selectedItem != null)
        {
            // The coin payout uses the same count × BasicPrice formula as the price text.
            Player.Current.Items.RemoveItem (selectedItem, gameObject, StatisticTag.UISalesItem);
            Player.Current.Items.AddItem (Player.Current.Items.Coins.id, (int) selectedItem.Count * selectedItem.Data.BasicPrice, gameObject,
                                          StatisticTag.UISalesItem, ProcessMethod.Reject);
        }
        else if (selectedEntity != null)
        {
            // Units are removed one at a time, entityCount times, and then paid together at the
            // per-unit coin price from Init.
            for (int i = 0; i < entityCount; i++)
            {
                Player.Current.Entities.RemoveEntityFromStorage (selectedEntity);
            }

            Player.Current.Items.AddItem (Player.Current.Items.Coins.id, entityCount * (int) priceItem.Count, gameObject,
                                          StatisticTag.UISalesItem, ProcessMethod.Reject);
        }

        // Close triggers OnClose, which shows the storage window again.
        Close ();
    }
}
