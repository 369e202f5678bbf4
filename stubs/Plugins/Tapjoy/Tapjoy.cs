// Stands in for the Tapjoy SDK for Unity (TapjoyUnity): no network; it connects by itself when the game loads, as the plug-in does, keeps a currency balance that only a test's Tapjoy.AwardCurrency raises, records the purchases and events tracked, and its placements have content once asked for while connected; a placement's content shown is kept in TJPlacement.Shown.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TapjoyUnity
{
    public static class Tapjoy
    {
        public static event Action OnConnectSuccess;
        public static event Action OnConnectFailure;
        public static event Action<string, int> OnGetCurrencyBalanceResponse;
        public static event Action<string> OnGetCurrencyBalanceResponseFailure;
        public static event Action<string, int> OnEarnedCurrency;

        const string Currency = "Gems";
        static int balance;

        public static bool IsConnected { get; private set; }

        /// <summary>The level last reported.</summary>
        public static int UserLevel { get; private set; }

        /// <summary>The plug-in's own connection when the game loads.</summary>
        [RuntimeInitializeOnLoadMethod]
        public static void Connect()
        {
            IsConnected = true;
            if (OnConnectSuccess != null)
                OnConnectSuccess();
        }

        public static void SetUserLevel(int _level)
        {
            UserLevel = _level;
        }

        /// <summary>The friend count last reported.</summary>
        public static int UserFriendCount { get; private set; }

        public static void SetUserFriendCount(int _count)
        {
            UserFriendCount = _count;
        }

        /// <summary>The purchases and events tracked: "purchase:product:price", "event:category:name".</summary>
        public static readonly List<string> Tracked = new List<string>();

        public static void TrackPurchase(string productId, string currencyCode, double productPrice, string campaignId)
        {
            Tracked.Add("purchase:" + productId + ":" + productPrice.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public static void TrackEvent(string category, string name, string parameter1, string parameter2, string value1name, long value1, string value2name, long value2, string value3name, long value3)
        {
            Tracked.Add("event:" + category + ":" + name);
        }

        /// <summary>As the offer wall pays: raises the balance and tells of the earning.</summary>
        public static void AwardCurrency(int _amount)
        {
            balance += _amount;
            if (IsConnected && OnEarnedCurrency != null)
                OnEarnedCurrency(Currency, _amount);
        }

        public static void GetCurrencyBalance()
        {
            if (!IsConnected)
            {
                if (OnGetCurrencyBalanceResponseFailure != null)
                    OnGetCurrencyBalanceResponseFailure("Not connected");
            }
            else if (OnGetCurrencyBalanceResponse != null)
                OnGetCurrencyBalanceResponse(Currency, balance);
        }

        public static void SpendCurrency(int _amount)
        {
            if (IsConnected)
                balance = Math.Max(0, balance - _amount);
        }

        /// <summary>Back to a fresh install: not connected, nothing earned, no listeners.</summary>
        public static void Reset()
        {
            OnConnectSuccess = OnConnectFailure = null;
            OnGetCurrencyBalanceResponse = OnEarnedCurrency = null;
            OnGetCurrencyBalanceResponseFailure = null;
            IsConnected = false;
            balance = 0;
            UserLevel = 0;
            UserFriendCount = 0;
            Tracked.Clear();
            TJPlacement.Shown.Clear();
        }
    }

    /// <summary>A named placement (banner, offer wall): asked for while connected, it has content, which shows once.</summary>
    public class TJPlacement
    {
        /// <summary>The names of the placements whose content was shown, in turn.</summary>
        public static readonly List<string> Shown = new List<string>();

        string name;
        bool ready;

        public static TJPlacement CreatePlacement(string _name)
        {
            return new TJPlacement { name = _name };
        }

        public bool IsContentReady()
        {
            return ready;
        }

        public void RequestContent()
        {
            ready = Tapjoy.IsConnected;
        }

        public void ShowContent()
        {
            if (!ready)
                return;
            ready = false;
            Shown.Add(name);
            Debug.Log("Tapjoy shows " + name);
        }
    }
}
