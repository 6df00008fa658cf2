using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DCAndroidPort.Adapters;

namespace DCAndroidPort.ViewHolders
{
    /// <summary>
    /// One choice of a settings option list; a tap on the row reports its adapter position.
    /// </summary>
    internal class ItemOptionAdapterViewHolder : RecyclerView.ViewHolder
    {
        public TextView ContentText { get; }

        public ItemOptionAdapterViewHolder(View itemView, Action<SettingsAdapterClickEventArgs> click) : base(itemView)
        {
            ContentText = itemView.FindViewById<TextView>(Resource.Id.ContentText);

            itemView.Click += (sender, e) => click(new SettingsAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
        }
    }
}
