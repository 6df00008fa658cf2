using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DCAndroidPort.Adapters;

namespace DCAndroidPort.ViewHolders
{
    /// <summary>
    /// One saved custom extension; its delete button reports the row's adapter position.
    /// </summary>
    internal class ExtensionsViewHolder : RecyclerView.ViewHolder
    {
        public TextView FeatureText { get; }

        public ExtensionsViewHolder(View itemView, Action<ExtensionsAdapterClickEventArgs> deleteClick) : base(itemView)
        {
            FeatureText = itemView.FindViewById<TextView>(Resource.Id.featureText);
            var deleteButton = itemView.FindViewById<ImageButton>(Resource.Id.deleteExtensionButton);

            // Only the delete button is wired. AdapterPosition is read at tap time, so it stays
            // right after earlier rows are deleted, and is -1 mid-removal.
            deleteButton.Click += (sender, e) => deleteClick(new ExtensionsAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
        }
    }
}
