/*
 * Runs a duplicate-file scan page on Android. It obtains storage access, works out which volume or
 * folder to scan and collects its file paths. It then passes them to inherited processing and
 * grouping routines and shows the groups for selection, sorting and deletion. Control goes from
 * OnCreate through the permission check into InitializeCoreData, sometimes detours through the
 * system folder picker and OnActivityResult, and each scan ends in ScanFiles and ShowFinalResults.
 * Selection, sorting and deletion all rewrite the inherited DupeFilesList and DupeFilesTotalSize.
 * A purchase flag, set by the billing handlers, gates sorting, the select filters and large
 * deletions.
 */
namespace DCAndroidPort.Activities;

using Adapters;
using Fragments;
using Contracts;
using Utilities;
using System.Text;
using static DataLayer.CommonPageData;
using DCAndroidPort.Utilities;
using DCAndroidPort.DataLayer;
using DCAndroidPort.ScanUtilities;
using Android.Content;
using AndroidX.DocumentFile.Provider;
using DCAndroidPort.Models;
using DCAndroid.Data.Models;
using Android.App;
using Android.Provider;
using Android.Webkit;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Google.Android.Material.ProgressIndicator;
using AndroidX.RecyclerView.Widget;
using Serilog;
using Android.Media;
using Android.OS.Storage;
using Xamarin.Essentials;
using static Android.Content.PM.ConfigChanges;
using AndroidX.Fragment.App;
using DCAndroidPort.CustomControls;
using Android.Views;
using Uri = Android.Net.Uri;

#pragma warning disable 0618
// Declaring orientation and screen-size changes as handled stops Android from recreating the
// activity on rotation. A scan in progress, the progress handlers and the in-memory result list
// therefore survive instead of being rebuilt from OnCreate.
[Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
#pragma warning restore 0618

public class ScannerPageActivity : FilesScanner, View.IOnClickListener
{
    #region "Global Variables"
    private TextView deleteFileSizeTextView, DupesCountTextView;
    private TextView analyzingText, progressPercentageText;
    private RelativeLayout DeleteButton;
    private FiltersButton? sortFilterButton, selectFilterButton;
    private ImageButton backButton;
    private RecyclerView DupesRecyclerView;
    private DuplicateFilesAdapter DupesAdapter;
    private CustomCircularProgressBar percentageProgressIndicator;
    private CircularProgressIndicator analyzingIndicator;
    private RelativeLayout progressControlsView, rootLayout;
    private LinearLayout duplicatesView, sortFiltersLayoutView;
    /// <summary>
    /// Tree URI of a folder picked on the SD card in custom-folder mode. When it is set,
    /// DeleteSDCardFiles builds document URIs from it instead of from SDCardPath.
    /// InitializeCoreData resets it to null at the start of every storage resolution.
    /// </summary>
    private Uri CustomFolder;
    /// <summary>
    /// Set by ProcessCustomFolderSelection and read by DeleteSelectedDuplicates to choose, for
    /// custom-folder mode, between DocumentFile deletion and direct java.io.File deletion.
    /// </summary>
    private bool isCustomFolderInSDCard;
    /// <summary>
    /// Document tree for the registered SD card, rebuilt from SDCardPath whenever the stored URI is
    /// read back or newly registered.
    /// </summary>
    private DocumentFile SDCardLocator;
    private List<SelectFilterModel> selectFilterOptions;
    private SelectFilterDialogFragment selectFilterDialog;
    private SortFilterDialogFragment sortFilterDialog;
    /// <summary>
    /// SDCardPath holds the tree URI string saved in the SDCardStore preferences.
    /// SelectedStoragePath is the file-system path handed to GetFilePaths for every mode except
    /// Internal Memory plus SD Card.
    /// </summary>
    private string YesText, NoText, SDCardPath, SelectedStoragePath;
    /// <summary>
    /// UsbIdentifier is a volume UUID and UsbRootPath its mount directory. Both come from
    /// GetUSBIdentifier, or are built under /mnt/media_rw/ from the picked URI when no mounted
    /// volume qualified.
    /// </summary>
    private string UsbIdentifier, UsbRootPath;
    /// <summary>
    /// Extra scan root for parallel storage. ScanFiles merges its files into the main set, and a
    /// custom folder whose volume prefix is parallel is resolved beneath it.
    /// </summary>
    private const string ParallelStoragePath = "/storage/emulated/999";
    /// <summary>
    /// Request code for the all-files-access settings screen, so OnActivityResult can tell that
    /// return apart from the folder picker, which uses request code 1.
    /// </summary>
    private const int MANAGE_ALL_FILES_PERMISSION_ID = 9;
    /// <summary>
    /// Volume name of the SD card, taken from its app-specific directory path. It is matched
    /// against picked URIs and the saved tree URI, and it feeds FileUtility.GetFileID when
    /// deleting.
    /// </summary>
    private string? SDCardIdentifier;
    /// <summary>
    /// Label searched for in a StorageVolume's string form to tell the SD card apart from USB and
    /// internal volumes.
    /// </summary>
    private const string SDCardVolume = "SD card";

    /// <summary>
    /// progressHandler carries integer percentages during processing and deletion.
    /// pathPercentProgressHandler carries a percent plus the current path for similar-image
    /// processing. fileScanProgressHandler carries status text while paths are collected. Each is
    /// assigned just before the phase that reads it.
    /// </summary>
    private System.Progress<int>? progressHandler;
    private System.Progress<ScanProgress>? pathPercentProgressHandler;
    private System.Progress<string>? fileScanProgressHandler;
    #endregion
    #region "Init"
    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // Platform.Init must run before any Xamarin.Essentials call such as Permissions or
        // DeviceInfo, which the permission check below uses at once.
        Platform.Init(this, savedInstanceState);
        SupportActionBar.Hide();
        SetContentView(Resource.Layout.scannerpage_activity);

        // Replacing the VM policy with one that detects nothing lifts StrictMode's VM checks. This
        // lets the plain file URIs built in DupesAdapter_ViewButtonClick be handed to other apps.
        StrictMode.SetVmPolicy(new StrictMode.VmPolicy.Builder().Build());

        // The three global handlers only log. OnDestroy removes them again so these static events
        // do not keep a destroyed activity reachable.
        AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
        AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironmentOnUnhandledExceptionRaiser;
        TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;

        // RegisterControls creates the filter dialogs that RegisterEvents subscribes to in
        // OnStart, and the permission path can go straight into InitializeCoreData, which touches
        // the views. Both facts require it to run here, before CheckStoragePermissions.
        RegisterControls();
        CheckStoragePermissions();
    }

    #region "Exception Handling"

    /// <summary>
    /// Logs the message and stack trace of an exception that no handler caught on any thread;
    /// subscribing does not stop the runtime from terminating the process afterwards.
    /// </summary>
    private void CurrentDomainOnUnhandledException(object? sender, UnhandledExceptionEventArgs e)
    {
        var t_exception = e.ExceptionObject as Exception;
        Log.Error("Error message: " + t_exception.Message);
        Log.Error("StackTrace: " + t_exception.StackTrace);
    }

    private void AndroidEnvironmentOnUnhandledExceptionRaiser(object? sender, RaiseThrowableEventArgs e)
    {
        Log.Error("[AndroidEnv] Error message: " + e.Exception?.Message);
        Log.Error("[AndroidEnv] StackTrace: " + e.Exception?.StackTrace);
    }

    private void TaskSchedulerOnUnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
    {
        Log.Error("[TaskScheduler] Error message: " + e.Exception?.Message);
        Log.Error("[TaskScheduler] StackTrace: " + e.Exception?.StackTrace);
        // SetObserved marks the faulted task's exception as handled, so the runtime's
        // unobserved-exception policy does not escalate it after it has been logged.
        e.SetObserved();
    }

    #endregion

    protected override void OnStart()
    {
        // Billing events reach this page only between OnStart and OnStop. OnStop removes the same
        // three handlers and ends the billing connection, so a purchase chain is tied to the page
        // being visible.
        base.OnStart();

        RegisterEvents();
        DCAndroidPort.Utilities.ServicesContainer.GoogleBillingService.BillingServiceConnnected += GoogleBillingService_BillingServiceConnnected;
        DCAndroidPort.Utilities.ServicesContainer.GoogleBillingService.ProductDetailsLoaded += GoogleBillingService_SkuDetailsLoaded;
        DCAndroidPort.Utilities.ServicesContainer.GoogleBillingService.TransactionCompleted += GoogleBillingService_TransactionCompleted;
    }

    protected override void OnStop()
    {
        base.OnStop();

        UnRegisterEvents();
        DCAndroidPort.Utilities.ServicesContainer.GoogleBillingService.EndBillingService();
        DCAndroidPort.Utilities.ServicesContainer.GoogleBillingService.BillingServiceConnnected -= GoogleBillingService_BillingServiceConnnected;
        DCAndroidPort.Utilities.ServicesContainer.GoogleBillingService.ProductDetailsLoaded -= GoogleBillingService_SkuDetailsLoaded;
        DCAndroidPort.Utilities.ServicesContainer.GoogleBillingService.TransactionCompleted -= GoogleBillingService_TransactionCompleted;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        AppDomain.CurrentDomain.UnhandledException -= CurrentDomainOnUnhandledException;
        AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironmentOnUnhandledExceptionRaiser;
        TaskScheduler.UnobservedTaskException -= TaskSchedulerOnUnobservedTaskException;
    }

    /// <summary>
    /// marks the license as purchased and shows the purchase success dialog
    /// </summary>
    private void GoogleBillingService_TransactionCompleted(object? sender, Android.BillingClient.Api.BillingResult e)
    {
        // ItemAlreadyOwned counts as success alongside Ok, so a user who already owns the product
        // gets the licence flag restored. A null result or any other response code is only logged.
        if (e is null
            || (e.ResponseCode != Android.BillingClient.Api.BillingResponseCode.Ok
                && e.ResponseCode != Android.BillingClient.Api.BillingResponseCode.ItemAlreadyOwned))
        {
            Log.Warning("Purchase not completed: " + e?.ResponseCode);
            return;
        }

        // The flag is set before the dialog is queued. The sort handler, the select filters and
        // the deletion-size check read it the next time they run.
        DataLayer.CommonPageData.IsAnyLicensePurchased = true;

        // The event may arrive off the UI thread, so building and showing the dialog is marshalled
        // onto it.
        RunOnUiThread(() =>
        {
            ShowPurchaseSuccessDialog();
        });
    }

    private void GoogleBillingService_SkuDetailsLoaded(object sender, IList<Android.BillingClient.Api.ProductDetails> skuDetails)
    {
        // Third step of the purchase chain: once product details arrive, the purchase flow for the
        // current product is launched against this activity.
        DCAndroidPort.Utilities.ServicesContainer.GoogleBillingService.PurchaseCurrentProduct(this);
    }

    private void GoogleBillingService_BillingServiceConnnected(object sender, (Android.BillingClient.Api.BillingClient billingClient, string productType) e)
    {
        // Second step of the purchase chain. On a ready connection, the product type given to
        // StartBillingService chooses the catalogue: inapp loads one-time products and any other
        // type loads subscriptions. A client that is not ready leaves the chain stopped.
        if (e.billingClient.IsReady)
        {
            if (e.productType == "inapp")
            {
                DCAndroidPort.Utilities.ServicesContainer.GoogleBillingService.LoadOneTimeAddOnProducts();

                return;
            }

            DCAndroidPort.Utilities.ServicesContainer.GoogleBillingService.LoadSubscriptionAddOnProducts();
        }
    }



    #endregion

    #region "UI Functions"

    private void RegisterControls()
    {
        DupesRecyclerView = FindViewById<RecyclerView>(Resource.Id.dupesRecyclerView);
        // The vertical LinearLayoutManager must be in place before ShowFinalResults attaches an
        // adapter, or the rows cannot be laid out.
        DupesRecyclerView.SetLayoutManager(new LinearLayoutManager(this));

        sortFiltersLayoutView = FindViewById<LinearLayout>(Resource.Id.sortFiltersLayoutView);
        deleteFileSizeTextView = FindViewById<TextView>(Resource.Id.delete_file_size_textView);
        DupesCountTextView = FindViewById<TextView>(Resource.Id.dupesCountTextView);
        backButton = FindViewById<ImageButton>(Resource.Id.backButton);

        var selectFilterButttonLabel = Resources.GetText(Resource.String.select_btn_label);
        var sortButttonLabel = Resources.GetText(Resource.String.sort_btn_label);

        selectFilterButton = FindViewById<FiltersButton>(Resource.Id.select_filter_button);
        selectFilterButton.SetText(selectFilterButttonLabel);

        sortFilterButton = FindViewById<FiltersButton>(Resource.Id.sort_filter_button);
        sortFilterButton.SetText(sortButttonLabel);

        DeleteButton = FindViewById<RelativeLayout>(Resource.Id.DeleteButton);
        analyzingIndicator = FindViewById<CircularProgressIndicator>(Resource.Id.analyzingIndicator);
        percentageProgressIndicator = FindViewById<CustomCircularProgressBar>(Resource.Id.progressIndicator);

        analyzingText = FindViewById<TextView>(Resource.Id.analyzingText);
        progressPercentageText = FindViewById<TextView>(Resource.Id.progressPercentageText);
        progressControlsView = FindViewById<RelativeLayout>(Resource.Id.progressControlsView);
        rootLayout = FindViewById<RelativeLayout>(Resource.Id.rootLayout);
        duplicatesView = FindViewById<LinearLayout>(Resource.Id.duplicatesView);

        // The delete button and the sort and select controls stay hidden until ShowFinalResults
        // reveals them, so nothing can be selected, sorted or deleted before a result list exists.
        DeleteButton.Visibility = ViewStates.Invisible;
        sortFiltersLayoutView.Visibility = ViewStates.Invisible;

        // The filter dialogs are built here in OnCreate because RegisterEvents dereferences them
        // in OnStart.
        LoadArrayData();
    }

    private void RegisterEvents()
    {
        // Every subscription here has a matching removal in UnRegisterEvents, and
        // SetOnClickListener replaces rather than adds, so repeated start and stop cycles never
        // stack duplicate handlers.
        DeleteButton.Click += DeleteButton_ClickAsync;
        selectFilterDialog.ItemClick += SelectFilterDialog_ItemClick;
        sortFilterDialog.ItemClick += SortFilterDialog_ItemClick;
        backButton.SetOnClickListener(this);
        selectFilterButton.SetOnClickListener(this);
        sortFilterButton.SetOnClickListener(this);
    }

    private void UnRegisterEvents()
    {
        DeleteButton.Click -= DeleteButton_ClickAsync;
        selectFilterDialog.ItemClick -= SelectFilterDialog_ItemClick;
        sortFilterDialog.ItemClick -= SortFilterDialog_ItemClick;
        backButton.SetOnClickListener(null);
        selectFilterButton.SetOnClickListener(null);
        sortFilterButton.SetOnClickListener(null);
    }

    private async void SortFilterDialog_ItemClick(object? sender, SortFilterModel? e)
    {
        if (e == null)
        {
            return;
        }

        // The licence check comes before any UI change, so an unlicensed tap leaves the current
        // list and selection untouched and only opens the upgrade prompt.
        if (!DCAndroidPort.DataLayer.CommonPageData.IsAnyLicensePurchased)
        {
            var noLicenseMessage = this.Resources.GetText(Resource.String.no_license_msg);

            this.ShowUpgradeRequiredMsg(noLicenseMessage);

            return;
        }

        // Disables the root layout and swaps the percentage ring for the indeterminate spinner
        // while the groups are rebuilt.
        RunOnUiThread(() =>
         {
             rootLayout.Enabled = false;

             percentageProgressIndicator.Visibility = ViewStates.Invisible;
             progressPercentageText.Visibility = ViewStates.Invisible;
             analyzingText.Visibility = ViewStates.Invisible;

             progressControlsView.Visibility = ViewStates.Visible;
             analyzingIndicator.Visibility = ViewStates.Visible;
         });

        // The list is emptied, and the adapter told so, before regrouping. The rows shown during
        // the regroup are empty, and the aggregation that follows starts from an empty list.
        this.DupeFilesList.Clear();
        DupesAdapter?.NotifyDataSetChanged();

        // Every branch follows one pattern. It picks the grouping service for the scan's
        // algorithm, reloads all stored file content models and sorts the groups by the chosen
        // field and direction. It then aggregates them checked or unchecked according to the
        // auto-selection preference. Working from the stored models means a sort needs no rescan.
        await Task.Run(async () =>
        {
            // FieldType is cast to SortFieldType. A value that matches no case falls to default,
            // leaving the cleared list empty, so the page then reports zero groups.
            SortFieldType fieldType = (SortFieldType)e.FieldType;

            switch (fieldType)
            {
                case SortFieldType.Size:
                    if (e.Type == SortByType.Ascending)
                    {
                        // The key type must match the scan: these three algorithms group on a long
                        // key and all others on a string key, the same split ScanFiles makes
                        // between ProcessLongBasedGroups and ProcessStringBasedGroups.
                        if (DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameContentAlgo
                            || DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameSizeAlgo
                            || DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameAppearanceAlgo)
                        {
                            var duplicatesGroupingServiceLong = FileUtility.GetDuplicatesGroupingService<long>(DataLayer.CommonPageData.DuplicateScanAlgorithmType);
                            var fileContents = await ServicesContainer.FileStorageContextService.GetFileContentModels();
                            var groups = duplicatesGroupingServiceLong.GetSortedGroupsBySize(fileContents);

                            // With auto-selection enabled the groups are aggregated with rows
                            // pre-checked, otherwise unchecked. ShowFinalResults later derives the
                            // selected total from the same preference, so the two stay consistent.
                            if (DataLayer.CommonPageData.DuplicatesAutoSelectionPreference == DataLayer.CommonPageData.DuplicatesAutoSelection.Enabled)
                                await this.AggregateResults(groups);
                            else
                                await this.AggregateResultsUnChecked(groups);
                        }
                        else
                        {
                            var duplicatesGroupingServiceString = FileUtility.GetDuplicatesGroupingService<string>(DataLayer.CommonPageData.DuplicateScanAlgorithmType);
                            var fileContents = await ServicesContainer.FileStorageContextService.GetFileContentModels();
                            var groups = duplicatesGroupingServiceString.GetSortedGroupsBySize(fileContents);

                            if (DataLayer.CommonPageData.DuplicatesAutoSelectionPreference == DataLayer.CommonPageData.DuplicatesAutoSelection.Enabled)
                                await this.AggregateResults(groups);
                            else
                                await this.AggregateResultsUnChecked(groups);
                        }
                    }
                    else
                    {
                        if (DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameContentAlgo
                            || DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameSizeAlgo
                            || DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameAppearanceAlgo)
                        {
                            var duplicatesGroupingServiceLong = FileUtility.GetDuplicatesGroupingService<long>(DataLayer.CommonPageData.DuplicateScanAlgorithmType);
                            var fileContents = await ServicesContainer.FileStorageContextService.GetFileContentModels();
                            var groups = duplicatesGroupingServiceLong.GetSortedGroupsBySizeDescending(fileContents);

                            if (DataLayer.CommonPageData.DuplicatesAutoSelectionPreference == DataLayer.CommonPageData.DuplicatesAutoSelection.Enabled)
                                await this.AggregateResults(groups);
                            else
                                await this.AggregateResultsUnChecked(groups);
                        }
                        else
                        {
                            var duplicatesGroupingServiceString = FileUtility.GetDuplicatesGroupingService<string>(DataLayer.CommonPageData.DuplicateScanAlgorithmType);
                            var fileContents = await ServicesContainer.FileStorageContextService.GetFileContentModels();
                            var groups = duplicatesGroupingServiceString.GetSortedGroupsBySizeDescending(fileContents);

                            if (DataLayer.CommonPageData.DuplicatesAutoSelectionPreference == DataLayer.CommonPageData.DuplicatesAutoSelection.Enabled)
                                await this.AggregateResults(groups);
                            else
                                await this.AggregateResultsUnChecked(groups);
                        }
                    }
                    break;

                case SortFieldType.NameLength:
                    if (e.Type == SortByType.Ascending)
                    {
                        if (DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameContentAlgo
                            || DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameSizeAlgo
                            || DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameAppearanceAlgo)
                        {
                            var duplicatesGroupingServiceLong = FileUtility.GetDuplicatesGroupingService<long>(DataLayer.CommonPageData.DuplicateScanAlgorithmType);
                            var fileContents = await ServicesContainer.FileStorageContextService.GetFileContentModels();
                            var groups = duplicatesGroupingServiceLong.GetSortedGroupsByNameLength(fileContents);

                            if (DataLayer.CommonPageData.DuplicatesAutoSelectionPreference == DataLayer.CommonPageData.DuplicatesAutoSelection.Enabled)
                                await this.AggregateResults(groups);
                            else
                                await this.AggregateResultsUnChecked(groups);
                        }
                        else
                        {
                            var duplicatesGroupingServiceString = FileUtility.GetDuplicatesGroupingService<string>(DataLayer.CommonPageData.DuplicateScanAlgorithmType);
                            var fileContents = await ServicesContainer.FileStorageContextService.GetFileContentModels();
                            var groups = duplicatesGroupingServiceString.GetSortedGroupsByNameLength(fileContents);

                            if (DataLayer.CommonPageData.DuplicatesAutoSelectionPreference == DataLayer.CommonPageData.DuplicatesAutoSelection.Enabled)
                                await this.AggregateResults(groups);
                            else
                                await this.AggregateResultsUnChecked(groups);
                        }
                    }
                    else
                    {
                        if (DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameContentAlgo
                            || DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameSizeAlgo
                            || DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameAppearanceAlgo)
                        {
                            var duplicatesGroupingServiceLong = FileUtility.GetDuplicatesGroupingService<long>(DataLayer.CommonPageData.DuplicateScanAlgorithmType);
                            var fileContents = await ServicesContainer.FileStorageContextService.GetFileContentModels();
                            var groups = duplicatesGroupingServiceLong.GetSortedGroupsByNameLengthDescending(fileContents);

                            if (DataLayer.CommonPageData.DuplicatesAutoSelectionPreference == DataLayer.CommonPageData.DuplicatesAutoSelection.Enabled)
                                await this.AggregateResults(groups);
                            else
                                await this.AggregateResultsUnChecked(groups);
                        }
                        else
                        {
                            var duplicatesGroupingServiceString = FileUtility.GetDuplicatesGroupingService<string>(DataLayer.CommonPageData.DuplicateScanAlgorithmType);
                            var fileContents = await ServicesContainer.FileStorageContextService.GetFileContentModels();
                            var groups = duplicatesGroupingServiceString.GetSortedGroupsByNameLengthDescending(fileContents);

                            if (DataLayer.CommonPageData.DuplicatesAutoSelectionPreference == DataLayer.CommonPageData.DuplicatesAutoSelection.Enabled)
                                await this.AggregateResults(groups);
                            else
                                await this.AggregateResultsUnChecked(groups);
                        }
                    }
                    break;

                case SortFieldType.NameAlphabetical:
                    if (e.Type == SortByType.Ascending)
                    {
                        if (DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameContentAlgo
                            || DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameSizeAlgo
                            || DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameAppearanceAlgo)
                        {
                            var duplicatesGroupingServiceLong = FileUtility.GetDuplicatesGroupingService<long>(DataLayer.CommonPageData.DuplicateScanAlgorithmType);
                            var fileContents = await ServicesContainer.FileStorageContextService.GetFileContentModels();
                            var groups = duplicatesGroupingServiceLong.GetSortedGroupsByName(fileContents);

                            if (DataLayer.CommonPageData.DuplicatesAutoSelectionPreference == DataLayer.CommonPageData.DuplicatesAutoSelection.Enabled)
                                await this.AggregateResults(groups);
                            else
                                await this.AggregateResultsUnChecked(groups);
                        }
                        else
                        {
                            var duplicatesGroupingServiceString = FileUtility.GetDuplicatesGroupingService<string>(DataLayer.CommonPageData.DuplicateScanAlgorithmType);
                            var fileContents = await ServicesContainer.FileStorageContextService.GetFileContentModels();
                            var groups = duplicatesGroupingServiceString.GetSortedGroupsByName(fileContents);

                            if (DataLayer.CommonPageData.DuplicatesAutoSelectionPreference == DataLayer.CommonPageData.DuplicatesAutoSelection.Enabled)
                                await this.AggregateResults(groups);
                            else
                                await this.AggregateResultsUnChecked(groups);
                        }
                    }
                    else
                    {
                        if (DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameContentAlgo
                            || DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameSizeAlgo
                            || DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameAppearanceAlgo)
                        {
                            var duplicatesGroupingServiceLong = FileUtility.GetDuplicatesGroupingService<long>(DataLayer.CommonPageData.DuplicateScanAlgorithmType);
                            var fileContents = await ServicesContainer.FileStorageContextService.GetFileContentModels();
                            var groups = duplicatesGroupingServiceLong.GetSortedGroupsByNameDescending(fileContents);

                            if (DataLayer.CommonPageData.DuplicatesAutoSelectionPreference == DataLayer.CommonPageData.DuplicatesAutoSelection.Enabled)
                                await this.AggregateResults(groups);
                            else
                                await this.AggregateResultsUnChecked(groups);
                        }
                        else
                        {
                            var duplicatesGroupingServiceString = FileUtility.GetDuplicatesGroupingService<string>(DataLayer.CommonPageData.DuplicateScanAlgorithmType);
                            var fileContents = await ServicesContainer.FileStorageContextService.GetFileContentModels();
                            var groups = duplicatesGroupingServiceString.GetSortedGroupsByNameDescending(fileContents);

                            if (DataLayer.CommonPageData.DuplicatesAutoSelectionPreference == DataLayer.CommonPageData.DuplicatesAutoSelection.Enabled)
                                await this.AggregateResults(groups);
                            else
                                await this.AggregateResultsUnChecked(groups);
                        }
                    }
                    break;

                case SortFieldType.Path:
                    if (e.Type == SortByType.Ascending)
                    {
                        if (DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameContentAlgo
                            || DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameSizeAlgo
                            || DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameAppearanceAlgo)
                        {
                            var duplicatesGroupingServiceLong = FileUtility.GetDuplicatesGroupingService<long>(DataLayer.CommonPageData.DuplicateScanAlgorithmType);
                            var fileContents = await ServicesContainer.FileStorageContextService.GetFileContentModels();
                            var groups = duplicatesGroupingServiceLong.GetSortedGroupsByPath(fileContents);

                            if (DataLayer.CommonPageData.DuplicatesAutoSelectionPreference == DataLayer.CommonPageData.DuplicatesAutoSelection.Enabled)
                                await this.AggregateResults(groups);
                            else
                                await this.AggregateResultsUnChecked(groups);
                        }
                        else
                        {
                            var duplicatesGroupingServiceString = FileUtility.GetDuplicatesGroupingService<string>(DataLayer.CommonPageData.DuplicateScanAlgorithmType);
                            var fileContents = await ServicesContainer.FileStorageContextService.GetFileContentModels();
                            var groups = duplicatesGroupingServiceString.GetSortedGroupsByPath(fileContents);

                            if (DataLayer.CommonPageData.DuplicatesAutoSelectionPreference == DataLayer.CommonPageData.DuplicatesAutoSelection.Enabled)
                                await this.AggregateResults(groups);
                            else
                                await this.AggregateResultsUnChecked(groups);
                        }
                    }
                    else
                    {
                        if (DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameContentAlgo
                            || DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameSizeAlgo
                            || DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameAppearanceAlgo)
                        {
                            var duplicatesGroupingServiceLong = FileUtility.GetDuplicatesGroupingService<long>(DataLayer.CommonPageData.DuplicateScanAlgorithmType);
                            var fileContents = await ServicesContainer.FileStorageContextService.GetFileContentModels();
                            var groups = duplicatesGroupingServiceLong.GetSortedGroupsByPathDescending(fileContents);

                            if (DataLayer.CommonPageData.DuplicatesAutoSelectionPreference == DataLayer.CommonPageData.DuplicatesAutoSelection.Enabled)
                                await this.AggregateResults(groups);
                            else
                                await this.AggregateResultsUnChecked(groups);
                        }
                        else
                        {
                            var duplicatesGroupingServiceString = FileUtility.GetDuplicatesGroupingService<string>(DataLayer.CommonPageData.DuplicateScanAlgorithmType);
                            var fileContents = await ServicesContainer.FileStorageContextService.GetFileContentModels();
                            var groups = duplicatesGroupingServiceString.GetSortedGroupsByPathDescending(fileContents);

                            if (DataLayer.CommonPageData.DuplicatesAutoSelectionPreference == DataLayer.CommonPageData.DuplicatesAutoSelection.Enabled)
                                await this.AggregateResults(groups);
                            else
                                await this.AggregateResultsUnChecked(groups);
                        }
                    }
                    break;

                case SortFieldType.DateCreated:
                    // Unlike the other fields, date tests Descending first. Descending lists
                    // newest files first, and every other direction falls through to oldest first.
                    if (e.Type == SortByType.Descending)
                    {
                        if (DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameContentAlgo
                            || DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameSizeAlgo
                            || DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameAppearanceAlgo)
                        {
                            var duplicatesGroupingServiceLong = FileUtility.GetDuplicatesGroupingService<long>(DataLayer.CommonPageData.DuplicateScanAlgorithmType);
                            var fileContents = await ServicesContainer.FileStorageContextService.GetFileContentModels();
                            var groups = duplicatesGroupingServiceLong.GetSortedGroupsByCreatedDateNewFirst(fileContents);

                            if (DataLayer.CommonPageData.DuplicatesAutoSelectionPreference == DataLayer.CommonPageData.DuplicatesAutoSelection.Enabled)
                                await this.AggregateResults(groups);
                            else
                                await this.AggregateResultsUnChecked(groups);
                        }
                        else
                        {
                            var duplicatesGroupingServiceString = FileUtility.GetDuplicatesGroupingService<string>(DataLayer.CommonPageData.DuplicateScanAlgorithmType);
                            var fileContents = await ServicesContainer.FileStorageContextService.GetFileContentModels();
                            var groups = duplicatesGroupingServiceString.GetSortedGroupsByCreatedDateNewFirst(fileContents);

                            if (DataLayer.CommonPageData.DuplicatesAutoSelectionPreference == DataLayer.CommonPageData.DuplicatesAutoSelection.Enabled)
                                await this.AggregateResults(groups);
                            else
                                await this.AggregateResultsUnChecked(groups);
                        }
                    }
                    else
                    {
                        if (DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameContentAlgo
                            || DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameSizeAlgo
                            || DataLayer.CommonPageData.DuplicateScanAlgorithmType == DataLayer.CommonPageData.ScanAlgorithmType.SameAppearanceAlgo)
                        {
                            var duplicatesGroupingServiceLong = FileUtility.GetDuplicatesGroupingService<long>(DataLayer.CommonPageData.DuplicateScanAlgorithmType);
                            var fileContents = await ServicesContainer.FileStorageContextService.GetFileContentModels();
                            var groups = duplicatesGroupingServiceLong.GetSortedGroupsByCreatedDateOldFirst(fileContents);

                            if (DataLayer.CommonPageData.DuplicatesAutoSelectionPreference == DataLayer.CommonPageData.DuplicatesAutoSelection.Enabled)
                                await this.AggregateResults(groups);
                            else
                                await this.AggregateResultsUnChecked(groups);
                        }
                        else
                        {
                            var duplicatesGroupingServiceString = FileUtility.GetDuplicatesGroupingService<string>(DataLayer.CommonPageData.DuplicateScanAlgorithmType);
                            var fileContents = await ServicesContainer.FileStorageContextService.GetFileContentModels();
                            var groups = duplicatesGroupingServiceString.GetSortedGroupsByCreatedDateOldFirst(fileContents);

                            if (DataLayer.CommonPageData.DuplicatesAutoSelectionPreference == DataLayer.CommonPageData.DuplicatesAutoSelection.Enabled)
                                await this.AggregateResults(groups);
                            else
                                await this.AggregateResultsUnChecked(groups);
                        }
                    }
                    break;
                default:
                    break;
            }
        });

        // Runs only after the background regroup has finished. It attaches a fresh adapter,
        // recomputes the selected total and re-enables the layout disabled above.
        ShowFinalResults();
    }

    private void SelectFilterDialog_ItemClick(object? sender, SelectFilterModel? e)
    {
        // The select filters are licence-gated too. The Id below is the option's index in the
        // selectFilters string array built in LoadArrayData, so cases 0, 1 and 2 depend on that
        // array's order, and any other Id does nothing.
        if (!DCAndroidPort.DataLayer.CommonPageData.IsAnyLicensePurchased)
        {
            var noLicenseMessage = this.Resources.GetText(Resource.String.no_license_msg);

            this.ShowUpgradeRequiredMsg(noLicenseMessage);

            return;
        }

        if (e is not null)
        {
            switch (e.Id)
            {
                case 0: //select all
                    SelectAllFiles();
                    break;

                case 1: //unselect all
                    UnselectAllFiles();
                    break;

                case 2: // select dupes
                    SelectDupes();
                    break;
            }
        }
    }
    private void SelectAllFiles()
    {
        for (int i = 0; i < DupeFilesList.Count; i++)
        {
            var item = DupeFilesList[i];

            // Only unchecked file rows add their size, so rows already selected are not counted
            // twice. Example: sizes 10, 20 and 30 with 20 already checked and a total of 20 end
            // with a total of 60.
            if (!item.IsGroupSeperatorItem && !item.CheckedState)
            {
                item.CheckedState = true;
                DupeFilesTotalSize += item.Size;
            }
        }

        DupesAdapter.NotifyDataSetChanged();

        var deleting_size_msg = this.Resources.GetText(Resource.String.selected_size_msg);
        deleteFileSizeTextView.Text = FileUtility.GetFileSizeInFormat(DupeFilesTotalSize) + " " + deleting_size_msg;
    }
    private void UnselectAllFiles()
    {
        for (int i = 0; i < DupeFilesList.Count; i++)
        {
            var item = DupeFilesList[i];

            if (!item.IsGroupSeperatorItem && item.CheckedState)
            {
                item.CheckedState = false;
            }
        }

        // Once every check mark is cleared, the total is set straight to zero rather than reduced
        // row by row.
        DupeFilesTotalSize = 0;
        DupesAdapter.NotifyDataSetChanged();

        var deleting_size_msg = this.Resources.GetText(Resource.String.selected_size_msg);
        deleteFileSizeTextView.Text = FileUtility.GetFileSizeInFormat(DupeFilesTotalSize) + " " + deleting_size_msg;
    }
    private void SelectDupes()
    {
        for (int i = 0; i < DupeFilesList.Count; i++)
        {
            var item = DupeFilesList[i];

            if (!item.IsGroupSeperatorItem)
            {
                var oldCheckState = item.CheckedState;

                // A file row ends checked only when it is not the first row and the row just
                // before it has an ID of zero or less; every other file row ends unchecked.
                // Example: with IDs 0, 5, 6, 0, 7 where the 0 rows are separators, rows 5 and 7
                // end checked and row 6 unchecked.
                item.CheckedState = i > 0 && DupeFilesList[i - 1].ID <= 0;

                // The total moves only on a state change: a newly checked row adds its size, a
                // newly unchecked row subtracts it, and an unchanged row leaves it alone.
                if (item.CheckedState && !oldCheckState)
                {
                    DupeFilesTotalSize += item.Size;
                }
                else if (!item.CheckedState && oldCheckState)
                {
                    DupeFilesTotalSize -= item.Size;
                }
            }
        }

        DupesAdapter.NotifyDataSetChanged();

        var deleting_size_msg = this.Resources.GetText(Resource.String.selected_size_msg);
        deleteFileSizeTextView.Text = FileUtility.GetFileSizeInFormat(DupeFilesTotalSize) + " " + deleting_size_msg;
    }



    #endregion

    #region "Scanning and Analysis"

    #region "Permission Processing"

    async void CheckStoragePermissions()
    {
        try
        {
            // DeviceInfo.Version.Major is the Android release number. From 11 on, scanning needs
            // all-files access, which only the system settings screen can grant, so a missing
            // grant opens the explanatory dialog and scanning resumes from OnActivityResult.
            if (DeviceInfo.Version.Major >= 11)
            {
                if (!Android.OS.Environment.IsExternalStorageManager)
                {
                    ShowAllFilesAccessNeededDialog();

                    return;
                }
                else
                {
                    InitializeCoreData();
                }
            }
            else
            {
                // Below release 11, both the read and the write runtime permissions must be
                // granted. If either is missing both are requested, and any refusal sends the user
                // back to the home screen.
                var readStatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
                var writeStatus = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();

                if (readStatus == PermissionStatus.Granted && writeStatus == PermissionStatus.Granted)
                {
                    InitializeCoreData();
                }
                else
                {
                    var readRequest = await Permissions.RequestAsync<Permissions.StorageRead>();
                    var writeRequest = await Permissions.RequestAsync<Permissions.StorageWrite>();

                    if (readRequest == PermissionStatus.Granted && writeRequest == PermissionStatus.Granted)
                        InitializeCoreData();
                    else
                        GoHomePage();
                }
            }
        }
        catch (Exception e)
        {
            // Any failure during the check, including a permission request that throws, also ends
            // on the home screen rather than leaving the page without data.
            Log.Error(e.Message);
            this.GoHomePage();
        }
    }

    private void ShowAllFilesAccessNeededDialog()
    {
        var permissionNeededTitle = Resources.GetText(Resource.String.permission_needed);
        var permissionNeededMsg = Resources.GetText(Resource.String.permission_needed_msg);
        var goToSetingsButtonLabel = Resources.GetText(Resource.String.goto_settings);

        var alert = new Android.App.AlertDialog.Builder(this);
        alert.SetTitle(permissionNeededTitle ?? "");
        alert.SetMessage(permissionNeededMsg ?? "");
        // The dialog cannot be dismissed, so the settings screen is the only way forward from it.
        alert.SetCancelable(false);
        alert.SetPositiveButton(goToSetingsButtonLabel, (c, ev) =>
        {
            var intent = new Android.Content.Intent(Android.Provider.Settings.ActionManageAppAllFilesAccessPermission);

            // The package URI opens the all-files-access screen for this app alone. The request
            // code lets OnActivityResult recognise the return and re-check
            // IsExternalStorageManager.
            var uri = Android.Net.Uri.FromParts("package", this.PackageName, null);
            intent.SetData(uri);
            this.StartActivityForResult(intent, MANAGE_ALL_FILES_PERMISSION_ID);
        });

        alert.Create();
        alert.Show();
    }

    public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
    {
        // Forwarding to Platform lets the awaited Permissions.RequestAsync calls in
        // CheckStoragePermissions complete with the user's answer.
        Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
    }

    private void GoHomePage()
    {
        // Starts the home screen and finishes this activity, so back navigation does not return to
        // a page that has no scan.
        Intent intent = new Intent(this, typeof(HomeScreenActivity));
        StartActivity(intent);
        this.Finish();
    }

    #region "Progress View Handling"
    private void ShowAnalysisPhase()
    {
        //progress handling
        fileScanProgressHandler = new System.Progress<string>((status) =>
        {
            // Progress<T> posts callbacks through the synchronization context captured at
            // construction. ScanFiles runs inside Task.Run, where there may be none, so the
            // explicit RunOnUiThread keeps the text update on the UI thread either way.
            RunOnUiThread(() =>
            {
                analyzingText.Text = status;
            });
        });

        // The handler field is assigned before this UI update is queued, so GetFilePaths, called
        // next in ScanFiles, already receives it.
        RunOnUiThread(() =>
        {
            var scanning_text = Resources.GetText(Resource.String.scanning_text);

            analyzingIndicator.Visibility = ViewStates.Visible;
            analyzingText.Visibility = ViewStates.Visible;
            analyzingText.Text = scanning_text;
        });
    }
    /// <summary>
    /// Show the progress indicators
    /// </summary>
    private void ShowProgressIndicators()
    {
        RunOnUiThread(() =>
        {
            // Swaps the indeterminate spinner for the percentage ring and its text once work can
            // be measured.
            analyzingIndicator.Visibility = ViewStates.Invisible;
            percentageProgressIndicator.Visibility = ViewStates.Visible;
            progressPercentageText.Visibility = ViewStates.Visible;
        });
    }
    private void ShowProcessingPhase()
    {
        ShowProgressIndicators();

        //progress handling
        progressHandler = new System.Progress<int>(value =>
        {
            // ScanFiles and the deletion routines read progressHandler after this assignment. Each
            // report moves the ring, updates the text and is logged.
            RunOnUiThread(() =>
            {
                percentageProgressIndicator.SetProgress(value);
                progressPercentageText.Text = $"{value}%";
            });

            Log.Information($"Processing - {value}%");
        });
    }

    private void ShowPathPercentProgress()
    {
        this.ShowProgressIndicators();

        //progress handling
        pathPercentProgressHandler = new Progress<ScanProgress>((value) =>
        {
            // Used only for image scans with the same-appearance algorithm, where each report
            // carries both a percentage and the path currently being compared.
            RunOnUiThread(() =>
            {
                percentageProgressIndicator.SetProgress(value.Percent);
                progressPercentageText.Text = $"{value.Percent}%";
                analyzingText.Text = value.FilePath ?? "";
            });
        });
    }

    private void ShowDeletionPhase()
    {
        // Chained assignments hide the result list and delete button and show the progress block
        // with its text, ring and percentage, the exact inverse of HideDeletionPhase.
        duplicatesView.Visibility = DeleteButton.Visibility = ViewStates.Invisible;
        progressControlsView.Visibility = ViewStates.Visible;
        analyzingText.Visibility = percentageProgressIndicator.Visibility = progressPercentageText.Visibility = ViewStates.Visible;
    }

    private void HideDeletionPhase()
    {
        duplicatesView.Visibility = DeleteButton.Visibility = ViewStates.Visible;
        progressControlsView.Visibility = ViewStates.Invisible;
        analyzingText.Visibility = percentageProgressIndicator.Visibility = progressPercentageText.Visibility = ViewStates.Invisible;
    }

    #endregion

    private async void InitializeCoreData()
    {
        analyzingIndicator.Visibility = ViewStates.Invisible;
        analyzingText.Visibility = ViewStates.Invisible;

        LogDeviceHardwareInfo();
        LogDeviceStorageInfo();
        YesText = Resources.GetText(Resource.String.yes_btn_label);
        NoText = Resources.GetText(Resource.String.no_btn_label);

        // CustomFolder and UsbIdentifier are reset on every run so an earlier selection cannot
        // steer the USB matching or the SD-card deletion route.
        CustomFolder = null;
        UsbIdentifier = string.Empty;

        // GetExternalFilesDirs returns one app-specific directory per shared volume. Index 0 is
        // primary storage, and index 1, when present, is treated as the SD card.
        var fileDirs = GetExternalFilesDirs(null);

        if (DCAndroidPort.DataLayer.CommonPageData.StorageSelected == DCAndroidPort.DataLayer.CommonPageData.StorageSelection.ExternalSDCardStorage)
        {
            if (fileDirs is not null && fileDirs.Length > 1 && fileDirs[1] is not null)
            {
                // The volume name is the third path segment. Example:
                // /storage/1A2B-3C4D/Android/data/app/files splits into an empty string, storage,
                // 1A2B-3C4D and the rest, giving 1A2B-3C4D.
                var segments = fileDirs[1].Path?.Split('/') ?? Array.Empty<string>();
                if (segments.Length > 2)
                {
                    SDCardIdentifier = segments[2];
                    SelectedStoragePath = FileUtility.GetStoragePath(fileDirs[1].Path!);
                    Log.Information("Selected storage path " + SelectedStoragePath);
                }
                else
                {
                    Log.Error("Unable to extract SDCardIdentifier: invalid path format.");
                    GoHomePage();
                    return;
                }

                // On release 10 and below the card is reached through a saved document-tree grant.
                // From 11 on, all-files access lets the path be scanned directly.
                int sdkVersion = DeviceInfo.Version.Major;
                if (sdkVersion <= 10)
                {
                    CheckSDCardRegistration();
                }
                else
                {
                    await Task.Run(ScanFiles);
                }
            }
            else
            {
                Log.Error("External SD Card storage not available.");
                GoHomePage();
                return;
            }
        }
        else if (DCAndroidPort.DataLayer.CommonPageData.StorageSelected == DCAndroidPort.DataLayer.CommonPageData.StorageSelection.CustomFolder
            || DCAndroidPort.DataLayer.CommonPageData.StorageSelected == DCAndroidPort.DataLayer.CommonPageData.StorageSelection.USB)
        {
            // Custom-folder and USB modes always start from the system folder picker, and the
            // chosen tree comes back in OnActivityResult.
            RegisterSelectedScanLocation();
        }
        else
        {
            // Every other storage choice starts from the primary external storage root. Internal
            // Memory plus SD Card is one of them, and ScanFiles then walks the volumes itself.
            SelectedStoragePath = Android.OS.Environment.ExternalStorageDirectory.Path;

            await Task.Run(ScanFiles);
        }
    }

    private void LogDeviceHardwareInfo()
    {
        try
        {
            var deviceModel = DeviceInfo.Model;
            var deviceManufacturer = DeviceInfo.Manufacturer;
            var deviceType = $"{DeviceInfo.Idiom}";
            var osVersion = $"Android {DeviceInfo.VersionString}";
            var readWritePermission = Resources.GetText(Resource.String.read_write_info);

            // Failures here are only logged, so missing device details never stop initialisation.
            FileUtility.LogMultipleInfo("---Hardware Info---", deviceManufacturer, deviceModel, deviceType, osVersion, readWritePermission);
        }
        catch (Exception ex)
        {
            Log.Error(ex.Message);
        }
    }

    private void LogDeviceStorageInfo()
    {
        var storageDirs = GetExternalFilesDirs(null);

        Log.Information("---Device Storage Info---");

        foreach (var dir in storageDirs)
        {
            Log.Information(dir?.AbsolutePath ?? "");
        }

        FileUtility.LogMultipleInfo($"Storage selected - {DCAndroidPort.DataLayer.CommonPageData.StorageSelected}",
            $"Selected scan category - {DCAndroidPort.DataLayer.CommonPageData.SelectedScanType} -",
            $"Selected scan algorithm - {DCAndroidPort.DataLayer.CommonPageData.DuplicateScanAlgorithmType} -");
    }

    private void LoadArrayData()
    {
        selectFilterOptions = new List<SelectFilterModel>();

        var selectFilters = Resources.GetStringArray(Resource.Array.selectFilters);
        for (int i = 0; i < selectFilters.Length; i++)
        {
            var fieldType = selectFilters[i];
            // The option Id is its index in the string array, which is what
            // SelectFilterDialog_ItemClick switches on.
            selectFilterOptions.Add(new SelectFilterModel() { Id = i, Title = fieldType });
        }

        // Both dialogs are created once per activity instance and reused for every showing.
        // SafeShowDialog refuses to show one that is already added.
        selectFilterDialog = new SelectFilterDialogFragment(selectFilterOptions);
        sortFilterDialog = new SortFilterDialogFragment();
    }

    private async void CheckSDCardRegistration()
    {
        try
        {
            // A saved tree URI is reused only if it contains the current card's volume name. A
            // grant saved for a different card sends the user to the picker again.
            if (IsSDCardRegistered())
            {
                SDCardLocator = DocumentFile.FromTreeUri(this, Android.Net.Uri.Parse(SDCardPath));
                Log.Information("SDCard is registered & SDCardLocator: " + SDCardLocator.Uri.Path + "|SDCardPath: " + SDCardPath);
                await Task.Run(ScanFiles);
            }
            else
            {
                Log.Information("Trying to register SDCard");
                RegisterSelectedScanLocation();
            }
        }
        catch (Exception e)
        {
            FileUtility.LogException("SD Card Registration Failure", e);
        }
    }

    private bool IsSDCardRegistered()
    {
        try
        {
            var sdCardStore = Application.Context.GetSharedPreferences("SDCardStore", FileCreationMode.Private);
            // Reading the preference also refreshes SDCardPath as a side effect, which
            // CheckSDCardRegistration relies on right after. A missing entry or a read error
            // counts as not registered.
            SDCardPath = sdCardStore.GetString("SDPath", null);

            return SDCardPath != null && SDCardPath.Contains(SDCardIdentifier);
        }
        catch (Exception e)
        {
            FileUtility.LogException("IsSDCardRegistered", e);
            return false;
        }
    }

    private void RegisterSelectedScanLocation()
    {
        // Opens the system document-tree picker with read, write and persistable grants requested.
        // Request code 1 routes the pick back to OnActivityResult.
        var intent = new Intent(Intent.ActionOpenDocumentTree);
        intent.AddFlags(ActivityFlags.GrantReadUriPermission);
        intent.AddFlags(ActivityFlags.GrantWriteUriPermission);
        intent.AddFlags(ActivityFlags.GrantPersistableUriPermission);
        this.StartActivityForResult(intent, 1);
    }

    protected override async void OnActivityResult(int requestCode, Result resultCode, Intent? data)
    {
        try
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // On return from settings with all-files access now held, initialisation restarts.
            // Without it, the checks below fail because the request code is not 1, and the user is
            // sent home.
            if (requestCode == MANAGE_ALL_FILES_PERMISSION_ID && Android.OS.Environment.IsExternalStorageManager)
            {
                this.InitializeCoreData();

                return;
            }

            // Only a successful pick from the tree picker gets past this check; a cancelled pick
            // or missing data goes to the home screen.
            if (resultCode == Result.Ok && data is not null && requestCode == 1)
            {
                var uri = data.Data;

                GrantUriPermission(PackageName, uri, ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
                // Taking a persistable permission keeps read and write access to the tree after
                // the app restarts. The SD-card URI saved in preferences depends on that access.
                ContentResolver?.TakePersistableUriPermission(uri, ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);

                // The branch is chosen by the storage mode set before the picker opened, so the
                // same result code means SD card, custom folder or USB depending on that mode.
                if (DCAndroidPort.DataLayer.CommonPageData.StorageSelected == DCAndroidPort.DataLayer.CommonPageData.StorageSelection.ExternalSDCardStorage)
                {
                    using (var dir = DocumentFile.FromTreeUri(this, uri))
                    {
                        Log.Information("---SDCard :" + uri.LastPathSegment + " Selected---");
                        ProcessSDCardSelection(uri, dir);

                        return;
                    }
                }

                if (DCAndroidPort.DataLayer.CommonPageData.StorageSelected == DCAndroidPort.DataLayer.CommonPageData.StorageSelection.CustomFolder)
                {
                    Log.Information("---Custom Folder :" + uri.LastPathSegment + " Selected---");
                    await ProcessCustomFolderSelection(uri);

                    return;
                }

                if (DCAndroidPort.DataLayer.CommonPageData.StorageSelected == DCAndroidPort.DataLayer.CommonPageData.StorageSelection.USB)
                {
                    Log.Information("---USB :" + uri.LastPathSegment + " Selected---");
                    await ProcessUSBSelection(uri);

                    return;
                }
            }
            else
            {
                this.GoHomePage();
            }
        }
        catch (Exception e)
        {
            FileUtility.LogException("SD Card Permission Grant Failure", e);
        }
    }

    private async Task ProcessUSBSelection(Uri uri)
    {
        GetUSBIdentifier();

        Log.Information("LPathSeg: " + uri.LastPathSegment);
        Log.Information("USB ID: " + UsbIdentifier);

        // There are three outcomes. If the tree belongs to the volume found by GetUSBIdentifier,
        // its root is scanned. If no volume was found and the pick is neither internal nor SD
        // card, a root is built from the volume prefix. Otherwise a dialog whose OK returns home
        // is shown.
        if (!string.IsNullOrEmpty(UsbIdentifier) && uri.LastPathSegment.Contains(UsbIdentifier))
        {
            SelectedStoragePath = UsbRootPath;
            await this.ScanFiles();
        }
        else if (UsbIdentifier == string.Empty && !IsInternalStorageSelected(uri.LastPathSegment) && !IsSDCardSelected(uri.LastPathSegment))
        {
            StringBuilder dirPathBuilder = new StringBuilder("/mnt/media_rw/");
            // Example: a last path segment of 1A2B-3C4D:Photos gives the identifier 1A2B-3C4D and
            // the root /mnt/media_rw/1A2B-3C4D. The whole volume root is scanned, not only the
            // picked subfolder.
            UsbIdentifier = uri.LastPathSegment.Split(new char[] { ':' }).First();
            UsbRootPath = $"{dirPathBuilder.Append(UsbIdentifier)}";
            SelectedStoragePath = UsbRootPath;

            await this.ScanFiles();
        }
        else
        {
            var msgTitle = Resources.GetText(Resource.String.usb_invalid_msg_title) ?? "";
            var msgBody = Resources.GetText(Resource.String.usb_invalid_msg) ?? "";

            this.ShowSimpleDialog(msgTitle, msgBody);
        }
    }

    private bool IsInternalStorageSelected(string lastPathSegment)
    {
        // The volume prefix before the first colon is tested as a substring of the constant and
        // against the common internal folder names. Example: primary:Download gives primary, which
        // the constant contains, so the pick counts as internal.
        const string SYSTEM_STORAGE = "primary|parallel";
        var primaryOrParallelOrSystem = lastPathSegment.Split(new char[] { ':' }).First();

        return SYSTEM_STORAGE.Contains(primaryOrParallelOrSystem) || StaticDataStore.CommonInternalFolders.Contains(primaryOrParallelOrSystem);
    }

    private bool IsSDCardSelected(string lastPathSegment)
    {
        var UUID = lastPathSegment.Split(new char[] { ':' }).First();
        var storageManager = (StorageManager?)GetSystemService(Context.StorageService);

        // A volume matches when it has a UUID and its string form contains both the picked prefix
        // and the SD card label. Without a StorageManager the loop runs over an empty array and
        // the result is false.
        foreach (var volume in storageManager?.StorageVolumes ?? Array.Empty<StorageVolume>())
        {
            var descriptor = $"{volume}";

            if (volume.Uuid is not null && descriptor.Contains(UUID) && descriptor.Contains(SDCardVolume))
                return true;
        }

        return false;
    }

    private void GetUSBIdentifier()
    {
        // Runs only on release 11 and above. On older releases the fields keep their current
        // values, and InitializeCoreData has left UsbIdentifier empty.
        if (DeviceInfo.Version.Major >= 11)
        {
            var storageManager = (StorageManager?)GetSystemService(Context.StorageService);
            var volumes = storageManager?.StorageVolumes;

            Log.Information($"Volumes count: {volumes?.Count}");

            foreach (var volume in volumes ?? Array.Empty<StorageVolume>())
            {
                var descriptor = $"{volume}";
                var state = volume.State;
                var uuid = volume.Uuid;
                var directory = volume.Directory;

                Log.Information($"Volume: {descriptor} |Mounted state: {state}| Removable: {volume.IsRemovable}");

                // A qualifying volume is mounted, has a UUID and exposes a directory. Its root
                // must not lie under /storage/emulated, and its description must not carry the SD
                // card label. When several qualify, the last one listed wins because each
                // overwrites the fields.
                if (state == "mounted" && !string.IsNullOrEmpty(uuid) && directory is not null)
                {
                    string rootPath = directory.AbsolutePath;

                    var isInternalPath = rootPath.StartsWith("/storage/emulated", StringComparison.OrdinalIgnoreCase);
                    var isSDCardVolume = descriptor.Contains(SDCardVolume, StringComparison.OrdinalIgnoreCase);

                    if (!isInternalPath && !isSDCardVolume)
                    {
                        UsbIdentifier = uuid;
                        UsbRootPath = rootPath;
                        Log.Information("USB Identifier: " + UsbIdentifier);
                        Log.Information("USB Root Path: " + UsbRootPath);
                        Log.Information("USB TotalSpace: " + FileUtility.GetFileSizeInFormat(directory.TotalSpace));

                        // A total space of zero or less shows the not-active dialog, whose OK
                        // returns home. The fields stay set and the caller carries on meanwhile.
                        if (directory.TotalSpace <= 0)
                        {
                            var msgTitle = Resources.GetText(Resource.String.usb_not_active_title) ?? "";
                            var msgBody = Resources.GetText(Resource.String.usb_not_active_msg) ?? "";

                            this.ShowSimpleDialog(msgTitle, msgBody);
                        }
                    }
                }
            }
        }
    }

    private void ShowSimpleDialog(string msg_title, string msg_body)
    {
        // Skipped while the activity is finishing, destroyed or has saved its state. The single OK
        // button always returns to the home screen.
        if (!this.CanShowDialog())
        {
            return;
        }

        var OK_BUTTON_LABEL = Resources.GetText(Resource.String.ok_btn_label);

        var alert = new Android.App.AlertDialog.Builder(this);
        alert.SetTitle(msg_title ?? "");
        alert.SetMessage(msg_body ?? "");
        alert.SetPositiveButton(OK_BUTTON_LABEL, (c, ev) =>
        {
            this.GoHomePage();
        });

        alert.Create();
        alert.Show();
    }

    private async Task ProcessCustomFolderSelection(Uri uri)
    {
        // USB detection runs first so the checks below can tell which device the picked folder
        // lives on.
        GetUSBIdentifier();

        var folderIdentifier = uri.LastPathSegment.Split(new char[] { ':' }).First();

        Log.Information("LPathSeg: " + uri.LastPathSegment);
        Log.Information("Folder ID: " + folderIdentifier);

        // The checks run in order: a known USB volume, then an unknown volume that is neither
        // internal nor SD card and is treated as USB, then the SD card. Internal storage is the
        // fallback.
        if (uri.LastPathSegment.Contains(UsbIdentifier) && !string.IsNullOrEmpty(UsbIdentifier))
        {
            Log.Information("Folder belongs to USB device");

            isCustomFolderInSDCard = false;
            await ProcessCustomFolderInUSB(uri);
        }
        else if (UsbIdentifier == string.Empty && !IsInternalStorageSelected(uri.LastPathSegment) && !IsSDCardSelected(uri.LastPathSegment))
        {
            Log.Information("Folder belongs to USB device");

            StringBuilder dirPathBuilder = new StringBuilder("/mnt/media_rw/");
            UsbIdentifier = folderIdentifier;
            UsbRootPath = $"{dirPathBuilder.Append(UsbIdentifier)}";

            await ProcessCustomFolderInUSB(uri);
        }
        else if (IsSDCardSelected(uri.LastPathSegment))
        {
            Log.Information("Folder belongs to SD Card");

            isCustomFolderInSDCard = true;
            await ProcessCustomFolderInSDCard(uri);
        }
        else
        {
            Log.Information("Folder belongs to Internal Storage");

            await ProcessCustomFolderInInternalStorage(uri, folderIdentifier);
        }
    }

    private async Task ProcessCustomFolderInUSB(Uri uri)
    {
        // Example: root /mnt/media_rw/1A2B-3C4D with last segment 1A2B-3C4D:Music/Rock becomes
        // 1A2B-3C4D/Music/Rock, loses the identifier to leave /Music/Rock, and yields
        // /mnt/media_rw/1A2B-3C4D/Music/Rock.
        SelectedStoragePath = UsbRootPath + uri.LastPathSegment.Replace(":", "/").Replace(UsbIdentifier, string.Empty);

        await this.ScanFiles();
    }

    private async Task ProcessCustomFolderInInternalStorage(Uri uri, string folderIdentifier)
    {
        var rootInternalPath = Android.OS.Environment.ExternalStorageDirectory.Path;

        try
        {
            // The parallel prefix maps to the fixed parallel root. Any name in the common internal
            // folder list maps to the public Downloads directory. Anything else is resolved under
            // primary external storage.
            if (folderIdentifier == "parallel")
            {
                rootInternalPath = ParallelStoragePath;
                this.GetInternalStoragePath(uri, rootInternalPath);
            }
            else if (StaticDataStore.CommonInternalFolders.Contains(folderIdentifier))
            {
                var rootPath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);

                SelectedStoragePath = rootPath!.AbsolutePath;
            }
            else
            {
                this.GetInternalStoragePath(uri, rootInternalPath);
            }

            await this.ScanFiles();
        }
        catch (Exception e)
        {
            FileUtility.LogMultipleInfo("---Custom Folder Select In Internal Storage Failure---",
                        "Internal Path ->" + rootInternalPath,
                        "LastPathSegment ->" + uri.LastPathSegment);

            FileUtility.LogException("Internal Cust Folder Select Failure", e);
        }
    }

    private void GetInternalStoragePath(Uri uri, string rootInternalPath)
    {
        var path = FileUtility.GetAbsoluteFolderPathFromInternalStorage(rootInternalPath, uri.LastPathSegment);
        SelectedStoragePath = path;
    }

    private async Task ProcessCustomFolderInSDCard(Uri uri)
    {
        try
        {
            CustomFolder = uri;
            // CustomFolder is stored before scanning because deletion later needs this tree URI to
            // build document URIs inside the picked folder.
            var path = FileUtility.GetAbsoluteFolderPathFromSDStorage(uri.LastPathSegment);
            SelectedStoragePath = path;

            await this.ScanFiles();
        }
        catch (Exception e)
        {
            FileUtility.LogMultipleInfo("---Custom Folder Select In SD Card Storage Failure---",
                    "LastPathSegment -> " + uri.LastPathSegment);

            FileUtility.LogException("SD Cust Folder Select Failure", e);
        }
    }

    private void ProcessSDCardSelection(Uri uri, DocumentFile dir)
    {
        // The pick is accepted only when FileUtility recognises it as the card's root and the URI
        // carries the expected volume name. Otherwise the user is told and the picker reopens,
        // repeating until a valid root is chosen or the picker is cancelled, which goes home.
        if (FileUtility.IsSDCardRootSelected(dir.Uri.LastPathSegment, dir.Name) && dir.Uri.LastPathSegment.Contains(SDCardIdentifier))
        {
            Log.Information("SDCard root selected");
            this.RegisterSDCardPathAsync(uri);
            // Registration finishes before the scan is queued, so SDCardPath and SDCardLocator are
            // already set when deletion needs them.
            RunOnUiThread(async () =>
            {
                await this.ScanFiles();
            });
        }
        else
        {
            FileUtility.LogSDCardFailure(SDCardIdentifier, dir);

            var msgTitle = Resources.GetText(Resource.String.isSDRoot_Title);
            var msgBody = Resources.GetText(Resource.String.isSDRoot_Msg);
            var okButtonLabel = Resources.GetText(Resource.String.ok_btn_label);

            var alert = new Android.App.AlertDialog.Builder(this);
            alert.SetTitle(msgTitle ?? "");
            alert.SetMessage(msgBody ?? "");
            alert.SetPositiveButton(okButtonLabel, (c, ev) =>
            {
                RegisterSelectedScanLocation();
            });

            alert.Create();
            alert.Show();

        }
    }

    private void RegisterSDCardPathAsync(Uri? uri)
    {
        try
        {
            if (uri != null)
            {
                var sdCardStore = Application.Context.GetSharedPreferences("SDCardStore", FileCreationMode.Private);
                var editor = sdCardStore.Edit();

                editor.PutString("SDPath", uri.ToString());
                // Apply updates the in-memory preferences at once and writes to disk in the
                // background, so the GetString just below already sees the new value.
                editor.Apply();
                Log.Information("Registered SDCard URI-- " + uri.LastPathSegment + " --");

                SDCardPath = sdCardStore.GetString("SDPath", null);
                SDCardLocator = DocumentFile.FromTreeUri(this, Android.Net.Uri.Parse(SDCardPath));
            }
        }
        catch (Exception e)
        {
            Log.Error(e.Message);
        }
    }

    /// <summary>
    /// Deleting the selected duplicates
    /// </summary>
    private async void DeleteButton_ClickAsync(object? sender, EventArgs e)
    {
        try
        {
            // The count of checked rows is fixed here. It drives both the zero check and every
            // progress percentage during deletion, and nothing happens when no row is checked.
            var total_count = DupeFilesList.Count(x => x.CheckedState);

            if (DCAndroidPort.DataLayer.CommonPageData.FilesDeletionPromptPreference == DCAndroidPort.DataLayer.CommonPageData.FilesDeletionPrompt.Enabled && total_count > 0)
            {
                var deleteConfirmationTitle = Resources.GetText(Resource.String.delete_confirmation_title);
                var deleteConfirmationMsg = Resources.GetText(Resource.String.delete_confirm_msg);

                var alert = new AlertDialog.Builder(this);
                alert.SetTitle(deleteConfirmationTitle ?? "");
                alert.SetMessage(deleteConfirmationMsg ?? "");
                alert.SetCancelable(false);
                // With the prompt enabled, deletion runs only from the Yes button; No closes the
                // dialog and changes nothing.
                alert.SetPositiveButton(YesText ?? "", async (object senderAlert, DialogClickEventArgs args) => { await DeleteSelectedDuplicates(total_count); });
                alert.SetNegativeButton(NoText ?? "", (object senderAlert, DialogClickEventArgs args) => { });

                //Create (make) and Show (display) the dialog.
                alert.Create();
                alert.Show();
            }
            else if (total_count > 0)
            {
                await DeleteSelectedDuplicates(total_count);
            }
        }
        catch (Exception ex)
        {
            FileUtility.LogException("Deletion failure", ex);
        }

    }

    private async Task DeleteSelectedDuplicates(int total_count)
    {
        // 1073741824 is 2 to the 30th. Without a licence, a selected total that large or larger is
        // refused with the upgrade prompt before any file is touched.
        if (!DCAndroidPort.DataLayer.CommonPageData.IsAnyLicensePurchased && DupeFilesTotalSize >= 1073741824L)
        {
            var freeDeletionExceededMessage = this.Resources.GetText(Resource.String.free_deletion_exceeded_MSG);

            this.ShowUpgradeRequiredMsg(freeDeletionExceededMessage);
            return;
        }

        this.ShowDeletionPhase();

        var deleting_text = Resources.GetText(Resource.String.deleting_text);

        // Routing by storage: internal and parallel use direct file deletion. A custom folder uses
        // document deletion only when it sits on the SD card. Every other mode uses document
        // deletion on release 10 and below and direct deletion from 11 on.
        if (DCAndroidPort.DataLayer.CommonPageData.StorageSelected == DCAndroidPort.DataLayer.CommonPageData.StorageSelection.InternalStorage ||
            DCAndroidPort.DataLayer.CommonPageData.StorageSelected == DCAndroidPort.DataLayer.CommonPageData.StorageSelection.ParallelStorage)
        {
            await this.DeleteInternalStorageFiles(total_count, deleting_text);
        }
        else if (DCAndroidPort.DataLayer.CommonPageData.StorageSelected == DCAndroidPort.DataLayer.CommonPageData.StorageSelection.CustomFolder)
        {
            if (isCustomFolderInSDCard)
            {
                await this.DeleteSDCardFiles(total_count, deleting_text);
            }
            else
            {
                await this.DeleteInternalStorageFiles(total_count, deleting_text);
            }
        }
        else
        {
            // For old versions that doesn't scan USB, SDCard checked first
            if (DeviceInfo.Version.Major <= 10)
            {
                await this.DeleteSDCardFiles(total_count, deleting_text);
            }
            else
            {
                await this.DeleteInternalStorageFiles(total_count, deleting_text);
            }
        }

        this.DeletionPostProcessing();
    }

    private void DeletionPostProcessing()
    {
        // Order matters here: the analytics step reads DupeFilesTotalSize before it is zeroed, and
        // the rating prompt is considered only after the progress view is hidden.
        DupesAdapter?.NotifyDataSetChanged();
        SendDeletionAnalytics();

        var deletionSuccessMessage = Resources.GetText(Resource.String.delete_success_msg);
        var deletingSizeMessage = Resources.GetText(Resource.String.selected_size_msg);
        Toast.MakeText(this, deletionSuccessMessage ?? "", ToastLength.Long).Show();

        DupeFilesTotalSize = 0;
        deleteFileSizeTextView.Text = FileUtility.GetFileSizeInFormat(DupeFilesTotalSize) + " " + deletingSizeMessage;

        this.HideDeletionPhase();
        this.ProcessDeletionThreshold();
    }

    private async Task DeleteSDCardFiles(int total_count, string deleting_text)
    {
        Uri url;

        // A custom folder supplies its own tree URI, and the volume name is re-derived from it
        // because FileUtility.GetFileID builds document IDs from SDCardIdentifier and the item
        // path. Otherwise the registered card tree is used.
        if (CustomFolder is not null)
        {
            url = CustomFolder;
            SDCardIdentifier = url.LastPathSegment.Split(new char[] { ':' }).First();
            Log.Information("Custom folder SDCardIdentifier - " + SDCardIdentifier);

            Log.Information("Deleting custom folder files from " + url.LastPathSegment);
        }
        else
        {
            url = Android.Net.Uri.Parse(SDCardPath);
        }

        //progress handling
        if (progressHandler is null)
        {
            // Created here only when no scan phase created it earlier, so deletion always has a
            // handler that moves the ring.
            progressHandler = new Progress<int>(value =>
            {
                RunOnUiThread(() =>
                {
                    percentageProgressIndicator.SetProgress(value);
                    progressPercentageText.Text = $"{value}%";
                });

                Log.Information($"Processing - {value}%");
            });
        }

        IProgress<int> progress = progressHandler;

        // counter numbers the item being finished, hence it starts at 1. Integer division gives
        // the percent, reported only after a rise of 5 points or at 100. Example: with 1000
        // checked files, items 1 to 49 stay below 5 and report nothing, item 50 reports 5 and item
        // 1000 reports 100.
        int counter = 1, lastReportedProgress = 0;

        // Walking from the last index down means that removing an already visited row cannot shift
        // the rows still to be visited.
        for (int i = DupeFilesList.Count - 1; i >= 0; i--)
        {
            var item = DupeFilesList[i];

            if (item.CheckedState)
            {
                try
                {
                    var fileID = FileUtility.GetFileID(SDCardIdentifier, item.Path);

                    using (var singleFile = DocumentFile.FromSingleUri(this, DocumentsContract.BuildDocumentUriUsingTree(url, fileID)))
                    {
                        if (singleFile is not null)
                        {
                            singleFile.Delete();
                        }
                    }

                    // Adapter changes must happen on the UI thread, so the row removal is queued
                    // there.
                    RunOnUiThread(() =>
                    {
                        DupesAdapter.RemoveItem(item);
                    });

                    // Rescanning the path lets the media store drop its entry for the deleted
                    // file.
                    MediaScannerConnection.ScanFile(this, new string[] { item.Path }, null, null);
                }
                catch (Exception e)
                {
                    Log.Error(e.Message);
                }

                // A failed deletion is only logged while the counter and percentage still advance,
                // so progress reaches 100 even when some files could not be removed.
                int percent = counter * 100 / total_count;

                if (percent - lastReportedProgress >= 5 || percent == 100)
                {
                    progress.Report(percent);
                    lastReportedProgress = percent;
                }

                counter++;

                RunOnUiThread(() => { analyzingText.Text = deleting_text ?? ""; });
                // The one-millisecond delay yields between files so the queued UI updates get a
                // chance to run.
                await Task.Delay(1);
            }
        }
    }

    private async Task DeleteInternalStorageFiles(int total_count, string deleting_text)
    {
        //progress handling
        if (progressHandler is null)
        {
            progressHandler = new Progress<int>(value =>
            {
                RunOnUiThread(() =>
                {
                    percentageProgressIndicator.SetProgress(value);
                    progressPercentageText.Text = $"{value}%";
                });

                Log.Information($"Processing - {value}%");
            });
        }

        IProgress<int> progress = progressHandler;

        int counter = 1, lastReportedProgress = 0;

        // Unlike the SD-card routine, the whole loop runs on a background thread. Only files that
        // exist are deleted, and each deleted path is also dropped from the stored file contents,
        // so a later sort, which regroups from that store, no longer lists it.
        await Task.Run(async () =>
         {
             RunOnUiThread(() => { analyzingText.Text = deleting_text ?? ""; });

             for (int i = DupeFilesList.Count - 1; i >= 0; i--)
             {
                 var item = DupeFilesList[i];

                 if (item.CheckedState)
                 {

                     try
                     {
                         using var fileToDelete = new Java.IO.File(item.Path);
                         if (fileToDelete.Exists())
                         {
                             fileToDelete.Delete();
                             ServicesContainer.FileStorageContextService.RemoveFileContents(item.Path);

                             MediaScannerConnection.ScanFile(this, new string[] { fileToDelete.AbsolutePath }, null, null);

                             RunOnUiThread(() =>
                             {
                                 DupesAdapter.RemoveItem(item);
                             });
                         }
                     }
                     catch (Exception e)
                     {
                         Log.Error(e.Message);
                     }

                     int percent = counter * 100 / total_count;

                     if (percent - lastReportedProgress >= 5 || percent == 100)
                     {
                         progress.Report(percent);
                         lastReportedProgress = percent;
                     }

                     counter++;
                     await Task.Delay(1);
                 }
             }
         });
    }

    /// <summary>
    /// Collects the deletion info: total size deleted
    /// </summary>
    private void SendDeletionAnalytics()
    {
        switch (DCAndroidPort.DataLayer.CommonPageData.StorageSelected)
        {
            case DCAndroidPort.DataLayer.CommonPageData.StorageSelection.InternalStorage:
                var bundle = new Dictionary<string, string>();
                bundle.Add("Info", FileUtility.GetFileSizeInFormat(DupeFilesTotalSize) + " deleted successfully");
                break;
            default:
                var data = new Dictionary<string, string>();
                data.Add("Info", FileUtility.GetFileSizeInFormat(DupeFilesTotalSize) + " deleted successfully");
                break;
        }
    }

    private void ProcessDeletionThreshold()
    {
        // The counter rises once per completed deletion, and the rating prompt appears on every
        // even value while no rating is recorded. Example: a stored 3 becomes 4 and shows the
        // prompt; 4 becomes 5 and does not.
        var reviewThreshold = DCAndroidPort.DataLayer.CommonPageData.ReviewThreshold + 1;

        if (reviewThreshold % 2 == 0 && DCAndroidPort.DataLayer.CommonPageData.IsRatingGiven == "no")
        {
            this.ShowRateDialog();
        }

        DCAndroidPort.DataLayer.CommonPageData.ReviewThreshold = reviewThreshold;
    }

    private void ShowRateDialog()
    {
        var rateMyAppTitle = Resources.GetText(Resource.String.rate_my_app_title);
        var rateMyAppMsg = Resources.GetText(Resource.String.rate_my_app_msg);

        var alert = new AlertDialog.Builder(this);
        alert.SetTitle(rateMyAppTitle ?? "");
        alert.SetMessage(rateMyAppMsg ?? "");
        alert.SetCancelable(false);
        // Yes leads to a second store-rating dialog, and only that dialog's rate button opens the
        // store, so two confirmations come before leaving the app.
        alert.SetPositiveButton(YesText ?? "", (object senderAlert, DialogClickEventArgs args) => { this.GetRatingFromStoreDialog(); });
        alert.SetNegativeButton(NoText ?? "", (object senderAlert, DialogClickEventArgs args) => { });

        //Create (make) and Show (display) the dialog
        alert.Create();
        alert.Show();
    }

    private void GetRatingFromStoreDialog()
    {
        var ratingFromStoreTitle = Resources.GetText(Resource.String.store_rating_title);
        var rateNowButton = Resources.GetText(Resource.String.rate_now_btn_label);

        var alert = new AlertDialog.Builder(this);
        alert.SetTitle(ratingFromStoreTitle ?? "");
        alert.SetCancelable(false);
        alert.SetPositiveButton(rateNowButton ?? "", (object senderAlert, DialogClickEventArgs args) => { this.RateMyApp(); });
        alert.SetNegativeButton(NoText ?? "", (object senderAlert, DialogClickEventArgs args) => { });

        //Create (make) and Show (display) the dialog.
        alert.Create();
        alert.Show();
    }

    private void RateMyApp()
    {
        try
        {
            Intent intent = new Intent(Android.Content.Intent.ActionView);
            // The market scheme opens this app's store listing. IsRatingGiven is set only after
            // StartActivity returns, so if no app handles the link the flag stays no and the
            // prompt can return.
            intent.SetData(Android.Net.Uri.Parse("market://details?id=" + this.PackageName));
            StartActivity(intent);
            DCAndroidPort.DataLayer.CommonPageData.IsRatingGiven = "yes";
        }
        catch (Exception e)
        {
            Log.Error("RateMyApp failed: " + e.Message);
        }
    }

    private async Task ScanFiles()
    {
        // The shared cancellation source is created only when missing, so a source set elsewhere
        // keeps control of path collection.
        if (DCAndroidPort.Utilities.ServicesContainer.GlobalCancellationTokenSource == null)
        {
            DCAndroidPort.Utilities.ServicesContainer.GlobalCancellationTokenSource = new System.Threading.CancellationTokenSource();
        }

        // Must run before GetFilePaths, because it creates the status handler that GetFilePaths
        // passes along to the collector.
        this.ShowAnalysisPhase();

        HashSet<string> totalFilePaths = new HashSet<string>();

        //clean everything - if previous process terminated unexpectadely
        DCAndroidPort.Utilities.ServicesContainer.FileStorageContextService.CleanFileContents();

        // Check if 'Internal Memory + SD Card' is selected
        if (DCAndroidPort.DataLayer.CommonPageData.StorageSelected == DCAndroidPort.DataLayer.CommonPageData.StorageSelection.InternalPlusSDCard)
        {
            // Internal plus SD card scans the storage root of every app-specific directory in turn
            // and merges the results. The running count is passed on so the status text keeps
            // counting across volumes. A failure on any volume is logged and rethrown, ending the
            // scan.
            var fileDirs = GetExternalFilesDirs(null);

            foreach (var dir in fileDirs)
            {
                if (dir is null)
                    continue;

                var path = FileUtility.GetStoragePath(dir.AbsolutePath); // Get storage path

                try
                {
                    // Get file paths from the storage
                    var filePaths = await this.GetFilePaths(path!, totalFilePaths.Count);

                    // UnionWith keeps one entry per path, so a file reachable from two roots is
                    // processed once.
                    if (filePaths is not null)
                        totalFilePaths.UnionWith(filePaths); // using union for duplicate elimination
                }
                catch (Exception e)
                {
                    Log.Error(e.Message ?? "");
                    Log.Error(e.StackTrace);
                    throw;
                }
            }
        }
        else
        {
            // sacnning for ParallelStorage/normal storages
            totalFilePaths = await this.GetFilePaths(SelectedStoragePath, 0);

            // A null result from the collector becomes an empty set, so the code below can count
            // and union without null checks.
            if (totalFilePaths is null)
            {
                Log.Information("File are null for: " + SelectedStoragePath);
                totalFilePaths = new HashSet<string>();
            }
            if (DCAndroidPort.DataLayer.CommonPageData.StorageSelected == DCAndroidPort.DataLayer.CommonPageData.StorageSelection.ParallelStorage)
            {
                //scanning for parallel storage
                var parallelAppFilePaths = await this.GetFilePaths(ParallelStoragePath, 0);

                if (parallelAppFilePaths is not null)
                    totalFilePaths.UnionWith(parallelAppFilePaths);
            }
        }

        // With no paths at all, processing is skipped and the page goes straight to an empty
        // result.
        if (totalFilePaths.Count > 0)
        {
            RunOnUiThread(() =>
            {
                //switch to processing messages
                var processingInformationLabel = Resources.GetText(Resource.String.processing_duplicates_msg);
                analyzingText.Text = processingInformationLabel;
                percentageProgressIndicator.SetProgress(0);
            });

            // The handler must exist before the switch below, because each processing call
            // receives the handler field as it stands at that moment.
            if (DCAndroidPort.DataLayer.CommonPageData.SelectedScanType == DCAndroidPort.DataLayer.CommonPageData.ScanType.ImageScan
                && DCAndroidPort.DataLayer.CommonPageData.DuplicateScanAlgorithmType == DCAndroidPort.DataLayer.CommonPageData.ScanAlgorithmType.SameAppearanceAlgo)
            {
                this.ShowPathPercentProgress();
            }
            else
            {
                this.ShowProcessingPhase();
            }

            // Same-content and same-size process every path, then group on a long key.
            // Same-appearance uses the image-similarity pass for image scans and the general pass
            // otherwise, also on a long key. Any other algorithm uses the non-same-content pass
            // and a string key.
            switch (DCAndroidPort.DataLayer.CommonPageData.DuplicateScanAlgorithmType)
            {
                case ScanAlgorithmType.SameContentAlgo:
                    await this.ProcessFiles(totalFilePaths, progressHandler);
                    await this.ProcessLongBasedGroups();
                    break;
                case ScanAlgorithmType.SameSizeAlgo:
                    await this.ProcessFiles(totalFilePaths, progressHandler);
                    await this.ProcessLongBasedGroups();
                    break;
                case ScanAlgorithmType.SameAppearanceAlgo:
                    if (DCAndroidPort.DataLayer.CommonPageData.SelectedScanType == DCAndroidPort.DataLayer.CommonPageData.ScanType.ImageScan)
                    {
                        await this.ProcessSimilarImageFiles(totalFilePaths, pathPercentProgressHandler);
                    }
                    else
                    {
                        await this.ProcessFiles(totalFilePaths, progressHandler);
                    }
                    await this.ProcessLongBasedGroups();
                    break;
                default:
                    await this.ProcessFilesNonSameContent(totalFilePaths, progressHandler);
                    await this.ProcessStringBasedGroups();
                    break;
            }
        }

        ShowFinalResults();
    }

    private async Task ProcessStringBasedGroups()
    {
        var duplicatesGroupingServiceString = FileUtility.GetDuplicatesGroupingService<string>(DCAndroidPort.DataLayer.CommonPageData.DuplicateScanAlgorithmType);
        var fileContents = await ServicesContainer.FileStorageContextService.GetFileContentModels();

        var groups = duplicatesGroupingServiceString.GetGroups(fileContents);
        await this.HandleGroupAggregation(groups);
    }
    private async Task ProcessLongBasedGroups()
    {
        var duplicatesGroupingServiceLong = FileUtility.GetDuplicatesGroupingService<long>(DCAndroidPort.DataLayer.CommonPageData.DuplicateScanAlgorithmType);
        var fileContents = await ServicesContainer.FileStorageContextService.GetFileContentModels();

        var groups = duplicatesGroupingServiceLong.GetGroups(fileContents);
        await this.HandleGroupAggregation(groups);
    }
    /// <summary>
    /// Generic over the group key so long-keyed and string-keyed groupings share one auto-selection
    /// check.
    /// </summary>
    private async Task HandleGroupAggregation<T>(IEnumerable<IGrouping<T, DuplicateItemModel>> groups)
    {
        if (DCAndroidPort.DataLayer.CommonPageData.DuplicatesAutoSelectionPreference == DCAndroidPort.DataLayer.CommonPageData.DuplicatesAutoSelection.Enabled)
        {
            await this.AggregateResults(groups);
        }
        else
        {
            await this.AggregateResultsUnChecked(groups);
        }
    }

    /// <summary>
    /// Collects the file paths found under the given storage path
    /// </summary>
    /// <param name="path">Storage path to scan</param>
    /// <param name="currentFileCount">Current count of files processed for updating the user</param>
    private async Task<HashSet<string>?> GetFilePaths(string path, int currentFileCount = 0)
    {
        // Falls back to an uncancellable token when no shared source exists. The collection runs
        // on the thread pool and may return null, which every caller handles.
        var cancellationToken = DCAndroidPort.Utilities.ServicesContainer.GlobalCancellationTokenSource?.Token ?? System.Threading.CancellationToken.None;
        var filePaths = await Task.Run(async () =>
        {
            Log.Information("Scanned Path - " + path);

            return await FileUtility.GetSelectedStorageFilePaths(path, this.fileScanProgressHandler, cancellationToken, currentFileCount);
        });

        Log.Information($"Total files retrieved - {filePaths?.Count}");

        return filePaths;
    }

    private void ShowFinalResults()
    {
        // Runs entirely on the UI thread because it rebuilds the adapter and updates views. It
        // ends both a scan and a sort.
        RunOnUiThread(async () =>
        {
            if (DupeFilesList is null)
            {
                Log.Warning("DFilesList is null, initializing new list");
                DupeFilesList = new List<DuplicateItemModel>();
            }

            // A new adapter is built on every call and its click events are subscribed afresh, so
            // rows always reflect the current DupeFilesList.
            DupesAdapter = new DuplicateFilesAdapter(this, DupeFilesList);
            DupesRecyclerView.SetAdapter(DupesAdapter);

            DupesAdapter.CheckboxClick += DupesAdapter_CheckboxClick;
            DupesAdapter.ViewFileClick += DupesAdapter_ViewButtonClick;

            // Each group contributes one separator row, so this counts the duplicate groups shown
            // in the header, not the files.
            int results = DupeFilesList.Where(x => x != null).Count(x => x.IsGroupSeperatorItem);

            Log.Information($"Total duplicates found {results}\n");

            // The selected total must agree with what aggregation checked. It is zero when
            // auto-selection is off; otherwise it sums the size of every row that is not a main
            // file.
            if (DCAndroidPort.DataLayer.CommonPageData.DuplicatesAutoSelectionPreference == DCAndroidPort.DataLayer.CommonPageData.DuplicatesAutoSelection.Disabled)
                DupeFilesTotalSize = 0;
            else
                DupeFilesTotalSize = DupeFilesList.Where(x => x != null && !x.IsMainFile).Select(x => x.Size).Sum();

            var localDupesCountMessage = Resources.GetText(Resource.String.file_count_msg_1);
            var localDupesMsg = Resources.GetText(Resource.String.file_count_msg_2);
            var selectedSizeMsg = Resources.GetText(Resource.String.selected_size_msg);

            DupesCountTextView.Text = $"{localDupesCountMessage} {results} {localDupesMsg}";
            deleteFileSizeTextView.Text = FileUtility.GetFileSizeInFormat(DupeFilesTotalSize) + " " + selectedSizeMsg;

            // Waits half a second without blocking the UI thread before the progress view is
            // hidden and the results revealed.
            await Task.Delay(500);

            progressControlsView.Visibility = ViewStates.Invisible;
            DupesCountTextView.Visibility = ViewStates.Visible;
            sortFiltersLayoutView.Visibility = ViewStates.Visible;
            DeleteButton.Visibility = ViewStates.Visible;
            rootLayout.Enabled = true;

            // The logger is closed after the scan's final lines have been written, just before
            // file references are released.
            DCAndroidPort.Utilities.LoggerUtility.CloseLogger();

            DisposeFileReferences();
        });
    }

    private void DupesAdapter_ViewButtonClick(object? sender, DuplicateFilesAdapterClickEventArgs e)
    {
        string ext = null;

        try
        {
            var dupeItemSelected = DupesAdapter?.GetSelectedItem(e.Position);

            if (dupeItemSelected is not null)
            {
                // A plain file URI is handed to the viewer app, relying on the relaxed StrictMode
                // VM policy set in OnCreate.
                Android.Net.Uri fileUri = Android.Net.Uri.FromFile(new Java.IO.File(dupeItemSelected.Path));
                Intent fileIntent = new Intent(Intent.ActionView);

                // The extension, stripped of its dot, is lower-cased for the MIME lookup. Example:
                // Photo.JPG gives JPG, then jpg. ext is declared outside the try so the failure
                // dialog can name it.
                ext = new string(Path.GetExtension(dupeItemSelected.Name)
                    .Where(x => x != '.')
                    .ToArray());

                string mimeType = MimeTypeMap.Singleton?.GetMimeTypeFromExtension(ext.ToLowerInvariant());

                fileIntent.SetDataAndType(fileUri, mimeType);
                fileIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
                // SetFlags replaces the flags added just above, so the final set is the read grant
                // plus NewTask.
                fileIntent.SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.NewTask);

                StartActivity(fileIntent);
            }
        }
        catch (Exception ex)
        {
            string message = ex.Message;
            Log.Information("File launch for view failed - " + message + "\n");

            var alert = new Android.App.AlertDialog.Builder(this);
            alert.SetTitle("File Launch Failed!");
            alert.SetMessage($"Make sure you have an app installed that can open '.{ext}' file type");

            alert.SetPositiveButton("OK", (c, ev) =>
            {
            });

            alert.Create();
            alert.Show();
        }
    }

    private void DupesAdapter_CheckboxClick(object? sender, DuplicateFilesAdapterClickEventArgs e)
    {
        var dupeItemSelected = DupesAdapter?.GetSelectedItem(e.Position);

        if (dupeItemSelected is not null)
        {
            // Toggles the row and moves the total by its size in the matching direction, then
            // refreshes only that row instead of the whole list.
            if (dupeItemSelected.CheckedState)
            {
                DupeFilesTotalSize -= dupeItemSelected.Size;
                dupeItemSelected.CheckedState = false;
            }
            else
            {
                DupeFilesTotalSize += dupeItemSelected.Size;
                dupeItemSelected.CheckedState = true;
            }

            DupesAdapter.NotifyItemChanged(e.Position);

            var deleting_size_msg = Resources.GetText(Resource.String.selected_size_msg);
            deleteFileSizeTextView.Text = FileUtility.GetFileSizeInFormat(DupeFilesTotalSize) + " " + deleting_size_msg;
        }
    }

    private void ShowUpgradeRequiredMsg(string msg_body)
    {
        var title = Resources.GetText(Resource.String.upgrade_required_title);
        var OK_BUTTON_LABEL = Resources.GetText(Resource.String.ok_btn_label);

        var alert = new Android.App.AlertDialog.Builder(this);
        alert.SetTitle(title ?? "");
        alert.SetMessage(msg_body ?? "");
        alert.SetPositiveButton(OK_BUTTON_LABEL, (c, ev) =>
        {
            var billingService = DCAndroidPort.Utilities.ServicesContainer.GoogleBillingService;

            // OK starts the purchase chain: the billing service connects for the one-time in-app
            // product, and the handlers subscribed in OnStart carry it through loading, purchase
            // and completion.
            billingService.StartBillingService(this, new List<string>() { "dc_prime_one_time_purchase" }, "inapp");
        });

        alert.Create();
        alert.Show();
    }

    private void ShowPurchaseSuccessDialog()
    {
        var okButtonLabel = Resources.GetText(Resource.String.ok_btn_label);

        var alert = new Android.App.AlertDialog.Builder(this);
        alert.SetTitle(Resources.GetText(Resource.String.purchase_success_title) ?? "");
        alert.SetMessage(Resources.GetText(Resource.String.purchase_success_msg) ?? "");
        alert.SetCancelable(false);
        // The dialog cannot be dismissed without OK, which opens a help article in a browser.
        alert.SetPositiveButton(okButtonLabel, (c, ev) =>
        {
            var webPage = new Intent(Intent.ActionView);
            webPage.SetData(Android.Net.Uri.Parse("https://support.example/kb/article/13/scan-for-duplicates"));

            this.StartActivity(webPage);
        });

        alert.Create();
        alert.Show();
    }

    #endregion

    public void OnClick(View v)
    {
        // Each of the three independent checks compares the clicked view's ID with one of the
        // buttons wired in RegisterEvents.
        if (v.Id == backButton.Id)
        {
            this.Finish();
        }

        if (v.Id == selectFilterButton!.Id)
        {
            SafeShowDialog(this.selectFilterDialog, "SelectFilterDialog");
        }

        if (v.Id == sortFilterButton!.Id)
        {
            SafeShowDialog(this.sortFilterDialog, "SortFilterDialog");
        }
    }

    private bool CanShowDialog()
    {
        // Committing a fragment after the state is saved throws IllegalStateException, and a
        // finishing or destroyed activity cannot host a dialog, so all three conditions are
        // checked.
        return !this.IsFinishing &&
               !this.IsDestroyed &&
               !SupportFragmentManager.IsStateSaved;
    }

    private void SafeShowDialog(AndroidX.Fragment.App.DialogFragment dialog, string tag = null)
    {
        if (!CanShowDialog())
        {
            Log.Warning("Cannot show dialog - Activity state is not valid");
            return;
        }

        // The reused dialog instances stay added while open, so a second tap on the same button is
        // logged and ignored instead of adding the fragment twice.
        if (dialog.IsAdded)
        {
            Log.Warning("Dialog " + (tag ?? dialog.GetType().Name) + " is already added");
            return;
        }

        // A state change between the check above and the transaction can still throw; that is
        // caught and logged rather than crashing the page.
        try
        {
            dialog.Show(SupportFragmentManager, tag);
        }
        catch (Java.Lang.IllegalStateException ex)
        {
            Log.Error("Failed to show dialog: " + ex.Message);
        }
    }
    #endregion
}
