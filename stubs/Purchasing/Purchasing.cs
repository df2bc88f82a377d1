// Billing stand-in for Unity IAP (UnityEngine.Purchasing). Initialize answers with the products the
// builder holds, as sold on GooglePlay. A purchase is answered on the next frame: unpaid (OnPurchaseFailed) unless a
// test's own call to FakeStore.Approve allowed that one purchase; then ProcessPurchase gets the
// product with a receipt in the store's format, which stays pending until it is confirmed.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IExtensionProvider
    {
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public class ProductDefinition
    {
        public string id;
        public string storeSpecificId;
    }

    public class ProductMetadata
    {
        public decimal localizedPrice;
        public string isoCurrencyCode = "USD";
    }

    public class Product
    {
        public ProductDefinition definition;
        public ProductMetadata metadata = new ProductMetadata();
        public string transactionID;
        public string receipt;
        public bool hasReceipt { get { return receipt != null; } }
        public bool availableToPurchase = true;
    }

    public class ProductCollection
    {
        public Product[] all;
        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
        public Product WithStoreSpecificID(string id) { return all.FirstOrDefault(p => p.definition.storeSpecificId == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
        public PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public static class GooglePlay { public const string Name = "GooglePlay"; }
    public static class AppleAppStore { public const string Name = "AppleAppStore"; }

    public class IDs
    {
        internal readonly Dictionary<string, string> byStore = new Dictionary<string, string>();
        public void Add(string id, string store) { byStore[store] = id; }
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<Product> products = new List<Product>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

        /// <summary>
        /// The product type is ignored and only the GooglePlay id is kept; unlike Unity IAP, which
        /// falls back to the product's own id, IDs with no GooglePlay entry throw
        /// KeyNotFoundException here.
        /// </summary>
        public void AddProduct(string id, ProductType type, IDs storeIds)
        {
            products.Add(new Product { definition = new ProductDefinition { id = id, storeSpecificId = storeIds.byStore[GooglePlay.Name] } });
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// Unlike Unity IAP, which fetches the products from the store and answers later, this
        /// calls OnInitialized before returning, leaves each price at 0 in USD, and never calls
        /// OnInitializeFailed.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new FakeStore { listener = listener, products = new ProductCollection { all = builder.products.ToArray() } };
            store.runner = new GameObject("FakeStore").AddComponent<MonoBehaviour>();
            listener.OnInitialized(store, store);
        }
    }

    public class FakeStore : IStoreController, IExtensionProvider
    {
        internal static readonly List<string> approved = new List<string>();
        static int transactions;
        internal IStoreListener listener;
        internal MonoBehaviour runner;

        public ProductCollection products { get; internal set; }

        /// <summary>
        /// Test-only: lets the next purchase of this product be paid.
        /// </summary>
        public static void Approve(string productId) { approved.Add(productId); }

        public void InitiatePurchase(string productId)
        {
            runner.StartCoroutine(Answer(productId));
        }

        IEnumerator Answer(string productId)
        {
            yield return null;
            var product = products.WithID(productId);
            if (!approved.Remove(productId))
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                yield break;
            }
            product.transactionID = "GPA." + (++transactions);
            var json = JsonConvert.SerializeObject(new { orderId = product.transactionID, productId = product.definition.storeSpecificId, purchaseState = 0 });
            // The signature is empty, so unlike a real Google Play receipt this one carries no
            // signature to check.
            var payload = JsonConvert.SerializeObject(new { json, signature = "" });
            product.receipt = JsonConvert.SerializeObject(new { Store = GooglePlay.Name, TransactionID = product.transactionID, Payload = payload });
            if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
                product.receipt = null;
        }

        public void ConfirmPendingPurchase(Product product)
        {
            Debug.Log("store: confirmed " + product.definition.id);
            product.receipt = null;
        }
    }
}
