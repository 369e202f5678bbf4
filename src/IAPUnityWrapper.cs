/*
 * Connects the game's bank bundles to Unity IAP. Start registers itself as the store wrapper,
 * declares every bundle SKU as a consumable under the store name for the current platform, and
 * starts initialization. OnInitialized keeps the controller, copies store prices onto the matching
 * VirtualGood entries, and replays a purchase asked for too early. ProcessPurchase checks receipts
 * on mobile and macOS players before PlayerItems grants the bundle.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using Mimenia.SDK.Config;
using UnityEngine.Purchasing.Security;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;

public class IAPUnityWrapper : IAPWrapper, IStoreListener
{
	/// <summary>
	/// Static, so every wrapper instance sees the same controller once one has initialized; Buy
	/// treats null as not ready yet.
	/// </summary>
	private static IStoreController m_Controller;
	private IAppleExtensions m_AppleExtensions;
	private CrossPlatformValidator validator;
	/// <summary>
	/// Holds at most one bundle requested before initialization; a second early Buy replaces the
	/// first.
	/// </summary>
	private string buyItem = string.Empty;

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		m_Controller = controller;
		m_AppleExtensions = extensions.GetExtension<IAppleExtensions>();
		m_AppleExtensions.RegisterPurchaseDeferredListener(OnDeferred);
		foreach (var item in controller.products.all)
		{
			VirtualGood g = BankBundles.getBySKU(item.definition.id);
			if (item.availableToPurchase && g != null)
			{
				// The decimal here is 0.1, so only a price above that with a formatted string
				// replaces the defaults. For example, 0.99 with its string and currency code is
				// copied, while 0 is logged.
				if (item.metadata.localizedPrice > new decimal(1, 0, 0, false, 1) && !string.IsNullOrEmpty(item.metadata.localizedPriceString))
				{
					g.price = item.metadata.localizedPriceString;
					g.currency = item.metadata.isoCurrencyCode;
				}
				else
				{
					Debug.LogError("Strange price for " + string.Join(" - ", new string[]{
						item.receipt,
						item.metadata.localizedTitle,
						item.metadata.localizedDescription,
						item.metadata.isoCurrencyCode,
						item.metadata.localizedPrice.ToString(),
						item.metadata.localizedPriceString
					}));
				}
			}
			else
			{
				// A store item not offered for sale disables its bundle; a SKU with no bundle is
				// only logged.
				if (g != null) g.canPurchase = false;
				else Debug.LogError("Unknown bundle [" + item.definition.id + "]");
			}
		}
		// Runs the purchase that was asked for while the controller was still null.
		if (!string.IsNullOrEmpty(buyItem)) Buy(buyItem);
	}
	public override void Buy(string pBundle)
	{
		if (m_Controller == null)
		{
			buyItem = pBundle;
			return;
		}
		buyItem = string.Empty;
		m_Controller.InitiatePurchase(pBundle);
	}
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		// Receipts are validated only on these three runtimes; elsewhere the item is granted
		// directly.
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
		{
			try
			{
				IPurchaseReceipt[] recs = validator.Validate(e.purchasedProduct.receipt);
				foreach (var rec in recs)
				{
					GooglePlayReceipt gg = rec as GooglePlayReceipt;
					AppleInAppPurchaseReceipt aa = rec as AppleInAppPurchaseReceipt;
				}
			}
			catch (IAPSecurityException)
			{
				// A receipt that fails validation is still completed with the store, but nothing
				// is granted.
				return PurchaseProcessingResult.Complete;
			}
		}


		// Grants the bundle by its store product id, then completes the transaction so the store
		// does not deliver it again.
		PlayerItems.Purchase(e.purchasedProduct.definition.id);
		return PurchaseProcessingResult.Complete;
	}
	public void OnPurchaseFailed(Product item, PurchaseFailureReason r)
	{
		
	}
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("Billing failed to initialize!");
		switch (error)
		{
			case InitializationFailureReason.AppNotKnown:
				Debug.LogError("Is your App correctly uploaded on the relevant publisher console?");
				break;
			case InitializationFailureReason.PurchasingUnavailable:
				Debug.Log("Billing disabled!");
				break;
			case InitializationFailureReason.NoProductsAvailable:
				Debug.Log("No products available for purchase!");
				break;
		}
	}

	void Start()
	{
		IAPWrapper.Instance = this;

		var module = StandardPurchasingModule.Instance();

		var builder = ConfigurationBuilder.Instance(module);

		builder.Configure<IGooglePlayConfiguration>()
			.SetPublicKey(BundleManager.publicMarketKey);
		
		var bundles = BankBundles.assets();
		foreach (var prod in bundles)
		{
			switch (BundleManager.platform)
			{
				case PlatformTypes.IOS:
					builder.AddProduct(prod, ProductType.Consumable, new IDs { { prod, "AppleAppStore" } });
					break;
				case PlatformTypes.AMAZON:
					builder.AddProduct(prod, ProductType.Consumable, new IDs { { prod, "AmazonApps" } });
					break;
				case PlatformTypes.ANDROID:
					builder.AddProduct(prod, ProductType.Consumable, new IDs { { prod, "GooglePlay" } });
					break;
				case PlatformTypes.XIAOMI:
					builder.AddProduct(prod, ProductType.Consumable,new IDs(){ { prod, "XiaomiMiPay" } });
					break;
				default:
					builder.AddProduct(prod, ProductType.Consumable, new IDs { { prod, "GooglePlay" } });
					break;
			}
		}

		// Built before Initialize, so it exists by the time ProcessPurchase runs.
		validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);

		UnityPurchasing.Initialize(this, builder);
	}

	void OnTransactionsRestored(bool success)
	{
	}
	void OnDeferred(Product item)
	{
	}
}
