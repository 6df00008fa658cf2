// Stand-in for the phone platform: Play Billing, a store with no network (empty catalogue, nothing owned) that only a test can stock.
using Android.App;
using Android.Content;

namespace Android.BillingClient.Api
{
    public enum BillingResponseCode
    {
        ServiceDisconnected = -1,
        Ok = 0,
        UserCanceled = 1,
        ItemAlreadyOwned = 7,
        ItemNotOwned = 8,
    }

    public enum PurchaseState
    {
        Purchased = 1,
    }

    public class BillingResult : Java.Lang.Object
    {
        internal BillingResult(BillingResponseCode responseCode, string debugMessage = "")
        {
            ResponseCode = responseCode;
            DebugMessage = debugMessage;
        }

        public BillingResponseCode ResponseCode { get; }
        public string DebugMessage { get; }
    }

    public interface IBillingClientStateListener
    {
        void OnBillingSetupFinished(BillingResult billingResult);
        void OnBillingServiceDisconnected();
    }

    public interface IProductDetailsResponseListener
    {
        void OnProductDetailsResponse(BillingResult billingResult, QueryProductDetailsResult productDetailsResult);
    }

    public interface IPurchasesUpdatedListener
    {
        void OnPurchasesUpdated(BillingResult billingResult, IList<Purchase> purchases);
    }

    public interface IAcknowledgePurchaseResponseListener
    {
        void OnAcknowledgePurchaseResponse(BillingResult billingResult);
    }

    public class BillingClient : Java.Lang.Object
    {
        public static class ProductType
        {
            public const string Inapp = "inapp";
            public const string Subs = "subs";
        }

        public static class SkuType
        {
            public const string Inapp = "inapp";
        }

        readonly IPurchasesUpdatedListener purchasesListener;

        BillingClient(IPurchasesUpdatedListener purchasesListener)
        {
            this.purchasesListener = purchasesListener;
        }

        /// <summary>
        /// The context is ignored here.
        /// </summary>
        public static Builder NewBuilder(Context context) => new Builder();

        public class Builder : Java.Lang.Object
        {
            IPurchasesUpdatedListener listener;

            public Builder SetListener(IPurchasesUpdatedListener listener)
            {
                this.listener = listener;
                return this;
            }

            public Builder EnablePendingPurchases(PendingPurchasesParams pendingPurchasesParams) => this;

            /// <summary>
            /// This stub builds without a listener and without pending purchases being enabled;
            /// Play Billing throws in either case.
            /// </summary>
            public BillingClient Build() => new BillingClient(listener);
        }

        public bool IsReady { get; private set; }

        /// <summary>Connects at once; the setup callback comes on the UI thread.</summary>
        public void StartConnection(IBillingClientStateListener listener)
        {
            // Setup always succeeds here, and the disconnect callback is never called.
            Phone.Post(() =>
            {
                IsReady = true;
                listener.OnBillingSetupFinished(new BillingResult(BillingResponseCode.Ok));
            });
        }

        public void EndConnection()
        {
            IsReady = false;
        }

        /// <summary>
        /// Before setup this stub gives an empty list; Play Billing reports that the service is
        /// disconnected.
        /// </summary>
        public Task<QueryProductDetailsResult> QueryProductDetailsAsync(QueryProductDetailsParams queryParams)
        {
            var found = IsReady ? TestStore.FindProducts(queryParams.ProductList) : new List<ProductDetails>();
            return Task.FromResult(new QueryProductDetailsResult(found));
        }

        public Task<QueryPurchasesResult> QueryPurchasesAsync(QueryPurchasesParams queryParams)
        {
            var owned = IsReady ? TestStore.FindPurchases(queryParams.ProductType) : new List<Purchase>();
            return Task.FromResult(new QueryPurchasesResult(owned));
        }

        /// <summary>Ends unpaid (user cancelled) unless a test put the product in the store; then it is bought, unacknowledged.</summary>
        public BillingResult LaunchBillingFlow(Activity activity, BillingFlowParams flowParams)
        {
            // No purchase screen is shown and the activity is unused; only the first product in
            // the list is bought.
            if (!IsReady)
                return new BillingResult(BillingResponseCode.ServiceDisconnected, "Service is disconnected.");
            var product = flowParams.ProductDetailsParamsList[0].ProductDetails;
            var (code, purchases) = TestStore.Buy(product.ProductId, product.ProductType);
            Phone.Post(() => purchasesListener?.OnPurchasesUpdated(new BillingResult(code), purchases));
            return new BillingResult(BillingResponseCode.Ok);
        }

        public void AcknowledgePurchase(AcknowledgePurchaseParams acknowledgeParams, IAcknowledgePurchaseResponseListener listener)
        {
            var code = !IsReady ? BillingResponseCode.ServiceDisconnected
                : TestStore.Acknowledge(acknowledgeParams.PurchaseToken) ? BillingResponseCode.Ok : BillingResponseCode.ItemNotOwned;
            Phone.Post(() => listener.OnAcknowledgePurchaseResponse(new BillingResult(code)));
        }
    }

    public class PendingPurchasesParams : Java.Lang.Object
    {
        public static Builder NewBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            public Builder EnableOneTimeProducts() => this;

            public PendingPurchasesParams Build() => new PendingPurchasesParams();
        }
    }

    public class QueryProductDetailsParams : Java.Lang.Object
    {
        internal IList<Product> ProductList { get; private set; }

        public static Builder NewBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            IList<Product> productList;

            public Builder SetProductList(IList<Product> productList)
            {
                this.productList = productList;
                return this;
            }

            public QueryProductDetailsParams Build() => new QueryProductDetailsParams { ProductList = productList };
        }

        public class Product : Java.Lang.Object
        {
            internal string ProductId { get; private set; }
            internal string ProductType { get; private set; }

            public static Builder NewBuilder() => new Builder();

            public class Builder : Java.Lang.Object
            {
                string productId, productType;

                public Builder SetProductId(string productId)
                {
                    this.productId = productId;
                    return this;
                }

                public Builder SetProductType(string productType)
                {
                    this.productType = productType;
                    return this;
                }

                public Product Build() => new Product { ProductId = productId, ProductType = productType };
            }
        }
    }

    public class QueryProductDetailsResult : Java.Lang.Object
    {
        internal QueryProductDetailsResult(IList<ProductDetails> productDetailsList)
        {
            ProductDetailsList = productDetailsList;
        }

        public IList<ProductDetails> ProductDetailsList { get; }
    }

    public class QueryPurchasesParams : Java.Lang.Object
    {
        internal string ProductType { get; private set; }

        public static Builder NewBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            string productType;

            public Builder SetProductType(string productType)
            {
                this.productType = productType;
                return this;
            }

            public QueryPurchasesParams Build() => new QueryPurchasesParams { ProductType = productType };
        }
    }

    public class QueryPurchasesResult : Java.Lang.Object
    {
        internal QueryPurchasesResult(IList<Purchase> purchases)
        {
            Purchases = purchases;
        }

        public IList<Purchase> Purchases { get; }
    }

    public class ProductDetails : Java.Lang.Object
    {
        readonly string formattedPrice;

        internal ProductDetails(string productId, string productType, string formattedPrice)
        {
            ProductId = productId;
            ProductType = productType;
            this.formattedPrice = formattedPrice;
        }

        internal string ProductId { get; }
        public string ProductType { get; }

        /// <summary>The price of a one-time product; null for a subscription.</summary>
        public OneTimePurchaseOfferDetails GetOneTimePurchaseOfferDetails()
        {
            return ProductType == BillingClient.ProductType.Inapp ? new OneTimePurchaseOfferDetails(formattedPrice) : null;
        }

        /// <summary>One offer with one pricing phase for a subscription; null for a one-time product.</summary>
        public IList<SubscriptionOfferDetails> GetSubscriptionOfferDetails()
        {
            // Play Billing can give several offers per subscription, each with several pricing
            // phases; this stub gives one offer with one phase.
            return ProductType == BillingClient.ProductType.Subs
                ? new List<SubscriptionOfferDetails> { new SubscriptionOfferDetails("offer-" + ProductId, formattedPrice) }
                : null;
        }

        public class OneTimePurchaseOfferDetails : Java.Lang.Object
        {
            internal OneTimePurchaseOfferDetails(string formattedPrice)
            {
                FormattedPrice = formattedPrice;
            }

            public string FormattedPrice { get; }
        }

        public class SubscriptionOfferDetails : Java.Lang.Object
        {
            internal SubscriptionOfferDetails(string offerToken, string formattedPrice)
            {
                OfferToken = offerToken;
                PricingPhases = new PricingPhases(new List<PricingPhase> { new PricingPhase(formattedPrice) });
            }

            public string OfferToken { get; }
            public PricingPhases PricingPhases { get; }
        }

        public class PricingPhases : Java.Lang.Object
        {
            internal PricingPhases(IList<PricingPhase> pricingPhaseList)
            {
                PricingPhaseList = pricingPhaseList;
            }

            public IList<PricingPhase> PricingPhaseList { get; }
        }

        public class PricingPhase : Java.Lang.Object
        {
            internal PricingPhase(string formattedPrice)
            {
                FormattedPrice = formattedPrice;
            }

            public string FormattedPrice { get; }
        }
    }

    public class Purchase : Java.Lang.Object
    {
        internal Purchase(string productId, string purchaseToken, bool isAcknowledged)
        {
            Products = new List<string> { productId };
            PurchaseToken = purchaseToken;
            IsAcknowledged = isAcknowledged;
        }

        public IList<string> Products { get; }
        /// <summary>
        /// Every purchase here counts as completed; in Play Billing a purchase can also be pending.
        /// </summary>
        public PurchaseState PurchaseState => PurchaseState.Purchased;
        public bool IsAcknowledged { get; }
        public string PurchaseToken { get; }
    }

    public class BillingFlowParams : Java.Lang.Object
    {
        internal IList<ProductDetailsParams> ProductDetailsParamsList { get; private set; }

        public static Builder NewBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            IList<ProductDetailsParams> productDetailsParamsList;

            public Builder SetProductDetailsParamsList(IList<ProductDetailsParams> productDetailsParamsList)
            {
                this.productDetailsParamsList = productDetailsParamsList;
                return this;
            }

            public BillingFlowParams Build() => new BillingFlowParams { ProductDetailsParamsList = productDetailsParamsList };
        }

        public class ProductDetailsParams : Java.Lang.Object
        {
            internal ProductDetails ProductDetails { get; private set; }

            public static Builder NewBuilder() => new Builder();

            public class Builder : Java.Lang.Object
            {
                ProductDetails productDetails;

                public Builder SetProductDetails(ProductDetails productDetails)
                {
                    this.productDetails = productDetails;
                    return this;
                }

                /// <summary>This store has one offer per subscription, so the token chooses nothing.</summary>
                public Builder SetOfferToken(string offerToken) => this;

                public ProductDetailsParams Build() => new ProductDetailsParams { ProductDetails = productDetails };
            }
        }
    }

    public class AcknowledgePurchaseParams : Java.Lang.Object
    {
        internal string PurchaseToken { get; private set; }

        public static Builder NewBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            string purchaseToken;

            public Builder SetPurchaseToken(string purchaseToken)
            {
                this.purchaseToken = purchaseToken;
                return this;
            }

            public AcknowledgePurchaseParams Build() => new AcknowledgePurchaseParams { PurchaseToken = purchaseToken };
        }
    }

    /// <summary>
    /// For tests only: the store's catalogue and the user's purchases, empty until a test adds to them.
    /// They belong to the store account, not to the phone, so they outlive a phone restart; <see cref="Clear"/> empties them.
    /// </summary>
    public static class TestStore
    {
        record Owned(string ProductId, string ProductType, string Token)
        {
            public bool Acknowledged { get; set; }
        }

        static readonly object gate = new object();
        static readonly List<(string Id, string Type, string Price)> products = new List<(string, string, string)>();
        static readonly List<Owned> purchases = new List<Owned>();

        /// <summary>Puts a product in the catalogue; productType is "inapp" or "subs".</summary>
        public static void AddProduct(string productId, string productType, string formattedPrice)
        {
            lock (gate)
                products.Add((productId, productType, formattedPrice));
        }

        /// <summary>Gives the user a completed purchase of the product.</summary>
        public static void AddPurchase(string productId, string productType, bool acknowledged = true)
        {
            lock (gate)
                purchases.Add(new Owned(productId, productType, NewToken()) { Acknowledged = acknowledged });
        }

        public static void Clear()
        {
            lock (gate)
            {
                products.Clear();
                purchases.Clear();
            }
        }

        internal static IList<ProductDetails> FindProducts(IList<QueryProductDetailsParams.Product> wanted)
        {
            lock (gate)
                return products.Where(p => wanted.Any(w => w.ProductId == p.Id && w.ProductType == p.Type))
                    .Select(p => new ProductDetails(p.Id, p.Type, p.Price)).ToList();
        }

        internal static IList<Purchase> FindPurchases(string productType)
        {
            lock (gate)
                return purchases.Where(p => p.ProductType == productType).Select(ToPurchase).ToList();
        }

        internal static (BillingResponseCode, IList<Purchase>) Buy(string productId, string productType)
        {
            lock (gate)
            {
                if (!products.Any(p => p.Id == productId && p.Type == productType))
                    return (BillingResponseCode.UserCanceled, null);
                if (purchases.Any(p => p.ProductId == productId))
                    return (BillingResponseCode.ItemAlreadyOwned, null);
                var bought = new Owned(productId, productType, NewToken());
                purchases.Add(bought);
                return (BillingResponseCode.Ok, new List<Purchase> { ToPurchase(bought) });
            }
        }

        internal static bool Acknowledge(string purchaseToken)
        {
            lock (gate)
            {
                var owned = purchases.FirstOrDefault(p => p.Token == purchaseToken);
                if (owned == null)
                    return false;
                owned.Acknowledged = true;
                return true;
            }
        }

        static Purchase ToPurchase(Owned owned) => new Purchase(owned.ProductId, owned.Token, owned.Acknowledged);

        static string NewToken() => Guid.NewGuid().ToString("N");
    }
}
