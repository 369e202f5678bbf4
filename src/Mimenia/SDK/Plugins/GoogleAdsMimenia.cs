/*
 * Serves rewarded videos through Google Mobile Ads while limiting how many can be watched. A pool
 * of views refills by one every CoolDownTime units of Clocks.time, up to poolSize, and each
 * rewarded view spends one. Awake makes this the single AdsMimenia instance and restores the pool
 * from PlayerPrefs. Start initializes the SDK and schedules the first load, and every show result
 * reloads after a delay.
 */
using UnityEngine;
using Mimenia.SDK.Config;
using GoogleMobileAds.Api;
using System.Collections;
using System;
using Mimenia.SDK.Tools;

namespace Mimenia.SDK.Plugins
{

	public class GoogleAdsMimenia : AdsMimenia
	{
		/// <summary>
		/// Callback for the show in progress; it is invoked at most once and then cleared.
		/// </summary>
		static AdsMimenia.onAdsShowComplete OnAdsShowComplete = null;

		RewardBasedVideoAd rewardBasedVideo;



		static long lastShow;
		static int _currentPoolSize;
		static int currentPoolSize
		{
			get
			{
				// Adds one view per whole cooldown since lastShow and caps the total at poolSize.
				// With CoolDownTime 14400, a stored 1 and 30000 elapsed, the count is 1 + 2 = 3,
				// which is then capped at poolSize.
				int res = _currentPoolSize + Mathf.FloorToInt((float)(Clocks.time - lastShow) / instance.CoolDownTime);
				return Math.Min(res, instance.poolSize);
			}
			set
			{
				_currentPoolSize = value;
				// Keeps only the unfinished part of a period, so time already counted toward the
				// next view is not lost. With 30000 elapsed, lastShow moves to 1200 before now.
				var time = (Clocks.time - lastShow) % instance.CoolDownTime;
				lastShow = Clocks.time - time;
			}
		}

		// Use this for initialization
		void Awake()
		{
			// A second object destroys only this component and leaves the first instance in
			// charge.
			if (AdsMimenia.instance != null)
			{
				Destroy(this);
				return;
			}
			AdsMimenia.instance = this;
			Deserialize();
		}

		void Start()
		{
            MobileAds.Initialize(BundleManager.GoogleAdsID);
                        
            SubscribeEvents();
            StartCoroutine(RequestRewardBasedVideo());
		}


		private void OnApplicationPause(bool p)
		{
			if (p == true) Serialize();
		}

		private void OnDestroy()
		{
			if (rewardBasedVideo != null) unSubscibeEvents();
		}

		void SubscribeEvents()
		{
			rewardBasedVideo = RewardBasedVideoAd.Instance;

			rewardBasedVideo.OnAdLoaded += HandleRewardBasedVideoLoaded;
			rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
			rewardBasedVideo.OnAdOpening += HandleRewardBasedVideoOpened;
			rewardBasedVideo.OnAdStarted += HandleRewardBasedVideoStarted;
			rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
			rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
			rewardBasedVideo.OnAdLeavingApplication += HandleRewardBasedVideoLeftApplication;
		}
		void unSubscibeEvents()
		{
			rewardBasedVideo.OnAdLoaded -= HandleRewardBasedVideoLoaded;
			rewardBasedVideo.OnAdFailedToLoad -= HandleRewardBasedVideoFailedToLoad;
			rewardBasedVideo.OnAdOpening -= HandleRewardBasedVideoOpened;
			rewardBasedVideo.OnAdStarted -= HandleRewardBasedVideoStarted;
			rewardBasedVideo.OnAdRewarded -= HandleRewardBasedVideoRewarded;
			rewardBasedVideo.OnAdClosed -= HandleRewardBasedVideoClosed;
			rewardBasedVideo.OnAdLeavingApplication -= HandleRewardBasedVideoLeftApplication;
		}

		IEnumerator RequestRewardBasedVideo()
		{
			yield return new WaitForSeconds(5);
			rewardBasedVideo.LoadAd(CreateAdRequest(), BundleManager.GoogleAdUnitId);
		}

		private AdRequest CreateAdRequest()
		{
			AdRequest.Builder req = new AdRequest.Builder();
			var s = BundleManager.AdsKeywords;
			if (s != null)
			{
				for (int i = s.Length - 1; i >= 0; i--)
				{
					req.Keywords.Add(s[i]);
				}
			}
			return req.Build();
		}

		protected override bool rewardVideoReady()
		{
			if (AdsMimenia.instance == null) return false;
			if (Player.Current == null) return false;
			if (Player.Active.IsCurrent() == false) return false;
			if (Player.Current.level < 5) return false;
			if (rewardBasedVideo.IsLoaded() == false) return false;
			if (currentPoolSize <= 0) return false;
			return true;
		}
		protected override void showRewardVideo(onAdsShowComplete pOnAdsShowComplete)
		{
			if (rewardBasedVideo.IsLoaded())
			{
				OnAdsShowComplete = pOnAdsShowComplete;
				rewardBasedVideo.Show();
			}
			else
			{
				HandleShowResult(false);
			}
		}

		void HandleShowResult(bool isOk)
		{
			// Only a rewarded view spends from the pool; failures and plain closes do not.
			if (isOk) currentPoolSize--;

			if (OnAdsShowComplete != null) OnAdsShowComplete(isOk);
			OnAdsShowComplete = null;

			// Cancels any pending delayed load, so only one reload waits at a time.
			StopAllCoroutines();

			StartCoroutine(RequestRewardBasedVideo());
		}

		void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
		{
		}
		void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
		{
			// A failed load reports failure to any waiting caller and retries five seconds later.
			HandleShowResult(false);
		}
		void HandleRewardBasedVideoOpened(object sender, EventArgs args)
		{
		}
		void HandleRewardBasedVideoStarted(object sender, EventArgs args)
		{
		}
		void HandleRewardBasedVideoClosed(object sender, EventArgs args)
		{
			HandleShowResult(false);
		}
		void HandleRewardBasedVideoRewarded(object sender, Reward args)
		{
			HandleShowResult(true);
		}
		void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args)
		{
		}

		void Serialize()
		{
			JsonObject obj = new JsonObject();
			obj.Add("last", lastShow);
			// Saves the stored count, not the refilled one; Deserialize adds the elapsed periods
			// back.
			obj.Add("pool", _currentPoolSize);

			PlayerPrefs.SetString("ads", obj.ToJson());
			PlayerPrefs.Save();
		}

		void Deserialize()
		{
			// Defaults for when nothing is saved or reading fails: a full pool, counted from now.
			lastShow = Clocks.time;
			_currentPoolSize = poolSize;
			try
			{
				string data = PlayerPrefs.HasKey("ads") ? PlayerPrefs.GetString("ads") : string.Empty;

				if (string.IsNullOrEmpty(data) == false)
				{
					JsonObject root = JsonObject.FromJson(data);
					if (root != null)
					{
						if (root.ContainsKey("last"))
						{
							lastShow = JSONHelper.Get(root, "last", Clocks.time);
						}
						_currentPoolSize = JSONHelper.Get<int>(root, "pool", poolSize);
					}
				}
			}
			catch { }

			// Assigning through the property folds in the periods that passed while away and moves
			// lastShow to the start of the current period.
			currentPoolSize = currentPoolSize;
		}
	}
}
