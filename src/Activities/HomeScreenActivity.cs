/*
 * Home screen that shows the app options in a two-column grid and runs the purchase flow for the
 * paid tier. A tap picks its action by list position. APK and custom scans need
 * IsAnyLicensePurchased; without it, a dialog offers either the upgrade purchase or the license
 * activation screen. A purchase moves through billing events: the upgrade button starts billing,
 * the connected event loads products of the given type, and loaded products launch the purchase. A
 * completed transaction then sets the license flag and shows a success dialog. Billing handlers
 * live between OnStart and OnStop, and OnStop also ends the billing service.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using DCAndroidPort.Adapters;
using DCAndroidPort.Contracts;
using DCAndroidPort.DataLayer;
using DCAndroidPort.Fragments;
using DCAndroidPort.Models;
using DCAndroidPort.Utilities;
using Android.Views;
using System;
using System.Threading.Tasks;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace DCAndroidPort.Activities;

[Activity]
public class HomeScreenActivity : AppCompatActivity
{
    TextView? AppTitleTextView;

    private RecyclerView? HomeOptionsRecyclerView;
    private HomeOptionsAdapter? HomeOptionsAdapter;
    private GridLayoutManager? GridLayoutManager;

    private UpgradeDialogFragment? UpgradeDialog;

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // The null-forgiving operator assumes the theme supplies an action bar.
        SupportActionBar!.Hide();
        Xamarin.Essentials.Platform.Init(this, savedInstanceState);
        RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
        SetContentView(Resource.Layout.activity_app_home);

        // Controls must exist before InitializeCoreData writes the title text.
        RegisterControls();
        InitializeCoreData();
    }

    void RegisterControls()
    {
        AppTitleTextView = FindViewById<TextView>(Resource.Id.apptitletxtview);

        HomeOptionsRecyclerView = FindViewById<RecyclerView>(Resource.Id.home_options_rcv);

        HomeOptionsAdapter = new HomeOptionsAdapter(this);
        // Two columns, so the options fill the grid left to right, two per row.
        GridLayoutManager = new GridLayoutManager(this, 2);
        HomeOptionsRecyclerView.SetLayoutManager(GridLayoutManager);
        HomeOptionsRecyclerView.SetAdapter(HomeOptionsAdapter);
    }

    void InitializeCoreData()
    {
        // Reads the flag as the splash screen or an earlier purchase left it. The title is set
        // once here and is not refreshed after a purchase.
        AppTitleTextView.Text = CommonPageData.IsAnyLicensePurchased ? "Duplicates Cleaner Prime" : "Duplicates Cleaner";

        // Each entry of the benefits string array becomes one row with the same check icon. The
        // list is built once and given to a single upgrade dialog instance.
        var _benefitsList = new List<BenefitsModel>();
        var _benefits = Resources.GetStringArray(Resource.Array.benefits_list);

        foreach (var benefit in _benefits)
        {
            var benefitsModel = new BenefitsModel
            {
                CheckIconImage = Resource.Drawable.icons_check_mark,
                Title = benefit
            };
            _benefitsList.Add(benefitsModel);
        }

        // Created once and reused, which is why SafeShowDialog checks IsAdded before showing it.
        UpgradeDialog = new UpgradeDialogFragment(_benefitsList);
        // Fire-and-forget migration on the thread pool. Its result and any exception are not
        // observed here.
        Task.Run(ServicesContainer.FileStorageContextService.MigrateDatabaseAsync);
    }

    protected override void OnStart()
    {
        base.OnStart();

        // Cancelling before replacing lets work holding the old token stop when this screen comes
        // back to the front. Later work gets the fresh source.
        ServicesContainer.GlobalCancellationTokenSource.Cancel();
        ServicesContainer.GlobalCancellationTokenSource = new CancellationTokenSource();

        ServicesContainer.GoogleBillingService.BillingServiceConnnected += GoogleBillingService_BillingServiceConnnected;
        ServicesContainer.GoogleBillingService.ProductDetailsLoaded += GoogleBillingService_SkuDetailsLoaded;
        ServicesContainer.GoogleBillingService.TransactionCompleted += GoogleBillingService_TransactionCompleted;

        // Not awaited, and its result is discarded. The call runs again on every OnStart, for
        // example after returning from license activation.
        SideloadLicenseService.TryApplyLicenseAsync();

        // Relies on the adapter and dialog created in OnCreate, which always runs before OnStart.
        RegisterEvents();
    }

    protected override void OnStop()
    {
        base.OnStop();
        ServicesContainer.GoogleBillingService.EndBillingService();

        ServicesContainer.GoogleBillingService.BillingServiceConnnected -= GoogleBillingService_BillingServiceConnnected;
        ServicesContainer.GoogleBillingService.ProductDetailsLoaded -= GoogleBillingService_SkuDetailsLoaded;
        ServicesContainer.GoogleBillingService.TransactionCompleted -= GoogleBillingService_TransactionCompleted;

        UnRegisterEvents();
    }

    /// <summary>
    /// Marks the license as owned without reading the BillingResult. The dialog goes through
    /// RunOnUiThread because the event's thread is not known here.
    /// </summary>
    void GoogleBillingService_TransactionCompleted(object? sender, Android.BillingClient.Api.BillingResult e)
    {
        CommonPageData.IsAnyLicensePurchased = true;
        RunOnUiThread(() =>
        {
            ShowPurchaseSuccessDialog();
        });
    }

    /// <summary>
    /// Any product-details load starts the purchase of the current product, whatever the list
    /// holds.
    /// </summary>
    private void GoogleBillingService_SkuDetailsLoaded(object? sender, IList<Android.BillingClient.Api.ProductDetails> skuDetails)
    {
        ServicesContainer.GoogleBillingService.PurchaseCurrentProduct(this);
    }

    private void GoogleBillingService_BillingServiceConnnected(object? sender, (Android.BillingClient.Api.BillingClient billingClient, string skuType) e)
    {
        if (e.billingClient.IsReady)
        {
            // "inapp" loads one-time products; every other type loads subscriptions.
            if (e.skuType == "inapp")
            {
                ServicesContainer.GoogleBillingService.LoadOneTimeAddOnProducts();
            }
            else
            {
                ServicesContainer.GoogleBillingService.LoadSubscriptionAddOnProducts();
            }
        }
    }

    void RegisterEvents()
    {
        HomeOptionsAdapter!.ItemClick += HomeOptionsAdapter_ItemClick;
        UpgradeDialog!.OnUpgradeButtClicked += UpgradeDialog_UpgradeButtClicked;
    }

    void UnRegisterEvents()
    {
        HomeOptionsAdapter!.ItemClick -= HomeOptionsAdapter_ItemClick;
        UpgradeDialog!.OnUpgradeButtClicked -= UpgradeDialog_UpgradeButtClicked;
    }

    /// <summary>
    /// The action depends on the position alone, so the switch assumes the adapter lists its
    /// options in this order. Positions beyond 7 do nothing.
    /// </summary>
    void HomeOptionsAdapter_ItemClick(object? sender, HomeOptionsAdapterClickEventArgs e)
    {
        var position = e.Position;
        var model = HomeOptionsAdapter!.GetItem(position);
        if (model != null)
        {
            switch (position)
            {
                case 0:
                    ImageScanButton_Click();
                    break;
                case 1:
                    AudioScanButton_Click();
                    break;
                case 2:
                    VideoScanButton_Click();
                    break;
                case 3:
                    DocScanButton_Click();
                    break;
                case 4:
                    APKScanButton_Click();
                    break;
                case 5:
                    CustomScanButton_Click();
                    break;
                case 6:
                    SettingsButton_Click();
                    break;
                case 7:
                    AboutButton_Click();
                    break;
                default:
                    break;
            }
        }
    }

    void ImageScanButton_Click()
    {
        // Each scan option sets the shared SelectedScanType and also passes a "ScanType" extra
        // string to the scanner screen.
        CommonPageData.SelectedScanType = CommonPageData.ScanType.ImageScan;
        Intent intent = new(this, typeof(ScannerPageActivity));
        intent.PutExtra("ScanType", "ImageScanClicked");
        StartActivity(intent);
    }

    void AudioScanButton_Click()
    {
        CommonPageData.SelectedScanType = CommonPageData.ScanType.AudioScan;
        Intent intent = new(this, typeof(ScannerPageActivity));
        intent.PutExtra("ScanType", "AudioScanClicked");
        StartActivity(intent);
    }

    void VideoScanButton_Click()
    {
        CommonPageData.SelectedScanType = CommonPageData.ScanType.VideoScan;
        Intent intent = new(this, typeof(ScannerPageActivity));
        intent.PutExtra("ScanType", "VideoScanClicked");
        StartActivity(intent);
    }

    void DocScanButton_Click()
    {
        CommonPageData.SelectedScanType = CommonPageData.ScanType.DocScan;
        Intent intent = new(this, typeof(ScannerPageActivity));
        intent.PutExtra("ScanType", "DocsScanClicked");
        StartActivity(intent);
    }

    void APKScanButton_Click()
    {
        // Gated option: without a license the user gets the upgrade choice instead of the scan.
        if (CommonPageData.IsAnyLicensePurchased)
        {
            CommonPageData.SelectedScanType = CommonPageData.ScanType.APKScan;
            Intent intent = new(this, typeof(ScannerPageActivity));
            intent.PutExtra("ScanType", "APKScanClicked");
            StartActivity(intent);
        }
        else
        {
            ShowPreUpgradeMsg();
        }
    }

    void CustomScanButton_Click()
    {
        if (CommonPageData.IsAnyLicensePurchased)
        {
            CommonPageData.SelectedScanType = CommonPageData.ScanType.CustomScan;
            Intent intent = new(this, typeof(ScannerPageActivity));
            intent.PutExtra("ScanType", "CustomScanClicked");
            StartActivity(intent);
        }
        else
        {
            ShowPreUpgradeMsg();
        }
    }

    void SettingsButton_Click()
    {
        Intent intent = new(this, typeof(SettingsActivity));
        StartActivity(intent);
    }

    void AboutButton_Click()
    {
        Intent intent = new(this, typeof(AboutActivity));
        StartActivity(intent);
    }

    /// <summary>
    /// The positive button closes this dialog and opens the upgrade fragment. The second button
    /// opens license activation and leaves closing to the dialog itself.
    /// </summary>
    void ShowPreUpgradeMsg()
    {
        string dialogTitle = Resources.GetText(Resource.String.upgrade_confirm_dialog_title) ?? "";
        string dialogMessage = Resources.GetText(Resource.String.upgrade_confirm_dialog_message) ?? "";
        string upgradeButtonLabel = Resources.GetText(Resource.String.upgrade_confirm_dialog_yes_loudly) ?? "";
        string activateButtonLabel = Resources.GetText(Resource.String.activate_license_title) ?? "";
 
        AlertDialog upgrade_confirmation_dialog = new AlertDialog.Builder(this).Create();
        upgrade_confirmation_dialog.SetTitle(dialogTitle ?? "");
        upgrade_confirmation_dialog.SetMessage(dialogMessage ?? "");
        upgrade_confirmation_dialog.SetCancelable(true);

        upgrade_confirmation_dialog.SetButton(upgradeButtonLabel ?? "", (senderAlert, args) =>
        {
            upgrade_confirmation_dialog.Dismiss();
            SafeShowDialog(UpgradeDialog, "UpgradeDialog");
        });

         upgrade_confirmation_dialog.SetButton2(activateButtonLabel ?? "", (senderAlert,args) => {
                Intent intent = new(this, typeof(LicenseActivationActivity));
                StartActivity(intent);
            });

        upgrade_confirmation_dialog.Show();
        // Buttons exist only after Show, so the color is set afterwards. GetButton may return
        // null, hence the null-conditional call.
        upgrade_confirmation_dialog.GetButton((int)DialogButtonType.Positive)?.SetTextColor(Android.Graphics.Color.Black);
    }

    void ShowPurchaseSuccessDialog()
    {
        string okStr = Resources.GetText(Resource.String.okay_txt);
        AlertDialog purchaseDialog = new AlertDialog.Builder(this).Create();
        purchaseDialog.SetTitle(Resources.GetText(Resource.String.purchased_dialog_title) ?? "");
        purchaseDialog.SetMessage(Resources.GetText(Resource.String.purchased_dialog_message) ?? "");
        // Not cancelable, so the dialog can be closed only with its OK button, which also opens a
        // help article in a viewer activity.
        purchaseDialog.SetCancelable(false);

        purchaseDialog.SetButton(okStr ?? "", (senderAlert, args) =>
        {
            Intent intent = new Intent(Intent.ActionView);
            intent.SetData(Android.Net.Uri.Parse("https://lanmetec.bolddesk.com/kb/article/13/scan-for-duplicates"));
            StartActivity(intent);
        });

        purchaseDialog.Show();
    }

    void UpgradeDialog_UpgradeButtClicked()
    {
        // The connected handler sees "inapp" and loads one-time products. Their loaded event then
        // launches the purchase.
        ServicesContainer.GoogleBillingService.StartBillingService(this, new List<string> { "dc_prime_one_time_purchase" }, "inapp");
    }

    private bool CanShowDialog()
    {
        // After state is saved, a fragment transaction throws IllegalStateException. So do
        // finishing or destroyed activities.
        return !IsFinishing && !IsDestroyed && !SupportFragmentManager.IsStateSaved;
    }

    /// <summary>
    /// Returns quietly, logging a warning, when the activity state is unfit or the dialog is
    /// already added. An IllegalStateException that still slips through is logged, not rethrown.
    /// </summary>
    private void SafeShowDialog(AndroidX.Fragment.App.DialogFragment dialog, string tag = null)
    {
        if (!CanShowDialog())
        {
            Serilog.Log.Warning("Cannot show dialog - Activity state is not valid");
            return;
        }

        if (dialog.IsAdded)
        {
            Serilog.Log.Warning($"Dialog {tag ?? dialog.GetType().Name} is already added");
            return;
        }

        try
        {
            dialog.Show(SupportFragmentManager, tag);
        }
        catch (Java.Lang.IllegalStateException ex)
        {
            Serilog.Log.Error($"Failed to show dialog: {ex.Message}");
        }
    }
}
