// Stand-in for Unity IAP (billing), namespace UnityEngine.Purchasing: the products a ConfigurationBuilder
// registers are offered by a store on this machine that takes no payment. Initialize answers the
// listener at once (OnInitialized, or OnInitializeFailed when no product was registered); every
// InitiatePurchase answers unpaid through OnPurchaseFailed(product, PaymentDeclined).
// Test-only: a test's own code may set UnityPurchasing.PayNextPurchase = true; the next purchase is
// then paid: the product gets a receipt in the Google Play layout (unsigned) and the listener's
// ProcessPurchase is called; the flag clears itself. No setting, variable or start-up sets it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum AppStore { fake }
    public enum ProductType { Consumable }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { NoProductsAvailable }
    public enum PurchaseFailureReason { PaymentDeclined }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreExtension { }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public class StandardPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return instance; }
        /// <summary>The store of this machine: one that takes no payment.</summary>
        public AppStore appStore { get { return AppStore.fake; } }
    }

    /// <summary>Store-specific ids of a product, by store name.</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> byStore = new Dictionary<string, string>();

        public void Add(string id, params object[] stores)
        {
            foreach (var store in stores) byStore[store.ToString()] = id;
        }

        internal string For(AppStore store)
        {
            string id;
            return byStore.TryGetValue(store.ToString(), out id) ? id : null;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return byStore.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly StandardPurchasingModule module;
        internal readonly List<Product> products = new List<Product>();

        ConfigurationBuilder(StandardPurchasingModule module) { this.module = module; }

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder(module);
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string storeId = storeIDs == null ? null : storeIDs.For(module.appStore);
            products.RemoveAll(p => p.definition.id == id);
            products.Add(new Product(new ProductDefinition(id, storeId ?? id)));
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }

        internal ProductDefinition(string id, string storeSpecificId)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public bool availableToPurchase { get { return true; } }
        /// <summary>The receipt of the last paid purchase, null while none was paid.</summary>
        public string receipt { get; internal set; }

        internal Product(ProductDefinition definition) { this.definition = definition; }
    }

    public class ProductCollection
    {
        readonly List<Product> all;
        internal ProductCollection(List<Product> all) { this.all = all; }

        public Product WithID(string id)
        {
            return all.Find(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public static class UnityPurchasing
    {
        /// <summary>Test-only: when a test sets it, the next purchase is paid (see the top of the file).</summary>
        public static bool PayNextPurchase;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            var store = new Store(listener, new List<Product>(builder.products));
            listener.OnInitialized(store, store);
        }

        class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener listener;
            readonly List<Product> pending = new List<Product>();
            int orders;

            public Store(IStoreListener listener, List<Product> all)
            {
                this.listener = listener;
                products = new ProductCollection(all);
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(Product product)
            {
                if (!PayNextPurchase)
                {
                    Debug.Log("Purchasing: " + product.definition.storeSpecificId + " not paid");
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                PayNextPurchase = false;
                string orderId = "TEST." + (++orders);
                string order = System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, object> {
                    { "orderId", orderId }, { "productId", product.definition.storeSpecificId },
                    { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() } });
                string payload = System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, string> { { "json", order }, { "signature", "" } });
                product.receipt = System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, string> {
                    { "Store", "GooglePlay" }, { "TransactionID", orderId }, { "Payload", payload } });
                Debug.Log("Purchasing: " + product.definition.storeSpecificId + " paid by a test, order " + orderId);
                if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending)
                {
                    pending.Add(product);
                }
            }

            public void ConfirmPendingPurchase(Product product)
            {
                pending.Remove(product);
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                return this is T extension ? extension : default(T);
            }

            public void RestoreTransactions(Action<bool> callback)
            {
                // Nothing was ever paid to this store outside a test, so there is nothing to restore.
                callback(true);
            }
        }
    }
}
