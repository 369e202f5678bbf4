using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK;
using UnityEngine;
using UnityEngine.UI;
using SocialData = Mimenia.SDK.SocialPlatforms.SocialManager.SocialData;
using Mimenia.SDK.SocialPlatforms;

public class UIFriendsInterface : WindowBase
{
    [SerializeField] private Button closeButton;
    [SerializeField] private Button facebookButton;
    [SerializeField] private Button addButton;
    [SerializeField] private GUIList friendsList;

    private void Init()
    {
        facebookButton.gameObject.SetActive(!SocialManager.facebookLoggedIn);
        facebookButton.onClick.RemoveAllListeners();
        facebookButton.onClick.AddListener(() =>
        {
            if (SocialManager.facebookLoggedIn)
                facebookButton.gameObject.SetActive(false);
            else
#if UNITY_IOS
                SocialManager.SignInWithIos(() => { Init(); });
#else
                SocialManager.FacebookLogin(Init);
#endif
        });

        addButton.onClick.RemoveAllListeners();
        addButton.onClick.AddListener(() =>
        {
            if (SocialManager.facebookLoggedIn)
                SocialManager.AppRequest();
            else
#if UNITY_IOS
                SocialManager.SignInWithIos(() => { Init(); });
#else
                SocialManager.FacebookLogin(Init);
#endif
        });

        List<SocialData> friends = SocialManager.friends;
        int i = 0;
        foreach (var friendData in friends)
        {
            var icon = (FriendsIcon) friendsList.getElement(i++, true);
            icon.Init(friendData);
        }
    }

    public static void Show()
    {
        GUIManager.Instance.GetWindow<UIFriendsInterface>().Open();
    }

    public override void OnOpen()
    {
        Mimenia.SDK.Player.OnActiveChanged += PlayerOnOnActiveChanged;

        closeButton.onClick.AddListener(() => { Close(); });

        Init();
        SocialManager.OnFriendsLoaded += OnLoaded;
    }

    private void OnLoaded(List<SocialData> _socialDatas)
    {
        Init();
    }

    private void PlayerOnOnActiveChanged(Player player)
    {
        Close();
    }

    public override void OnClose()
    {
        Mimenia.SDK.Player.OnActiveChanged -= PlayerOnOnActiveChanged;

        closeButton.onClick.RemoveAllListeners();
        SocialManager.OnFriendsLoaded -= OnLoaded;
    }
}
