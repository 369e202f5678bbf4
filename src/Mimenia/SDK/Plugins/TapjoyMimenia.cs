using PlayerPrefs = Mimenia.SDK.Tools.PlayerPrefsX;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Location;
using Mimenia.SDK.Tools;
using UnityEngine;
using TapjoyUnity;

namespace Mimenia.SDK.Plugins
{
	public class TapjoyMimenia : MonoBehaviour
	{
		[System.NonSerialized]
		public bool isConnected;
		private static TapjoyMimenia instance;
		private static bool isLegal = true;

		private static bool bannerShowed;

		private static float timer = 180, deltatime = 180;
		private static float checkTimer;

		private long lastTimeAdd = 0;

		private static TJPlacement place, banner;

		#region Unity event functions

		private void Awake()
		{
			instance = this;

			isLegal = NativeTools.isLegal;

			// Add callback to receive connection results
			Tapjoy.OnConnectSuccess += HandleConnectSuccess;
			Tapjoy.OnConnectFailure += HandleConnectFailure;

			Tapjoy.OnGetCurrencyBalanceResponse += OnGetCurrencyBalanceResponseHandler;
			Tapjoy.OnGetCurrencyBalanceResponseFailure += OnGetCurrencyBalanceResponseFailureHandler;
			Tapjoy.OnEarnedCurrency += OnGetCurrencyEarnedHandler;

			Player.OnAfterLoaded += OnGameLoaded;
			Player.OnLevelUp += OnLevelUp;

			// Tapjoy may already be connected when this object wakes, in which case the success
			// event will not fire again.
			if (Tapjoy.IsConnected)
			{
				// If already connected, skip to connect success handling
				HandleConnectSuccess();
			}
		}

		private void OnLevelUp(Player pPlayer) {
			Tapjoy.SetUserLevel(Player.Current.level);
		}

		private void OnGameLoaded(Player pPlayer, bool firstLoad) {
			if (pPlayer.IsCurrent()) {
				Tapjoy.SetUserLevel(Player.Current.level);
			}
		}

		private void OnDestroy()
		{
			// Remove the event handlers
			Tapjoy.OnConnectSuccess -= HandleConnectSuccess;
			Tapjoy.OnConnectFailure -= HandleConnectFailure;
			Tapjoy.OnGetCurrencyBalanceResponse -= OnGetCurrencyBalanceResponseHandler;
			Tapjoy.OnGetCurrencyBalanceResponseFailure -= OnGetCurrencyBalanceResponseFailureHandler;
			Tapjoy.OnEarnedCurrency -= OnGetCurrencyEarnedHandler;
		}

		private void Update()
		{
			// While a banner or offer wall has been shown, the balance is polled every 5 seconds
			// so currency earned there is credited without waiting for a callback.
			if (bannerShowed) {
				checkTimer -= Time.deltaTime;
				if (checkTimer < 0) {
					checkTimer = 5;
					Tapjoy.GetCurrencyBalance();
				}
			}

			// Once the timer falls below -15 the banner cycle is finished and Update returns
			// early, leaving only the balance polling above.
			if (timer < -15) {
				return;
			}
			timer -= Time.deltaTime;
			// The window between 0 and -10 gives the banner a few frames to be decided; ShowBanner
			// resets the timer to a positive value, so it normally fires once per cycle.
			if (timer < 0 && timer > -10) {
				// The banner is shown only to level 5+ players who have bought no bank bundle, or
				// to every such player when isLegal is false; otherwise the timer is parked at -15
				// and the banner logic stops for the session.
				if ((string.IsNullOrEmpty(IAP.BankBundles.Buyed()) || !isLegal) && Player.Current.level >= 5) {
					ShowBanner();
				} else {
					timer = -15;
				}
			}
		}
 
		public static void ShowBanner()
		{
			// Each banner attempt schedules the next: 180 seconds, or 360 when isLegal is true.
			timer = deltatime;
			if (isLegal) {
				timer *= 2;
			}
			if (banner == null) {
				return;
			}

			if (banner.IsContentReady())
			{
				banner.ShowContent();
				bannerShowed = true;
			}
			else
			{
				banner.RequestContent();
			}
		}

		public static bool OffersCached {
			get {
				if (place == null) {
					return false;
				}

				return place.IsContentReady() ;
			}
		}

		public static void ShowOffers()
		{
			if (place == null) {
				SoaringText.instance.Init(Language.Get("no_internet") );
				return;
			}

			if (place.IsContentReady())
			{
				// A new offer wall is requested right after showing so the next ShowOffers call
				// finds content ready.
				place.ShowContent();
				place.RequestContent();
				bannerShowed = true;
			}
			else
			{
				place.RequestContent();
			}
		}

		#endregion

		#region Testing

		private void OnApplicationPause(bool p)
		{
			if(!p)
			{
				// Restarting stops any pending delayed balance check so only one runs after
				// resuming.
				StopAllCoroutines();
				StartCoroutine(lateAsk());

				if (place != null && !place.IsContentReady()) {
					place.RequestContent();
				}
			}
		}

		System.Collections.IEnumerator lateAsk()
		{
			yield return new WaitForSeconds(2);

			Tapjoy.GetCurrencyBalance();
		}

		public static void AddItemsTest()
		{
			instance.addItems(1);
		}

		private void addItems(int balance)
		{
			// Two credits within 5 clock units are not both applied; the second asks for the
			// balance again 2 seconds later, and whatever is still unspent is credited then.
			if (Clocks.time - lastTimeAdd < 5) {
				StopAllCoroutines();
				StartCoroutine(lateAsk());
				return;
			}

			lastTimeAdd = Clocks.time;

			// The Tapjoy balance is spent before the items are granted, so the same currency is
			// not credited twice by a later balance response.
			Tapjoy.SpendCurrency(balance);

			Item i = new Item(ItemDatabase.instance.bankCurrencyId, balance);

			// Effects from the added item are collected between EffectDelayBegin and
			// EffectDelayEnd so the gift window can play them together.
			Player.Current.Items.EffectDelayBegin();
			Player.Current.Items.AddItem(i, gameObject, StatisticTag.BOOST_OFFERWALL, ProcessMethod.Force);
			PlayerItems.EffectStack stack = Player.Current.Items.EffectDelayEnd();

			// Crediting ends the polling started when the banner or offer wall was shown.
			bannerShowed = false;

			GUI.GUIManager.Instance.GetWindow<UIGemsGift>().Init(i, string.Empty, stack);
		}

		#endregion

		#region Callback handler functions

		/// <summary>
		/// Callback that notes the currency earned.
		/// </summary>
		/// <param name="currencyName">Currency name.</param>
		/// <param name="balance">Currency balance.</param>
		void OnGetCurrencyEarnedHandler(string currencyName, int balance)
		{
			if (balance > 0) {
				addItems(balance);
			}
		}

		/// <summary>
		/// Callback that notes the balance for a given currency.
		/// </summary>
		/// <param name="currencyName">Currency name.</param>
		/// <param name="balance">Currency balance.</param>
		void OnGetCurrencyBalanceResponseHandler(string currencyName, int balance)
		{
			if (balance > 0) {
				addItems(balance);
			}
		}

		/// <summary>
		/// Callback that will be called if a request for a currency balance fails.
		/// </summary>
		/// <param name="errorMessage">Error message that explains the error.</param>
		void OnGetCurrencyBalanceResponseFailureHandler(string errorMessage)
		{
		}

		/// <summary>
		/// Callback that triggers when the Tapjoy plugin is initialized correctly.
		/// </summary>
		public void HandleConnectSuccess()
		{
			Tapjoy.GetCurrencyBalance();

			isConnected = true;

			// The placement name depends on isLegal; both placements must exist before ShowBanner
			// runs below.
			banner = TJPlacement.CreatePlacement (isLegal ? "Banner" : "Com video");
			banner.RequestContent();

			place = TJPlacement.CreatePlacement ("Default");
			place.RequestContent ();

			ShowBanner();
		}

		/// <summary>
		/// Callback that triggers if the Tapjoy plugin failed to initialize.
		/// </summary>
		public void HandleConnectFailure()
		{
		}

		/// <summary>
		/// Callback that triggers when a content view for a placement opens.
		/// </summary>
		public void HandleViewWillOpen(int viewType)
		{
		}
		/// <summary>
		/// Callback that triggers when a content view for a placement is opened.
		/// </summary>
		public void HandleViewDidOpen(int viewType)
		{
		}
		/// <summary>
		/// Callback that triggers when a content view for a placement is closing.
		/// </summary>
		public void HandleViewWillClose(int viewType)
		{
		}
		/// <summary>
		/// Callback that triggers when a content view for a placement is closed.
		/// </summary>
		public void HandleViewDidClose(int viewType)
		{
			Tapjoy.GetCurrencyBalance();
		}

		#endregion
	}
}
