using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace DCAndroidPort.ViewHolders
{
    /// <summary>
    /// One benefit line of the upgrade sheet; it takes no taps.
    /// </summary>
    internal class BenefitsViewHolder : RecyclerView.ViewHolder
    {
        public TextView ContentText { get; }

        public BenefitsViewHolder(View itemView) : base(itemView)
        {
            ContentText = itemView.FindViewById<TextView>(Resource.Id.ContentText);
        }
    }
}
