using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DCAndroidPort.Adapters;

namespace DCAndroidPort.ViewHolders
{
    /// <summary>
    /// One tile of the home screen; a tap anywhere on the tile reports its adapter position.
    /// </summary>
    internal class HomeOptionsViewHolder : RecyclerView.ViewHolder
    {
        public ImageView OptionMainImg { get; }
        public ImageView ScanImg { get; }
        public TextView OptionText { get; }

        public HomeOptionsViewHolder(View itemView, Action<HomeOptionsAdapterClickEventArgs> click) : base(itemView)
        {
            OptionMainImg = itemView.FindViewById<ImageView>(Resource.Id.optionMainImage);
            ScanImg = itemView.FindViewById<ImageView>(Resource.Id.scanImage);
            OptionText = itemView.FindViewById<TextView>(Resource.Id.optionText);

            itemView.Click += (sender, e) => click(new HomeOptionsAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
        }
    }
}
