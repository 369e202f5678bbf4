/*
 * Main HUD: wires buttons to settings, shop, friends, bank and offers, shows gem and coin counts,
 * a new-shop-items badge and a Facebook quest button, and plays show, hide and layout animations.
 * Each load of the current player refreshes counters, hooks camera drags so a dragged building can
 * be put back, and queues a daily bonus or vote prompt. WaitCloseWindows lets other windows defer
 * an action until nothing blocks, and two vote flags are persisted with player data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

public class UIMainInterface : MonoBehaviour
{
    [SerializeField] private UIItemCountSlider expSlider;
    [SerializeField] private Button settingsButton;
    [SerializeField] private Button shopButton;
    [SerializeField] private Button friendsButton;
    [SerializeField] private Button freeCrystallButton;
    [SerializeField] private Button addCrystalButton;
    [SerializeField] private Button addCoinButton;
    [SerializeField] private Text crystalCountText;
    [SerializeField] private Text coinsCountText;
    [SerializeField] private Text newItemsInShopCountText;
    [SerializeField] private Text cityNameText;
    [SerializeField] private Button fbButton;
    [SerializeField] private Animator hideAnimation;

    /// <summary>
    /// Set in Awake; NeedPeopleMessages and the static ShowVote go through it.
    /// </summary>
    public static UIMainInterface MainInterface = null;
    private EntityBase Storage;

    /// <summary>
    /// Set by OnDragStart and cleared by ResetObject a frame after the drag ends.
    /// </summary>
    [HideInInspector] public Transform draggedObject;
    [HideInInspector] public Vector3 startPosition;

    public MagicButtonAnim goHomeButton;

    public Canvas myCanvas { get { return GetComponentInParent<Canvas>(); } }

    /// <summary>
    /// Runs from OnLoad for the current player only. The Facebook quest button shows when the quest
    /// is not done and the level is at least 5.
    /// </summary>
    void Init()
    {
        expSlider.Init();
        crystalCountText.text = Player.Current.Items.Gems.Count.ToString();
        coinsCountText.text = Player.Current.Items.Coins.Count.ToString();

        GameCamera.instance.OnDragStart += new Action<Transform>(OnDragStart);

        Storage = Player.Current.Entities.GetEntity("store");
        if (Storage == null)
            Debug.LogWarning("Storage is not found");

        SetCountOfNewInShop();

        ShowFBButton(!UISuperFriendly.QuestDone&&!(Player.Current.level < 5));
    }

	/// <summary>
	/// Ignores null transforms, objects without EntityView, builder entities and roads; anything
	/// else is remembered with its position.
	/// </summary>
	void OnDragStart (Transform obj)
	{
		if (obj == null)
			return;

		EntityView entityView = obj.GetComponent<EntityView>();
		if (entityView == null)
			return;

		if (entityView.Entity is EntityBuilder)
			return;

        if (entityView.Entity.EntityData.Category == EntityCategory.Road)
            return;
			
		draggedObject = obj;
		startPosition = draggedObject.position;	
		// A building not already on the finger is lifted; put down, or back where it was, it is forgotten.
		if (Map.instance.CurrenltyDragged == null)
			obj.GetComponentInChildren<MapObject>().StartDrag(() => StartCoroutine(ResetObject()), () => StartCoroutine(ResetObject(true)));
	}
		
    /// <summary>
    /// A negative count refreshes the gem and coin texts; any other count tries ShowVote until its
    /// level check has once passed.
    /// </summary>
    void ItemUpdate(int pId, int pCount, StatisticTag pStatisticTag)
    {
        if (pCount < 0)
        {
            crystalCountText.text = Player.Current.Items.Gems.Count.ToString();
            coinsCountText.text = Player.Current.Items.Coins.Count.ToString();
        }
        else if (_isLevelShow == false)
        {
            ShowVote();
        }
    }

    /// <summary>
    /// Waits one frame first. With setStartPos the object goes back to its start, each map object
    /// with the same name reapplies its navigation area, and the object is deselected;
    /// draggedObject is cleared either way.
    /// </summary>
    public IEnumerator ResetObject(bool setStartPos = false)
    {
        yield return null;
        if (setStartPos)
        {
            draggedObject.position = startPosition;

            foreach (MapObject existingObj in MapObject.objectList)
            {
                if (existingObj.transform.name == draggedObject.name)
                    Map.ApplyNavArea(existingObj.BoundingBox, existingObj, true, false);
            }

            Map.instance.DeselectCurrentMapObject(draggedObject);
        }
        draggedObject = null;
    }

    /// <summary>
    /// The Facebook button is hidden on every active-player change; Init, run after this by OnLoad,
    /// may show it again.
    /// </summary>
    private void PlayerOnOnActiveChanged(Player player)
    {

        SetCountOfNewInShop();
			
        goHomeButton.SetSprite(player.IsCurrent());
        ShowFBButton(false);
    }

    #region OnClicks

    private void OpenSettings()
    {
        UISettingsInterface.Show();
    }

    /// <summary>
    /// While visiting another player the shop button returns home instead.
    /// </summary>
    private void OpenShop()
    {
        if (Player.Active.IsCurrent())
        {
            ShopWindow.Show();
        }
        else
        {
            Players.ReturnHome();
        }
    }

    private void OpenFriends()
    {
        UIFriendsInterface.Show();
    }

    private void BuyDiamonds()
    {
        UIBank.ShowPage(ItemDatabase.instance.bankCurrencyId, StatisticTag.DIRECT_FOLLOW);
    }

    private void BuyCoins()
    {
        UIBank.ShowPage(ItemDatabase.instance.basicCurrencyId, StatisticTag.DIRECT_FOLLOW);
    }
    /// <summary>
    /// Always hidden while the active player is not the current one, whatever active says.
    /// </summary>
    public void ShowFBButton(bool active)
    {
        if (Player.Active.IsCurrent() == false)
        {
            fbButton.gameObject.SetActive(false);
            return;
        }
        fbButton.gameObject.SetActive(active);
    }

    private void ShowFbQuest()
    {
        GUIManager.Instance.OpenWindow<UISuperFriendly>();
    }

    private void FreeCrystal()
    {
        TapjoyMimenia.ShowOffers();
    }
    #endregion

    private void Awake()
    {
        UIEventManager.OnUIVisibilityChanged += NeedShowMainUi;
        GUIManager.OnDimentionChangeGlobal += UpdateMainUI;
        MainInterface = this;

        settingsButton.onClick.AddListener(new UnityEngine.Events.UnityAction(OpenSettings));
        shopButton.onClick.AddListener(new UnityEngine.Events.UnityAction(OpenShop));
        friendsButton.onClick.AddListener(new UnityEngine.Events.UnityAction(OpenFriends));
        fbButton.onClick.AddListener(new UnityEngine.Events.UnityAction(ShowFbQuest));
        freeCrystallButton.onClick.AddListener(new UnityEngine.Events.UnityAction(FreeCrystal));
        addCrystalButton.onClick.AddListener(new UnityEngine.Events.UnityAction(BuyDiamonds));
        addCoinButton.onClick.AddListener(new UnityEngine.Events.UnityAction(BuyCoins));
        Player.Current.Items.ItemsUpdatedEvent += new PlayerItemsHandler(ItemUpdate);
        // Two level-up handlers: one queues the level-up window, the other recomputes Facebook
        // button visibility with the same rule as Init.
        PlayerExperience.LevelUpEvent += OpenLevelUpWindow;
        PlayerExperience.LevelUpEvent += () => {
            ShowFBButton(!UISuperFriendly.QuestDone&&!(Player.Current.level < 5));
        };
        Player.NewBuildingListUpdate += SetCountOfNewInShop;
        Player.OnActiveChanged += PlayerOnOnActiveChanged;
        CityBillboard.OnNameLoad += delegate (string newName)
        {
            cityNameText.text = newName;
        };

        // The vote flags are stored in player data under the key vote.
        PlayerData.SerializationSubscribe<JsonObject>("vote", Serialize, Deserialize);
    }

    public void Population_OnValuesGlobalChanged()
    {
    }

    /// <summary>
    /// The badge's parent is hidden while visiting or when nothing is new; the number is written
    /// only when positive.
    /// </summary>
    private void SetCountOfNewInShop()
    {
        if (Player.Active.IsCurrent() == false)
        {
            newItemsInShopCountText.transform.parent.gameObject.SetActive(false);
            return;
        }

        int countOfNew = ShopWindow.instance.GetCountOfNew();
        newItemsInShopCountText.transform.parent.gameObject.SetActive(countOfNew > 0);

        if (countOfNew > 0)
        {
            newItemsInShopCountText.text = countOfNew.ToString();
        }
    }

    void OpenLevelUpWindow()
    {
        GUIManager.Instance.OpenWindowQueued<UILevelUpInterface>(false, false, true, true);
    }

    /// <summary>
    /// True while WaitCloseAllWindows is waiting; ShowVoteInterface does nothing while it is set.
    /// </summary>
    bool wait = false;

    public void WaitCloseWindows(Action action, float waitTime = 0.0f)
    {
        StartCoroutine(WaitCloseAllWindows(action, waitTime));
    }

    /// <summary>
    /// After the optional delay it checks once per frame and runs the action in the first frame
    /// with no window open, no tutorial and no swipe-up restriction.
    /// </summary>
    public IEnumerator WaitCloseAllWindows(Action action, float waitTime = 0.0f)
    {
        wait = true;

        if (waitTime > 0.0f)
        {
            yield return new WaitForSeconds(waitTime);
        }

        while (GUIManager.Instance.AnyWindowsOpened(true) || UITutorialInterface.IsOpen() || GameCamera.GetRestrictions().HasFlag(GameCamera.Restrictions.SwipeUp))
        {
            yield return null;
        }
        wait = false;

        action.Execute();
    }

    /// <summary>
    /// _isVote records that the vote interface's callback ran; _isLevelShow that the level and
    /// experience thresholds were once met. Both are saved as v and l.
    /// </summary>
    static bool _isVote = false, _isLevelShow = false;

    void Deserialize(Player arg1, JsonObject _jsonObject)
    {
        _isVote = JSONHelper.Get<bool>(_jsonObject, "v");
        _isLevelShow = JSONHelper.Get<bool>(_jsonObject, "l");
    }

    JsonObject Serialize(Player arg1)
    {
        JsonObject obj = new JsonObject();

        obj["v"] = _isVote;
        obj["l"] = _isLevelShow;

        return obj;
    }

    /// <summary>
    /// Schedules the vote prompt 5 seconds later through the GUI queue; its callback marks the vote
    /// as done.
    /// </summary>
    public void ShowVoteInterface()
    {
        if (wait == false)
        {    
            this.CallTimeout(() =>
            {
                GUIManager.Instance.CallInQueue(() =>
                    UIVoteInterface.Show(() =>
                    {
                        _isVote = true;
                    })
                    , false, false, false, true);
            }, 5.0f);
        }
    }

    /// <summary>
    /// Players at level 4 or below get nothing. An uncollected daily bonus queues its window after
    /// 2 seconds; otherwise the vote check is queued instead.
    /// </summary>
    public void ShowDaily()
    {
        if (Player.Current.level <= 4)
            return;
        
        EntityDaily daily = Player.Current.Entities.GetEntity<EntityDaily>();
        if (daily.IsCollected)
        {
            GUIManager.Instance.CallInQueue(ShowVote, false, false, false, true);
        }
        else
        {
            this.CallTimeout(() =>
            {
                GUIManager.Instance.OpenWindowQueued<UIDailyBonus>(false, false, false, true);
            }, 2.0f);
        }
    }

    /// <summary>
    /// Once voted it never shows again. The first time it needs level 6 and 20 experience, so level
    /// 6 with 19 returns; once passed, _isLevelShow skips these checks later, even if
    /// ShowVoteInterface then skips because wait is set.
    /// </summary>
    public static void ShowVote()
    {
        if (_isVote == true)
            return;

        if (_isLevelShow == false)
        {
            if (Player.Current.level < 6)
                return;

            if (Player.Current.Items.Experience.Count < 20)
                return;
        
            _isLevelShow = true;
        }

        MainInterface.ShowVoteInterface();
    }

    /// <summary>
    /// Picks landscape or vertical state names for showing or hiding; nothing happens without an
    /// animator.
    /// </summary>
    private void NeedShowMainUi(bool show)
    {
        if(hideAnimation != null)
        {
            if (GUIManager.isLandscape)
            {
                hideAnimation.Play(show ? "on" : "off");
            }
            else
            {
                hideAnimation.Play(show ? "on_vertical" : "off_vertical");
            }
        }
    }

    /// <summary>
    /// Runs on dimension changes and on enable, resetting the layout animation and rescaling every
    /// EnhancedButton on or below this object.
    /// </summary>
    private void UpdateMainUI()
    {
        if (hideAnimation != null)
        {
            hideAnimation.Play(GUIManager.isLandscape ? "default_h" : "default_v");
        }

        var enhancedButtons = GetComponentsInChildren<EnhancedButton>();
        foreach (EnhancedButton enhancedButton in enhancedButtons)
        {
            enhancedButton.UpdateScale();
        }
    }

    /// <summary>
    /// Updates the shop badge and buttons for any loaded player, but fills counters and offers the
    /// daily bonus only for the current one.
    /// </summary>
    private void OnLoad(Player _player, bool _isFirstLoad)
    {
        PlayerOnOnActiveChanged(_player);
        if (_player.IsCurrent())
        {
            Init();
            ShowDaily();
        }
    }

    /// <summary>
    /// Load handling is tied to being enabled.
    /// </summary>
    private void OnEnable()
    {
        Player.OnLoaded += OnLoad;
        UpdateMainUI();
    }

    private void OnDisable()
    {
        Player.OnLoaded -= OnLoad;
    }
}
