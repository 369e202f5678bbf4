/*
 * Shows the contents of one player storage as a tabbed grid of units and items, with a fill bar
 * and arrows to step between the player's storages. The target storage is a static field set by
 * Show, GetItem or GetItemData before Open, then read by OnOpen and every refresh, and cleared by
 * OnClose. A refresh runs in a fixed order: pick a category, rebuild the tabs, then fill the grid.
 * Units go into the first slots one per frame, and filtered items follow at itemIndexOffset.
 * lastFill keeps each storage's amount at close, so the next open animates the bar from that value
 * to the current one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using static Mimenia.SDK.Items.PlayerItems;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class UINewStorage : WindowBase
{
    [SerializeField] private Button extendButton;
    [SerializeField] private GUIList items;
    [SerializeField] private GroupLayoutPool tabs;
    [SerializeField] private StorageProgressBar progressBar;

    [SerializeField, Header("Store switch")] private Button leftButton;
    [SerializeField] private Button rightButton;
    [SerializeField] private Text storeName;
    [SerializeField] private Image storeIcon;

    [SerializeField] private Sprite tabImageMid;
    [SerializeField, Header("Tabs")] private Sprite[] tabImagesStart = new Sprite[0];
    [SerializeField] private Sprite[] tabImagesEnd = new Sprite[0];

    [SerializeField, Header("Mode")] private EntityModeSwitcher storeModeSwitch;
    [SerializeField] private UILoadGoods loadGoodsWindow;

    private StorageMode mode;
    public StorageMode Mode
    {
        get { return mode; }

        private set
        {
            mode = value;
            // StorageMode's byte values are passed straight to the switcher, so the two orderings
            // must stay matched.
            storeModeSwitch.Mode = (byte) value;
        }
    }

    [SerializeField] private StorageCategories[] Categories;

    [CanBeNull] public static Storage TargetStorage;

    private StorageCategories currentCategory;

    private IList<Item> customItemList;
    private Dictionary<Storage, int> lastFill = new Dictionary<Storage, int>();

    private Coroutine loadItemRoutine;
    private int itemIndexOffset;
    private Func<Item, bool> isItemVisible;
    private Coroutine animRoutine;

    protected override void Awake()
    {
        extendButton.onClick.AddListener(ExtendStorage);

        // The item and entity masks clear only the bit whose index equals the enum's value count.
        // The tag mask keeps the lowest Tags.Length bits: with 5 tags, -1 << 5 is ...11100000, and
        // its inverse is 0x1F.
        int allItemsMask = ~(1 << Enum.GetValues(typeof(ItemCategory)).Length);
        int allEntitiesMask = ~(1 << Enum.GetValues(typeof(EntityCategory)).Length);
        int allTagsMask = ~(-1 << ItemDatabase.instance.Tags.Length);
        foreach (var cat in Categories)
        {
            foreach (var filter in cat.Filters)
            {
                filter.ItemFilter &= allItemsMask;
                filter.EntityFilter &= allEntitiesMask;
                filter.ItemTagInclude &= allTagsMask;
                filter.ItemTagExclude &= allTagsMask;
            }
        }

        base.Awake();
    }

    #region CallBacks

    private void ExtendStorage()
    {
        // OnClose sets TargetStorage to null, so the storage is copied before Close and then
        // handed to the extend window.
        var targetStorage = TargetStorage;
        Close();
        UIExtendStorageInterface.Show(targetStorage);
    }


    private void SwitchStorage(int pStorNo)
    {
        // Indexes outside the storage array are ignored, so the arrow buttons cannot move past the
        // first or last storage.
        if (pStorNo >= 0 && pStorNo < Player.Current.Items.Storages.Length)
        {
            TargetStorage = Player.Current.Items.Storages[pStorNo];

            int prevFill;
            // A storage with no recorded fill starts from its current amount, so its first view
            // shows no fill animation.
            if (lastFill.TryGetValue(TargetStorage, out prevFill) == false)
            {
                prevFill = TargetStorage.CurrentAmount;
                lastFill[TargetStorage] = prevFill;
            }
            
            var prevSize = TargetStorage.Size;
            storeName.text = TargetStorage.StorageName.Tag.CapitalLocalize();
            storeIcon.sprite = TargetStorage.StorageIcon;
            // Passing null picks the first category that suits the new storage and rebuilds both
            // the tabs and the grid.
            ChangeCategory(null);

            // Both sizes are read from the new target, so the stored fill is scaled by its own
            // size.
            prevFill = (prevFill * TargetStorage.Size) / prevSize;
            progressBar.calcProgress(prevFill, TargetStorage.Size);

            ShowFillAnimation(prevFill, TargetStorage.CurrentAmount);
            RefreshStorageSwitchButtons();
        }
    }


    /// <summary>
    /// pCatNo is an index into Categories and not a tab slot, because FillTabs gives each tab its
    /// category index.
    /// </summary>
    private void OnTabClick(int pCatNo)
    {
        currentCategory = Categories[pCatNo];
        FillTabs(pCatNo);
        FillItems();
    }

    public void ChangeCategory(StorageCategories _cat = null)
    {
        // With no category given, the first category that has any filter overlapping the storage's
        // CategoryMask is chosen. The test is a signed greater-than-zero, so an overlap only in
        // bit 31 counts as no match.
        if (_cat == null)
        {
            foreach (var cat in Categories)
            {
                foreach (var filter in cat.Filters)
                {
                    if ((TargetStorage.CategoryMask & filter.ItemFilter) > 0)
                    {
                        _cat = cat;
                        break;
                    }
                }

                if (_cat != null)
                    break;
            }
        }

        // If no category matches, currentCategory stays null.
        currentCategory = _cat;

        FillTabs(Categories.IndexOf(currentCategory));
        FillItems();
    }

    /// <summary>
    /// Only categories with a filter that matches the storage get a tab. Pool slots are filled in
    /// order j, while each tab keeps its Categories index i for clicks and for the selected check
    /// against pTabNo.
    /// </summary>
    private void FillTabs(int pTabNo)
    {
        int i = 0;
        int j = 0;
        tabs.gameObject.SetActive(true);

        foreach (var cat in Categories)
        {
            bool found = false;
            foreach (var filter in cat.Filters)
            {
                if ((TargetStorage.CategoryMask & filter.ItemFilter) > 0)
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                var elem = tabs.getElement(j, true, false).GetComponent<TabItem>();
                elem.gameObject.SetActive(true);
                elem.Init(cat.Icon, cat.Name, i == pTabNo, i, OnTabClick);
                j++;
            }

            i++;
        }
        
        // With zero or one visible tab the tab bar is hidden.
        tabs.gameObject.SetActive(j > 1);

        // Pooled tabs left over from a storage with more categories are turned off, up to the
        // first slot the pool cannot return.
        for (int k = j; k < i; k++)
        {
            var elem = tabs.getElement(k, false, true);
            if (elem != null)
                elem.gameObject.SetActive(false);
            else break;
        }

        // Tab sprites mirror around the centre. With j = 5: midStart 2 and midEnd 3, so slots 0
        // and 1 take start[0] and start[1], slot 2 takes the mid sprite, and slots 3 and 4 take
        // end[1] and end[0]. With j = 4 both bounds are 2, so there is no mid tab.
        float halftabs = j * 0.5f;
        int midStart = Mathf.FloorToInt(halftabs);
        int midEnd = Mathf.CeilToInt(halftabs);
        for (int k = 0; k < j; k++)
        {
            var elem = tabs.getElement(k, false, false).GetComponent<TabItem>();
            Sprite tabSprite;
            if (k < midStart)
            {
                // tabImageMid is passed to Get as the fallback sprite.
                tabSprite = tabImagesStart.Get(k, tabImageMid);
            }
            else if (k >= midEnd)
            {
                tabSprite = tabImagesEnd.Get(j - k - 1, tabImageMid);
            }
            else
            {
                tabSprite = tabImageMid;
            }

            elem.tabImage.sprite = tabSprite;
        }
    }

    /// <summary>
    /// Units in storage whose category bit is set in any of the current category's EntityFilter
    /// masks are collected first.
    /// </summary>
    private void FillItems()
    {
        items.Clear();

        List<EntityData> entitiesList = new List<EntityData>();
        entitiesList.AddRange(Player.Current.Entities.GetEntitiesInStorage(
            _e => currentCategory.Filters.IndexOf(
                      _flt => (_flt.EntityFilter & (1 << (byte) _e.Category)) > 0) >= 0));

        // Items are placed after the distinct units, which take the first slots.
        itemIndexOffset = new HashSet<EntityData>(entitiesList).Count;
        // getElement past the list's end adds one entry at the end, so the units' slots are made first.
        for (int k = items.count; k < itemIndexOffset; k++)
            items.getElement(k, false);
        // The units coroutine is not stored in a field, so OnClose does not stop it.
        if (entitiesList.Count > 0)
            StartCoroutine(LoadEntitiesCoroutine(entitiesList));

        // This local list holds the filtered items. The field of the same name, read through this,
        // is the optional allow-list set by GetItemData and otherwise replaced by the storage's
        // own items.
        List<Item> customItemList = new List<Item>();
        var sourceItemList = this.customItemList ?? TargetStorage.GetItems();
        foreach (var myItem in sourceItemList)
        {
            bool added = false;
            foreach (var filter in currentCategory.Filters)
            {
                // An item must first match the filter's category bit.
                if ((filter.ItemFilter & (1 << (byte) myItem.Data.Category)) == 0)
                    continue;

                int itemTag = myItem.Data.TagMask;
                // Tagged items, or any item when untagged items are not included, need at least
                // one include tag and no exclude tag. For example, tag 0b0100 with include 0b0110
                // and exclude 0b0001 passes. An untagged item passes when IncludeUntagged is set.
                if (itemTag != 0 || filter.IncludeUntagged == false)
                {
                    if ((itemTag & filter.ItemTagInclude) <= 0 || (itemTag & filter.ItemTagExclude) != 0)
                        continue;
                }

                added = true;
                break;
            }

            if (added)
                customItemList.Add(myItem);
        }

        this.StartCoroutine(LoadItemCoroutine(customItemList), ref loadItemRoutine);
    }

    private IEnumerator LoadItemCoroutine(IList<Item> itemsArray)
    {
        // Units take the first slots, so items start at itemIndexOffset.
        for (int i = 0; i < itemsArray.Count; i++)
        {
            Item entry = itemsArray[i];
            var num = (int) entry.Count;

            if (num > 0)
            {
                // Items with a zero count, or items hidden by the GetItem limiter, are not drawn,
                // but their index i still counts toward the slot number.
                if (isItemVisible == null || isItemVisible(entry))
                {
                    var prefab = (ItemPrefab) items.getElement(itemIndexOffset + i, true);
                    prefab.Init(entry, _showWithOwnedCount: false, _isActive: true);

                    // The handler is removed before it is added so a reused prefab never holds it
                    // twice. In Browsing mode it is not added again.
                    prefab.OnTapCustom -= LoadOnTap;
                    if (Mode != StorageMode.Browsing)
                        prefab.OnTapCustom += LoadOnTap;
                }
            }

            // The wait is spread across the list, so the whole pass takes about AnimationTime /
            // 10. With AnimationTime 1 and 20 items, each wait is 0.005 s.
            yield return new WaitForSeconds(AnimationTime / (float) (itemsArray.Count * 10));
        }
    }

    private void LoadOnTap(ItemPrefab _itemPrefab)
    {
        // When the load-goods window is open and the entry is item data, a tap selects that item
        // for loading. Any other tap shows the item's hint instead.
        if (UILoadGoods.Instance != null &&
            UILoadGoods.Instance.isActiveAndEnabled &&
            _itemPrefab.Entry is ItemData)
        {
            UILoadGoods.Instance.SelectItem((ItemData) _itemPrefab.Entry);
        }
        else
        {
            _itemPrefab.ShowHint();
        }
    }


    private IEnumerator LoadEntitiesCoroutine(IList<EntityData> entitiesArray)
    {
        int i = 0;

        List<EntityData> singleEntities = new List<EntityData>();
        // Duplicates are removed in first-seen order, so this loop fills exactly the slots 0 to
        // itemIndexOffset - 1 that FillItems counted with a HashSet.
        foreach (EntityData entity in entitiesArray)
        {
            if (singleEntities.Contains(entity)) continue;

            singleEntities.Add(entity);
        }

        while (i < singleEntities.Count)
        {
            var data = singleEntities[i];
            ((ItemPrefab) items.getElement(i, true)).Init(data, null, true);

            i++;
            // One unit is drawn per frame.
            yield return null;
        }
    }

    #endregion


    public enum StorageMode : byte
    {
        Browsing,
        Selecting,
        SingleSelecting
    }

    #region Window

    public override bool Open(EntityBase _entity)
    {
        // The storage to open is looked up by the entity's name.
        return Show(_entity.Player.Items.GetStorage(_entity.name)).IsOpened;
    }

    public static UINewStorage Show(Storage _storage)
    {
        // A null storage falls back to the player's first storage.
        TargetStorage = _storage ?? Player.Current.Items.Storages[0];

        var result = GUIManager.Instance.GetWindow<UINewStorage>();

        // The mode is set before Open, so the item taps wired during loading see it.
        result.Mode = StorageMode.Browsing;
        result.Open();

        return result;
    }

    public static UINewStorage GetItem(Item _item, Action _onSelected, Action _onCanceled = null,
                                       Func<ItemData, int> _itemLimiter = null,
                                       Func<Item, Item> _priceCalculator = null,
                                       Func<ItemData, Item, int> _loadedCount = null)
    {
        TargetStorage = Player.Current.Items.GetStorage(_item.id);

        var result = GUIManager.Instance.GetWindow<UINewStorage>();

        if (_itemLimiter != null)
        {
            // Items whose limiter returns zero or less are hidden from the grid.
            result.isItemVisible = _i => _itemLimiter(_i.Data) > 0;
        }

        result.Mode = StorageMode.Selecting;

        result.Open();
        // loadGoodsWindow is set up after Open, with the same callbacks and pricing functions it
        // was given.
        result.loadGoodsWindow.Init(_item, _onSelected, _onCanceled, _itemLimiter, _priceCalculator, _loadedCount);

        return result;
    }

    public static UINewStorage GetItemData(Item _item, Action _onSelected, Action _onCanceled = null,
                                           IList<Item> _allowedItems = null)
    {
        TargetStorage = Player.Current.Items.GetStorage(_item.id);

        var result = GUIManager.Instance.GetWindow<UINewStorage>();
        // A non-null allow-list replaces the storage's items as the grid's source until OnClose
        // clears it.
        result.customItemList = _allowedItems;
        
        result.Mode = StorageMode.SingleSelecting;

        result.Open();
        result.loadGoodsWindow.Init(_item, _onSelected, _onCanceled);

        return result;
    }

    public override void OnOpen()
    {
        storeIcon.sprite = TargetStorage.StorageIcon;
        storeName.text = TargetStorage.StorageName.Tag.CapitalLocalize();
        extendButton.gameObject.SetActive(true);

        int prevFill;
        if (lastFill.TryGetValue(TargetStorage, out prevFill) == false)
        {
            prevFill = TargetStorage.CurrentAmount;
            lastFill[TargetStorage] = prevFill;
        }

        // The bar first shows the recorded fill and then animates to the current amount. If more
        // goods arrived since the last close, the bar grows in.
        progressBar.calcProgress(prevFill, TargetStorage.Size);
        ShowFillAnimation(prevFill, TargetStorage.CurrentAmount);
        ChangeCategory(null);

        // The listeners read the target's index at click time, so they follow later switches.
        // OnClose removes them, so each open adds exactly one per button.
        leftButton.onClick.AddListener(
            () =>
            {
                SwitchStorage(
                    Player.Current.Items.Storages.IndexOf(TargetStorage) - 1);
            });
        rightButton.onClick.AddListener(() =>
        {
            SwitchStorage(
                Player.Current.Items.Storages.IndexOf(TargetStorage) +
                1);
        });

        RefreshStorageSwitchButtons();
    }

    private void RefreshStorageSwitchButtons()
    {
        var index = Player.Current.Items.Storages.IndexOf(TargetStorage);
        leftButton.gameObject.SetActive(index > 0);
        // The arrows are hidden at the first and last storage.
        rightButton.gameObject.SetActive(index + 1 < Player.Current.Items.Storages.Length);
    }

    public override void OnClose()
    {
        // Per-open state from GetItem and GetItemData is reset, so a later plain Show browses the
        // whole storage.
        isItemVisible = null;
        customItemList = null;
        Mode = StorageMode.Browsing;
        items.Clear();
        if (animRoutine != null)
        {
            StopCoroutine(animRoutine);
            animRoutine = null;
        }

        if (TargetStorage != null)
        {
            // The amount at close becomes the start of the next fill animation for this storage.
            lastFill[TargetStorage] = TargetStorage.CurrentAmount;
            TargetStorage = null;
        }

        leftButton.onClick.RemoveAllListeners();
        rightButton.onClick.RemoveAllListeners();
    }
    #endregion

    public void ShowFillAnimation(int _from, int _to)
    {
        // When nothing changed, any running bar animation is stopped and the bar keeps the value
        // already drawn.
        if (_from == _to)
        {
            if (animRoutine != null)
            {
                StopCoroutine(animRoutine);
                animRoutine = null;
            }
            return;
        }

        // The duration is 0.2 s per unit of change, capped at 2 s. Going from 3 to 8 takes 1.0 s,
        // and from 0 to 50 takes 2 s.
        this.StartCoroutine(FillAnimationRoutine(_from, _to,
                                                 Mathf.Min(Mathf.Abs(_to - _from) * 0.2f, 2f)),
                            ref animRoutine);
    }

    private IEnumerator FillAnimationRoutine(int _from, int _to, float _length = 2f)
    {
        float time = 0f;
        // The bar's maximum is held at the storage size while the shown fill eases from _from
        // toward _to.
        int maxFill = TargetStorage.Size;
        while (time < _length)
        {
            progressBar.calcProgress(Mathf.RoundToInt(Easing.easeInOutCirc(_from, _to, time / _length)), maxFill);
            time += Time.deltaTime;
            yield return null;
        }

        animRoutine = null;
    }


    /// <summary>
    /// Unlike the fill animation, this one eases the bar's maximum from _from to _to over 3 s, with
    /// the current amount held fixed.
    /// </summary>
    public void ShowUpdateAnimation(int _from, int _to)
    {
        this.StartCoroutine(UpdateAnimationRoutine(_from, _to, 3f), ref animRoutine);
    }

    private IEnumerator UpdateAnimationRoutine(int _from, int _to, float _length = 3f)
    {
        float time = 0f;
        int currentCount = TargetStorage.CurrentAmount;
        while (time < _length)
        {
            progressBar.calcProgress(currentCount, Mathf.RoundToInt(Easing.easeInOutCirc(_from, _to, time / _length)));
            time += Time.deltaTime;
            yield return null;
        }

        animRoutine = null;
    }
}
