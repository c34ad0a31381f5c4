// Stand-in for Unity IAP (namespace UnityEngine.Purchasing), written for this project; it is not
// Unity's code. There is no store: Initialize hands the listener a controller holding the products
// that the builder added, and a purchase answers unpaid (OnPurchaseFailed, PaymentDeclined) unless a
// test has set UnityPurchasing.PurchasesPay, in which case the product gets a receipt and a
// transaction id and goes to the listener's ProcessPurchase.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
        UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension { }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RefreshAppReceipt(Action<string> successCallback, Action errorCallback);
        void RestoreTransactions(Action<bool> callback);
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
        }
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; availableToPurchase = true; }
        public ProductDefinition definition { get; private set; }
        public bool availableToPurchase { get; internal set; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        readonly List<Product> list;
        internal ProductCollection(List<Product> list) { this.list = list; }
        /// <summary>The product of that id (or store-specific id), or null.</summary>
        public Product WithID(string id)
        {
            Product p = list.Find(x => x.definition.id == id);
            return p ?? list.Find(x => x.definition.storeSpecificId == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; private set; }
    }

    /// <summary>A product's id in each named store ("AppleAppStore", "GooglePlay" ...).</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> byStore = new Dictionary<string, string>();
        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores) byStore[store] = id;
        }
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return byStore.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static StandardPurchasingModule instance;
        StandardPurchasingModule() { }
        public static StandardPurchasingModule Instance() { return instance ?? (instance = new StandardPurchasingModule()); }
    }

    public class ConfigurationBuilder
    {
        readonly List<ProductDefinition> definitions = new List<ProductDefinition>();
        ConfigurationBuilder() { }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        /// <summary>The products added so far; a later AddProduct with the same id replaces the earlier.</summary>
        public IList<ProductDefinition> products { get { return definitions.AsReadOnly(); } }

        // There is no real store, so the store-specific id is the product's own id.
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            definitions.RemoveAll(d => d.id == id);
            definitions.Add(new ProductDefinition(id, id));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// False (the default): every purchase is declined. Only tests set it true, and then a
        /// purchase pays: the product gets a receipt and a transaction id and ProcessPurchase runs.
        /// </summary>
        public static bool PurchasesPay { get; set; }

        /// <summary>Calls the listener's OnInitialized at once with the builder's products.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (listener == null) throw new ArgumentNullException("listener");
            if (builder == null) throw new ArgumentNullException("builder");
            if (builder.products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            var list = new List<Product>();
            foreach (ProductDefinition d in builder.products) list.Add(new Product(d));
            var store = new StandInStore(listener, new ProductCollection(list));
            listener.OnInitialized(store, store);
        }

        sealed class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
        {
            static int lastTransaction;
            readonly IStoreListener listener;

            public StandInStore(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(Product product)
            {
                if (product == null) return;
                if (!product.availableToPurchase || products.WithID(product.definition.id) != product)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                if (!PurchasesPay)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.transactionID = "standin-" + System.Threading.Interlocked.Increment(ref lastTransaction);
                product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + product.transactionID
                    + "\",\"Payload\":\"" + product.definition.id + "\"}";
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                return this is T ? (T)(object)this : default(T);
            }

            // There is no app receipt to fetch here.
            public void RefreshAppReceipt(Action<string> successCallback, Action errorCallback)
            {
                if (errorCallback != null) errorCallback();
            }

            // The restore runs and finds nothing to restore.
            public void RestoreTransactions(Action<bool> callback)
            {
                if (callback != null) callback(true);
            }
        }
    }
}
