/*
 * Runs the single shop window: Awake regroups the configured categories from EntityDatabase, and
 * Show stores an optional target entity, opens the window and reloads. changeCategory picks a
 * category and subcategory, then LoadItems fills the tabs over several frames, sorts the
 * subcategory's entities and hands them to the pooled scroll panel, scrolling to and highlighting
 * the target. The GetItemPath methods map an entity or category to the tab, subcategory control
 * and card on screen. New-item counts come from the player's news list and are cleared for a
 * category when the player leaves it or closes the window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Rules;

using Mimenia.SDK.GUI;

public class ShopWindow : WindowBase
{
    public static event Action
        OnCategoryChanged,
        OnSubcategoryChanged, OnAllItemsLoad;

    [SerializeField] private Button closeButton;
    public PooledScrollPanel items;
    [SerializeField] private Sprite[] priceImages;
    [SerializeField] private Text newInShopCountText;
    [SerializeField] private Text titleText;
    [SerializeField] private ScrollRect scroller;
    [SerializeField] private ShopCategory[] Categories;

    [SerializeField] private TabItem[] tabs = new TabItem[6];
    /// <summary>
    /// ShopItems currently visible, kept in step by the panel's show and hide events.
    /// </summary>
    private List<ShopItem> allItems = new List<ShopItem>();

    private ShopCategory currentCat;
    private ShopSubCategory currentSubCat;
    private int currentCatNo;

    private EntityData currentEntityData;

    /// <summary>
    /// Set in Awake; the static Show methods and GetPriceSprite read it.
    /// </summary>
    public static ShopWindow instance;
    private bool allTabsLoad = false;
    private int countOfNew = 0;

    /// <summary>
    /// Timer maps to the second sprite, MaxPeople to the third, anything else to the first.
    /// </summary>
    public static Sprite GetPriceSprite(SpritesEnum name)
    {
        switch (name)
        {
            case SpritesEnum.Timer:
                return instance.priceImages[1];
            case SpritesEnum.MaxPeople:
                return instance.priceImages[2];
        }

        return instance.priceImages[0];
    }
    
    /// <summary>
    /// Scans categories, subcategories and ids from the end, so an id listed in several places
    /// resolves to its last occurrence; returns null when the entity is not listed.
    /// </summary>
    [CanBeNull]
    public ShopItemPath GetItemPath(EntityData _entity)
    {
        for (var i = Categories.Length - 1; i >= 0; i--)
        {
            var cat = Categories[i];
            for (var j = cat.SubCategories.Length - 1; j >= 0; j--)
            {
                var sub = cat.SubCategories[j];
                for (var k = sub.entetys.Length - 1; k >= 0; k--)
                {
                    if (_entity.id != sub.entetys[k]) continue;
                    return new ShopItemPath
                    {
                        Category = cat,
                        CategoryIndex = (byte) i,
                        
                        Subcategory = sub,
                        SubcategoryIndex = (byte) j,
                        
                        Item = _entity,
                    };
                }
            }
        }
        return null;
    }
    
    /// <summary>
    /// Matches a subcategory by the category of its first entity id, so each subcategory needs at
    /// least one id; Item is left null.
    /// </summary>
    public ShopItemPath GetItemPath(EntityCategory _entity)
    {
        for (var i = Categories.Length - 1; i >= 0; i--)
        {
            var cat = Categories[i];
            for (var j = cat.SubCategories.Length - 1; j >= 0; j--)
            {
                var sub = cat.SubCategories[j];
                if (EntityDatabase.instance[sub.entetys[0]].Category != _entity) continue;
                return new ShopItemPath
                {
                    Category = cat,
                    CategoryIndex = (byte) i,
                        
                    Subcategory = sub,
                    SubcategoryIndex = (byte) j,
                };
            }
        }
        return null;
    }

    public class ShopItemPath
    {
        public byte CategoryIndex;
        public ShopCategory Category;
        
        public byte SubcategoryIndex;
        public ShopSubCategory Subcategory;
        
        public EntityData Item;
    }

    public bool IsCategorySelected(ShopItemPath _path)
    {
        return currentCat == _path.Category;
    }
    
    public bool IsSubcatSelected(ShopItemPath _path)
    {
        return _path.Subcategory == currentSubCat;
    }
    
    /// <summary>
    /// Returns the Button on the tab at the path's category index; an index past the tab array is
    /// logged and gives null.
    /// </summary>
    [NotNull]
    public Button GetCategoryObject(ShopItemPath _path)
    {
        if (_path.CategoryIndex >= tabs.Length)
        {
            Debug.LogError("GetCategoryObject returned null value!");
            return null;
        }
        return tabs[_path.CategoryIndex].GetComponent<Button>();
    }

    /// <summary>
    /// Returns the next button of the first child subcategory control only while the path's
    /// category is shown and its subcategory is not, so pressing it moves toward that subcategory.
    /// </summary>
    [CanBeNull]
    public Button GetSubcategoryObject(ShopItemPath _path)
    {
        if (!IsCategorySelected(_path) || IsSubcatSelected(_path))return null;
        var _item = GetComponentInChildren<ShopSubCategoryItem>();
        return _item.Next;
    }
    
    /// <summary>
    /// Only while the path's subcategory is shown, finds the panel entry whose data holds the
    /// path's item; null when none matches.
    /// </summary>
    public GUIItem GetItemObject(ShopItemPath _path)
    {
        if (!IsSubcatSelected(_path))return null;
        GUIItem _item = items.Find((_o) =>
        {
            return _o != null && ((ShopItem.InfoBase) _o).Data == _path.Item;
        }) as GUIItem;
        return _item;
    }

    /// <summary>
    /// Unlisted entities and categories fall back to the first category.
    /// </summary>
    public void changeCategory(EntityData _entity)
    {
        var _path = GetItemPath(_entity);
        if (_path == null)
        {
            changeCategory();
            return;
        }
        changeCategory(_path.Category, _path.Subcategory);
    }
    
    public void changeCategory(EntityCategory category)
    {
        var _path = GetItemPath(category);
        if (_path == null)
        {
            changeCategory();
            return;
        }
        changeCategory(_path.Category, _path.Subcategory);
    }
    
    /// <summary>
    /// Null arguments default to the first category and its first subcategory. StopAllCoroutines
    /// cancels a tab fill still running from an earlier call before LoadItems starts a new one.
    /// </summary>
    private void changeCategory(ShopCategory cat = null, ShopSubCategory subCat = null)
    {
        isLoading = true;
        currentCat = cat ?? Categories[0];
        currentSubCat = subCat ?? currentCat.SubCategories[0];

        currentCatNo = Array.IndexOf(Categories, currentCat);
        titleText.text = currentCat.name.Localize();
        countOfNew = 0;
        StopAllCoroutines();
        LoadItems();
    }

    private void LoadItems()
    {
        // StartCoroutine runs FillTabs up to its first yield at once, so the first tab is set
        // before the items load; the rest follow one per frame.
        StartCoroutine(FillTabs(currentCatNo));

        var indexes = FillItems(currentSubCat.entetys);

        allItems.Clear();

        int _searchedId = -1;
        ShopItem.Info[] _rett = new ShopItem.Info[indexes.Count];
        // Filled in the order FillItems sorted; the entity the shop was opened on gets Pump so its
        // card plays the highlight.
        for (int i = indexes.Count - 1; i >= 0; i--)
        {
            var entityData = EntityDatabase.instance[indexes[i]];
            if (entityData == currentEntityData)
                _searchedId = i;
            _rett[i] = new ShopItem.Info(entityData, entityData == currentEntityData);
        }
        items.Set(_rett);
        // The target is scrolled to and then forgotten, so a later reload does not highlight it
        // again.
        if (_searchedId >= 0)
        {
            items.ScrollTo(_searchedId);
            currentEntityData = null;
        }

        LoadAllItems();
    }

    /// <summary>
    /// Sets up one tab per category each frame, adding each category's new count to countOfNew. The
    /// first full pass calls Init with the click handler; later passes only Reset selection and
    /// count. allTabsLoad is set only after the loop ends, so a pass cut short by StopAllCoroutines
    /// runs Init again next time.
    /// </summary>
    private IEnumerator FillTabs(int pTabNo = 0)
    {
        var catCnt = Categories.Length;
        var catNo = 0;
        if (allTabsLoad)
        {
            foreach (var sc in Categories)
            {
                var newItemCnt = Player.Current.NewsInList(ItemsInShopCategoryList(sc));
                countOfNew += newItemCnt;
                var ti = tabs[catNo];
                ti.Reset(catNo == pTabNo, newItemCnt);
                catNo++;
                yield return null;
            }
        }
        else
        {
            foreach (var sc in Categories)
            {
                var ti = tabs[catNo];
                var newItemCnt = Player.Current.NewsInList(ItemsInShopCategoryList(sc));
                countOfNew += newItemCnt;
                ti.Init(sc.icon, newItemCnt, (catNo == pTabNo), catNo, OnTabClick);
                catNo++;
                yield return null;
            }

            allTabsLoad = true;
        }
    }

    /// <summary>
    /// Orders entity ids by a float key: the current pack's level, or the first pack's, plus
    /// id/1000, plus 0 when the buy check is zero, 1000 when a parent is missing and 500 for other
    /// failures. Example: id 42 at level 3 keys 3.042 if buyable, 503.042 if otherwise blocked,
    /// 1003.042 if it needs a parent. Entities without shop packs are left out, and one whose key
    /// is already taken is skipped.
    /// </summary>
    public static List<int> FillItems(int[] entities)
    {
        var list = new SortedList<float, int>();
        foreach (var entT in entities)
        {
            var ent = EntityDatabase.instance[entT];
            if (ent.shopPacks.Length == 0)
                continue;
            var canBuy = (EntityData.CanBuyResult) EntityHelper.Buyable(ent);
            var buildData = ent.GetPack();
            float level = buildData != null ? buildData.level : ent.shopPacks.First().level;
            level += (ent.id / 1000f) + (canBuy == 0 ? 0 : ((byte) (canBuy & EntityData.CanBuyResult.FailNeedParent) > 0 ? 1000 : 500));
            if (!list.ContainsKey(level))
                list.Add(level, ent.id);
        }

        // Ascending keys list buyable entities first by level, then other failures, then those
        // needing a parent.
        return new List<int>(list.Values);
    }
    private void LoadAllItems()
    {
        SetNewCountText();
        isLoading = false;

        OnAllItemsLoad.Execute();
        OnCategoryChanged.Execute();
    }

    /// <summary>
    /// Marks the category being left as seen before switching to the clicked one and its first
    /// subcategory.
    /// </summary>
    private void OnTabClick(int pCatNo)
    {
        Player.Current.RemoveFromNews(ItemsInShopCategoryList(currentCat));
        changeCategory(Categories[pCatNo]);
    }

    

    /// <summary>
    /// Flattens every subcategory's ids into one list, keeping duplicates.
    /// </summary>
    private List<int> ItemsInShopCategoryList(ShopCategory shopCategory)
    {
        var l = new List<int>();
        foreach (var ssc in shopCategory.SubCategories)
        {
            foreach (var t in ssc.entetys)
            {
                l.Add(t);
            }
        }

        return l;
    }

    /// <summary>
    /// Sums the player's new items over all categories.
    /// </summary>
    public int GetCountOfNew()
    {
        var l = 0;
        foreach (var shopCategory in Categories)
        {
            var e = Player.Current.NewsInList(ItemsInShopCategoryList(shopCategory));
            l += e;
        }

        return l;
    }

    private void SetNewCountText()
    {
    }

    public static void Show()
    {
        instance.Init();
    }

    public static void Show(EntityData entity)
    {
        instance.Init(entity);
    }

    /// <summary>
    /// Opens on the first database entry of the category; with none, Show gets null and the window
    /// opens on its default category.
    /// </summary>
    public static void Show(EntityCategory category)
    {
        var _entity = EntityDatabase.instance.entries.Find((t) => (t as EntityData).Category == category) as EntityData;
        Show(_entity);
    }

    /// <summary>
    /// Leaving the window marks the current category's items as seen and drops the target entity.
    /// </summary>
    public override void OnClose()
    {
        if (currentCat != null) Player.Current.RemoveFromNews(ItemsInShopCategoryList(currentCat));
        closeButton.onClick.RemoveAllListeners();
        currentEntityData = null;
    }

    /// <summary>
    /// Clearing lastBought keeps a later placement from reopening the shop.
    /// </summary>
    public override void OnOpen()
    {
        base.OnOpen();
        ShopItem.lastBought = null;
    }

    /// <summary>
    /// Resets tabs, items and counts and rebuilds the close listener, then reloads on the target
    /// entity's category if one is set, else on the current category and subcategory, which default
    /// to the first ones while still null.
    /// </summary>
    public void ShopSettings()
    {
        isLoading = false;
        allTabsLoad = false;
        allItems.Clear();
        items.Clear();
        countOfNew = GetCountOfNew();
        SetNewCountText();
        closeButton.gameObject.SetActive(true);
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() => { Close(); });
        if (currentEntityData == null)
            changeCategory(instance.currentCat, instance.currentSubCat);
        else changeCategory(currentEntityData);
    }

    /// <summary>
    /// The target is stored before ShopSettings, which reads it to choose the category.
    /// </summary>
    private void Init(EntityData entity = null)
    {
        Open();
        currentEntityData = entity;
        ShopSettings();
    }

    /// <summary>
    /// Besides wiring the singleton and panel events, replaces each category's subcategories with a
    /// single one listing every database entity of its categories, named after the first category
    /// value and using the first entity's icon. A category with no matching entities keeps its
    /// configured subcategories.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        scroller.onValueChanged.AddListener(CheckShopItemsPos);
        instance = this;
        items.OnItemShow += OnItemShow;
        items.OnItemHide += OnItemHide;
        var edata = EntityDatabase.instance;
        foreach (var cat in Categories)
        {
            var list = edata.GetByCategory(cat.Category);
            if (list.Count == 0)
                continue;
            var first = (EntityData) list[0];
            cat.name = cat.Category[0].ToString();
            var item = new ShopSubCategory {icon = first.icon};
            cat.SubCategories = new[] { item };
            item.entetys = new int[list.Count];
            for (int i = list.Count - 1; i >= 0; i--)
                item.entetys[i] = list[i].id;
        }
    }

    private void OnItemHide(IPooledScrollPanelItem _pooledScrollPanelItem)
    {
        allItems.Remove(_pooledScrollPanelItem as ShopItem);
    }

    private void OnItemShow(IPooledScrollPanelItem _pooledScrollPanelItem)
    {
        allItems.Add(_pooledScrollPanelItem as ShopItem);
    }

    public void AnimationOpenFinish()
    {
    }

    /// <summary>
    /// Turns scroll inertia back on whenever the list moves.
    /// </summary>
    public void CheckShopItemsPos(Vector2 v)
    {
        scroller.inertia = true;
    }
}
