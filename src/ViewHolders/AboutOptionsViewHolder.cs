using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DCAndroidPort.Adapters;

namespace DCAndroidPort.ViewHolders
{
    /// <summary>
    /// One row of the about menu; a tap anywhere on the row reports its adapter position.
    /// </summary>
    internal class AboutOptionsViewHolder : RecyclerView.ViewHolder
    {
        public ImageView OptionImg { get; }
        public ImageView ArrowImg { get; }
        public TextView OptionText { get; }

        public AboutOptionsViewHolder(View itemView, Action<AboutOptionsAdapter.AboutOptionsAdapterClickEventArgs> click) : base(itemView)
        {
            OptionImg = itemView.FindViewById<ImageView>(Resource.Id.optionImage);
            ArrowImg = itemView.FindViewById<ImageView>(Resource.Id.arrowImage);
            OptionText = itemView.FindViewById<TextView>(Resource.Id.optionText);

            // Subscribed once here, not on each bind, so recycled rows don't stack handlers.
            // AdapterPosition is read at tap time and is -1 while the row is being removed.
            itemView.Click += (sender, e) => click(new AboutOptionsAdapter.AboutOptionsAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
        }
    }
}
