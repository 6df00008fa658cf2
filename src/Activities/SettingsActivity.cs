/*
 * Hosts the settings screen: a list of five option rows, two toggles and three pickers, plus
 * buttons to go back, add a custom extension and export the log. OnCreate binds the views and
 * builds the option dialogs. It then copies the saved preferences from CommonPageData into the
 * adapter's rows. OnStart and OnStop attach and detach the click handlers and the billing events.
 * Picker choices and the custom extension button need a purchased license; without one they reset
 * the value and start the upgrade prompt. That prompt leads through the billing events to the
 * purchase. The exported log is written out through the system document picker.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using DCAndroidPort.Adapters;
using DCAndroidPort.Contracts;
using DCAndroidPort.DataLayer;
using DCAndroidPort.Fragments;
using DCAndroidPort.Models;
using DCAndroidPort.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;

namespace DCAndroidPort.Activities
{
    [Activity]
    public class SettingsActivity : AppCompatActivity, View.IOnClickListener
    {
        /// <summary>
        /// Created once in LoadArrayData. Its upgrade button starts the billing flow, and it is
        /// shown after the user accepts the pre-upgrade alert.
        /// </summary>
        private UpgradeDialogFragment UpgradeDialog;
        private CustomExtensionDialogFragment customExtensionAddDialog;
        private RelativeLayout addCustomExtensionButton;
        private LinearLayout generateLogButton;
        private RecyclerView SettingsOptionsRecyclerView;
        private ImageButton backButton;
        private GridLayoutManager layoutManager;
        private SettingsOptionsAdapter settingsOptionsAdapter;
        private SelectDialogFragment scanLocationOptionsDialog;
        private SelectDialogFragment scanAlgoOptionsDialog;
        private SelectDialogFragment scanExclusionOptionsDialog;
        /// <summary>
        /// Each menu holds one model per option string, and each model's Id equals its array index.
        /// The click handlers can therefore cast Id straight to the matching CommonPageData enum.
        /// </summary>
        private List<SettingsOptionsModel> scanLocationOptionsMenu = new List<SettingsOptionsModel>();
        private List<SettingsOptionsModel> scanAlgorithmOptionsMenu = new List<SettingsOptionsModel>();
        private List<SettingsOptionsModel> scanExclusionFilterMenu = new List<SettingsOptionsModel>();
        /// <summary>
        /// Option titles from string resources, indexed by the same integer values as the stored
        /// enums. The Load*Preference methods look up a row title by casting the saved enum to int.
        /// </summary>
        private string[] scanLocationOptions;
        private string[] scanAlgorithmOptions;
        private string[] scanExclusionFilterOptions;

        /// <summary>
        /// Set once by CheckSDCardSupport during OnCreate. It is read when a scan location that
        /// involves the SD card is picked.
        /// </summary>
        private bool IsSDCardPresent = false;
        /// <summary>
        /// Passed to StartActivityForResult in ExportLogs. OnActivityResult only acts on results
        /// carrying this code.
        /// </summary>
        private const int SAVE_LOG_REQUEST_CODE = 101;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SupportActionBar.Hide();

            // Xamarin.Essentials needs this before DeviceInfo is read in LoadArrayData.
            Platform.Init(this, savedInstanceState);

            RequestedOrientation = ScreenOrientation.Portrait;

            SetContentView(Resource.Layout.activity_settings);

            // This must come before InitializeCoreData, because the Load*Preference methods write
            // into the adapter created here.
            RegisterControls();
            InitializeCoreData();
        }

        protected override void OnStart()
        {
            base.OnStart();
            // The dialogs and adapter being subscribed to already exist, because OnCreate runs
            // before OnStart. The handlers are removed again in OnStop, so each start and stop
            // pair subscribes exactly once.
            RegisterEvents();
            ServicesContainer.GoogleBillingService.BillingServiceConnnected += GoogleBillingService_BillingServiceConnnected;
            ServicesContainer.GoogleBillingService.ProductDetailsLoaded += GoogleBillingService_SkuDetailsLoaded;
            ServicesContainer.GoogleBillingService.TransactionCompleted += GoogleBillingService_TransactionCompleted;
        }

        protected override void OnStop()
        {
            base.OnStop();
            UnRegisterEvents();
            // The billing connection is ended whenever the screen stops. A purchase has to be
            // started again from the upgrade dialog after the activity returns.
            ServicesContainer.GoogleBillingService.EndBillingService();
            ServicesContainer.GoogleBillingService.BillingServiceConnnected -= GoogleBillingService_BillingServiceConnnected;
            ServicesContainer.GoogleBillingService.ProductDetailsLoaded -= GoogleBillingService_SkuDetailsLoaded;
            ServicesContainer.GoogleBillingService.TransactionCompleted -= GoogleBillingService_TransactionCompleted;
        }

        /// <summary>
        /// The last step of the purchase flow marks the license as bought. Changes to license-gated
        /// settings are accepted from then on.
        /// </summary>
        private void GoogleBillingService_TransactionCompleted(object sender, Android.BillingClient.Api.BillingResult e)
        {
            CommonPageData.IsAnyLicensePurchased = true;
            // The alert has to be built and shown on the UI thread, so the dialog call is posted
            // there.
            RunOnUiThread(() => {
            ShowPurchaseSuccessDialog();
            });
        }

        /// <summary>
        /// Runs once product details have been loaded after the connection. It goes straight on to
        /// launching the purchase for the current product.
        /// </summary>
        private void GoogleBillingService_SkuDetailsLoaded(object sender, IList<Android.BillingClient.Api.ProductDetails> skuDetails)
        {
           ServicesContainer.GoogleBillingService.PurchaseCurrentProduct(this);
        }

        /// <summary>
        /// Runs once the billing client connects. It loads one-time products for the in-app type
        /// and subscription products for any other type, and does nothing if the client is not
        /// ready.
        /// </summary>
        private void GoogleBillingService_BillingServiceConnnected(Object sender, (Android.BillingClient.Api.BillingClient billingClient, string productType) e) 
        {
            if (e.billingClient.IsReady)
            {
                if (e.productType == Android.BillingClient.Api.BillingClient.SkuType.Inapp)
                    ServicesContainer.GoogleBillingService.LoadOneTimeAddOnProducts();

                else
                    ServicesContainer.GoogleBillingService.LoadSubscriptionAddOnProducts();
            }
        }

        /// <summary>
        /// Attaches every handler the screen uses; UnRegisterEvents detaches the same set. Both
        /// rely on the adapter, dialogs and buttons already created in OnCreate.
        /// </summary>
        private void RegisterEvents()
        {
            settingsOptionsAdapter.ItemClick += SettingsOptionsAdapter_ItemClick;
            UpgradeDialog.OnUpgradeButtClicked += UpgradeDialog_UpgradeButtClicked;
            scanLocationOptionsDialog.ItemClick += ScanLocationOptionsDialog_ItemClick;
            scanAlgoOptionsDialog.ItemClick += ScanAlgoOptionsDialog_ItemClick;
            scanExclusionOptionsDialog.ItemClick += ScanExclusionOptionsDialog_ItemClick;
            backButton.SetOnClickListener(this);
            addCustomExtensionButton.SetOnClickListener(this);
            generateLogButton.SetOnClickListener(this);

        }

        private void UnRegisterEvents()
        {
            settingsOptionsAdapter.ItemClick -= SettingsOptionsAdapter_ItemClick;
            UpgradeDialog.OnUpgradeButtClicked -= UpgradeDialog_UpgradeButtClicked;
            scanLocationOptionsDialog.ItemClick -= ScanLocationOptionsDialog_ItemClick;
            scanAlgoOptionsDialog.ItemClick -= ScanAlgoOptionsDialog_ItemClick;
            scanExclusionOptionsDialog.ItemClick -= ScanExclusionOptionsDialog_ItemClick;
            backButton.SetOnClickListener(null);
            addCustomExtensionButton.SetOnClickListener(null);
            generateLogButton.SetOnClickListener(null);
        }

        /// <summary>
        /// Builds a single-column grid for the options list. The adapter is created here, before
        /// its rows are filled by InitializeCoreData.
        /// </summary>
        private void RegisterControls()
        {
            backButton = FindViewById<ImageButton>(Resource.Id.scr_Settings_back_Button);
            addCustomExtensionButton = FindViewById<RelativeLayout>(Resource.Id.scr_Settings_AddCustomFilter_Button);
            generateLogButton = FindViewById<LinearLayout>(Resource.Id.scr_Settings_GenerateLog_Button);
            settingsOptionsAdapter = new SettingsOptionsAdapter(this);
            layoutManager = new GridLayoutManager(this, 1);

            SettingsOptionsRecyclerView = FindViewById<RecyclerView>(Resource.Id.scr_Settings_SettingsOptions_RecyclerView);
            SettingsOptionsRecyclerView.SetLayoutManager(layoutManager);
            SettingsOptionsRecyclerView.SetAdapter(settingsOptionsAdapter);
        }

        /// <summary>
        /// LoadArrayData must run before the three title loaders, which index into the option
        /// arrays it fills.
        /// </summary>
        private void InitializeCoreData()
        {
            LoadArrayData();
            CheckSDCardSupport();

            LoadDupesAutoSelectionPreference();
            LoadDeletionPromptPreference();
            LoadScanLocationPreferences();
            LoadScanAlgorithmPreference();
            LoadFileSizeExclusionPreference();
            
        }

        private void LoadArrayData()
        {
            // Picks one of two option lists by platform major version, 10 or lower against higher.
            // The two resource arrays can differ in which storage choices they offer.
            scanLocationOptions = DeviceInfo.Version.Major <= 10 ? Resources.GetStringArray(Resource.Array.view_settings_scan_location_api_30_less_options) : Resources.GetStringArray(Resource.Array.view_settings_scan_location_api_30_and_more_options);
            for (int i = 0; i < scanLocationOptions.Length; i++)
            {
                SettingsOptionsModel settingsOption = new SettingsOptionsModel { Id = i, OptionTitle = scanLocationOptions[i] };
                scanLocationOptionsMenu.Add(settingsOption);
            }
            scanLocationOptionsDialog = new SelectDialogFragment(scanLocationOptionsMenu);

            scanAlgorithmOptions = Resources.GetStringArray(Resource.Array.view_settings_scan_algorithm_options);
            for (int i = 0; i < scanAlgorithmOptions.Length; i++)
            {
                SettingsOptionsModel settingsOption = new SettingsOptionsModel { Id = i, OptionTitle = scanAlgorithmOptions[i] };
                scanAlgorithmOptionsMenu.Add(settingsOption);
            }
            scanAlgoOptionsDialog = new SelectDialogFragment(scanAlgorithmOptionsMenu);

            scanExclusionFilterOptions = Resources.GetStringArray(Resource.Array.view_settings_scan_exclusion_filter_options);
            for (int i = 0; i < scanExclusionFilterOptions.Length; i++)
            {
                SettingsOptionsModel settingsOption = new SettingsOptionsModel { Id = i, OptionTitle = scanExclusionFilterOptions[i] };
                scanExclusionFilterMenu.Add(settingsOption);
            }
            scanExclusionOptionsDialog = new SelectDialogFragment(scanExclusionFilterMenu);

            // Each upgrade benefit string becomes a row with a green check icon, and the rows are
            // handed to the upgrade dialog.
            List<BenefitsModel> benefitsList = new List<BenefitsModel>();
            foreach (var benefit in Resources.GetStringArray(Resource.Array.upgrade_benefits))
            {
                var benefitsModel = new BenefitsModel { CheckIconImage = Resource.Drawable.ic_check_green, Title = benefit };
                benefitsList.Add(benefitsModel);
            }
            UpgradeDialog = new UpgradeDialogFragment(benefitsList);
            customExtensionAddDialog = new CustomExtensionDialogFragment();

        }

        /// <summary>
        /// GetExternalFilesDirs returns one entry per storage volume, with null entries for volumes
        /// that are not available. For example, [internal, sd] gives true, while [internal] or
        /// [internal, null] gives false.
        /// </summary>
        private void CheckSDCardSupport()
        {
            List<Java.IO.File> FileSystemDirectories = GetExternalFilesDirs(null).ToList();
            IsSDCardPresent = FileSystemDirectories.Count >= 2 && !FileSystemDirectories.Any(x => x == null);
        }

        /// <summary>
        /// Row 0 is the duplicates auto-select toggle. Its icon shows the off image only when the
        /// stored preference is Disabled, and the on image otherwise.
        /// </summary>
        private void LoadDupesAutoSelectionPreference()
        {
            SettingsOptionsModel item = settingsOptionsAdapter?.GetItem(0);
            if (item != null)
                item.SettingImage = CommonPageData.DuplicatesAutoSelectionPreference == CommonPageData.DuplicatesAutoSelection.Disabled ? Resource.Drawable.ic_toggle_off : Resource.Drawable.ic_toggle_on;
        }
        /// <summary>
        /// Row 1 is the deletion prompt toggle, mapped from the stored preference the same way as
        /// row 0.
        /// </summary>
        private void LoadDeletionPromptPreference()
        {
            SettingsOptionsModel item = settingsOptionsAdapter?.GetItem(1);
            if (item != null)
                item.SettingImage = CommonPageData.FilesDeletionPromptPreference == CommonPageData.FilesDeletionPrompt.Disabled ? Resource.Drawable.ic_toggle_off : Resource.Drawable.ic_toggle_on;
        }
        /// <summary>
        /// Without a license the first option is shown whatever is stored. With a license, a stored
        /// StorageSelected of 2 shows scanLocationOptions[2] on row 2.
        /// </summary>
        private void LoadScanLocationPreferences()
        {
            int index = 0;
            if (CommonPageData.IsAnyLicensePurchased)
            {
                index = (int)CommonPageData.StorageSelected;
            }
          
            string scanLocation = scanLocationOptions[index];
            settingsOptionsAdapter.SettingsOptionsList[2].OptionTitle = scanLocation;
        }
        /// <summary>
        /// Same rule as the scan location title, using the stored algorithm type for row 3.
        /// </summary>
        private void LoadScanAlgorithmPreference()
        {
            int index = 0;
            if (CommonPageData.IsAnyLicensePurchased)
            {
                index = (int)CommonPageData.DuplicateScanAlgorithmType;
            }
           
            string scanAlgorithmType = scanAlgorithmOptions[index];
            settingsOptionsAdapter.SettingsOptionsList[3].OptionTitle = scanAlgorithmType;
        }
        /// <summary>
        /// Same rule again, using the stored file size exclusion type for row 4.
        /// </summary>
        private void LoadFileSizeExclusionPreference()
        {
           
         
            int index = 0;
            if (CommonPageData.IsAnyLicensePurchased)
            {
             
                index = (int)CommonPageData.ExcludedFileSizeType;
            }
           
            string fileSizeExclusionType = scanExclusionFilterOptions[index];
            settingsOptionsAdapter.SettingsOptionsList[4].OptionTitle = fileSizeExclusionType;
        }

        /// <summary>
        /// The position decides the action: 0 and 1 flip toggles, 2 to 4 open the matching picker,
        /// and any other position is ignored. Each dialog gets a distinct tag so SafeShowDialog can
        /// name it in its logs.
        /// </summary>
        private void SettingsOptionsAdapter_ItemClick(object sender, SettingsAdapterClickEventArgs e)
        {
            int position = e.Position;
            SettingsOptionsModel item = settingsOptionsAdapter?.GetItem(position);
            if (item != null)
            {
                switch (position)
                {
                    case 0:
                        DupesAutoSelectPreference_CheckedChange(item, position);
                        break;

                    case 1:
                        DeletionPromptPreference_CheckedChange(item, position);
                        break;

                    case 2:
                        SafeShowDialog(scanLocationOptionsDialog, "ScanLocationDialog");
                        break;

                    case 3:
                        SafeShowDialog(scanAlgoOptionsDialog, "ScanAlgoDialog");
                        break;

                    case 4:
                        SafeShowDialog(scanExclusionOptionsDialog, "ScanExclusionDialog");
                        break;

                    default: break;
                }
            }
        }

        /// <summary>
        /// Flips the icon first and then derives the stored preference from the new icon. Pressing
        /// while off sets the icon on and stores Enabled. NotifyItemChanged redraws only this row.
        /// </summary>
        private void DupesAutoSelectPreference_CheckedChange(SettingsOptionsModel item, int changedItemIndex)
        {
            item.SettingImage = item.SettingImage == Resource.Drawable.ic_toggle_off ? Resource.Drawable.ic_toggle_on : Resource.Drawable.ic_toggle_off;
            settingsOptionsAdapter.NotifyItemChanged(changedItemIndex);
            CommonPageData.DuplicatesAutoSelectionPreference = item.SettingImage == Resource.Drawable.ic_toggle_off ? CommonPageData.DuplicatesAutoSelection.Disabled : CommonPageData.DuplicatesAutoSelection.Enabled;
        }
        /// <summary>
        /// Follows the same flip-then-store order as the auto-select toggle, for the deletion
        /// prompt preference.
        /// </summary>
        private void DeletionPromptPreference_CheckedChange(SettingsOptionsModel item, int changedItemIndex)
        {
            item.SettingImage = item.SettingImage == Resource.Drawable.ic_toggle_off ? Resource.Drawable.ic_toggle_on : Resource.Drawable.ic_toggle_off;
            settingsOptionsAdapter.NotifyItemChanged(changedItemIndex);
            CommonPageData.FilesDeletionPromptPreference = item.SettingImage == Resource.Drawable.ic_toggle_off ? CommonPageData.FilesDeletionPrompt.Disabled : CommonPageData.FilesDeletionPrompt.Enabled;
        }

        /// <summary>
        /// Picked items arrive as object, and anything that is not a SettingsOptionsModel is
        /// ignored.
        /// </summary>
        private void ScanLocationOptionsDialog_ItemClick(object sender, object e)
        {
            SettingsOptionsModel item = e as SettingsOptionsModel;
            if (item != null)
            {
                if (CommonPageData.IsAnyLicensePurchased)
                {
                    // Without a detected SD card, both SD-based choices are refused. Storage falls
                    // back to internal, the row title is left unchanged, and the user is told no
                    // card was found.
                    if ((!IsSDCardPresent && item.Id == (int)CommonPageData.StorageSelection.ExternalSDCardStorage) || (!IsSDCardPresent && item.Id == (int)CommonPageData.StorageSelection.InternalPlusSDCard))
                    {
                        CommonPageData.StorageSelected = CommonPageData.StorageSelection.InternalStorage;
                        string title = Resources.GetText(Resource.String.msg_sd_card_not_found);
                        string message = Resources.GetText(Resource.String.msg_no_sd_card);
                        ShowSimpleDialog(title, message);
                        return;
                    }
                  

                     // A valid choice is stored as the enum with the same value as the option
                     // index. Row 2 is retitled and redrawn.
                     CommonPageData.StorageSelected = (CommonPageData.StorageSelection)item.Id;
                     settingsOptionsAdapter.SettingsOptionsList[2].OptionTitle = item.OptionTitle;
                     settingsOptionsAdapter.NotifyItemChanged(2);
                   
                     return;
                    
                }
                // Without a license the choice is discarded: storage stays internal and the
                // upgrade prompt is shown.
                CommonPageData.StorageSelected = CommonPageData.StorageSelection.InternalStorage;
                PromptLicensePurchase();
            }
        }
        /// <summary>
        /// With a license, the chosen algorithm is stored and row 3 is retitled. Picking
        /// SameAppearanceAlgo may also show the similar-image notice. Without a license the
        /// algorithm is reset to SameContentAlgo before the upgrade prompt.
        /// </summary>
        private void ScanAlgoOptionsDialog_ItemClick(object sender, object e)
        {
            SettingsOptionsModel item = e as SettingsOptionsModel;
            if (item != null)
            {
                if (CommonPageData.IsAnyLicensePurchased)
                {
                    CommonPageData.DuplicateScanAlgorithmType = (CommonPageData.ScanAlgorithmType)item.Id;
                    settingsOptionsAdapter.SettingsOptionsList[3].OptionTitle = item.OptionTitle;
                    settingsOptionsAdapter.NotifyItemChanged(3);
                    if (item.Id == (int)CommonPageData.ScanAlgorithmType.SameAppearanceAlgo) 
                    {
                        ShowSimilarImageWarningIfNeeded();
                    }
                    return;
                }
                CommonPageData.DuplicateScanAlgorithmType = CommonPageData.ScanAlgorithmType.SameContentAlgo;
                PromptLicensePurchase();
            }
        }
        /// <summary>
        /// With a license, the chosen exclusion is stored and row 4 is retitled. Without a license
        /// the exclusion is reset to None before the upgrade prompt.
        /// </summary>
        private void ScanExclusionOptionsDialog_ItemClick(object sender, object e)
        {
            SettingsOptionsModel item = e as SettingsOptionsModel;
            if (item != null)
            {
                if (CommonPageData.IsAnyLicensePurchased)
                {
                    CommonPageData.ExcludedFileSizeType = (CommonPageData.FileSizeExclusionType)item.Id;
                    settingsOptionsAdapter.SettingsOptionsList[4].OptionTitle = item.OptionTitle;
                    settingsOptionsAdapter.NotifyItemChanged(4);
                    return;
                }
                CommonPageData.ExcludedFileSizeType = CommonPageData.FileSizeExclusionType.None;
                PromptLicensePurchase();
            }
        }

        private void UpgradeDialog_UpgradeButtClicked()
        {
            // Starts the billing connection for a single one-time in-app product. The connected,
            // details-loaded and completed events then carry the flow on to the purchase.
            ServicesContainer.GoogleBillingService.StartBillingService(this, new List<string>() { "dc_prime_one_time_purchase" }, Android.BillingClient.Api.BillingClient.SkuType.Inapp);
        }

        private void PromptLicensePurchase()
        {
            CommonPageData.StorageSelected = CommonPageData.StorageSelection.InternalStorage;
            ShowPreUpgradeMsg();
        }

        /// <summary>
        /// Shows a plain alert first. Only its positive button opens the upgrade dialog, so
        /// cancelling the alert skips the upgrade offer.
        /// </summary>
        private void ShowPreUpgradeMsg()
        {
            string msg_title = Resources.GetText(Resource.String.msg_hd);
            string msg_body = Resources.GetText(Resource.String.msg_upgrade);
            string positiveButtonString = Resources.GetText(Resource.String.msg_okay);

            var upgrade_confirmation_dialog = new Android.App.AlertDialog.Builder(this).Create();
            upgrade_confirmation_dialog.SetTitle(msg_title ?? "");
            upgrade_confirmation_dialog.SetMessage(msg_body ?? "");
            upgrade_confirmation_dialog.SetCancelable(true);
            upgrade_confirmation_dialog.SetButton(positiveButtonString ?? "", (senderAlert, args) =>
            {
                upgrade_confirmation_dialog.Dismiss();
                SafeShowDialog(UpgradeDialog, "UpgradeDialog");
            });

            upgrade_confirmation_dialog.Show();
            // AlertDialog buttons only exist once the dialog is shown, so the colour is set after
            // Show, with a null check on the button.
            upgrade_confirmation_dialog.GetButton((int)DialogButtonType.Positive)?.SetTextColor(Android.Graphics.Color.Black);

        }

        private void ShowSimpleDialog(string msg_title, string msg_body)
        {
            string positiveButtonString = Resources.GetText(Resource.String.btn_okay);
            AndroidX.AppCompat.App.AlertDialog.Builder builderSuc = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
            builderSuc.SetTitle(msg_title ?? "");
            builderSuc.SetMessage(msg_body ?? "");

            builderSuc.SetPositiveButton(positiveButtonString, (c, ev) =>
            {
            });

            builderSuc.Create();
            builderSuc.Show();
        }

        /// <summary>
        /// The alert cannot be cancelled, and its only button opens a help article in a browser
        /// view.
        /// </summary>
        private void ShowPurchaseSuccessDialog()
        {
            string positiveButtonString = Resources.GetText(Resource.String.btn_okay);
            AndroidX.AppCompat.App.AlertDialog.Builder builderSuc = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
            builderSuc.SetTitle(Resources.GetText(Resource.String.msg_purchase_successful) ?? "");
            builderSuc.SetMessage(Resources.GetText(Resource.String.msg_congratulations_upgraded) ?? "");
            builderSuc.SetCancelable(false);
            builderSuc.SetPositiveButton(positiveButtonString,   (c, ev) =>
            {
                Intent openLink = new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://help.example/kb/article/13/scan-for-duplicates"));
                StartActivity(openLink);
            });
            builderSuc.Create();
            builderSuc.Show();
        }
        /// <summary>
        /// Does nothing once the user has chosen "no thanks" before. That choice sets a flag that
        /// stops this notice from appearing again, while the positive button just closes the alert.
        /// </summary>
        private void ShowSimilarImageWarningIfNeeded()
        {
           
            if (CommonPageData.SimilarImageWarningDisabled)
            {
                return;
            }
            string title = Resources.GetText(Resource.String.similar_image_notice_title);
            string message = Resources.GetText(Resource.String.similar_image_notice_message);
            string positiveButtonText = Resources.GetText(Resource.String.btn_okay);
            string negativeButtonText = Resources.GetText(Resource.String.msg_no_thanks);

            AndroidX.AppCompat.App.AlertDialog.Builder builderWarning = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
            builderWarning.SetTitle(title ?? "");
            builderWarning.SetMessage(message ?? "");
            builderWarning.SetCancelable(true);
            builderWarning.SetPositiveButton(positiveButtonText, (c, ev) =>
            {
                
            });
            
            builderWarning.SetNegativeButton(negativeButtonText, (c, ev) =>
            {
                CommonPageData.SimilarImageWarningDisabled = true;
            });
            
            builderWarning.Create();
            builderWarning.Show();
        }

        /// <summary>
        /// Matches the clicked view by id; a null view matches no branch. Adding a custom extension
        /// needs a license, and otherwise the upgrade prompt is shown.
        /// </summary>
        public void OnClick(View v)
        {
            if (v?.Id == backButton.Id)
            {
                Finish();
                return;
            }
            else if (v?.Id == addCustomExtensionButton.Id)
            {
                if (CommonPageData.IsAnyLicensePurchased)
                {
                    SafeShowDialog(customExtensionAddDialog, "CustomExtensionDialog");
                    return;
                }
                PromptLicensePurchase();
            }
            else if (v?.Id == generateLogButton.Id)
            {
                ExportLogs();
            }
        }

        /// <summary>
        /// Only opens a save picker; the actual copy happens in OnActivityResult once the user
        /// chooses a destination. If the log file is missing, a toast is shown and no picker opens.
        /// </summary>
        private void ExportLogs()
        {
            try
            {
                // Make sure the log file exists and is not being written to currently
                LoggerUtility.CloseLogger();
                LoggerUtility.ConfigureLogger(FileUtility.LogFilePath); // Re-open for continued logging

                if (!System.IO.File.Exists(FileUtility.LogFilePath))
                {
                    Toast.MakeText(this, "Log file not found.", ToastLength.Short).Show();
                    return;
                }

                Intent intent = new Intent(Intent.ActionCreateDocument);
                intent.AddCategory(Intent.CategoryOpenable);
                intent.SetType("text/plain");

                // Let the user choose where to save the log file
                string fileName = $"FenrilinDCLog_{DateTime.Now.ToString("dd-MM-yyyy")}.txt";
                intent.PutExtra(Intent.ExtraTitle, fileName);

                StartActivityForResult(intent, SAVE_LOG_REQUEST_CODE);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Failed log export.");
                Toast.MakeText(this, "Error preparing log file.", ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Acts only on the log-save request when the user confirmed a destination; a cancelled
        /// picker leaves nothing written. The whole log is read into memory, then written to the
        /// chosen document, and the stream is closed by the using block. Any failure is logged and
        /// reported in a toast.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == SAVE_LOG_REQUEST_CODE && resultCode == Result.Ok)
            {
                if (data?.Data != null)
                {
                    Android.Net.Uri uri = data.Data;
                    try
                    {
                        using (var outputStream = ContentResolver.OpenOutputStream(uri))
                        {
                            // Copy log file content to selected file
                            var logContent = await System.IO.File.ReadAllBytesAsync(FileUtility.LogFilePath);
                            await outputStream.WriteAsync(logContent, 0, logContent.Length);
                        }

                        Toast.MakeText(this, "Log file saved successfully.", ToastLength.Long).Show();
                    }
                    catch (Exception ex)
                    {
                        Serilog.Log.Error(ex, "Failed to save log file to the selected location.");
                        Toast.MakeText(this, "Error saving log file.", ToastLength.Short).Show();
                    }
                }
            }
        }

        /// <summary>
        /// Showing a dialog fragment after the activity is finishing, destroyed or has saved its
        /// state makes the fragment transaction fail. This check lets callers skip the show
        /// instead.
        /// </summary>
        private bool CanShowDialog()
        {
            return !IsFinishing && !IsDestroyed && !SupportFragmentManager.IsStateSaved;
        }

        /// <summary>
        /// Guards every dialog fragment show. It skips the show when the activity state is invalid,
        /// skips a dialog that is already added, which would otherwise be shown twice, and logs any
        /// IllegalStateException from the show rather than crashing.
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
                Serilog.Log.Warning($"Dialog {tag} is already added");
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
}
