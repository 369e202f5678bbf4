/*
 * Switches the displayed player between the home player and a friend's player. The player field
 * tracks whichever player is shown or loading. Players replaced by a switch wait in
 * playersToUnload until the next load fires Player.OnBeforeLoad, and the one-shot OnBeforeLoad
 * handler then disables or destroys them. WaitForLoad clears isLoading when the load finishes. If
 * the friend failed to load, it shows a dialog and forces a return home.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tutorial;
using FTW;
using UnityEngine.UI;

public class Players : MonoBehaviour
{
    private static Players Instance;
    
    private static Player player;
    private static List<Player> playersToUnload = new List<Player>();
    
    private static bool isLoading;

    public static Player ActiveOrLoading
    {
        get { return player; }
    }
    
    private void Awake()
    {
        // Keeps the device screen from sleeping while the game runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Instance = this;

        player = Player.Current;
    }

    /// <summary>
    /// Ignored while a load is in progress. The current player is saved and the shown player is
    /// queued for unloading. The handler is removed before it is added, so repeated calls never
    /// register it twice.
    /// </summary>
    public static void LoadFriend(string _id, string name = null)
    {
        if (isLoading)
        {
            return;
        }
        
        Player.Current.Save(false, false);
        playersToUnload.Add(player);
        Player.OnBeforeLoad -= OnBeforeLoad;
        Player.OnBeforeLoad += OnBeforeLoad;
        player = Player.Create();
        player.name = name ?? _id;
        isLoading = true;
        Instance.StartCoroutine(WaitForLoad(player.Load(_id, false)));
    }

    public static void LoadFriend(SocialManager.SocialData pFriend)
    {
        LoadFriend(pFriend.id, pFriend.name);
    }

    /// <summary>
    /// Unsubscribes itself, so unloading happens once per switch.
    /// </summary>
    private static void OnBeforeLoad(Player _player, bool isRemote)
    {
        Player.OnBeforeLoad -= OnBeforeLoad;
        Unload();
    }

    /// <summary>
    /// With check true this does nothing while loading or when the home player is already shown.
    /// Passing false skips both guards.
    /// </summary>
    public static void ReturnHome(bool check = true)
    {
        if (check)
        {
            if (isLoading || ((player != null) && player.IsCurrent()))
            {
                return;
            }
        }
        
        Player.Current.Save(false, false);
        playersToUnload.Add(player);
        Player.OnBeforeLoad -= OnBeforeLoad;
        Player.OnBeforeLoad += OnBeforeLoad;
        player = Player.Current;
        player.SetEnabled(true);

        isLoading = true;
        Instance.StartCoroutine(WaitForLoad(player.Load(null, false)));
    }

    /// <summary>
    /// On a failed load, Player.Current is taken off the unload list so it is not disabled, and the
    /// failed friend is queued instead. player is nulled so the guarded ReturnHome passes. The null
    /// it then queues is skipped by Unload.
    /// </summary>
    private static IEnumerator WaitForLoad(Coroutine _loadingRoutine)
    {
        yield return _loadingRoutine;
        isLoading = false;

        if (!player.Loaded)
        {
            string id = player.UserId;
            UIDialog.ShowQueued("Error".Localize(), "friend_missing".Localize(), new UIDialog.ButtonInfo("friend_remind".Localize(), () =>
            {
                SocialManager.FacebookPostFriendReminder(id);
            })
            );
            
            playersToUnload.Remove(Player.Current);
            playersToUnload.Add(player);
            player = null;
            ReturnHome();
        }
    }

    /// <summary>
    /// Every queued player is disabled, but only players that are not current are destroyed. A
    /// garbage collection is scheduled one second later.
    /// </summary>
    private static void Unload()
    {
        if (playersToUnload.Count == 0)
        {
            return;
        }

        foreach (Player p in playersToUnload)
        {
            if (p == null)
            {
                continue;
            }
            p.SetEnabled(false);
            if (!p.IsCurrent())
            {
                Destroy(p.gameObject);
            }
        }

        playersToUnload.Clear();
        Player.Current.CallTimeout(() => System.GC.Collect(), 1f);
    }
}
