/*
 * Wraps the Google Play Billing client. StartBillingService must run first, because each query
 * method calls EnsureClient, which throws InvalidOperationException if the client is missing.
 * Product detail queries cache their result in queriedProductDetails and raise
 * ProductDetailsLoaded; PurchaseCurrentProduct then buys the first cached product. Purchase
 * updates and ownership checks both acknowledge purchased but unacknowledged items, and a
 * successful acknowledgement raises TransactionCompleted. Two equality comparers key
 * DuplicateItemModel and Java.IO.File instances by path, and an empty class sits in a separate
 * namespace.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.BillingClient.Api;
using Android.Content;
using Android.Net;
using Android.Views;
using AndroidX.DocumentFile.Provider;
using DCAndroid.Data.Models;
using DCAndroidPort.Contracts;
using DCAndroidPort.DataLayer;
using DCAndroidPort.Utilities;
using Java.IO;
using Newtonsoft.Json;
using Serilog;
using Xamarin.Essentials;
using System;
using static AndroidX.RecyclerView.Widget.RecyclerView;
using AndroidX.Fragment.App;
using Uri = Android.Net.Uri;
using System.Linq;

namespace DCAndroidPort.ContractImplementations
{


    #region Helper Classes
    /// <summary>
    /// Two models count as equal when their Path strings match under ordinal, case-sensitive
    /// comparison, so Distinct or a HashSet keeps one entry per path.
    /// </summary>
    internal class FileContentModelComparer : IEqualityComparer<DuplicateItemModel>
    {
        public bool Equals(DuplicateItemModel x, DuplicateItemModel y)
        {
            return x.Path == y.Path;
        }


        public int GetHashCode(DuplicateItemModel obj)
        {
            return obj.Path.GetHashCode();
        }
    }


    /// <summary>
    /// Keys Java.IO.File by Path, so separate File objects for the same path count as one key.
    /// </summary>
    internal class FilePathAsKey : IEqualityComparer<Java.IO.File>
    {
        public bool Equals(Java.IO.File? x, Java.IO.File? y)
        {
            return x!.Path == y!.Path ? true : false;
        }


        public int GetHashCode(Java.IO.File obj)
        {
            return obj.Path!.GetHashCode();
        }
    }
    #endregion

    public class GoogleBillingService : Java.Lang.Object, IGoogleBillingService,
                                  IConnectionQueryProductsListener,
                                  IBillingClientStateListener,
                                  IProductDetailsResponseListener,
                                  IPurchaseAndAcknowledgeListener,
                                  IPurchasesUpdatedListener,
                                  IAcknowledgePurchaseResponseListener,
                                  ILicenseCheckService
    {
        // Constants
        private const string OneTimeStoreProductID = "dc_prime_one_time_purchase";
        /// <summary>
        /// The two fixed IDs are queried by the one-time and subscription methods and matched by
        /// EvaluateOwnership.
        /// </summary>
        private const string SubscriptionProductID = "dc_prime_benefits";

        // State
        private BillingClient? billingClient;
        /// <summary>
        /// Set by StartBillingService and read only by InternalLoadProductsAsync.
        /// </summary>
        private IList<string> productIdsRequested = new List<string>();
        /// <summary>
        /// Echoed back through BillingServiceConnnected so a subscriber knows which product type to
        /// load once connected.
        /// </summary>
        private string? productTypeActivated;
        /// <summary>
        /// Each successful query replaces this list wholesale, and PurchaseCurrentProduct reads its
        /// first element.
        /// </summary>
        private IList<ProductDetails> queriedProductDetails = new List<ProductDetails>();

        // --- Events ---
        public event EventHandler<(BillingClient? connection, string? productType)>? BillingServiceConnnected;
        public event EventHandler<IList<ProductDetails>>? ProductDetailsLoaded;
        public event EventHandler<BillingResult>? TransactionCompleted;


        /// <summary>
        /// A null productIds becomes an empty list, which makes later Load calls log a warning and
        /// return. The connection completes asynchronously, and its outcome arrives in
        /// OnBillingSetupFinished.
        /// </summary>
        public void StartBillingService(Context? context, IList<string>? productIds, string? requestedProductType)
        {
            productIdsRequested = productIds ?? new List<string>();
            productTypeActivated = requestedProductType;

            // Allows one-time products to be bought in a pending state that completes later.
            var pendingParams = PendingPurchasesParams.NewBuilder()
                .EnableOneTimeProducts()
                .Build();

            billingClient = BillingClient.NewBuilder(context)
                .SetListener(this)
                .EnablePendingPurchases(pendingParams)
                .Build();

            // Passing this routes setup results to OnBillingSetupFinished and disconnects to
            // OnBillingServiceDisconnected.
            billingClient.StartConnection(this);
        }

        public void EndBillingService()
        {
            // A client that is not ready is left as it is, with no EndConnection call.
            if (billingClient?.IsReady == true)
            {
                billingClient.EndConnection();
                Log.Information("Billing | Connection ended.");
            }
        }

        /// <summary>
        /// The returned task is discarded; InternalLoadProductsAsync catches and logs its own
        /// exceptions, so none reach the caller.
        /// </summary>
        public void LoadOneTimeAddOnProducts() => _ = InternalLoadProductsAsync(BillingClient.ProductType.Inapp);
        public void LoadSubscriptionAddOnProducts() => _ = InternalLoadProductsAsync(BillingClient.ProductType.Subs);



        /// <summary>
        /// Queries only the fixed one-time product ID. On success the result is cached and
        /// ProductDetailsLoaded is raised before the result is returned. An EnsureClient failure
        /// surfaces through the returned task.
        /// </summary>
        public async Task<QueryProductDetailsResult?> QueryOneTimeSKUDetails()
        {
            EnsureClient();

            var productList = new List<QueryProductDetailsParams.Product>
        {
            QueryProductDetailsParams.Product.NewBuilder()
                .SetProductId(OneTimeStoreProductID)
                .SetProductType(BillingClient.ProductType.Inapp)
                .Build()
        };

            var queryParams = QueryProductDetailsParams.NewBuilder()
                .SetProductList(productList)
                .Build();

            var result = await billingClient!.QueryProductDetailsAsync(queryParams);
            CacheAndRaise(result);

            return result;
        }

        /// <summary>
        /// Subscription counterpart of QueryOneTimeSKUDetails, with the same caching and event.
        /// </summary>
        public async Task<QueryProductDetailsResult?> QuerySubscriptionSKUDetails()
        {
            EnsureClient();

            var productList = new List<QueryProductDetailsParams.Product>
        {
            QueryProductDetailsParams.Product.NewBuilder()
                .SetProductId(SubscriptionProductID)
                .SetProductType(BillingClient.ProductType.Subs)
                .Build()
        };

            var queryParams = QueryProductDetailsParams.NewBuilder()
                .SetProductList(productList)
                .Build();

            var result = await billingClient!.QueryProductDetailsAsync(queryParams);
            CacheAndRaise(result);

            return result;
        }

        /// <summary>
        /// True only if a purchase listing the one-time ID is in the Purchased state; a pending
        /// purchase yields false.
        /// </summary>
        public async Task<bool> IsOneTimeLicensePurchased()
        {
            EnsureClient();

            var params1 = QueryPurchasesParams.NewBuilder()
                .SetProductType(BillingClient.ProductType.Inapp)
                .Build();

            var result = await billingClient!.QueryPurchasesAsync(params1);
            return EvaluateOwnership(result.Purchases, OneTimeStoreProductID);
        }

        public async Task<bool> IsSubscriptionLicensePurchased()
        {
            EnsureClient();

            var params1 = QueryPurchasesParams.NewBuilder()
                .SetProductType(BillingClient.ProductType.Subs)
                .Build();

            var result = await billingClient!.QueryPurchasesAsync(params1);
            return EvaluateOwnership(result.Purchases, SubscriptionProductID);
        }


        /// <summary>
        /// Returns "NA" for null details, an unknown product type, or missing offer data. A
        /// subscription's price comes from the first pricing phase of its first offer, so an offer
        /// that begins with a trial phase shows that phase's price.
        /// </summary>
        public string GetProductPriceFormatted(ProductDetails productDetails)
        {
            if (productDetails == null) return "NA";

            if (productDetails.ProductType == BillingClient.ProductType.Inapp)
            {
                return productDetails.GetOneTimePurchaseOfferDetails()?.FormattedPrice ?? "NA";
            }
            else if (productDetails.ProductType == BillingClient.ProductType.Subs)
            {
                return productDetails.GetSubscriptionOfferDetails()?
                   .FirstOrDefault()?.PricingPhases?
                   .PricingPhaseList?
                   .FirstOrDefault()?.FormattedPrice ?? "NA";
            }
            return "NA";
        }

        /// <summary>
        /// Buys whatever product the last successful query placed first in the cache. For example,
        /// after a load of several IDs, it buys the first one returned. Subscriptions need an offer
        /// token, taken from the first offer; one-time products need none.
        /// </summary>
        public void PurchaseCurrentProduct(Context context)
        {
            var product = queriedProductDetails?.FirstOrDefault();

            if (product == null)
            {
                Log.Warning("Billing | No cached product details available to initiate purchase.");
                return;
            }

            var productDetailsParamsList = new List<BillingFlowParams.ProductDetailsParams>();
            string? offerToken = null;

            if (product.ProductType == BillingClient.ProductType.Subs)
            {
                offerToken = product.GetSubscriptionOfferDetails()?.FirstOrDefault()?.OfferToken;
                if (string.IsNullOrEmpty(offerToken))
                {
                    Log.Warning("Billing | Subscription product has no offer token. Cannot purchase.");
                    return;
                }
            }

            var paramsBuilder = BillingFlowParams.ProductDetailsParams.NewBuilder()
                .SetProductDetails(product);

            if (offerToken != null) paramsBuilder.SetOfferToken(offerToken);
            productDetailsParamsList.Add(paramsBuilder.Build());

            var billingFlowParams = BillingFlowParams.NewBuilder()
                .SetProductDetailsParamsList(productDetailsParamsList)
                .Build();

            // The result here is only logged; the purchase outcome arrives later through
            // OnPurchasesUpdated.
            var result = billingClient!.LaunchBillingFlow(context as Android.App.Activity, billingFlowParams);
            Log.Information($"Billing | Launching billing flow with result: {result.ResponseCode}");
        }

        #region Callbacks
        /// <summary>
        /// On success, subscribers receive the client and the product type passed to
        /// StartBillingService. On failure, only a warning is logged and no event is raised.
        /// </summary>
        public void OnBillingSetupFinished(BillingResult billingResult)
        {
            if (billingResult.ResponseCode == BillingResponseCode.Ok)
            {
                Log.Information("Billing | Service connected successfully.");
                BillingServiceConnnected?.Invoke(this, (billingClient, productTypeActivated));
            }
            else
            {
                Log.Warning("Billing | Service connection failed: " + billingResult.DebugMessage);
            }
        }

        /// <summary>
        /// Only logs; the client is not rebuilt or reconnected here.
        /// </summary>
        public void OnBillingServiceDisconnected() => Log.Information("Billing | Service disconnected.");


        /// <summary>
        /// Unlike CacheAndRaise, a null list is cached as an empty list and the event is still
        /// raised, with zero items.
        /// </summary>
        public void OnProductDetailsResponse(BillingResult billingResult, QueryProductDetailsResult productDetailsResult)
        {
            Log.Information($"Billing | (Callback) ProductDetails response: {billingResult.ResponseCode}");
            if (billingResult.ResponseCode == BillingResponseCode.Ok)
            {
                queriedProductDetails = productDetailsResult.ProductDetailsList ?? new List<ProductDetails>();
                ProductDetailsLoaded?.Invoke(this, queriedProductDetails);
            }
        }

        /// <summary>
        /// Pending purchases and those already acknowledged are skipped. TransactionCompleted is
        /// raised later, from OnAcknowledgePurchaseResponse, not here.
        /// </summary>
        public void OnPurchasesUpdated(BillingResult billingResult, IList<Purchase>? purchases)
        {
            Log.Information($"Billing | Purchases updated with response: {billingResult.ResponseCode}");

            if (billingResult.ResponseCode == BillingResponseCode.Ok && purchases != null)
            {
                // Acknowledge any unacknowledged purchases that reach here
                foreach (var purchase in purchases.Where(p => p.PurchaseState == PurchaseState.Purchased && !p.IsAcknowledged))
                {
                    AcknowledgePurchase(purchase);
                }
            }
            else if (billingResult.ResponseCode == BillingResponseCode.UserCanceled)
            {
                Log.Information("Billing | Purchase was canceled by the user.");
            }
            else
            {
                Log.Warning("Billing | Purchase update failed: " + billingResult.DebugMessage);
            }
        }

        /// <summary>
        /// TransactionCompleted fires only after a successful acknowledgement, so a purchase is not
        /// reported complete until acknowledged.
        /// </summary>
        public void OnAcknowledgePurchaseResponse(BillingResult billingResult)
        {
            Log.Information($"Billing | Acknowledge response: {billingResult.ResponseCode}");
            if (billingResult.ResponseCode == BillingResponseCode.Ok)
            {
                TransactionCompleted?.Invoke(this, billingResult);
            }
            else
            {
                Log.Warning("Billing | Acknowledge failed: " + billingResult.DebugMessage);
            }
        }
        #endregion

        /// <summary>
        /// Builds one Product entry per requested ID, all with the same productType. Any exception,
        /// including EnsureClient's, is logged rather than thrown, because callers discard this
        /// task.
        /// </summary>
        private async Task InternalLoadProductsAsync(string productType)
        {
            try
            {
                EnsureClient();

                if (productIdsRequested == null || !productIdsRequested.Any())
                {
                    Log.Warning("Billing | No product IDs were provided to query.");
                    return;
                }

                // Convert IList<string> to List<Product> cleanly
                var productList = productIdsRequested.Select(id =>
                    QueryProductDetailsParams.Product.NewBuilder()
                        .SetProductId(id)
                        .SetProductType(productType)
                        .Build()).ToList();

                var queryParams = QueryProductDetailsParams.NewBuilder()
                    .SetProductList(productList)
                    .Build();

                // Execute directly!
                var result = await billingClient!.QueryProductDetailsAsync(queryParams);
                CacheAndRaise(result);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Billing | An exception occurred while loading products.");
            }
        }

        /// <summary>
        /// The response comes back to OnAcknowledgePurchaseResponse, since this object is passed as
        /// the listener.
        /// </summary>
        private void AcknowledgePurchase(Purchase purchase)
        {
            Log.Information("Billing | Acknowledging purchase: #########");
            var params1 = AcknowledgePurchaseParams.NewBuilder().SetPurchaseToken(purchase.PurchaseToken).Build();
            billingClient!.AcknowledgePurchase(params1, this);
        }

        /// <summary>
        /// The first purchase listing the target ID decides the result, and later matches are
        /// ignored. A Purchased but unacknowledged match triggers an acknowledgement and still
        /// returns true without waiting for it; a pending match returns false.
        /// </summary>
        private bool EvaluateOwnership(IList<Purchase>? purchases, string targetProductId)
        {
            if (purchases == null) return false;

            foreach (var purchase in purchases)
            {
                if (purchase.Products?.Any(id => id == targetProductId) == true)
                {
                    Log.Information($"Billing | Found owned product | State: {purchase.PurchaseState} | Ack: {purchase.IsAcknowledged}");

                    // Ensure it gets acknowledged if it erroneously missed it
                    if (purchase.PurchaseState == PurchaseState.Purchased && !purchase.IsAcknowledged)
                    {
                        AcknowledgePurchase(purchase);
                    }
                    return purchase.PurchaseState == PurchaseState.Purchased;
                }
            }
            return false;
        }

        /// <summary>
        /// A null result or null list keeps the previous cache and raises nothing.
        /// </summary>
        private void CacheAndRaise(QueryProductDetailsResult? result)
        {
            if (result?.ProductDetailsList != null)
            {
                this.queriedProductDetails = result.ProductDetailsList;
                ProductDetailsLoaded?.Invoke(this, this.queriedProductDetails);
            }
        }

        private void EnsureClient()
        {
            if (billingClient == null)
            {
                throw new InvalidOperationException("BillingClient is not initialized. Call StartBillingService first.");
            }
        }
    }

}

namespace DCAndroidPort.CodeDump
{
    /// <summary>
    /// Has no members beyond an empty constructor.
    /// </summary>
    class Junk
    {
        public Junk()
        {
        }
    }
}
