/*
 * Launcher splash screen that loads license and price state into CommonPageData and then routes to
 * the tutorial or the home screen. With internet access it starts the billing service on a
 * background task, and the billing connected event carries the rest of the flow: it checks
 * purchases, prices and an external license, then closes billing and navigates. Without internet
 * it navigates at once and leaves the license flag unchanged. The connected handler is attached in
 * OnStart and removed in OnStop and also in its own finally block, so it acts on one connection
 * only.
 */
using Android.App;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using DCAndroidPort.Contracts;
using DCAndroidPort.DataLayer;
using DCAndroidPort.Utilities;
using Google.Android.Material.ProgressIndicator;
using System.Linq;
using Xamarin.Essentials;
using Serilog;
using Android.Content;
using static Xamarin.Essentials.Platform;

namespace DCAndroidPort.Activities;

[Activity(MainLauncher = true, Theme = "@style/Splash")]
public class DemoScreenActivity : AppCompatActivity
{
    /// <summary>
    /// Nullable because FindViewById returns null when the id is not in the layout. The show and
    /// hide helpers check for that.
    /// </summary>
    CircularProgressIndicator? initializingProgressIndicator;

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // Must run before Connectivity is read below.
        Xamarin.Essentials.Platform.Init(this, savedInstanceState);

        SetContentView(Resource.Layout.activity_demo_screen);
        initializingProgressIndicator = FindViewById<CircularProgressIndicator>(Resource.Id.services_progress);

        HideNavigationBar();

        // Any state other than Internet, such as local-only or no network, skips billing.
        // IsAnyLicensePurchased then keeps whatever value it already has.
        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
        {
            ShowProgressIndicator();
            // Not awaited. This only starts the connection, and navigation waits for the
            // BillingServiceConnnected event, or for the catch in InitializeServiceAsync.
            Task.Run(InitializeServiceAsync);
        }
        else
        {
            ContinueAppExecution();
        }
    }

    protected override void OnStart()
    {
        base.OnStart();
        ServicesContainer.GoogleBillingService.BillingServiceConnnected += GoogleBillingService_BillingServiceConnnected;
    }

    protected override void OnStop()
    {
        base.OnStop();
        ServicesContainer.GoogleBillingService.BillingServiceConnnected -= GoogleBillingService_BillingServiceConnnected;
    }

    void ShowProgressIndicator()
    {
        RunOnUiThread(() =>
        {
            if (initializingProgressIndicator != null)
            {
                initializingProgressIndicator.Visibility = ViewStates.Visible;
            }
        });
    }

    void HideProgressIndicator()
    {
        RunOnUiThread(() =>
        {
            if (initializingProgressIndicator != null)
            {
                initializingProgressIndicator.Visibility = ViewStates.Gone;
            }
        });
    }

    async Task InitializeServiceAsync()
    {
        try
        {
            // Catches only failures thrown while starting the service. A client that connects but
            // is not ready is handled in the event handler.
            await Task.Run(() => InitializeService());
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to initialize billing service");
            HideProgressIndicator();

            // The catch runs on a thread-pool thread, and starting activities belongs on the UI
            // thread.
            RunOnUiThread(() =>
            {
                ContinueAppExecution();
            });
        }
    }

    private void InitializeService()
    {
        // Same product id and "inapp" type that the home screen uses for its upgrade purchase.
        ServicesContainer.GoogleBillingService.StartBillingService(this, new List<string> { "dc_prime_one_time_purchase" }, "inapp");
    }

    /// <summary>
    /// async void event handler. Every failure inside the try is logged rather than thrown, and the
    /// finally block still navigates.
    /// </summary>
    private async void GoogleBillingService_BillingServiceConnnected(object? sender, (Android.BillingClient.Api.BillingClient billingClient, string skuType) e)
    {
        if (e.billingClient.IsReady)
        {
            bool externalLicenseActivated = false;
            try
            {
                var oneTimePurchase = await ServicesContainer.GoogleBillingService.IsOneTimeLicensePurchased();
                var subscriptionPurchase = await ServicesContainer.GoogleBillingService.IsSubscriptionLicensePurchased();
                Log.Information($"OneTime purchase: {oneTimePurchase} | Subscription purchase: {subscriptionPurchase}");

                var oneTimeSkuDetails = await ServicesContainer.GoogleBillingService.QueryOneTimeSKUDetails();
                var subscriptionSkuDetails = await ServicesContainer.GoogleBillingService.QuerySubscriptionSKUDetails();

                // FirstOrDefault yields null when no product details came back. That null is
                // passed to GetProductPriceFormatted as is.
                var oneTimeProductDetail = oneTimeSkuDetails.ProductDetailsList.FirstOrDefault();
                var subscriptionProductDetail = subscriptionSkuDetails.ProductDetailsList.FirstOrDefault();
                // Prices are written only while unset, so a value stored earlier is kept.
                if (CommonPageData.OneTimePriceFormatted == null)
                {
                    CommonPageData.OneTimePriceFormatted = ServicesContainer.GoogleBillingService.GetProductPriceFormatted(oneTimeProductDetail);
                }
                if (CommonPageData.SubscriptionPriceFormatted == null)
                {
                    CommonPageData.SubscriptionPriceFormatted = ServicesContainer.GoogleBillingService.GetProductPriceFormatted(subscriptionProductDetail);
                }

                // Separate try so a failing external-license check counts as false and the
                // purchase results are still stored.
                try
                {
                    externalLicenseActivated = await SideloadLicenseService.TryApplyLicenseAsync();
                    Log.Information($"User has external license: {externalLicenseActivated}");
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message ?? "");
                }

                // Any one source grants the license. If an earlier await throws, this line is
                // skipped and the flag keeps its old value.
                CommonPageData.IsAnyLicensePurchased = oneTimePurchase || subscriptionPurchase || externalLicenseActivated;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
            finally
            {
                // Runs on success and on failure. Closing billing and detaching the handler here
                // means a later connection cannot navigate a second time. Removing the handler
                // again in OnStop has no effect.
                ServicesContainer.GoogleBillingService.EndBillingService();
                ServicesContainer.GoogleBillingService.BillingServiceConnnected -= GoogleBillingService_BillingServiceConnnected;
                HideProgressIndicator();
                ContinueAppExecution();
            }
        }
        else
        {
            Log.Error("Billing client is not ready/delayed");
            HideProgressIndicator();
            ContinueAppExecution();
        }
    }

    void HideNavigationBar()
    {
        // ImmersiveSticky lets a swipe show the bars briefly, after which they hide again.
        this.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.LayoutHideNavigation
                                                                      | SystemUiFlags.LayoutFullscreen
                                                                      | SystemUiFlags.Fullscreen
                                                                      | SystemUiFlags.HideNavigation
                                                                      | SystemUiFlags.ImmersiveSticky);
    }

    /// <summary>
    /// From EVERY CASE EXCEPT ONE TIME INSTALLATION WE SHOULD GO MAIN SCREEN
    /// </summary>
    void ContinueAppExecution()
    {
        try
        {
            // Only the exact string "yes" counts as a first launch.
            if (CommonPageData.FirstLaunch == "yes")
            {
                ShowAppUsageGuide();
            }
            else
            {
                GoHomeScreen();
            }
        }
        catch (Exception ex) 
        {
            Log.Error(ex.Message);
        }
    }

    void GoHomeScreen()
    {
        var intent = new Intent(this, typeof(HomeScreenActivity));

        // Finish drops the splash from the back stack, so Back does not return here.
        intent.SetFlags(ActivityFlags.NewTask);
        StartActivity(intent);
        Finish();
    }

    void ShowAppUsageGuide()
    {
        // Cleared before the tutorial starts, so every later launch goes straight to the home
        // screen.
        CommonPageData.FirstLaunch = "no";
        var intent = new Intent(this, typeof(TutorialActivity));
        intent.SetFlags(ActivityFlags.NewTask);
        StartActivity(intent);
        Finish();
    }
}
