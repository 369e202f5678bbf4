/*
 * Shows one buyable entity as a draggable card in the shop's pooled scroll list and turns a
 * sideways drag into placing that entity in the world. The list hands each card an Info, which
 * OnShow replaces with a cached ShopItemInfo holding the name, packs and buy check. Init then
 * renders either the price and owned count or the reason the entity can't be bought. Drags are
 * forwarded to the parent ScrollRect so the list still scrolls while the card's dragger follows
 * the pointer. The entity dragged out is remembered in the static lastBought, so confirming its
 * placement reopens the shop on it.
 */
using System;
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Rules;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShopItem : GUIItem, IDragHandler, IEndDragHandler, IPointerClickHandler, IBeginDragHandler, IPooledScrollPanelItem
{
    /// <summary>
    /// Per-entity values computed when a card is first shown and then kept as the card's data, so
    /// later shows reuse this buy check instead of running it again.
    /// </summary>
    private class ShopItemInfo : InfoBase
    {
        public string Name;
        public EntityBuildData Pack;
        public EntityBuildData FinalPack;
        public EntityBuildData ClosestPack;
        public EntityData.CanBuyInfo Buyable;

        public ShopItemInfo(EntityData _data) : base(_data)
        {
            Name = _data.name.CapitalLocalize();
            Pack = _data.GetPack();
            FinalPack = _data.GetPackLast();
            ClosestPack = _data.GetPackClosest();
            Buyable = EntityHelper.Buyable(_data);
        }

        /// <summary>
        /// Hides the base field behind a typed view; a read gives null when the stored entry is not
        /// EntityData.
        /// </summary>
        public new EntityData Data
        {
            get { return base.Data as EntityData; }
            set { base.Data = value; }
        }
    }

    /// <summary>
    /// Common payload the scroll panel passes to a card; Pump asks OnShow to play the highlight
    /// animation.
    /// </summary>
    public class InfoBase
    {
        public DatabaseEntry Data;
        public bool Pump;

        public InfoBase()
        {
        }

        public InfoBase(DatabaseEntry _data, bool _pump = false)
        {
            Data = _data;
            Pump = _pump;
        }
    }

    /// <summary>
    /// Light entry the shop window builds for each listed entity; OnShow swaps it for a
    /// ShopItemInfo the first time the card shows it.
    /// </summary>
    public class Info : InfoBase
    {
        public bool FromStorage;
        public int Count = -1;

        public Info(DatabaseEntry _data, bool Pump = false) : base(_data, Pump)
        {
        }
    }

    [SerializeField] private Image image;
    [SerializeField] private Image newBuildingImage;
    [SerializeField] private Text priceText;
    [SerializeField] private Image coinImage;
    [SerializeField] private Text countText;
    [SerializeField] private Text nameText;
    [SerializeField] private Text descriptionText;
    [SerializeField] private Button parentButton;

    private TweenScaleMulti tweener;

    [SerializeField] private Transform dragger;
    private ScrollRect scroller;

    private bool _active;

    private bool IsDragging;
    private Action _openTabs;
    /// <summary>
    /// Entity last dragged out of the shop to be placed; read by the build-confirm handler, cleared
    /// by ShopWindow.OnOpen or when the camera forbids the base.
    /// </summary>
    public static EntityData lastBought;

    private bool takeMoney = true;

    /// <summary>
    /// Damping for the dragger offset: x is raised to the 0.65 power and doubled, y is cut to a
    /// tenth, so the card leans mostly sideways.
    /// </summary>
    private static readonly Vector2 dragDelta = new Vector2(2f, 0.1f);
    /// <summary>
    /// Fraction of screen width the pointer's x position must pass for the card to pop out; on a
    /// 1920-wide screen that means x above 480.
    /// </summary>
    private const float popTreshold = 0.25f;

    /// <summary>
    /// Runs once for the type, so the build-confirm handler is subscribed a single time however
    /// many cards exist.
    /// </summary>
    static ShopItem()
    {
        lastBought = null;
        EntityBuilder.OnGlobalConfirm += EntityBuilder_OnGlobalBuilt;
    }
    /// <summary>
    /// True when the buy check succeeded; the setter also swaps the icon between the normal and
    /// grayscale material, and only an active card can be dragged out or eases back.
    /// </summary>
    private bool Active
    {
        get { return _active; }
        set
        {
            _active = value;
            image.material = value ? Materials.Get(MaterialType.UIPostDraw) : Materials.Get(MaterialType.GrayscalePost);
        }
    }

    /// <summary>
    /// Used only after a successful buy check; Init has already set entity, which the price and
    /// count lookups read.
    /// </summary>
    private void SetItemDescription(ShopItemInfo _info)
    {        
        var price = EntityHelper.Price(entity);
        
        coinImage.enabled = true;
        priceText.enabled = true;
        priceText.text = price.Count.ToString();
        
        // Keeps the current coin sprite when the price names no resource.
        coinImage.sprite = price.Data != null ? price.Data.icon : coinImage.sprite;

        newBuildingImage.gameObject.SetActive(Player.Current.IsNewBuilding(_info.Data.id));
        
        descriptionText.text = string.Empty;
        var count = Player.Current.Entities.GetEntities(entity).Count;
        // The limit comes from the last pack: with 2 owned and a maxSelfCount of 5 the text reads
        // 2/5, while a zero or missing limit hides the count.
        if (_info.FinalPack != null && _info.FinalPack.maxSelfCount > 0)
        {
            countText.text = count + "/" + _info.FinalPack.maxSelfCount;
            countText.enabled = true;
        }
        else
            countText.enabled = false;
        
        // The parent shortcut applies only to blocked items, so a listener left by the previous
        // entity in this pooled card is dropped.
        parentButton.onClick.RemoveAllListeners();
        parentButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Chooses one of three messages for a failed buy check: a shortcut to the required parent, a
    /// limit-reached note with the price hidden, or a level text built from a format string.
    /// </summary>
    private void CanNotBuy(ShopItemInfo _info)
    {
        countText.enabled = false;
        parentButton.onClick.RemoveAllListeners();
        // The parent shortcut is offered only when a parent is missing and the level is not also
        // too low; clicking it opens the shop on the pack's parent.
        if (_info.Buyable.Type.CheckFlag(EntityData.CanBuyResult.FailNeedParent) &&
            !_info.Buyable.Type.CheckFlag(EntityData.CanBuyResult.FailInsufficientLevel))
        {
            descriptionText.text = EntityData.CanBuyResult.FailNeedParent.ToString().Localize();
            parentButton.gameObject.SetActive(true);
            parentButton.onClick.AddListener(() => { ShopWindow.Show(_info.Pack.Parent); });
        }
        else if (_info.ClosestPack == null)
        {
            descriptionText.text = EntityData.CanBuyResult.FailLimitReached.ToString().Localize();
            parentButton.gameObject.SetActive(false);
            priceText.enabled = false;
            coinImage.enabled = false;
        }
        else
        {
            var color = string.Empty;
            var result = string.Empty;
            // The variable color holds a level number as text, later placed in the {0} slot of the
            // message.
            if (_info.Buyable.Type.CheckFlag(EntityData.CanBuyResult.FailInsufficientLevel |
                                             EntityData.CanBuyResult.FailLimitReached))
            {
                color = _info.ClosestPack.level.ToString();
                result = EntityData.CanBuyResult.FailInsufficientLevel.ToString().Localize();
            }

            // When the level flags did not match, the level comes from the first shop pack, or 1
            // if that pack is null.
            if (color == string.Empty)
            {
                var firstPack = _info.Data.shopPacks.First();
                if (firstPack == null)
                {
                    Debug.LogError("First pack for " + _info.Data + " is null!");
                    color = "1";
                }
                else
                {
                    color = firstPack.level.ToString();
                }

                // The buy message is a comma list of keys; each is localized and followed by a
                // space, so A,B becomes the two localized texts each with a trailing space.
                result = _info.Buyable.Message;
                var info = result.Split(',');
                result = string.Empty;
                foreach (var part in info)
                    result += part.Localize() + " ";
            }
            
            parentButton.gameObject.SetActive(false);
            descriptionText.enabled = true;
            // For example, a localized text of Needs level {0} with color 4 shows Needs level 4.
            descriptionText.text = string.Format(result, color);
        }
    }

    /// <summary>
    /// Resets what a pooled card may still carry from its previous entity before Init fills it
    /// again.
    /// </summary>
    private void ClearAll()
    {
        _openTabs = null;
        priceText.enabled = false;
        coinImage.enabled = false;
        newBuildingImage.gameObject.SetActive(false);
        image.material = Materials.Get(MaterialType.UIPostDraw);
    }

    /// <summary>
    /// Prepares a pooled card for a new entity: undoes leftover scale and drag offset, stops a
    /// pending return animation, then renders the price or the failure reason.
    /// </summary>
    private void Init(ShopItemInfo _info)
    {
        transform.localScale = Vector3.one;
        if (DragReturnCoroutine != null)
        {
            StopCoroutine(DragReturnCoroutine);
            DragReturnCoroutine = null;
        }

        dragger.localPosition = Vector3.zero;
        entity = _info.Data;
        image.sprite = entity.icon;
        nameText.text = _info.Name;
        ClearAll();

        var canBuyResult = _info.Buyable;
        // Only a plain Success counts; any failure flag greys the icon and keeps the card from
        // being dragged out.
        Active = canBuyResult.Type == EntityData.CanBuyResult.Success;

        if (canBuyResult.Type == EntityData.CanBuyResult.Success) SetItemDescription(_info);
        else CanNotBuy(_info);
    }

    public void Init(EntityData ent)
    {
        Init(new ShopItemInfo(ent));
    }

    /// <summary>
    /// Adds the pop-in tween to the dragger: scale 0.1, then 1.1, settling at 1 over 0.2 s;
    /// OnEnable replays it each time the card appears.
    /// </summary>
    private void Awake()
    {
        tweener = dragger.gameObject.AddComponent<TweenScaleMulti>();
        tweener.Stages = new[]{new Vector3(0.1f, 0.1f, 0.1f), new Vector3(1.1f, 1.1f, 1.1f), Vector3.one};
        tweener.duration = 0.2f;
    }

    /// <summary>
    /// Unity calls Awake before OnEnable, so the tween already exists here.
    /// </summary>
    private void OnEnable()
    {
        tweener.ResetToBeginning();
        tweener.PlayForward();
    }

    public EntityData entity { get; protected set; }
    public int ItemId { get; protected set; }

    /// <summary>
    /// Looked up in the parents on first use and cached.
    /// </summary>
    private ScrollRect Scroller
    {
        get
        {
            if (scroller == null)
                scroller = GetComponentInParent<ScrollRect>();
            return scroller;
        }
    }

    /// <summary>
    /// Forwarding begin, drag and end to the ScrollRect keeps the list scrollable while the card
    /// handles the same gesture.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        IsDragging = true;
        Scroller.OnBeginDrag(eventData);
    }

    /// <summary>
    /// Reopens the shop on an entity once its placement is confirmed, but only for the entity last
    /// dragged out; a no-base camera restriction cancels this and forgets the entity.
    /// </summary>
    private static void EntityBuilder_OnGlobalBuilt(EntityBase entityBase, bool built)
    {
        if (lastBought == null)
        {
            return;
        }

        if ((GameCamera.GetRestrictions() & GameCamera.Restrictions.NoBase) > 0)
        {
            lastBought = null;
            return;
        }

        // lastBought stays set here; ShopWindow.OnOpen clears it once the shop opens.
        if (built && lastBought == entityBase.EntityData)
        {
            OpenShop(entityBase.EntityData);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!IsDragging)
            return;

        // && binds tighter than ||: an inactive card, or a no-base restriction together with
        // CheckUINoChild, only scrolls the list.
        if (!Active || (GameCamera.GetRestrictions() & GameCamera.Restrictions.NoBase) > 0 &&
            GameCamera.CheckUINoChild(gameObject))
        {
            Scroller.OnDrag(eventData);
            return;
        }

        // Pointer input takes over from the return animation.
        if (DragReturnCoroutine != null)
        {
            StopCoroutine(DragReturnCoroutine);
            DragReturnCoroutine = null;
        }

        Scroller.OnDrag(eventData);
        // Raw offset from where the press started, damped below unless the card pops.
        dragger.localPosition = new Vector2(eventData.position.x - eventData.pressPosition.x,
            eventData.position.y - eventData.pressPosition.y);
        // Compares the pointer's absolute x position, not the drag distance, with the threshold.
        if (eventData.position.x / Screen.width > popTreshold)
        {
            // Clears the static guard so OpenShop can show the shop again after this placement;
            // OnEndDrag ends the drag, so later OnDrag calls return early until a new drag begins.
            openShop = false;
            OnEndDrag(eventData);
            dragger.localPosition = Vector3.zero;
            if (_openTabs != null)
            {
                _openTabs();
            }
            else
            {
                // Remembered so the build-confirm handler can reopen the shop on this entity;
                // roads use their own builder, other entities pass takeMoney.
                lastBought = entity;
                if (entity.Category == EntityCategory.Road)
                    EntityRoadBuilder.CreateDraggable(entity);
                else
                    EntityBuilder.CreateDraggable(entity, takeMoney);
                GUIManager.Instance.GetWindow<ShopWindow>().Close();
            }

            return;
        }

        // Example: a move of 100 px right and 20 px up gives 100 to the 0.65 power, about 19.95,
        // times 2, about 39.9, and 20 times 0.1, which is 2.
        dragger.localPosition = new Vector3(
            Mathf.Pow(Mathf.Abs(dragger.localPosition.x), 0.65f) * Mathf.Sign(dragger.localPosition.x) * dragDelta.x,
            dragger.localPosition.y * dragDelta.y);
    }

    /// <summary>
    /// Shows the shop for the entity only when it is buyable, and at most once until OnDrag clears
    /// openShop again.
    /// </summary>
    static public void OpenShop(EntityData _entity)
    {
        if (openShop) return;

        var canBuy = (EntityData.CanBuyResult) EntityHelper.Buyable(_entity);
        if (canBuy == EntityData.CanBuyResult.Success)
        {
            openShop = true;
            ShopWindow.Show(_entity);
        }
    }

    /// <summary>
    /// Ignored unless this card began the drag; an active card then eases back to rest.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        if (!IsDragging) return;
        Scroller.OnEndDrag(eventData);
        IsDragging = false;

        if (Active && DragReturnCoroutine == null)
        {
            DragReturnCoroutine = StartCoroutine(DragReturn());
        }
    }

    /// <summary>
    /// Shrinks the offset to a tenth each frame until it is within 0.1, then zeroes it; 40 becomes
    /// 4, 0.4, 0.04 and stops after three frames.
    /// </summary>
    IEnumerator DragReturn()
    {
        while (dragger.localPosition.magnitude > 0.1f)
        {
            dragger.localPosition = dragger.localPosition * 0.1f;
            yield return null;
        }

        dragger.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Only hides the new marker; the player's news list is not changed here.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        newBuildingImage.gameObject.SetActive(false);
    }

    private static bool openShop;
    private Coroutine DragReturnCoroutine;

    public object Data
    {
        get { return data; }
        set { data = (InfoBase) value; }
    }

    private InfoBase data;

    /// <summary>
    /// Converts a window-supplied Info into a cached ShopItemInfo on first show, so the buy check
    /// is computed once and reused on later shows; Pump plays the highlight only on that
    /// conversion.
    /// </summary>
    public void OnShow()
    {
        if (data is ShopItemInfo)
        {
            Init((ShopItemInfo) data);
        }
        else if (data is Info __info)
        {
            data = new ShopItemInfo(__info.Data as EntityData);
            Init((ShopItemInfo) data);
            if (__info.Pump)
                ShowAnimation();
        }
    }

    public void OnHide()
    {
    }

    /// <summary>
    /// Highlights the entity the shop was opened on. If it is blocked by limit or level, the level
    /// of the first pack whose maxSelfCount exceeds the owned count shows as soaring text; no such
    /// pack, or level 0, shows nothing.
    /// </summary>
    public void ShowAnimation()
    {
        int level = 0;
        // Runs a fresh buy check rather than using the cached one in data.
        var buyable = entity.CanBuy(Player.Current);

        if ((buyable.Type.CheckFlag(EntityData.CanBuyResult.FailLimitReached) ||
             buyable.Type.CheckFlag(EntityData.CanBuyResult.FailInsufficientLevel)))
        {
            foreach (var _t in entity.shopPacks)
            {
                if (Player.Current.Entities.GetEntities(entity).Count < _t.maxSelfCount)
                {
                    level = _t.level;
                    break;
                }
            }
        }

        if (level > 0)
        {
            SoaringText.instance.Init(level);
        }

        StartCoroutine(Wait());
    }

    /// <summary>
    /// After half a second, pulses the card scale through 1, 0.95, 1.1 and 1 over 0.5 s.
    /// </summary>
    IEnumerator Wait()
    {
        yield return new WaitForSeconds(0.5f);
        TweenScaleMulti.Begin(gameObject, 0.5f, Vector3.one,
            new Vector3(0.95f, 0.95f, 1f), new Vector3(1.1f, 1.1f, 1f), Vector3.one);
    }

    /// <summary>
    /// Explicit interface members give the pooled panel this component's own GameObject and
    /// Transform.
    /// </summary>
    GameObject IPooledScrollPanelItem.gameObject
    {
        get { return gameObject; }
    }

    Transform IPooledScrollPanelItem.transform
    {
        get { return transform; }
    }
}
