/*
 * Bottom-sheet upgrade dialog that lists benefit items in a RecyclerView and offers Buy and Later
 * buttons. OnCreateDialog attaches DialogInterfaceOnShowListener so the sheet opens fully
 * expanded. OnViewCreated then binds the views, shows the buy label with the stored one-time price
 * and registers the fragment as the click listener for both buttons. Every click dismisses the
 * sheet, and only Buy then raises OnUpgradeButtClicked.
 */
using Android.OS;
using Android.Views;
using Android.Content;
using Google.Android.Material.BottomSheet;
using Android.Widget;
using System;
using System.Collections.Generic;
using DCAndroidPort.Models;
using AndroidX.RecyclerView.Widget;
using DCAndroidPort.Adapters;
using AndroidX.Fragment.App;
using static Android.Provider.DocumentsContract;
using DCAndroidPort.Activities;
using Xamarin.Essentials;
using Android.Views.InputMethods;

//Upgrade dialog also works as dialog fragment
namespace DCAndroidPort.Fragments
{
    internal class UpgradeDialogFragment : BottomSheetDialogFragment, View.IOnClickListener
    {
        private RecyclerView MRecycler;
        private LinearLayoutManager LayoutManager;
        private BenefitsAdapter benefitsAdapter;
        public FrameLayout btnBuy;
        public FrameLayout btnLater;
        public LinearLayout mainLayout;
        private TextView buybuttonTextView;
        public List<BenefitsModel> Items { get; set; }

        public event EventHandler<string> ItemClick;
        /// <summary>
        /// Raised with no arguments, only when Buy is clicked and after the dialog has been
        /// dismissed.
        /// </summary>
        internal event DataLayer.UpgradeDialogControl_OkButtClick OnUpgradeButtClicked;

        public UpgradeDialogFragment(List<BenefitsModel> items)
        {
            Items = items;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (inflater == null)
            {
                // Without an inflater no view is created, so OnViewCreated does not run.
                return null;
            }

            return inflater.Inflate(Resource.Layout.updateBottomsheet, container, false);
        }



        public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = (BottomSheetDialog)base.OnCreateDialog(savedInstanceState);

            dialog.SetOnShowListener(new DialogInterfaceOnShowListener(dialog));

            return dialog;
        }
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            btnLater = view.FindViewById<FrameLayout>(Resource.Id.btnLater);
            btnBuy = view.FindViewById<FrameLayout>(Resource.Id.btnBuy);

            MRecycler = (RecyclerView)view.FindViewById(Resource.Id.mRecycler);
            mainLayout = view.FindViewById<LinearLayout>(Resource.Id.mainLayout);
            buybuttonTextView = view.FindViewById<TextView>(Resource.Id.buybuttonTextView);

            // If no price has been stored, the label ends with a trailing space. If Resources is
            // null, only the space and the price remain.
            buybuttonTextView.Text = Resources?.GetText(Resource.String.button_buy) + " " + DataLayer.CommonPageData.OneTimePriceFormatted;

            benefitsAdapter = new BenefitsAdapter(Items);
            LayoutManager = new LinearLayoutManager(Context);

            MRecycler.SetLayoutManager(LayoutManager);
            MRecycler.SetAdapter(benefitsAdapter);
            btnBuy.SetOnClickListener(this);
            btnLater.SetOnClickListener(this);
        }

        public void OnClick(View v)
        {
            // Dismiss runs first for both buttons, and the event is raised afterwards, so handlers
            // run while the sheet is already closing.
            Dismiss();
            if (v.Id == btnBuy.Id)
            {
                OnUpgradeButtClicked?.Invoke();
            }
        }
    }

    /// <summary>
    /// Expands the bottom sheet when the dialog is shown, so it does not open at its collapsed
    /// height.
    /// </summary>
    public class DialogInterfaceOnShowListener : Java.Lang.Object, IDialogInterfaceOnShowListener
    {

        private BottomSheetDialog dialog;

        public DialogInterfaceOnShowListener(BottomSheetDialog dialog)
        {
            this.dialog = dialog;
        }
        public void OnShow(IDialogInterface dialogInterface)
        {
            // design_bottom_sheet is the Material library's container id for the sheet. If it is
            // not found, the sheet keeps its default state.
            var bottomSheet = ((BottomSheetDialog)dialogInterface).FindViewById<FrameLayout>(Resource.Id.design_bottom_sheet);
            if (bottomSheet != null)
            {
                BottomSheetBehavior.From(bottomSheet).State = BottomSheetBehavior.StateExpanded;
            }
        }
    }

}
