using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace DCAndroidPort.ViewHolders
{
    /// <summary>
    /// The header row that starts each set of duplicates; it takes no taps.
    /// </summary>
    internal class DuplicateSetHeaderViewHolder : RecyclerView.ViewHolder
    {
        public TextView SetCountHeader { get; }

        public DuplicateSetHeaderViewHolder(View itemView) : base(itemView)
        {
            SetCountHeader = itemView.FindViewById<TextView>(Resource.Id.setCountHeader);
        }
    }
}
