/*
 * Supplies the eight fixed scan choices for a home list. Each has an id from 1 to 8, a localized
 * title and a circle image, and the first six also have a scan icon. Rows are inflated from
 * home_template and bound from OptionsList by position. A tap goes from the view holder's callback
 * to the public ItemClick event, which carries the position. The listener can then pass that
 * position to GetItem to get the model and its Id.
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
    class HomeOptionsAdapter : RecyclerView.Adapter
    {
        public ObservableCollection<HomeOptionsModel> OptionsList = new ObservableCollection<HomeOptionsModel>();
        public event EventHandler<HomeOptionsAdapterClickEventArgs> ItemClick;

        /// <summary>
        /// Titles are read from the context's resources once, when the adapter is constructed.
        /// </summary>
        public HomeOptionsAdapter(Activity context)
        {
            OptionsList.Add(new HomeOptionsModel
            {
                Id = 1,
                OptionTitle = context.Resources.GetText(Resource.String.entire_dirve_text),
                MainImage = Resource.Drawable.entire_drive_circle,
                ScanImage = Resource.Drawable.scan_icon
            });

            OptionsList.Add(new HomeOptionsModel
            {
                Id = 2,
                OptionTitle = context.Resources.GetText(Resource.String.documents_text),
                MainImage = Resource.Drawable.documents_circle,
                ScanImage = Resource.Drawable.scan_icon
            });

            OptionsList.Add(new HomeOptionsModel
            {
                Id = 3,
                OptionTitle = context.Resources.GetText(Resource.String.pictures_text),
                MainImage = Resource.Drawable.pictures_circle,
                ScanImage = Resource.Drawable.scan_icon
            });

            OptionsList.Add(new HomeOptionsModel
            {
                Id = 4,
                OptionTitle = context.Resources.GetText(Resource.String.downloads_text),
                MainImage = Resource.Drawable.downloads_circle,
                ScanImage = Resource.Drawable.scan_icon
            });

            OptionsList.Add(new HomeOptionsModel
            {
                Id = 5,
                OptionTitle = context.Resources.GetText(Resource.String.customized_text),
                MainImage = Resource.Drawable.customized_circle,
                ScanImage =Resource.Drawable.scan_icon
            });

            OptionsList.Add(new HomeOptionsModel
            {
                Id = 6,
                OptionTitle = context.Resources.GetText(Resource.String.music_text),
                MainImage = Resource.Drawable.music_circle,
                ScanImage = Resource.Drawable.scan_icon
            });

            // Ids 7 and 8 set no ScanImage, so OnBindViewHolder passes that model's default
            // ScanImage value to SetImageResource.
            OptionsList.Add(new HomeOptionsModel
            {
                Id = 7,
                OptionTitle = context.Resources.GetText(Resource.String.videos_text),
                MainImage = Resource.Drawable.videos_circle
            });

            OptionsList.Add(new HomeOptionsModel
            {
                Id = 8,
                OptionTitle = context.Resources.GetText(Resource.String.compressed_text),
                MainImage = Resource.Drawable.compressed_circle
            });
        }

        /// <summary>
        /// The collection is a public field that could be set to null, so a null list counts as
        /// zero rows.
        /// </summary>
        public override int ItemCount => OptionsList?.Count ?? 0;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var viewListItem = LayoutInflater.From(parent.Context)?.Inflate(Resource.Layout.home_template, parent, false);

            HomeOptionsViewHolder viewHolder = new HomeOptionsViewHolder(viewListItem, Click);
            return viewHolder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            if (viewHolder is HomeOptionsViewHolder holder)
            {
                var homeOption = OptionsList[position];
                if (homeOption != null)
                {
                    holder.OptionMainImg.SetImageResource(homeOption.MainImage);
                    holder.ScanImg.SetImageResource(homeOption.ScanImage);
                    holder.OptionText.Text = homeOption.OptionTitle;
                }
            }
        }

        public HomeOptionsModel GetItem(int position)
        {
            return OptionsList[position];
        }

        public override long GetItemId(int position)
        {
            // The item id is the row position, not the model's Id property.
            return position;
        }

        public override int GetItemViewType(int position)
        {
            // Each position is its own view type, so RecyclerView keeps separate holder pools and
            // never rebinds a holder made for one position at another position.
            return position;
        }

        /// <summary>
        /// Passes the holder's arguments on unchanged. If nothing is subscribed, the tap is
        /// dropped.
        /// </summary>
        void Click(HomeOptionsAdapterClickEventArgs args) => ItemClick?.Invoke(this, args);
    }

    /// <summary>
    /// Carries the tapped row's view and position, as filled in by the view holder.
    /// </summary>
    public class HomeOptionsAdapterClickEventArgs : EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
    }
}
