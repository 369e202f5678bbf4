// Stands in for the Google Mobile Ads SDK (GoogleMobileAds.Api): no network; a reward video loads LoadTime simulated seconds after it is asked for (each load fails as with no fill while a test sets RewardBasedVideoAd.NoFill), and shown, it is watched to the end.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId)
        {
        }
    }

    public class AdRequest
    {
        public class Builder
        {
            public HashSet<string> Keywords { get; private set; }

            public Builder()
            {
                Keywords = new HashSet<string>();
            }

            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class RewardBasedVideoAd
    {
        /// <summary>Set by a test: no video is there to load.</summary>
        public static bool NoFill;

        /// <summary>The seconds a load takes.</summary>
        public const float LoadTime = 2;

        public static readonly RewardBasedVideoAd Instance = new RewardBasedVideoAd();

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        bool loaded;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            loaded = false;
            float due = Time.time + LoadTime;
            Action answer = null;
            answer = () =>
            {
                if (Time.time < due)
                    return;
                Engine.FrameEnded -= answer;
                loaded = !NoFill;
                if (loaded)
                    Raise(OnAdLoaded, EventArgs.Empty);
                else
                    Raise(OnAdFailedToLoad, new AdFailedToLoadEventArgs { Message = "No fill" });
            };
            Engine.FrameEnded += answer;
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Show()
        {
            if (!loaded)
                return;
            loaded = false;
            Raise(OnAdOpening, EventArgs.Empty);
            Raise(OnAdStarted, EventArgs.Empty);
            Raise(OnAdRewarded, new Reward { Type = "reward", Amount = 1 });
            Raise(OnAdClosed, EventArgs.Empty);
        }

        void Raise<T>(EventHandler<T> handler, T args)
        {
            if (handler != null)
                handler(this, args);
        }
    }
}
