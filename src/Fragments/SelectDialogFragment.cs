/*
 * Shows the given list of settings options in a bottom sheet and reports which one the user
 * picked. OnCreateView inflates the layout, and OnViewCreated binds a RecyclerView to an
 * ItemOptionsAdapter built from Items and the Click callback. Click raises ItemClick and then
 * dismisses the sheet.
 */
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
	class SelectDialogFragment : BottomSheetDialogFragment
	{
		private RecyclerView MRecycler;
		private LinearLayoutManager LayoutManager;
		private ItemOptionsAdapter MAdapter;

		public List<SettingsOptionsModel> Items { get; set; }

		public event EventHandler<object> ItemClick;

		public SelectDialogFragment(List<SettingsOptionsModel> items)
		{
			Items = items;
		}
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			if (inflater == null)
				return null;

			return inflater.Inflate(Resource.Layout.action_filter, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
			MRecycler = (RecyclerView)view.FindViewById(Resource.Id.recyclerView);
			MAdapter = new ItemOptionsAdapter(Activity,Items, Click);
			LayoutManager = new LinearLayoutManager(Context);
			MRecycler.SetLayoutManager(LayoutManager);
			MRecycler.SetAdapter(MAdapter);
		}

		/// <summary>
		/// The adapter calls this with the picked item, which is passed unchanged to ItemClick
		/// subscribers before Dismiss is called.
		/// </summary>
		private void Click(object args)
		{
			ItemClick?.Invoke(this, args);
			Dismiss();
		}
	}
}
