// Stand-in for Unity IAP (UnityEngine.Purchasing): a store with no payment behind it. It lists the products added, with the title, price and currency its own catalog (Catalog.json beside this file) gives each, starts each purchase and leaves it unpaid; only a test's UnityPurchasing.TestPay completes one, with a receipt that the validator knows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing {
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public interface IStoreListener {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IStoreExtension { }
    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }
    public interface IAppleExtensions : IStoreExtension { void RegisterPurchaseDeferredListener(Action<Product> callback); }

    public interface IStoreConfiguration { }
    public interface IGooglePlayConfiguration : IStoreConfiguration { void SetPublicKey(string key); }

    public class ProductDefinition {
        public string id { get; internal set; }
        public ProductType type { get; internal set; }
    }

    /// <summary>What the store tells of a product: what its catalog has for it, or nothing.</summary>
    public class ProductMetadata {
        public string localizedPriceString { get; internal set; } = string.Empty;
        public string localizedTitle { get; internal set; } = string.Empty;
        public string localizedDescription { get; internal set; } = string.Empty;
        public string isoCurrencyCode { get; internal set; } = string.Empty;
        public decimal localizedPrice { get; internal set; }
    }

    public class Product {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; } = new ProductMetadata();
        public bool availableToPurchase { get; internal set; } = true;
        public string receipt { get; internal set; }
    }

    public class ProductCollection {
        public Product[] all { get; internal set; }
    }

    public class PurchaseEventArgs {
        public Product purchasedProduct { get; internal set; }
    }

    /// <summary>A product's ids in the stores: { id, store name }.</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>> {
        readonly Dictionary<string, string> ids = new Dictionary<string, string>();
        public void Add(string id, params string[] stores) { foreach (var store in stores) ids[store] = id; }
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return ids.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class StandardPurchasingModule {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        internal string publicKey;

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

        /// <summary>
        /// Every T gets the Google Play configuration here, so asking for any other store's
        /// configuration throws InvalidCastException, unlike Unity IAP.
        /// </summary>
        public T Configure<T>() where T : IStoreConfiguration { return (T) (object) new GooglePlayConfiguration(this); }

        /// <summary>
        /// The store IDs are ignored, so a product is known only by its own id, whatever ids it has
        /// per store.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs) {
            products.Add(new ProductDefinition { id = id, type = type });
            return this;
        }

        class GooglePlayConfiguration : IGooglePlayConfiguration {
            readonly ConfigurationBuilder builder;
            public GooglePlayConfiguration(ConfigurationBuilder _builder) { builder = _builder; }
            public void SetPublicKey(string key) { builder.publicKey = key; }
        }
    }

    public static class UnityPurchasing {
        static Store store;

        /// <summary>The purchases started and not paid, by product id.</summary>
        public static IEnumerable<string> Pending { get { return store == null ? new string[0] : store.pending.ToArray(); } }

        /// <summary>Opens the store on the products added and tells the listener at once.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) {
            store = new Store(listener, builder.products);
            // The listener is answered before Initialize returns, while Unity IAP answers only
            // after the store replies.
            if (store.products.all.Length == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
            else listener.OnInitialized(store, store);
        }

        /// <summary>A test's payment of a purchase started and still unpaid: the listener processes it with a valid receipt. False when there is none.</summary>
        public static bool TestPay(string productId) {
            if (store == null || !store.pending.Remove(productId)) return false;
            var product = store.Find(productId);
            // The receipt is a bare token the validator recorded, not the JSON with Store,
            // TransactionID and Payload that Unity IAP gives, so code that parses it finds no such
            // fields.
            product.receipt = Security.CrossPlatformValidator.Issue(productId);
            // The returned Complete or Pending is ignored; Unity IAP keeps a Pending purchase and
            // delivers it again later, but this stub never does.
            store.listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            return true;
        }

        class Store : IStoreController, IExtensionProvider, IAppleExtensions {
            internal readonly IStoreListener listener;
            internal readonly List<string> pending = new List<string>();
            public ProductCollection products { get; }

            public Store(IStoreListener _listener, List<ProductDefinition> _definitions) {
                listener = _listener;
                using (var stream = typeof(Store).Assembly.GetManifestResourceStream("Purchasing.Catalog.json"))
                using (var catalog = System.Text.Json.JsonDocument.Parse(stream))
                    products = new ProductCollection { all = _definitions.Select(d => new Product { definition = d, metadata = Metadata(catalog.RootElement, d.id) }).ToArray() };
            }

            /// <summary>The catalog's entry for the product: { title, description, price, currency, priceString }.</summary>
            static ProductMetadata Metadata(System.Text.Json.JsonElement catalog, string id) {
                if (!catalog.TryGetProperty(id, out var entry)) return new ProductMetadata();
                return new ProductMetadata {
                    localizedTitle = entry.GetProperty("title").GetString(), localizedDescription = entry.GetProperty("description").GetString(),
                    localizedPrice = entry.GetProperty("price").GetDecimal(), isoCurrencyCode = entry.GetProperty("currency").GetString(),
                    localizedPriceString = entry.GetProperty("priceString").GetString() };
            }

            internal Product Find(string id) { return products.all.FirstOrDefault(p => p.definition.id == id); }

            public void InitiatePurchase(string productId) {
                var product = Find(productId);
                if (product == null) listener.OnPurchaseFailed(new Product { definition = new ProductDefinition { id = productId }, availableToPurchase = false }, PurchaseFailureReason.ProductUnavailable);
                else if (pending.Contains(productId)) listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending);
                else pending.Add(productId);
            }

            public T GetExtension<T>() where T : IStoreExtension { return (T) (object) this; }
            /// <summary>
            /// The callback is dropped, so deferred purchases are never reported, as they would be
            /// by Unity IAP on Apple stores.
            /// </summary>
            public void RegisterPurchaseDeferredListener(Action<Product> callback) { }
        }
    }
}

namespace UnityEngine.Purchasing.Security {
    public class IAPSecurityException : System.Exception {
        public IAPSecurityException() { }
        public IAPSecurityException(string message) : base(message) { }
    }

    public interface IPurchaseReceipt { string productID { get; } }
    public class GooglePlayReceipt : IPurchaseReceipt { public string productID { get; internal set; } }
    public class AppleInAppPurchaseReceipt : IPurchaseReceipt { public string productID { get; internal set; } }

    /// <summary>Checks a receipt: only one the stand-in store issued for a test's payment is valid, once.</summary>
    public class CrossPlatformValidator {
        static readonly Dictionary<string, string> issued = new Dictionary<string, string>();

        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

        internal static string Issue(string productId) {
            var receipt = Guid.NewGuid().ToString("N");
            issued[receipt] = productId;
            return receipt;
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt) {
            if (unityIAPReceipt == null || !issued.TryGetValue(unityIAPReceipt, out var productId)) throw new IAPSecurityException("Invalid receipt");
            issued.Remove(unityIAPReceipt);
            // A Google Play receipt is always returned, whatever the platform, while Unity IAP
            // gives a receipt type for each store.
            return new IPurchaseReceipt[] { new GooglePlayReceipt { productID = productId } };
        }
    }

    /// <summary>The store keys Unity IAP's obfuscator generates into the project; this build has none.</summary>
    public static class GooglePlayTangle { public static byte[] Data() { return new byte[0]; } }
    public static class AppleTangle { public static byte[] Data() { return new byte[0]; } }
}
