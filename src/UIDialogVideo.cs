/*
 * Offers a rewarded video in exchange for an item, showing its icon and count. A successful view
 * adds the item to the player's items and runs the callback. A skipped view shows a soaring text.
 * The owner window closes either way.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

public class UIDialogVideo : MonoBehaviour
{
    public Image Icon;
    public Text CountText;
    public Button WatchButton;
    public GameObject Panel;

    public void Init(WindowBase _owner, Item _recievedItem, Action _onWatched)
    {
        Icon.sprite = _recievedItem.Data.icon;
        CountText.text = "x" + _recievedItem.Count;

        // Clears earlier handlers so repeated Init calls do not stack several reward callbacks.
        WatchButton.onClick.RemoveAllListeners();
        WatchButton.onClick.AddListener(() =>
        {
            AdsMimenia.ShowRewardVideo((_isOk) =>
            {
                if(_isOk)
                {
                    Player.Current.Items.AddItem(_recievedItem, null, StatisticTag.BUILD_HURRY, ProcessMethod.NoCheck, DisplayType.Popup);                    
                    _onWatched.Execute();
                } else {
                    SoaringText.instance.Init("ads_skipped".Localize());
                }
                _owner.Close();
            });
        });

        // The panel is visible only when the item is not the basic currency and a reward video is
        // ready.
        Panel.SetActive(_recievedItem.id != ItemDatabase.instance.basicCurrencyId && AdsMimenia.RewardVideoReady());

    }


}
