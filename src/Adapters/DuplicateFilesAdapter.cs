/*
 * Renders a flat list of duplicate-scan results in which group separator items and file items are
 * interleaved. GetItemViewType picks a header or file type per item, and OnCreateViewHolder
 * inflates the matching holder. Headers show a localized "set" label plus the item ID. File rows
 * show name, formatted size, last write time read from disk at bind time, path, a thumbnail chosen
 * by the globally selected scan type, and a checked state. Checkbox and view-file clicks from file
 * holders are re-raised as adapter events, and RemoveItem deletes one item and notifies
 * RecyclerView of that position.
 */
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Request;
using DCAndroid.Data.Models;
using DCAndroidPort.DataLayer;
using DCAndroidPort.Utilities;
using DCAndroidPort.ViewHolders;
using System.Globalization;


namespace DCAndroidPort.Adapters
{
    /// <summary>
    /// Shared payload for both CheckboxClick and ViewFileClick.
    /// </summary>
    public class DuplicateFilesAdapterClickEventArgs : EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
    }

    internal class DuplicateFilesAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// OnCreateViewHolder treats only 0 as a header; any other value yields a file row.
        /// </summary>
        private const int GroupHeaderViewType = 0;
        private const int FileItemViewType = 1;

        /// <summary>
        /// The constructor already substitutes an empty list for null, so this reads zero only on
        /// empty input.
        /// </summary>
        public override int ItemCount => (null != DupeItems) ? DupeItems.Count : 0;
        private readonly List<DuplicateItemModel> DupeItems;
        private readonly Context Context;
        private int ViewType;

        public event EventHandler<DuplicateFilesAdapterClickEventArgs> CheckboxClick;
        public event EventHandler<DuplicateFilesAdapterClickEventArgs> ViewFileClick;

        // Glide options for small, center-cropped list thumbnails.
        private readonly RequestOptions thumbOptions = new RequestOptions()
            .Override(60, 60)
            .CenterCrop()
            .Placeholder(Resource.Drawable.ic_doc_image_placeholder)
            .Error(Resource.Drawable.ic_doc_image_placeholder);

        public DuplicateFilesAdapter(Context context, List<DuplicateItemModel> dupeItems)
        {
            Context = context;
            // A non-null list is kept by reference, so RemoveItem also removes entries from the
            // caller's list.
            DupeItems = dupeItems ?? [];
        }


        /// <summary>
        /// IndexOf finds the first entry equal to item under the model's Equals. If nothing is
        /// found, or item is null, the list and view are left unchanged.
        /// </summary>
        public void RemoveItem(DuplicateItemModel item)
        {
            if (item != null)
            {
                int position = DupeItems.IndexOf(item);
                if (position >= 0)
                {
                    DupeItems.RemoveAt(position);
                    // Only that row is animated out, and every later item's position drops by one.
                    // For example, removing index 4 of 10 leaves 9 items, and the old index 5
                    // becomes 4.
                    NotifyItemRemoved(position);
                }
            }
        }

        public DuplicateItemModel GetSelectedItem(int position) => DupeItems[position];

        private void CheckboxClickEvent(DuplicateFilesAdapterClickEventArgs args) => CheckboxClick?.Invoke(this, args);
        private void ViewFileClickEvent(DuplicateFilesAdapterClickEventArgs args) => ViewFileClick?.Invoke(this, args);

        /// <summary>
        /// A null entry is reported as a file row; OnBindViewHolder then returns early without
        /// filling it.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var item = DupeItems[position];
            if (item == null) return FileItemViewType;

            ViewType = item.IsGroupSeperatorItem
                ? GroupHeaderViewType
                : FileItemViewType;

            return ViewType;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Header rows get no click callbacks; only file rows are wired to the two click
            // events.
            if (viewType == GroupHeaderViewType)
            {
                var grpItem = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.row_dupe_grp_header, parent, false);
                return new DuplicateSetHeaderViewHolder(grpItem);
            }
            else
            {
                var fileItem = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.row_duplicate_files, parent, false);
                var fileViewHolder = new DuplicateFileViewHolder(fileItem, CheckboxClickEvent, ViewFileClickEvent);
                return fileViewHolder;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = DupeItems[position];
            if (item == null) return;






            if (holder is DuplicateSetHeaderViewHolder setHeaderViewHolder)
            {
                string set = Context.Resources.GetText(Resource.String.set);
                // For example, an item with ID 3 displays the localized set word followed by " 3".
                setHeaderViewHolder.SetCountHeader.Text = $"{set} {DupeItems[position].ID}";
            }
            else if (holder is DuplicateFileViewHolder fileViewHolder)
            {
                var fileItem = DupeItems[position];
                if (fileItem != null)
                {
                    string size = Context.Resources.GetText(Resource.String.size);
                    string lastModified = Context.Resources.GetText(Resource.String.last_modified);
                    fileViewHolder.Title.Text = fileItem.Name;
                    // The formatted size is wrapped in parentheses after the localized label.
                    fileViewHolder.Size.Text = $"{size} ({FileUtility.GetFileSizeInFormat(fileItem.Size)})";
                    // A missing file can yield a placeholder default date instead of an error.
                    fileViewHolder.LastModified.Text = $"{lastModified} - ({File.GetLastWriteTime(fileItem.Path).ToString("MMMM dd, yyyy - hh:mm tt", CultureInfo.InvariantCulture)})";
                    // A null path is shown as empty text.
                    fileViewHolder.FilePath.Text = fileItem.Path ?? "";

                    // Image and video scans load a thumbnail from the file's own path, while the
                    // other known scan types load a fixed drawable. Any other value leaves the
                    // image view as the recycled holder had it.
                    switch (CommonPageData.SelectedScanType)
                    {
                        case CommonPageData.ScanType.ImageScan:
                            Glide.With(Context).Load(fileItem.Path).Apply(thumbOptions).Into(fileViewHolder.imgFileType!);
                            break;
                        case CommonPageData.ScanType.AudioScan:
                            Glide.With(Context).Load(Resource.Drawable.ic_music_duplicate_image).Apply(thumbOptions).Into(fileViewHolder.imgFileType!);
                            break;
                        case CommonPageData.ScanType.VideoScan:
                            // Glide first shows a copy at 30% resolution while the full-size
                            // request completes, then both are fitted to the 60×60 options.
                            Glide.With(Context).Load(fileItem.Path).Thumbnail(0.3f).Apply(thumbOptions).Into(fileViewHolder.imgFileType!);
                            break;
                        case CommonPageData.ScanType.DocScan:
                            Glide.With(Context).Load(Resource.Drawable.ic_doc_duplicate_image).Apply(thumbOptions).Into(fileViewHolder.imgFileType!);
                            break;
                        case CommonPageData.ScanType.APKScan:
                            Glide.With(Context).Load(Resource.Drawable.app_avatar).Apply(thumbOptions).Into(fileViewHolder.imgFileType!);
                            break;
                        case CommonPageData.ScanType.CustomScan:
                            Glide.With(Context).Load(Resource.Drawable.ic_doc_image_placeholder).Apply(thumbOptions).Into(fileViewHolder.imgFileType!);
                            break;
                        default: break;
                    }

                    // Icon and background are both set on every bind, so a recycled row never
                    // keeps another item's checked look.
                    fileViewHolder.imgCheckbox.SetImageResource(fileItem.CheckedState ? Resource.Drawable.ic_checkbox_checked : Resource.Drawable.ic_checkbox_unchecked);
                    fileViewHolder.Container!.SetBackgroundResource(fileItem.CheckedState ? Resource.Drawable.ripple_purple_light : Resource.Drawable.ripple_purple_lighest);
                }
            }
        }
    }
}
