using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DCAndroidPort.Adapters;

namespace DCAndroidPort.ViewHolders
{
    /// <summary>
    /// One select-filter choice; a tap on the row reports its adapter position.
    /// </summary>
    internal class SelectFilterAdapterViewHolder : RecyclerView.ViewHolder
    {
        public FrameLayout ContentLayout { get; }
        public TextView ContentText { get; }

        public SelectFilterAdapterViewHolder(View itemView, Action<SelectFilterAdapterClickEventArgs> click) : base(itemView)
        {
            ContentLayout = itemView.FindViewById<FrameLayout>(Resource.Id.ContentLayout);
            ContentText = itemView.FindViewById<TextView>(Resource.Id.ContentText);

            // The whole row takes the tap, not just ContentLayout; AdapterPosition is read when
            // tapped and is -1 while the row is being removed.
            itemView.Click += (sender, e) => click(new SelectFilterAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
        }
    }
}
