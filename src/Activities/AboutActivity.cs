/*
 * Runs an About screen that shows a version label, an app name chosen by whether a license was
 * bought, a text view with clickable links, a back button and a one-column list of options that
 * open an upgrade dialog, an in-app advert dialog or web pages. A purchase is a chain of events on
 * the shared billing service: the upgrade dialog's button starts the service, the connection event
 * loads one-time or subscription products, the loaded event launches the purchase, and the
 * completion event records the license and shows a thank-you dialog. Billing handlers are added in
 * OnStart and removed in OnStop, so purchase results reach the activity only while it is started.
 * RegisterControls has to run before InitializeData and RegisterEvents, because they use the views
 * and adapter it creates.
 */
using Android;
using Android.App;
using Android.BillingClient.Api;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using DCAndroidPort.Adapters;
using DCAndroidPort.Contracts;
using DCAndroidPort.DataLayer;
using DCAndroidPort.Models;
using DCAndroidPort.Fragments;
using DCAndroidPort.Utilities;
using System;
using System.Collections.Generic;
using View = Android.Views.View;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using Uri = Android.Net.Uri;

namespace DCAndroidPort.Activities
{
    [Activity]
    public class AboutActivity : AppCompatActivity, View.IOnClickListener
    {
        TextView versionTextView;
        TextView appNameTextView;
        TextView webURLTextView;
        ImageButton backButton;
        RecyclerView aboutOptionsRecyclerView;
        GridLayoutManager aboutOptionsGridLayoutView;
        /// <summary>
        /// Each item's Id is mapped to an action in AboutOptionsAdapter_ItemClick.
        /// </summary>
        AboutOptionsAdapter aboutOptionsAdapter;
        /// <summary>
        /// Built once in InitializeData and reused for every upgrade tap, which is why
        /// SafeShowDialog checks IsAdded before showing it.
        /// </summary>
        UpgradeDialogFragment UpgradeDialog;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The action bar is hidden, so the way back is the layout's own back button, handled
            // in OnClick.
            SupportActionBar.Hide();

            SetContentView(Resource.Layout.about_main);

            // Lets Xamarin.Essentials work with this activity. It is called before any controls
            // are looked up.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            // Locks the screen to portrait.
            RequestedOrientation = ScreenOrientation.Portrait;

            RegisterControls();
            InitializeData();
        }

        protected override void OnStart()
        {
            base.OnStart();

            // These three handlers form the purchase chain: connected, then products loaded, then
            // transaction completed. OnStop removes each of them.
            ServicesContainer.GoogleBillingService.BillingServiceConnnected += GoogleBillingService_BillingServiceConnnected;
            ServicesContainer.GoogleBillingService.ProductDetailsLoaded += GoogleBillingService_SkuDetailsLoaded;
            ServicesContainer.GoogleBillingService.TransactionCompleted += GoogleBillingService_TransactionCompleted;

            RegisterEvents();
        }

        protected override void OnStop()
        {
            base.OnStop();
            // The billing service is ended before the handlers are removed, so a purchase result
            // that arrives after the activity stops is not handled here.
            ServicesContainer.GoogleBillingService.EndBillingService();
            ServicesContainer.GoogleBillingService.BillingServiceConnnected -= GoogleBillingService_BillingServiceConnnected;
            ServicesContainer.GoogleBillingService.ProductDetailsLoaded -= GoogleBillingService_SkuDetailsLoaded;
            ServicesContainer.GoogleBillingService.TransactionCompleted -= GoogleBillingService_TransactionCompleted;

            UnRegisterEvents();
        }

        private void RegisterEvents()
        {
            // UpgradeDialog is only non-null after InitializeData, which OnCreate runs before
            // OnStart calls this method.
            UpgradeDialog.OnUpgradeButtClicked += UpgradeDialog_UpgradeButtClicked;

            aboutOptionsAdapter.ItemClick += AboutOptionsAdapter_ItemClick;
            backButton.SetOnClickListener(this);
        }

        private void UnRegisterEvents()
        {
            UpgradeDialog.OnUpgradeButtClicked -= UpgradeDialog_UpgradeButtClicked;

            aboutOptionsAdapter.ItemClick -= AboutOptionsAdapter_ItemClick;
            // Passing null removes the listener, so the button no longer holds a reference to this
            // activity.
            backButton.SetOnClickListener(null);
        }

        private void GoogleBillingService_TransactionCompleted(object sender, BillingResult e)
        {
            // ItemAlreadyOwned counts as success, so a user who already owns the product still
            // gets the license flag set and sees the thank-you dialog. A null result logs an empty
            // code, because e?.ResponseCode is null.
            if (e == null ||
                (e.ResponseCode != BillingResponseCode.Ok && e.ResponseCode != BillingResponseCode.ItemAlreadyOwned))
            {
                Serilog.Log.Warning($"Purchase not completed: {e?.ResponseCode}");
                return;
            }

            // Sets the shared flag that InitializeData reads when it picks the app name.
            CommonPageData.IsAnyLicensePurchased = true;

            // The dialog is posted to the UI thread in case the billing callback runs on another
            // thread.
            RunOnUiThread(() =>
            {
                ShowPurchaseSuccessDialog();
            });
        }

        private void GoogleBillingService_SkuDetailsLoaded(object sender, IList<ProductDetails> skuDetails)
        {
            // The list of loaded products is not used. The purchase goes to whatever product the
            // billing service holds as its current one.
            ServicesContainer.GoogleBillingService.PurchaseCurrentProduct(this);
        }

        private void GoogleBillingService_BillingServiceConnnected(object sender, (BillingClient, string) e)
        {
            // Item2 is the product type string given to StartBillingService. "inapp" loads
            // one-time products and any other value loads subscriptions. If the client is not
            // ready, nothing is loaded and the chain stops here.
            if (e.Item1.IsReady)
            {
                if (e.Item2 == "inapp")
                {
                    ServicesContainer.GoogleBillingService.LoadOneTimeAddOnProducts();
                }
                else
                {
                    ServicesContainer.GoogleBillingService.LoadSubscriptionAddOnProducts();
                }
            }
        }

        void RegisterControls()
        {
            versionTextView = FindViewById<TextView>(Resource.Id.aboutVersion);
            appNameTextView = FindViewById<TextView>(Resource.Id.About_AppName);
            webURLTextView = FindViewById<TextView>(Resource.Id.aboutWebURL);
            // Makes links inside the text view's text respond to taps.
            webURLTextView.MovementMethod = LinkMovementMethod.Instance;
            backButton = FindViewById<ImageButton>(Resource.Id.AboutBackButtonId);
            aboutOptionsRecyclerView = FindViewById<RecyclerView>(Resource.Id.about_options_recyclerView);

            aboutOptionsAdapter = new AboutOptionsAdapter(this);
            // A span count of 1 gives a single-column list.
            aboutOptionsGridLayoutView = new GridLayoutManager(this, 1);
            aboutOptionsRecyclerView.SetLayoutManager(aboutOptionsGridLayoutView);
            aboutOptionsRecyclerView.SetAdapter(aboutOptionsAdapter);
        }

        void InitializeData()
        {
            // Appends to the text the layout already holds. For example, a label of "Version"
            // becomes "Version 4.2.2". Running this more than once would append the number again.
            versionTextView.Text = versionTextView.Text + " 4.2.2";

            // Read only once, when the activity is created.
            appNameTextView.Text = CommonPageData.IsAnyLicensePurchased ? "Duplicates Cleaner Prime" : "Duplicates Cleaner";

            var benefitsList = new List<BenefitsModel>();
            // Each string in the Benefits array becomes one row with a check icon, kept in array
            // order. An empty array gives the dialog an empty list.
            var benefitsArr = Resources.GetStringArray(Resource.Array.Benefits);
            foreach (var benefit in benefitsArr)
            {
                var item = new BenefitsModel()
                {
                    CheckIconImage = Resource.Drawable.check_icon,
                    Title = benefit
                };

                benefitsList.Add(item);
            }

            UpgradeDialog = new UpgradeDialogFragment(benefitsList);
        }

        private void AboutOptionsAdapter_ItemClick(object sender, AboutOptionsAdapter.AboutOptionsAdapterClickEventArgs e)
        {
            var position = e.Position;
            var item = aboutOptionsAdapter.GetItem(position);

            // A null item is ignored. Ids 1 to 6 each map to one action, and any other id does
            // nothing.
            if (item != null)
            {
                switch (item.Id)
                {
                    case 1:
                        UpgradeButton_Click();
                        break;
                    case 2:
                        UserGuideButton_Click();
                        break;
                    case 3:
                        PJAdvertButton_Click();
                        break;
                    case 4:
                        DCAdvertButton_Click();
                        break;
                    case 5:
                        NewsButton_Click();
                        break;
                    case 6:
                        SupportButton_Click();
                        break;
                }
            }
        }

        void ShowPurchaseSuccessDialog()
        {
            var okText = Resources.GetText(Resource.String.ok_text);

            AlertDialog.Builder alertPurchaseSuccess = new AlertDialog.Builder(this);
            // The ?? "" fallbacks keep a null resource text from reaching SetTitle and SetMessage.
            alertPurchaseSuccess.SetTitle(Resources.GetText(Resource.String.thankyou_text) ?? "");
            alertPurchaseSuccess.SetMessage(Resources.GetText(Resource.String.purchase_success_text) ?? "");
            // The dialog can't be cancelled, so it closes only through its OK button, whose
            // handler is empty and just dismisses it.
            alertPurchaseSuccess.SetCancelable(false);
            alertPurchaseSuccess.SetPositiveButton(okText, (c, ev) =>
            {

            });
            alertPurchaseSuccess.Create();
            alertPurchaseSuccess.Show();
        }

        /// <summary>
        /// Asks for one product id with type "inapp", so
        /// GoogleBillingService_BillingServiceConnnected takes the one-time products branch.
        /// </summary>
        private void UpgradeDialog_UpgradeButtClicked() => ServicesContainer.GoogleBillingService.StartBillingService(this, new List<string>() { "dc_prime_one_time_purchase" }, "inapp");

        /// <summary>
        /// nameof gives the tag "UpgradeDialog", which is used both as the fragment tag and in the
        /// log messages.
        /// </summary>
        private void UpgradeButton_Click() => SafeShowDialog(UpgradeDialog, nameof(UpgradeDialog));

        void UserGuideButton_Click()
        {
            // If no installed app can open the link, StartActivity throws and the user sees the
            // can't-launch dialog instead of a crash. The other link handlers follow the same
            // pattern.
            try
            {
                Intent intent = new Intent(Intent.ActionView);
                intent.SetData(Uri.Parse("https://helpdesk.example/kb/article/13/scan-for-duplicates"));
                StartActivity(intent);
            }
            catch (Exception)
            {
                ShowLaunchFailed();
            }
        }

        void SupportButton_Click()
        {
            try
            {
                Intent intent = new Intent(Intent.ActionView);
                intent.SetData(Uri.Parse("https://helpdesk.example/"));
                StartActivity(intent);
            }
            catch (Exception)
            {
                ShowLaunchFailed();
            }
        }

        void NewsButton_Click()
        {
            try
            {
                Intent intent = new Intent(Intent.ActionView);
                intent.SetData(Uri.Parse("https://vendor.example/blog/category/duplicates-cleaner/"));
                StartActivity(intent);
            }
            catch (Exception)
            {
                ShowLaunchFailed();
            }
        }

        void DCAdvertButton_Click()
        {
            try
            {
                Intent intent = new Intent(Intent.ActionView);
                intent.SetData(Uri.Parse("https://www.microsoft.com/en-us/p/duplicates-cleaner/9pmxpz18cz49?ocid=badge"));
                StartActivity(intent);
            }
            catch (Exception)
            {
                ShowLaunchFailed();
            }
        }

        /// <summary>
        /// A two-step flow: this dialog comes first, and its button then opens the store listing
        /// through TakeUserToPJListing. It has only a positive button and can't be cancelled, so
        /// that button is the only way to close it.
        /// </summary>
        void PJAdvertButton_Click()
        {
            var advertTitle = Resources.GetText(Resource.String.try_pdfJack_alert_title);
            var advertMessage = Resources.GetText(Resource.String.try_pdfJack_alert_message);
            var advertPositiveBtnText = Resources.GetText(Resource.String.try_pdfJack_alert_positive_button);

            AlertDialog.Builder alertPJNotify = new AlertDialog.Builder(this);
            alertPJNotify.SetTitle(advertTitle ?? "");
            alertPJNotify.SetMessage(advertMessage ?? "");
            alertPJNotify.SetCancelable(false);
            alertPJNotify.SetPositiveButton(advertPositiveBtnText ?? "", (senderAlert, args) =>
            {
                TakeUserToPJListing();
            });
            alertPJNotify.Create();
            alertPJNotify.Show();
        }

        void TakeUserToPJListing()
        {
            try
            {
                Intent intent = new Intent(Intent.ActionView);
                intent.SetData(Uri.Parse("https://apps.microsoft.com/store/detail/pdf-jack/9NBLGGH1P3P6?hl=en-us&gl=us&rtc=1"));
                StartActivity(intent);
            }
            catch (Exception)
            {
                ShowLaunchFailed();
            }
        }

        /// <summary>
        /// The user sees this dialog when a link can't be opened. Unlike the other dialogs it can
        /// be cancelled and has no null fallbacks on its texts.
        /// </summary>
        void ShowLaunchFailed()
        {
            var cantLaunchTitle = Resources.GetText(Resource.String.cant_launch_title);
            var cantLaunchMssg = Resources.GetText(Resource.String.cant_launch_externalurl_message);
            var okText = Resources.GetText(Resource.String.ok_text);

            AlertDialog.Builder alertCantLaunchUrl = new AlertDialog.Builder(this);
            alertCantLaunchUrl.SetTitle(cantLaunchTitle);
            alertCantLaunchUrl.SetMessage(cantLaunchMssg);
            alertCantLaunchUrl.SetPositiveButton(okText, (c, ev) =>
            {

            });
            alertCantLaunchUrl.Create();
            alertCantLaunchUrl.Show();
        }

        public void OnClick(View v)
        {
            if (v != null)
            {
                // The back button is the only view registered with this listener, so other ids are
                // ignored.
                if (v.Id == backButton.Id)
                {
                    Finish();
                }
            }
        }

        bool CanShowDialog()
        {
            // All three checks must pass. Once the fragment manager has saved its state, showing a
            // fragment throws IllegalStateException.
            return !this.IsFinishing &&
            !this.IsDestroyed &&
            !this.SupportFragmentManager.IsStateSaved;
        }

        void SafeShowDialog(AndroidX.Fragment.App.DialogFragment dialog, string tag = null)
        {
            if (!CanShowDialog())
            {
                Serilog.Log.Warning("Cannot show dialog - Activity state is not valid");
                return;
            }

            // The same fragment instance can't be added twice, for example after a quick double
            // tap on the upgrade option.
            if (dialog.IsAdded)
            {
                Serilog.Log.Warning($"Dialog {tag} is already added");
                return;
            }

            try
            {
                dialog.Show(SupportFragmentManager, tag);
            }
            catch (Java.Lang.IllegalStateException javaex)
            {
                Serilog.Log.Error($"Failed to show dialog: {javaex.Message}");
            }
        }
    }
}
