/*
 * Lets the user choose one sort field and direction from a bottom sheet, and reports that choice
 * when Apply is pressed. Five SortFilterModel entries, one per field, hold the state. Ten
 * SelectableItemView controls, an ascending and a descending one per field, display it. Every
 * click goes through OnClick, which updates the models through SelectSortByItem and then redraws
 * all ten controls with LoadSortByItems; Apply raises ItemClick with SelectedSort and dismisses
 * the sheet.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DCAndroidPort.CustomControls;
using DCAndroidPort.DataLayer;
using DCAndroidPort.Models;
using Google.Android.Material.BottomSheet;
using System;
using System.Collections.Generic;

namespace DCAndroidPort.Fragments
{
    /// <summary>
    /// A dialog fragment, which is a dialog box that can be shown on top of an existing <see cref="Android.App.Activity">activity</see>.
    /// </summary>
    class SortFilterDialogFragment : BottomSheetDialogFragment, View.IOnClickListener
    {
        /// <summary>
        /// Assigned in OnViewCreated; OnClick reads its Id, so the view must exist before any click
        /// is handled.
        /// </summary>
        public FrameLayout btnApply;
        /// <summary>
        /// The sort state, one model per field. OnClick and LoadSortByItems address entries by
        /// position: 0 is Size, 1 NameLength, 2 NameAlphabetical, 3 Path and 4 DateCreated.
        /// Reordering this list would pair the controls with the wrong field. Every entry starts at
        /// None, so a new fragment shows nothing selected.
        /// </summary>
        private List<SortFilterModel> sortByTypes = new List<SortFilterModel>() {
                new SortFilterModel{ FieldType = SortFieldType.Size, Type = SortByType.None } ,
                new SortFilterModel{ FieldType = SortFieldType.NameLength, Type = SortByType.None },
                new SortFilterModel{ FieldType = SortFieldType.NameAlphabetical, Type = SortByType.None },
                new SortFilterModel{ FieldType = SortFieldType.Path, Type = SortByType.None },
                new SortFilterModel{ FieldType = SortFieldType.DateCreated, Type = SortByType.None }
        };


        /// <summary>
        /// Two controls per field, each pair showing the Ascending and Descending state of one
        /// sortByTypes entry.
        /// </summary>
        public SelectableItemView sizeAscending,
                                    sizeDescending,
                                    nameLengthAscending,
                                    nameLengthDescending,
                                    nameAlphabeticalAscending,
                                    nameAlphabeticalDescending,
                                    pathAscending,
                                    pathDescending,
                                    dateCreatedAscending,
                                    dateCreatedDescending;
        /// <summary>
        /// The model last chosen through SelectSortByItem, or null if no option has been clicked
        /// yet. Setting it from outside does not change sortByTypes, so the controls will not show
        /// that value.
        /// </summary>
        public SortFilterModel SelectedSort { get; set; }

        public event EventHandler<SortFilterModel> ItemClick;

        /// <summary>
        /// Android re-creates fragments through a public parameterless constructor, so all state
        /// here starts from the field initializers.
        /// </summary>
        public SortFilterDialogFragment()
        {
        }

        /// <summary>
        /// Called to have the fragment create its user interface view.
        /// </summary>
        /// <param name="inflater">The inflater.</param>
        /// <param name="container">The container.</param>
        /// <param name="savedInstanceState">A saved instance state.</param>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Without an inflater no view is built, and the fragment has no content.
            if (inflater == null)
                return null;
            return inflater.Inflate(Resource.Layout.dialog_sort_filter, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            // Controls are looked up here because the layout only exists once OnCreateView has
            // returned it.
            base.OnViewCreated(view, savedInstanceState);
            // Get our button from the layout resource.
            // And attach an event to it
            btnApply = view.FindViewById<FrameLayout>(Resource.Id.btnApply);
            //for Filter type Size
            sizeAscending = view.FindViewById<SelectableItemView>(Resource.Id.sizeAscending);
            sizeDescending = view.FindViewById<SelectableItemView>(Resource.Id.sizeDescending);
            //for Filter tpye NameLength
            nameLengthAscending = view.FindViewById<SelectableItemView>(Resource.Id.nameLengthAscending);
            nameLengthDescending = view.FindViewById<SelectableItemView>(Resource.Id.nameLengthDescending);
            //for Filter type Name
            nameAlphabeticalAscending = view.FindViewById<SelectableItemView>(Resource.Id.nameAlphabeticalAscending);
            nameAlphabeticalDescending = view.FindViewById<SelectableItemView>(Resource.Id.nameAlphabeticalDescending);
            //for Filter type Path
            pathAscending = view.FindViewById<SelectableItemView>(Resource.Id.pathAscending);
            pathDescending = view.FindViewById<SelectableItemView>(Resource.Id.pathDescending);
            //for Filter type Date Created
            dateCreatedAscending = view.FindViewById<SelectableItemView>(Resource.Id.dateCreatedAscending);
            dateCreatedDescending = view.FindViewById<SelectableItemView>(Resource.Id.dateCreatedDescending);
            //register all controls click event.
            btnApply.SetOnClickListener(this);
            // The Apply button and all ten options share this fragment as their listener, and
            // OnClick tells them apart by view id.
            sizeAscending.SetOnClickListener(this);
            sizeDescending.SetOnClickListener(this);
            nameLengthAscending.SetOnClickListener(this);
            nameLengthDescending.SetOnClickListener(this);
            nameAlphabeticalAscending.SetOnClickListener(this);
            nameAlphabeticalDescending.SetOnClickListener(this);
            pathAscending.SetOnClickListener(this);
            pathDescending.SetOnClickListener(this);
            dateCreatedAscending.SetOnClickListener(this);
            dateCreatedDescending.SetOnClickListener(this);

            // The labels are read once and reused, so the eight non-date controls share the
            // generic ascending and descending strings.
            var ascendingTextCreated = Resources.GetText(Resource.String.ascendingText);
            var descendingTextCreated = Resources.GetText(Resource.String.descendingText);

            var dateCreatedAscendingTextCreated = Resources.GetText(Resource.String.ascendingDateText);
            var dateCreatedDescendingTextCreated = Resources.GetText(Resource.String.descendingDateText);

            sizeAscending.SetText(ascendingTextCreated);
            sizeDescending.SetText(descendingTextCreated);
            nameLengthAscending.SetText(ascendingTextCreated);
            nameLengthDescending.SetText(descendingTextCreated);
            nameAlphabeticalAscending.SetText(ascendingTextCreated);
            nameAlphabeticalDescending.SetText(descendingTextCreated);
            pathAscending.SetText(ascendingTextCreated);
            pathDescending.SetText(descendingTextCreated);
            dateCreatedAscending.SetText(dateCreatedAscendingTextCreated);
            dateCreatedDescending.SetText(dateCreatedDescendingTextCreated);

            // Draws the initial state; with every Type still None, all ten controls start
            // unselected.
            LoadSortByItems();
        }

        /// <summary>
        /// Rebuilds every control's selected state from sortByTypes, so the screen mirrors the
        /// models rather than the last clicked view. A control is selected only when its entry's
        /// Type matches its direction, so at most one control of each pair is selected.
        /// </summary>
        private void LoadSortByItems()
        {
            sizeAscending.SetSelect(sortByTypes[0].Type == SortByType.Ascending);
            sizeDescending.SetSelect(sortByTypes[0].Type == SortByType.Descending);
            nameLengthAscending.SetSelect(sortByTypes[1].Type == SortByType.Ascending);
            nameLengthDescending.SetSelect(sortByTypes[1].Type == SortByType.Descending);
            nameAlphabeticalAscending.SetSelect(sortByTypes[2].Type == SortByType.Ascending);
            nameAlphabeticalDescending.SetSelect(sortByTypes[2].Type == SortByType.Descending);
            pathAscending.SetSelect(sortByTypes[3].Type == SortByType.Ascending);
            pathDescending.SetSelect(sortByTypes[3].Type == SortByType.Descending);
            dateCreatedAscending.SetSelect(sortByTypes[4].Type == SortByType.Ascending);
            dateCreatedDescending.SetSelect(sortByTypes[4].Type == SortByType.Descending);
        }
        /// <summary>
        /// Makes current the only active sort. Every entry is cleared to None before current gets
        /// newType, so at most one of the five models is non-None afterwards. Example: with Size
        /// Ascending active, clicking Path Descending clears Size, sets sortByTypes[3].Type to
        /// Descending and points SelectedSort at that entry.
        /// </summary>
        private void SelectSortByItem(SortFilterModel current, SortByType newType)
        {
            sortByTypes.ForEach(x => x.Type = SortByType.None);
            if (newType == current.Type)
                return;
            current.Type = newType;
            SelectedSort = current;
        }

        /// <summary>
        /// Either applies the current choice, or maps the clicked control to an entry index and
        /// direction that must follow the sortByTypes order.
        /// </summary>
        public void OnClick(View v)
        {
            if (v.Id == btnApply.Id)
            {
                // SelectedSort is null if Apply is pressed before any option, so subscribers
                // receive null in that case.
                ItemClick?.Invoke(this, SelectedSort);
                Dismiss();
            }
            else if (v.Id == sizeAscending.Id)
                SelectSortByItem(sortByTypes[0], SortByType.Ascending);
            else if (v.Id == sizeDescending.Id)
                SelectSortByItem(sortByTypes[0], SortByType.Descending);
            else if (v.Id == nameLengthAscending.Id)
                SelectSortByItem(sortByTypes[1], SortByType.Ascending);
            else if (v.Id == nameLengthDescending.Id)
                SelectSortByItem(sortByTypes[1], SortByType.Descending);
            else if (v.Id == nameAlphabeticalAscending.Id)
                SelectSortByItem(sortByTypes[2], SortByType.Ascending);
            else if (v.Id == nameAlphabeticalDescending.Id)
                SelectSortByItem(sortByTypes[2], SortByType.Descending);
            else if (v.Id == pathAscending.Id)
                SelectSortByItem(sortByTypes[3], SortByType.Ascending);
            else if (v.Id == pathDescending.Id)
                SelectSortByItem(sortByTypes[3], SortByType.Descending);
            else if (v.Id == dateCreatedAscending.Id)
                SelectSortByItem(sortByTypes[4], SortByType.Ascending);
            else if (v.Id == dateCreatedDescending.Id)
                SelectSortByItem(sortByTypes[4], SortByType.Descending);

            // Runs after every click, Apply included, so the ten controls are redrawn from the
            // updated models; a click on any other view only redraws.
            LoadSortByItems();
        }
    }
}
