/*
 * Runs a three-step social quest: sign in to Facebook, open the forum link, then reach a friend
 * count. Progress is a static float saved under the "fbquest" key. Its values are 0 to 3, and 1.5
 * means the forum link was opened but not yet rewarded. Load redraws the three buttons from that
 * stage and claims any ready step with no reward by itself. FBButtonPressed either pays a ready
 * step or starts its action. Returning focus to the app calls Load again, so the step that action
 * made ready can show it.
 */
#region Using Clauses

using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using Mimenia.SDK;
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Config;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using static Mimenia.SDK.Items.PlayerItems;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.Tools;

#endregion

public class UISuperFriendly : BannerRouterWindow
{
    #region Fields

    [SerializeField, Header("Facebook Quests")]
    UISuperFriendlyButton[] buttons;

    private const string TakeRewardTag = "take_reward";

    [SerializeField, Header("Install Quests Hint")]
    private Button hintButton;

    [SerializeField]
    private GameObject hint;

    [SerializeField, Header("General")]
    private Button CloseButton;

    /// <summary>
    /// Wired to FBButtonPressed in Awake. Load's button callbacks call it through Execute.
    /// </summary>
    private System.Action<int> onClick;

    [System.Serializable]
    private class FbQuest
    {
        [LocaleTag]
        public string Tag;

        /// <summary>
        /// A Count of zero or less makes the step unrewarded, and Load then completes it without a
        /// tap.
        /// </summary>
        public Item Reaward;
        /// <summary>
        /// Used as the argument of the quest's localized text. For the third quest it is also the
        /// required friend count.
        /// </summary>
        public int Parameter;
    }

    [SerializeField]
    private FbQuest[] questData = new FbQuest[3];

    #endregion

    public static int QuestStage
    {
        // Truncates the float stage, so 1.5 reads as 1.
        get { return (int) questStage; }
    }

    public static bool QuestDone
    {
        get { return questStage >= 3f; }
    }

    #region Methods

    protected override void Awake ()
    {
        onClick += FBButtonPressed;

        // Unsubscribing first keeps only one "fbquest" handler registered when Awake runs more
        // than once.
        PlayerData.SerializationUnsubscribe ("fbquest");
        PlayerData.SerializationSubscribe<JsonObject> ("fbquest", OnSerialize, OnDeserialize);
    }

    static float questStage = 0;
    void OnDeserialize (Player player, JsonObject jsonObject)
    {
        // Loads the saved stage, or 0 when it is missing.
        questStage = JSONHelper.Get (jsonObject, "questStage", 0f);
    }

    JsonObject OnSerialize (Player player)
    {
        JsonObject jsonObject = new JsonObject();

        jsonObject ["questStage"] = questStage;

        return jsonObject;
    }

    private bool CheckReward (int _stage)
    {
        // Step 1 is ready at stage 0 once logged in. Step 2 is ready only at 1.5, after the forum
        // link was opened. Step 3 is ready at stage 2 once the friend count reaches the third
        // quest's Parameter.
        return
            _stage == 1 && QuestStage == 0 && SocialManager.facebookLoggedIn ||
            _stage == 2 && questStage > 1 && questStage < 2 ||
            _stage == 3 && QuestStage == 2 && SocialManager.friends.Count >= questData [2].Parameter;
    }

    private bool IsRewardedStep (int _stage)
    {
        return questData [_stage - 1].Reaward.Count > 0;
    }

    private void GiveReward (Item reward, string title)
    {
        // Steps with no reward give nothing and open no gift window.
        if (reward.Count <= 0)
            return;

        // The item effects are held back and then handed to the gift window. Its callback reopens
        // this window. Without a gift window the effects play at once, and the buttons reload
        // after 0.25 s.
        Player.Current.Items.EffectDelayBegin ();
        Player.Current.Items.AddItem (reward, null, StatisticTag.SuperFriendlyWindow, ProcessMethod.Force);
        EffectStack stack = Player.Current.Items.EffectDelayEnd ();

        var winGift = GUIManager.Instance.GetWindow<UIGemsGift> ();
        if (winGift != null)
        {
            winGift.Init (reward, title, stack, () => Open ());
        }
        else
        {
            Player.Current.Items.EffectDelayExecute (stack);
            StartCoroutine (delayLoad ());
        }
    }

    IEnumerator delayLoad()
    {
        yield return new WaitForSeconds(0.25f);
        Load();
    }

    public void FBButtonPressed (int FBType)
    {
        // Completed steps are ignored. The 1.5 stage also blocks step 1.
        if (FBType <= questStage)
            return;

        if (CheckReward (FBType))
        {
            // The stage jumps to the claimed step before the reward is given, so a second press
            // cannot pay it twice.
            questStage = FBType;
            GiveReward (questData[FBType - 1].Reaward, "fb_friendly");
        }
        else if (FBType == 1 && questStage < 1) //		Facebook Sign in
        {
            // The login callback reloads the buttons, so step 1 can then show as ready.
            SocialManager.FacebookLogin (Load);
        }
        else if (FBType == 2 && questStage < 2) //		Forum Link
        {
            // Setting 1.5 before opening the link makes step 2 claimable when the app regains
            // focus.
            questStage = 1.5f;
            NativeTools.OpenURL (BundleManager.forumLink);
        }
        else if (FBType == 3 && questStage < 3) //		Invite friends
        {
            SocialManager.AppRequest ();
            Close ();
        }
    }

    void OnApplicationFocus (bool hasFocus)
    {
        if (hasFocus && IsOpened)
        {
            Load ();
        }
    }

    /// <summary>
    /// A ready step shows the take-reward label, and any other step shows its own text filled with
    /// Parameter.
    /// </summary>
    private string GetQuestName (int FBType)
    {
        if (CheckReward (FBType))
        {
            return TakeRewardTag.Localize ();
        }

        return Language.Get (questData [FBType - 1].Tag, questData [FBType - 1].Parameter.ToString ());
    }

    public void Load ()
    {
        // Button i stands for step i + 1.
        for (int i = 0; i < buttons.Length; i++)
        {
            int FBType = i + 1;
            // A ready step with no reward is completed here, which can raise the stage for the
            // buttons that follow in this pass.
            if (CheckReward (FBType) && !IsRewardedStep (FBType))
            {
                FBButtonPressed (FBType);
            }

            // Only the button at the current stage index gets a click action. The others get none,
            // and the last argument is true for finished steps.
            if (i == QuestStage)
            {
                buttons[i].Init (
                    ()=>onClick.Execute(FBType),
                    GetQuestName(FBType),
                    (int) questData[i].Reaward.Count,
                    false);
            }
            else
            {
                buttons[i].Init(
                    null,
                    GetQuestName(FBType),
                    (int) questData[i].Reaward.Count,
                    FBType<=QuestStage);
            }
        }
    }
    #endregion

    #region Window

    public override void OnOpen ()
    {
        CloseButton.onClick.AddListener (() => Close ());

        hint.SetActive(false);
        // The hint starts hidden on each open, and the button toggles it.
        hintButton.onClick.AddListener(()=>hint.SetActive(!hint.activeSelf));

        Load ();
        UpdateBanners(true);
        // The banner button is hidden when there is no banner data or file.
        if (banners == null || myFile == null)
            bannerButton.gameObject.SetActive(false);
            
        base.OnOpen();
    }

    public override void OnClose ()
    {
        CloseButton.onClick.RemoveAllListeners ();
        hintButton.onClick.RemoveAllListeners ();
        hint.SetActive(false);
        base.OnClose();
    }

    #endregion
}
