using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DCAndroidPort.Adapters;
using DCAndroidPort.Models;
using Google.Android.Material.BottomSheet;
using System;
using System.Collections.Generic;

namespace DCAndroidPort.Fragments
{
	/// <summary>
	/// A dialog fragment, which is a dialog box that can be shown on top of an existing <see cref="Android.App.Activity">activity</see>.
	/// </summary>
	class SelectFilterDialogFragment : BottomSheetDialogFragment, View.IOnClickListener
	{
		private TextView TitleText;
		private RecyclerView Recycler;
		private LinearLayoutManager LayoutManager;
		private SelectFilterAdapter Adapter;
		public FrameLayout btnApply;

		public event EventHandler<SelectFilterModel> ItemClick;

		public List<SelectFilterModel> Items { get; set; }

		/// <summary>
		/// The list is passed to the adapter unchanged in OnViewCreated.
		/// </summary>
		public SelectFilterDialogFragment(List<SelectFilterModel> items)
		{
			Items = items;
		}

		/// <summary>
		/// Called to have the fragment create its user interface view.
		/// </summary>
		/// <param name="inflater">The inflater.</param>
		/// <param name="container">The container.</param>
		/// <param name="savedInstanceState">A saved instance state.</param>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			if (inflater == null)
				return null;

			return inflater.Inflate(Resource.Layout.dialog_select_filter, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			TitleText = view.FindViewById<TextView>(Resource.Id.selectFiltersText);
			// The title text comes from a string resource, not from the layout.
			var selectFilterText = Resources.GetText(Resource.String.selectFilterText);
			TitleText.Text = selectFilterText;

			Recycler = (RecyclerView)view.FindViewById(Resource.Id.recyclerView);
			btnApply = view.FindViewById<FrameLayout>(Resource.Id.btnApply);
			Adapter = new SelectFilterAdapter(Items);
			LayoutManager = new LinearLayoutManager(Context);
			Recycler.SetLayoutManager(LayoutManager);
			Recycler.SetAdapter(Adapter);

			btnApply.SetOnClickListener(this);
		}

        public void OnClick(View v)
        {
			// The ID check limits this branch to the Apply button even if other views later share
			// this listener.
			if (v.Id == btnApply.Id)
			{
				// The selection is read only when Apply is pressed, and handlers get exactly what
				// GetSelectedItem returns before the sheet closes.
				var selected = Adapter.GetSelectedItem();
				ItemClick?.Invoke(this, selected);
				Dismiss();
			}
		}
    }
}
