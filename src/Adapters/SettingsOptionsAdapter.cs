/*
 * Supplies five fixed settings rows with ids 1 to 5. The first two have localized titles and a
 * settings icon. The last three share one icon and a right arrow and get no title here. Rows are
 * bound by position, and a tap raises ItemClick with the row's position, which GetItem turns back
 * into the model.
 */
using Android.App;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager2.Widget;
using DCAndroidPort.Models;
using DCAndroidPort.ViewHolders;
using System;
using System.Collections.ObjectModel;
using AView = Android.Views.View;

namespace DCAndroidPort.Adapters
{
    class SettingsOptionsAdapter : RecyclerView.Adapter
    {
        public ObservableCollection<SettingsOptionsModel> SettingsOptionsList = new ObservableCollection<SettingsOptionsModel>();
        public event EventHandler<SettingsAdapterClickEventArgs> ItemClick;

        public SettingsOptionsAdapter(Activity context)
        {
            SettingsOptionsList.Add(new SettingsOptionsModel
            {
                Id = 1,
                OptionTitle = context.Resources.GetText(Resource.String.high_contrast_text),
                MainImage = Resource.Drawable.high_contrast_icon,
                SettingImage = Resource.Drawable.settings_icon
            });

            SettingsOptionsList.Add(new SettingsOptionsModel
            {
                Id = 2,
                OptionTitle = context.Resources.GetText(Resource.String.launch_exe_file_text),
                MainImage = Resource.Drawable.exe_icon,
                SettingImage = Resource.Drawable.settings_icon
            });

            // Ids 3 to 5 set no OptionTitle, so their row text is whatever that model's
            // OptionTitle holds when the row is bound.
            SettingsOptionsList.Add(new SettingsOptionsModel
            {
                Id = 3,
                MainImage = Resource.Drawable.what_to_delete_icon,
                SettingImage = Resource.Drawable.arrow_right_icon
            });

            SettingsOptionsList.Add(new SettingsOptionsModel
            {
                Id = 4,
                MainImage = Resource.Drawable.what_to_delete_icon,
                SettingImage = Resource.Drawable.arrow_right_icon
            });

            SettingsOptionsList.Add(new SettingsOptionsModel
            {
                Id = 5,
                MainImage = Resource.Drawable.what_to_delete_icon,
                SettingImage = Resource.Drawable.arrow_right_icon
            });
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            if (viewHolder is SettingsOptionsViewHolder holder)
            {
                var settingsOption = SettingsOptionsList[position];
                if (settingsOption != null)
                {
                    holder.MainImg.SetImageResource(settingsOption.MainImage);
                    holder.SettingImg.SetImageResource(settingsOption.SettingImage);
                    holder.OptionText.Text = settingsOption.OptionTitle;
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var viewListItem = LayoutInflater.From(parent.Context)?.Inflate(Resource.Layout.settings_options_template, parent, false);

            SettingsOptionsViewHolder viewHolder = new SettingsOptionsViewHolder(viewListItem, Click);
            return viewHolder;
        }

        /// <summary>
        /// A null list counts as zero rows.
        /// </summary>
        public override int ItemCount => SettingsOptionsList?.Count ?? 0;

        public SettingsOptionsModel GetItem(int position)
        {
            return SettingsOptionsList[position];
        }
        public override long GetItemId(int position)
        {
            // The item id is the position, not the model's Id.
            return position;
        }

        public override int GetItemViewType(int position)
        {
            // Each position gets its own view type, so holders are never reused across positions.
            return position;
        }

        /// <summary>
        /// Raises ItemClick with the holder's arguments. With no subscribers, the tap is ignored.
        /// </summary>
        void Click(SettingsAdapterClickEventArgs args) => ItemClick?.Invoke(this, args);
    }

    /// <summary>
    /// ItemOptionsAdapter's click callback also uses this type.
    /// </summary>
    public class SettingsAdapterClickEventArgs : EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
    }
}
