// Stand-in for Unity Purchasing (namespace UnityEngine.Purchasing): a store that answers unpaid.
// Its products carry no receipt and a purchase fails with PaymentDeclined, unless a test has set
// StoreStandIn.TestAnswersPaid, in which case the store answers for an account that has paid.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// What the stand-in store answers. Only tests set TestAnswersPaid; it is cleared on
    /// EngineLoop.ResetAll.
    /// </summary>
    public static class StoreStandIn
    {
        private static bool _testAnswersPaid;

        static StoreStandIn()
        {
            EngineLoop.ResetAll += Reset;
        }

        /// <summary>
        /// When true, products come with a receipt at initialization and purchases succeed.
        /// </summary>
        public static bool TestAnswersPaid
        {
            get { return _testAnswersPaid; }
            set { _testAnswersPaid = value; }
        }

        private static void Reset()
        {
            _testAnswersPaid = false;
        }
    }

    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription,
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending,
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown,
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown,
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public ProductType type { get; private set; }

        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public bool availableToPurchase { get; internal set; }
        public bool hasReceipt { get; internal set; }

        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
        }
    }

    public class ProductCollection
    {
        private readonly List<Product> _products;

        internal ProductCollection(List<Product> products)
        {
            _products = products;
        }

        public Product WithID(string id)
        {
            foreach (Product product in _products)
            {
                if (product.definition.id == id)
                {
                    return product;
                }
            }
            return null;
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }
    }

    /// <summary>
    /// This interface has no members here, unlike Unity's IExtensionProvider, which offers
    /// GetExtension for store-specific extensions.
    /// </summary>
    public interface IExtensionProvider
    {
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        void OnInitializeFailed(InitializationFailureReason error, string message);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();

        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return _instance;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        /// <summary>
        /// The module argument is ignored here, unlike Unity's ConfigurationBuilder.Instance, which
        /// sets up its stores from the modules it is given.
        /// </summary>
        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// Initializes at once: the listener's OnInitialized gets a controller holding the
        /// configured products, or OnInitializeFailed(NoProductsAvailable) when none were added.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (listener == null) throw new ArgumentNullException("listener");
            if (builder == null) throw new ArgumentNullException("builder");

            if (builder.Products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable, "No products were configured.");
                return;
            }

            var products = new List<Product>();
            foreach (ProductDefinition definition in builder.Products)
            {
                products.Add(new Product(definition)
                {
                    availableToPurchase = true,
                    hasReceipt = StoreStandIn.TestAnswersPaid,
                });
            }

            var controller = new StandInStoreController(listener, new ProductCollection(products));
            listener.OnInitialized(controller, controller);
        }
    }

    internal sealed class StandInStoreController : IStoreController, IExtensionProvider
    {
        private readonly IStoreListener _listener;

        public ProductCollection products { get; private set; }

        public StandInStoreController(IStoreListener listener, ProductCollection products)
        {
            _listener = listener;
            this.products = products;
        }

        public void InitiatePurchase(string productId)
        {
            Product product = products.WithID(productId);
            if (product == null)
            {
                _listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                return;
            }
            InitiatePurchase(product);
        }

        public void InitiatePurchase(Product product)
        {
            if (product == null || !product.availableToPurchase)
            {
                _listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                return;
            }

            if (!StoreStandIn.TestAnswersPaid)
            {
                _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }

            product.hasReceipt = true;
            // This stub calls ProcessPurchase at once and ignores its result, so a Pending answer
            // leaves nothing pending; in Unity Purchasing a Pending result keeps the transaction
            // open until it is confirmed.
            _listener.ProcessPurchase(new PurchaseEventArgs(product));
        }
    }
}
