// Stand-in for UnityEngine.Purchasing (Unity IAP): a store holding the products the builder added, with no price (no real store answers); purchases answer unpaid unless a test sets them to pay (not Unity's code).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ProductUnavailable,
        PaymentDeclined,
        UserCancelled,
        Unknown
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    public static class AmazonApps
    {
        public const string Name = "AmazonApps";
    }

    public static class WinRT
    {
        public const string Name = "WinRT";
    }

    // Store-specific ids of one product: store name -> id in that store.
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> ids = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores)
            {
                ids[store] = id;
            }
        }

        internal bool TryGetId(string store, out string id)
        {
            return ids.TryGetValue(store, out id);
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return ids.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class StandardPurchasingModule
    {
        // host: set by a test's own call only; the next InitiatePurchase then pays (ProcessPurchase) and the switch turns off.
        public static bool TestPaysNextPurchase;

        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }
    }

    public class ConfigurationBuilder
    {
        // The store the stand-in plays: a product's storeSpecificId is its id for this store.
        private const string StoreName = GooglePlay.Name;

        private readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        internal List<ProductDefinition> products
        {
            get { return definitions; }
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            // This stub always takes the product's GooglePlay id, whatever the platform, while
            // Unity IAP takes the id listed for the store in use; with no GooglePlay entry the
            // plain product id is kept.
            string storeId = id;
            if (storeIDs != null)
            {
                string found;
                if (storeIDs.TryGetId(StoreName, out found))
                {
                    storeId = found;
                }
            }
            definitions.RemoveAll(d => d.id == id);
            definitions.Add(new ProductDefinition(id, storeId, type));
            return this;
        }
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

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }

        public string localizedPriceString { get; private set; }
        public string localizedTitle { get; private set; }
        public string isoCurrencyCode { get; private set; }
        public decimal localizedPrice { get; private set; }
    }

    public class Product
    {
        public Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }

        public bool hasReceipt
        {
            get { return !string.IsNullOrEmpty(receipt); }
        }
    }

    public class ProductCollection
    {
        private readonly Product[] products;

        public ProductCollection(Product[] products)
        {
            this.products = products;
        }

        public Product[] all
        {
            get { return products; }
        }

        public Product WithID(string id)
        {
            foreach (Product p in products)
            {
                if (p.definition.id == id)
                {
                    return p;
                }
            }
            foreach (Product p in products)
            {
                if (p.definition.storeSpecificId == id)
                {
                    return p;
                }
            }
            return null;
        }
    }

    public class PurchaseEventArgs
    {
        public PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IExtensionProvider
    {
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            List<Product> products = new List<Product>();
            foreach (ProductDefinition d in builder.products)
            {
                // Unity IAP answers Initialize later, once the store has sent product data with
                // real prices; this stub calls OnInitialized at once, inside Initialize, and never
                // OnInitializeFailed. It gives every product an empty price string and currency, a
                // price of 0 and its id as title.
                products.Add(new Product(d, new ProductMetadata(string.Empty, d.id, string.Empty, 0m)));
            }
            StoreController controller = new StoreController(listener, new ProductCollection(products.ToArray()));
            listener.OnInitialized(controller, new ExtensionProvider());
        }

        private class ExtensionProvider : IExtensionProvider
        {
        }

        private class StoreController : IStoreController
        {
            private readonly IStoreListener listener;
            private int transactions;

            public StoreController(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; private set; }

            // Answers at once: unpaid (UserCancelled) unless a test turned on StandardPurchasingModule.TestPaysNextPurchase.
            public void InitiatePurchase(string productId)
            {
                Product product = products.WithID(productId);
                if (product == null)
                {
                    listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                if (!StandardPurchasingModule.TestPaysNextPurchase)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
                    return;
                }
                StandardPurchasingModule.TestPaysNextPurchase = false;
                transactions++;
                product.transactionID = "test-transaction-" + transactions;
                product.receipt = "{\"Store\":\"test\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"" + product.definition.storeSpecificId + "\"}";
                // The listener's PurchaseProcessingResult is ignored here. In Unity IAP a Pending
                // result keeps the transaction open until it is confirmed, and the purchase is
                // delivered again later.
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
        }
    }
}
