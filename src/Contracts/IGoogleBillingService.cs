using Android.BillingClient.Api;
using Android.Content;
using Serilog;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace DCAndroidPort.Contracts
{
    /// <summary>
    /// Abstracts the common functionality of connecting to Google Play Billing Service and querying products based on a predefined productId.
    /// </summary>
    internal interface IConnectionQueryProductsListener : IBillingClientStateListener, IProductDetailsResponseListener
    {
        /// <summary>
        /// Establishes a connection to Google Play Billing Service, hence all Products that has been added through play store can be obtained.
        /// </summary>
        /// <param name="context">The activity context.</param>
        /// <param name="productIds">A list that represents the Product Ids.</param>
        /// <param name="productType">The product type that has been queried</param>
        void StartBillingService(Context context, IList<string> productIds, string productTypeRequested);
        /// <summary>
        /// Terminates connection to Google Billing Service
        /// </summary>
        void EndBillingService();

        /// <summary>
        /// Loads the one-time purchase products; results arrive through ProductDetailsLoaded, not
        /// as a return value.
        /// </summary>
        void LoadOneTimeAddOnProducts();

        /// <summary>
        /// Same as the one-time load, but for subscription products.
        /// </summary>
        void LoadSubscriptionAddOnProducts();

        event System.EventHandler<IList<ProductDetails>> ProductDetailsLoaded;
        /// <summary>
        /// Raised once the billing connection is ready; it carries the client and the product type
        /// that was requested, so listeners can query products on it.
        /// </summary>
        event System.EventHandler<(BillingClient connection, string productType)> BillingServiceConnnected;
    }

    /// <summary>
    /// Both checks are asynchronous because they have to query Play Billing for the current
    /// purchases.
    /// </summary>
    internal interface ILicenseCheckService
    {
        Task<bool> IsOneTimeLicensePurchased();
        Task<bool> IsSubscriptionLicensePurchased();
    }

    /// <summary>
    /// Provides means of monetizing app content through Google Play Billing. Google Play Billing is system that facilitates in-app purchases using the Google Play Store. It can also be used for subscription based features.
    /// </summary>
    internal interface IGoogleBillingService : ILicenseCheckService, IConnectionQueryProductsListener, IPurchaseAndAcknowledgeListener
    {
        /// <summary>
        /// Query the SKU Details that has been added previously by developer on Google Play Console based on 
        /// 'One time purchase' Product Type, using sku ids
        /// </summary>
        Task<QueryProductDetailsResult> QueryOneTimeSKUDetails();
        /// <summary>
        /// Query the SKU Details that has been added previously by developer on Google Play Console based on 
        /// 'subscripton' Product Type, using sku ids
        /// </summary>
        Task<QueryProductDetailsResult> QuerySubscriptionSKUDetails();

        /// <summary>
        /// Gets the formatted product price with currency symbol and decimal separator
        /// </summary>
        string GetProductPriceFormatted(ProductDetails productDetails);
    }

    /// <summary>
    /// Combines purchase updates and acknowledgement results; Play Billing expects a purchase to be
    /// acknowledged before it counts as complete.
    /// </summary>
    interface IPurchaseAndAcknowledgeListener : IPurchasesUpdatedListener, IAcknowledgePurchaseResponseListener
    {
        /// <summary>
        /// Initiates Product Purchase.
        /// </summary>
        void PurchaseCurrentProduct(Context context);

        /// <summary>
        /// Carries the BillingResult of a finished purchase flow, whether it succeeded or not.
        /// </summary>
        event System.EventHandler<BillingResult> TransactionCompleted;

    }
}
