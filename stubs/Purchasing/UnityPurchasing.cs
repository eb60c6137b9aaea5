// Stand-in for Unity IAP (UnityEngine.Purchasing): a billing stand-in. Initialisation succeeds with the products the
// ConfigurationBuilder was given; every purchase answers unpaid (OnPurchaseFailed, PaymentDeclined) unless a test
// has set StandInStore.NextPurchaseSucceeds, which lets exactly one purchase through to ProcessPurchase.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// A ConfigurationBuilder owns one StandInStore; Initialize opens it with the builder's
    /// products and passes that same object to the listener as both controller and extension
    /// provider, so every Configure and GetExtension call returns it.
    /// </summary>
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IPurchasingModule { }
    public interface IStoreConfiguration { }
    public interface IStoreExtension { }
    public interface IGooglePlayConfiguration : IStoreConfiguration { void SetPublicKey(string key); }
    public interface IAppleConfiguration : IStoreConfiguration { }
    public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    // The stand-in store has no price list: every product is free of charge in US dollars until a test sets otherwise.
    public class ProductMetadata
    {
        public decimal localizedPrice { get; set; }
        public string isoCurrencyCode { get; set; } = "USD";
        public string localizedTitle { get; set; }
        public string localizedDescription { get; set; } = string.Empty;
        public string localizedPriceString { get { return localizedPrice.ToString("C", CultureInfo.GetCultureInfo("en-US")); } }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata { localizedTitle = definition.id };
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        /// <summary>
        /// Unlike Unity IAP, which reports the store's answer, this stub always reports every
        /// product as purchasable.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        public bool hasReceipt { get { return receipt != null; } }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        readonly List<Product> list;
        internal ProductCollection(List<Product> products) { list = products; }

        public Product[] all { get { return list.ToArray(); } }
        public Product WithID(string id) { return list.FirstOrDefault(p => p.definition.id == id); }
        public Product WithStoreSpecificID(string id) { return list.FirstOrDefault(p => p.definition.storeSpecificId == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
        public Product purchasedProduct { get; private set; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();
        readonly StandInStore store = new StandInStore();

        /// <summary>
        /// The modules passed in are ignored in this stub.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!Products.Any(p => p.id == id)) Products.Add(new ProductDefinition(id, id, type));
            return this;
        }

        public T Configure<T>() where T : IStoreConfiguration { return (T)(object)store; }

        internal StandInStore Store { get { return store; } }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StandInStore store = builder.Store;
            store.Open(listener, builder.Products);
            // OnInitialized is called at once and in line, even with no products, and
            // OnInitializeFailed is never called here; Unity IAP answers asynchronously.
            listener.OnInitialized(store, store);
        }
    }

    // The billing stand-in behind the interfaces above. NextPurchaseSucceeds is the tests' hook.
    public class StandInStore : IStoreController, IExtensionProvider, IGooglePlayConfiguration, IAppleConfiguration, IAppleExtensions
    {
        // When set, the next purchase is paid: the product gets a receipt and goes to ProcessPurchase. It resets itself.
        public static bool NextPurchaseSucceeds;
        // The receipts (their "json" part) issued as paid, which the server stand-in's validation accepts once each.
        internal static readonly HashSet<string> PaidReceipts = new HashSet<string>();

        IStoreListener listener;
        List<Product> productList = new List<Product>();

        internal void Open(IStoreListener storeListener, IEnumerable<ProductDefinition> definitions)
        {
            listener = storeListener;
            productList = definitions.Select(d => new Product(d)).ToList();
        }

        public ProductCollection products { get { return new ProductCollection(productList); } }

        public void InitiatePurchase(Product product)
        {
            if (!NextPurchaseSucceeds)
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            NextPurchaseSucceeds = false;
            string transaction = Guid.NewGuid().ToString("N");
            string json = MiniJSON.JsonEncode(new Dictionary<string, object> { { "orderId", transaction }, { "productId", product.definition.storeSpecificId } });
            PaidReceipts.Add(json);
            string payload = MiniJSON.JsonEncode(new Dictionary<string, object> { { "json", json }, { "signature", string.Empty } });
            product.transactionID = transaction;
            product.receipt = MiniJSON.JsonEncode(new Dictionary<string, object> {
                { "Store", "StandInStore" }, { "TransactionID", transaction }, { "Payload", payload } });
            if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete) ConfirmPendingPurchase(product);
        }

        // A consumable is used up once confirmed; a non-consumable keeps its receipt.
        public void ConfirmPendingPurchase(Product product)
        {
            if (product != null && product.definition.type == ProductType.Consumable) product.receipt = null;
        }

        public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }

        /// <summary>
        /// The key is ignored in this stub.
        /// </summary>
        public void SetPublicKey(string key) { }

        // The stand-in store holds no earlier purchases to restore.
        public void RestoreTransactions(Action<bool> callback) { if (callback != null) callback(true); }
    }
}
