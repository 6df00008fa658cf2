using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DCAndroidPort.Adapters;

namespace DCAndroidPort.ViewHolders
{
    /// <summary>
    /// One file row of a duplicate set. A tap on the row (or its checkbox) toggles the file's
    /// selection; a tap on the thumbnail opens the file.
    /// </summary>
    internal class DuplicateFileViewHolder : RecyclerView.ViewHolder
    {
        public LinearLayout Container { get; }
        public ImageView imgCheckbox { get; }
        public ImageView imgFileType { get; }
        public TextView Title { get; }
        public TextView Size { get; }
        public TextView LastModified { get; }
        public TextView FilePath { get; }

        public DuplicateFileViewHolder(View itemView, Action<DuplicateFilesAdapterClickEventArgs> checkboxClick, Action<DuplicateFilesAdapterClickEventArgs> viewFileClick) : base(itemView)
        {
            Container = itemView.FindViewById<LinearLayout>(Resource.Id.fileContainer);
            imgCheckbox = itemView.FindViewById<ImageView>(Resource.Id.imgCheckbox);
            imgFileType = itemView.FindViewById<ImageView>(Resource.Id.imgFileType);
            Title = itemView.FindViewById<TextView>(Resource.Id.fileTitle);
            Size = itemView.FindViewById<TextView>(Resource.Id.fileSize);
            LastModified = itemView.FindViewById<TextView>(Resource.Id.fileLastModified);
            FilePath = itemView.FindViewById<TextView>(Resource.Id.filePath);

            // The thumbnail has its own handler, so a tap on it is consumed there and opens the
            // file instead of toggling the selection. Both read AdapterPosition at tap time, which
            // is -1 while the row is being removed; handlers must allow for that.
            Container.Click += (sender, e) => checkboxClick(new DuplicateFilesAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
            imgFileType.Click += (sender, e) => viewFileClick(new DuplicateFilesAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
        }
    }
}
