using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DCAndroidPort.Adapters;
using DCAndroidPort.DataLayer;
using DCAndroidPort.Models;
using DCAndroidPort.Utilities;
using Google.Android.Material.BottomSheet;
using System;
using System.Linq;


namespace DCAndroidPort.Fragments
{
	/// <summary>
	/// A dialog fragment, which is a dialog box that can be shown on top of an existing <see cref="Android.App.Activity">activity</see>.
	/// </summary>
	class CustomExtensionDialogFragment : BottomSheetDialogFragment, View.IOnClickListener
	{
		private EditText editText;
		private TextView errorTextBlock;
		private FrameLayout btnSave;
		private GridLayoutManager customExtensionsLayoutManager;
		private RecyclerView customExtensionsRecyclerView;
		private ExtensionsAdapter ExtensionsAdapter;

		public event EventHandler<string> ItemClick;

		/// <summary>
		/// Called immediately after the fragment is created.
		/// </summary>
		/// <param name="view">The view.</param>
		/// <param name="savedInstanceState">A saved instance state.</param>
		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
			// Get our button from the layout resource.
			// And attach an event to it
			editText = view.FindViewById<EditText>(Resource.Id.customExtensionEditText);
			errorTextBlock = view.FindViewById<TextView>(Resource.Id.errorTextBlock);
			btnSave = view.FindViewById<FrameLayout>(Resource.Id.btnSave);
            customExtensionsRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.customExtensionsRecyclerView);

            ExtensionsAdapter = new ExtensionsAdapter();
            customExtensionsLayoutManager = new GridLayoutManager(view.Context, 2);
			customExtensionsRecyclerView.SetLayoutManager(customExtensionsLayoutManager);
			customExtensionsRecyclerView.SetAdapter(ExtensionsAdapter);

			// Runs after the adapter is created, because LoadCustomExtensions writes into its
			// Items.
			LoadCustomExtensions();
			btnSave.SetOnClickListener(this);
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

			return inflater.Inflate(Resource.Layout.custom_extension_view, container, false);
		}

		/// <summary>
		/// Seeds the list from the persisted extensions string, and a null parse result leaves the
		/// list empty.
		/// </summary>
		private void LoadCustomExtensions()
		{
			var extensions = FileUtility.GetExtensions(CommonPageData.CustomExtensionsData);
			if(extensions != null)
			{
				ExtensionsAdapter.Items.AddRange(extensions);
				ExtensionsAdapter.NotifyDataSetChanged();
			}
		}
        public void OnClick(View v)
        {
			if (v.Id == btnSave.Id)
			{
				// Accepts letters and digits separated by single commas, with one optional leading
				// comma: "JPG,HEIF" and ",png" pass, while "JPG,", "JPG, HEIF" and ".jpg" fail.
				if (System.Text.RegularExpressions.Regex.IsMatch(editText.Text, "^,?[A-Za-z0-9]+(,[A-Za-z0-9]+)*$"))
				{
					var extensions = FileUtility.GetExtensions(editText.Text);
					foreach (var item in extensions)
					{
						// Skips entries already listed, so repeating an extension adds no second
						// row.
						if (!ExtensionsAdapter.Items.Contains(item))
						{
							ExtensionsAdapter.Items.Add(item);
							// Notifies one insert at the new last index instead of refreshing the
							// whole list.
							ExtensionsAdapter.NotifyItemInserted(ExtensionsAdapter.Items.Count - 1);
						}
					}
					// Persists the whole list after every valid save, replacing the previously
					// stored string.
					CommonPageData.CustomExtensionsData = FileUtility.ExtensionsToStringConverter(ExtensionsAdapter.Items);
					editText.Text = string.Empty;
					errorTextBlock.Text = string.Empty;
				}
				else
					errorTextBlock.Text = "Please enter correct format (ex: JPG,HEIF)";
			}
		}
    }
}
