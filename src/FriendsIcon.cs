/*
 * Shows one friend entry with a photo, name and level, and uses its button to drive loading that
 * friend's save. Init with a single friend wires the button by save status: an available save is
 * loaded, and a still-downloading one triggers a profile download. When the server answers,
 * CheckResponse refreshes the icon and, if the current player reports IsCurrent, loads the friend.
 * RefreshStatus greys the photo unless the save is available and picks a switcher mode. The
 * two-argument Init only forwards clicks to the caller's invite action.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.SocialPlatforms;
using SocialData = Mimenia.SDK.SocialPlatforms.SocialManager.SocialData;

public class FriendsIcon : GUIItem
{
    [SerializeField] protected Text name;
    [SerializeField] protected RawImage image;
    [SerializeField] protected Button inviteButton;

    [SerializeField] protected EntityModeSwitcher modeSwitcher;
    [SerializeField] protected Text level;

    private SocialData myFriend;

    public void Init(SocialData friend)
    {
        myFriend = friend;
        SocialManager.instance.LoadIcon(friend, photo => { image.texture = photo; });
        name.text = friend.name;

        RefreshStatus();
        inviteButton.onClick.RemoveAllListeners();
        inviteButton.onClick.AddListener(() =>
        {
            if (myFriend.Status == SocialData.SaveStatus.Available)
            {
                Players.LoadFriend(myFriend);
                RefreshStatus();
            }
            else
            {
                // Removing before adding keeps at most one CheckResponse subscription per friend,
                // even after repeated clicks.
                myFriend.OnServerResponse -= CheckResponse;
                myFriend.OnServerResponse += CheckResponse;

                if (myFriend.Status == SocialData.SaveStatus.StillDownloading)
                    SocialManager.DownLoadProfile(myFriend);
                else if (myFriend.Status == SocialData.SaveStatus.WaitingForResponse)
                {
                    SoaringText.instance.Init("friendLoading");
                }

                RefreshStatus();
            }
        });
    }

    private static FriendReward _rewards;

    private static FriendReward rewards
    {
        get
        {
            if (_rewards != null)
                return _rewards;

            // The first non-null lookup is cached in a static field. Every icon then shares the
            // component found on whichever player was current at that time.
            _rewards = Player.Current.GetComponent<FriendReward>();
            return _rewards;
        }
    }

    private void RefreshStatus()
    {
        var status = myFriend.Status;
        // While this friend is the active or loading player and not yet loaded, the icon shows the
        // waiting state regardless of the save status.
        if (Players.ActiveOrLoading.UserId == myFriend.id && !Players.ActiveOrLoading.Loaded)
            status = SocialData.SaveStatus.WaitingForResponse;

        image.material = status == SocialData.SaveStatus.Available ? null : Materials.Get(MaterialType.Grayscale);

        if (status == SocialData.SaveStatus.WaitingForResponse)
            modeSwitcher.Mode = 2;
        else
            modeSwitcher.Mode = rewards.CanCollectReward(myFriend.id) ? 1 : 0;

        level.text = myFriend.level > 0 ? myFriend.level.ToString() : "?";
    }

    private void CheckResponse(SocialData _socialData, SocialData.SaveStatus _saveStatus)
    {
        _socialData.OnServerResponse -= CheckResponse;

        RefreshStatus();
        if (Player.Current.IsCurrent())
        {
            Players.LoadFriend(myFriend);
        }
    }

    public void Init(SocialData friend, System.Action<SocialData> invite)
    {
        SocialManager.instance.LoadIcon(friend, photo => { image.texture = photo; });
        name.text = friend.name;
        inviteButton.onClick.RemoveAllListeners();
        inviteButton.onClick.AddListener(() => { invite?.Invoke(friend); });
    }
}
