/*
 * Popup that offers a storage capacity upgrade. The static Show overloads pick a storage, either
 * directly or through GetStorageTight for the items being added, store it with its view object and
 * open the window. TryOpen refuses to open without a storage. OnOpen fills the title, progress
 * bar, text and one price element per upgrade item. The extend button tries the upgrade and then
 * closes the window. If the upgrade fails, it goes through Payment.PurchaseShortage with a retry
 * callback and a bank fallback.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using static Mimenia.SDK.Items.PlayerItems;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Plugins;

/// <summary>
/// Small popup window for adding new capacity to segmented storages and opened when user tries to add more
/// items to storage than it can contain.
/// </summary>
public class UIExtendStorageInterface : WindowBase
{
    [SerializeField]
    Button closeButton, extendButton;
    [SerializeField]
Image extendButtonTick;
    [SerializeField]
    StorageProgressBar progressBar;
    [SerializeField]
    Text text;
    [SerializeField]
GUIList items;
    [Header("Title"), SerializeField]
    Image storeIcon;
    [SerializeField]
    Text storeName;
    
	/// <summary>
	/// Set by Show and cleared in OnClose after base.OnClose.
	/// </summary>
	Storage TargetStorage = null;
    GameObject TargetStorageObject = null;

    const string locale_key = "storage_upgrade";


    protected override void Awake()
    {
        closeButton.onClick.AddListener(this.Close);
        extendButton.onClick.AddListener(ExtendStorageButton);

        base.Awake();
    }

    void ExtendStorageButton()
    {
        // The upgrade must run before Close, because Close clears TargetStorage.
        ExtendStorage(TargetStorage);
        this.Close();
    }

    void ExtendStorage(Storage _storage)
    {
        // The old size is kept so the animation can run from the previous size to the new one.
        int _prev = _storage.Size;

        if (!_storage.TryUpgrade())
        {
            // The retry callback uses the captured storage, not the field, so it still has a
            // target after the window has cleared it.
            Payment.PurchaseShortage(TargetStorage.UpgradePrice(), StatisticTag.SLOTBUY, () => { ExtendStorage(_storage); }, ShowBank, TargetStorageObject);
        }
        else
        {
            UINewStorage.Show(_storage).ShowUpdateAnimation(_prev, _storage.Size);
        }
    }

    void ShowBank()
    {
        UIBank.ShowPage(ItemDatabase.instance.bankCurrencyId, StatisticTag.SLOTBUY);
    }

    #region Static constructor

    public static void Show(Storage _storage)
    {
        UIExtendStorageInterface window = GUIManager.Instance.GetWindow<UIExtendStorageInterface>();
        window.TargetStorage = _storage;
        window.TargetStorageObject = null;
        if (_storage != null)
        {
            // The view object is found by looking up the owner's entity by the storage name tag,
            // and it stays null when no entity matches.
            EntityBase _entity = _storage.Owner.Player.Entities.GetEntity(_storage.StorageName.Tag);

            if (_entity != null)
                window.TargetStorageObject = _entity.ViewGameObject;
        }

        window.Open();
    }

    public static void Show(Item _itemAdding)
    {
        // Chooses the storage by the item's id and count with ProcessMethod.Full.
        Show(Player.Current.Items.GetStorageTight(_itemAdding.id, (int)_itemAdding.Count, ProcessMethod.Full));
    }

	public static void Show( System.Collections.Generic.IList<Item> _itemsAdding )
	{
		Show(Player.Current.Items.GetStorageTight(_itemsAdding, ProcessMethod.Full));
	}

	#endregion

    void LoadItems(bool open = false)
    {
        // A missing storage closes the window and skips filling the list.
        if (open || TargetStorage == null)
            this.Open();

        if (TargetStorage == null)
        {
            this.Close();
            return;
        }

        items.Clear(0);

        progressBar.calcProgress(TargetStorage.CurrentAmount, TargetStorage.Size);
        text.text = Language.Get(locale_key, TargetStorage.NextSize.ToString());
        int i = 0;
        // A local copy lets each element's callback reopen the window for this storage even after
        // TargetStorage is cleared.
        var tmp = TargetStorage;

        // Each upgrade price item fills the list element at index i, starting at 0 after Clear.
        foreach (Item upItem in TargetStorage.UpgradePrice())
        {
            (items.getElement(i, true) as BuyItemPrefab).Init(upItem, () => { Show(tmp); }, StatisticTag.NONE, TargetStorageObject);
            i++;
        }
    }

    public override void OnOpen()
    {
        storeName.text = TargetStorage.StorageName.Tag.CapitalLocalize();
        storeIcon.sprite = TargetStorage.StorageIcon;
        LoadItems();
    }
    public override void OnClose()
    {
        base.OnClose();
        TargetStorage = null;
    }

    /// <summary>
    /// The window opens only when a storage has been set.
    /// </summary>
    protected override bool TryOpen()
    {
        return TargetStorage != null;
    }
}

public class UISpeedUp : WindowBase
{
	[SerializeField]
	Button speedUpButton;
	
    protected override void Awake()
    {
		speedUpButton.onClick.AddListener(SpeedUp);
		
        base.Awake();
    }
	
	void SpeedUp()
	{
		
	}
}
