using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DCAndroidPort.Adapters;

namespace DCAndroidPort.ViewHolders
{
    /// <summary>
    /// One row of the settings list; a tap on the row reports its adapter position.
    /// </summary>
    internal class SettingsOptionsViewHolder : RecyclerView.ViewHolder
    {
        public ImageView MainImg { get; }
        public ImageView SettingImg { get; }
        public TextView OptionText { get; }

        public SettingsOptionsViewHolder(View itemView, Action<SettingsAdapterClickEventArgs> click) : base(itemView)
        {
            MainImg = itemView.FindViewById<ImageView>(Resource.Id.mainImage);
            SettingImg = itemView.FindViewById<ImageView>(Resource.Id.settingImage);
            OptionText = itemView.FindViewById<TextView>(Resource.Id.optionText);

            // Subscribed once per holder, so recycled rows don't gather handlers; AdapterPosition
            // is read at tap time and is -1 while the row is being removed.
            itemView.Click += (sender, e) => click(new SettingsAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
        }
    }
}
