/*
 * Level-up window: opening it restarts the star animations, lists the nonzero rewards for the
 * player's level and everything that level unlocks, and centers a star over the level number in
 * the title. A Facebook login button or a share checkbox appears depending on login state and
 * level; closing posts the level when the checkbox is active, clears the unlock list and applies
 * reward effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.SocialPlatforms;

public class UILevelUpInterface : WindowBase
{
    [SerializeField] private Button closeButton;
    [SerializeField] private Button fbButton;
    [SerializeField] private CheckBoxButton checkBoxButton;
    [SerializeField] private GroupLayoutPool newItemPanel;
    [SerializeField] private Text levelText;
    [SerializeField] private Transform levelStar;
    [SerializeField] private GUIList rewardItems;
    [SerializeField] private Animator leftStarsAnimator;
    [SerializeField] private Animator rightStarsAnimator;
    /// <summary>
    /// Minimum player level for either Facebook control to appear.
    /// </summary>
    [SerializeField] private int softFBTill = 6;


    protected override void Awake()
    {
        base.Awake();

        // After the login attempt, AdjustFacebookButton rechecks the state to swap the login
        // button for the checkbox.
        fbButton.onClick.AddListener(delegate
        {
            SocialManager.FacebookLogin(AdjustFacebookButton);
        });

        closeButton.onClick.AddListener(delegate
        {
            Close();
        });
    }

    /// <summary>
    /// Below softFBTill both controls are hidden; at or above it, a logged-out player sees the
    /// login button and a logged-in one sees the checkbox already ticked.
    /// </summary>
    void AdjustFacebookButton()
    {
        bool facebookLoggedIn = SocialManager.facebookLoggedIn;
        bool levelOK = (Player.Current.level >= softFBTill);

        fbButton.transform.parent.gameObject.SetActive(!facebookLoggedIn && levelOK);
        checkBoxButton.transform.parent.gameObject.SetActive(facebookLoggedIn && levelOK);
        checkBoxButton.Active = facebookLoggedIn && levelOK;
    }

    /// <summary>
    /// While enabled the window registers with the camera with no restrictions; OnDisable removes
    /// that registration.
    /// </summary>
    private void OnEnable()
    {
        GameCamera.Allow(this, GameCamera.Restrictions.None, null, gameObject);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        GameCamera.Disallow(this);
    }

    const string levelUpTag = "new_level";
    static int _currentLevel = 0;
    void Init()
    {
        _currentLevel = Player.Current.level;

        rewardItems.Clear();
        List<Item> reward = PlayerExperience.BasicReward(Player.Current.level);
        int index = 0;

        // Zero-count rewards are skipped and index counts only shown ones, so the list slots stay
        // contiguous.
        foreach(var r in reward)
        {
            if (r.Count > 0)
            {
                var prefab = rewardItems.getElement(index).GetComponent<ItemPrefab>();
                prefab.Init(r, false, true);
                ++index;
            }
        }

        AdjustFacebookButton();

        EntityDatabase.NewsReport nest = EntityDatabase.GetNews(_currentLevel);
        List<EntityData> entityList = nest.NewEntities;
        List<ItemData> itemList = nest.NewReceipes;
        var packs = nest.IncreasedCapacity;

        // One index runs through all four loops, so entries follow in order: new entities,
        // unlocked entities, new recipes except currency and exchange items, then capacity
        // increases labelled with a plus and their count.
        int ind = 0;

        foreach (var entity in entityList)
        {
            var prefab = newItemPanel.getElement(ind, true).GetComponent<ItemPrefab>();
            prefab.Init(entity, "New", true);
            ++ind;
        }
        foreach (var item in nest.Unlocked)
        {
            var prefab = newItemPanel.getElement(ind, true).GetComponent<ItemPrefab>();
            prefab.Init(item.EntityData, "New", true);
            ++ind;
        }
        foreach (var item in itemList)
        {
            if (item.Category == ItemCategory.Currency || item.Category == ItemCategory.Exchange)
                continue;

            var prefab = newItemPanel.getElement(ind, true).GetComponent<ItemPrefab>();
            prefab.Init(item, "New", true);
            ++ind;
        }
        foreach (var item in packs)
        {
            var prefab = newItemPanel.getElement(ind, true).GetComponent<ItemPrefab>();
            prefab.Init(item.Entity, "+" + item.Count, true);
            ++ind;
        }

        var strLevel = _currentLevel.ToString();
        var str = Language.Get(levelUpTag, strLevel);
        levelText.text = str;

        // Passes where the level digits sit in the localized title and how many there are; for a
        // title reading "Level 12" that is index 6 and length 2.
        StartCoroutine(ShiftStar(str.IndexOf(strLevel), strLevel.Length));
    }

    /// <summary>
    /// Waits for end of frame so the text generator holds laid-out characters, then takes the
    /// digits' midpoint: first cursor 40, last cursor 60 with width 10 gives 55, scaled by the rect
    /// width over the generator's right extent.
    /// </summary>
    IEnumerator ShiftStar(int index, int length)
    {
        yield return new WaitForEndOfFrame();

        var textGen = levelText.cachedTextGenerator;
        var calc = textGen.characters[index].cursorPos.x
            + textGen.characters[index + length - 1].cursorPos.x
            + textGen.characters[index + length - 1].charWidth;

        float direction = calc / 2.0f;

        levelStar.localPosition = new Vector3(
            levelText.rectTransform.sizeDelta.x * direction / textGen.rectExtents.xMax,
            levelStar.localPosition.y,
            levelStar.localPosition.z
            );
    }

    public void ShareWithFriend()
    {
        if (checkBoxButton.Active)
        {
            SocialManager.FacebookPostLevelUp(_currentLevel);
        }
    }

    public override void OnOpen()
    {
        leftStarsAnimator.CrossFade("start", 0.0f);
        rightStarsAnimator.CrossFade("start", 0.0f);
        Init();
    }

    public override void OnClose()
    {
        ShareWithFriend();
        newItemPanel.Clear();
        PlayerExperience.ApplyRewardEffects();
    }

}
