/*
 * Supplies a RecyclerView with a fixed menu of about-screen rows, which the constructor builds
 * once from string and drawable resources. The subscription row (Id 1) is added only when no
 * license has been purchased, so every later row's position shifts by one depending on that flag
 * at construction time. All rows use one layout and are bound by setting two images and a title.
 * Clicks reported by each view holder are re-raised as ItemClick events carrying the view and
 * position.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using DCAndroidPort.DataLayer;
using DCAndroidPort.Models;
using DCAndroidPort.ViewHolders;
using System.Collections.ObjectModel;



namespace DCAndroidPort.Adapters
{
    internal class AboutOptionsAdapter : RecyclerView.Adapter
    {

        public ObservableCollection<AboutOptionsModel> AboutOptionsList = [];
        /// <summary>
        /// Returns zero instead of throwing if the list field has been set to null.
        /// </summary>
        public override int ItemCount => AboutOptionsList?.Count ?? 0;

        public event EventHandler<AboutOptionsAdapterClickEventArgs> ItemClick;

        public class AboutOptionsAdapterClickEventArgs : EventArgs
        {
            public View View { get; set; }
            public int Position { get; set; }
        }



        /// <summary>
        /// Ids stay fixed at 1–6 while positions depend on the license check: with a license,
        /// position 0 is Id 2; without one, position 0 is Id 1. Handlers can read the Id through
        /// GetItem.
        /// </summary>
        public AboutOptionsAdapter(Android.App.Activity context)
        {
            // The flag is read only here, so a license bought while this adapter exists leaves the
            // subscription row in place.
            if (!CommonPageData.IsAnyLicensePurchased)
            {
                AboutOptionsList.Add(new AboutOptionsModel() { Id = 1, Title = context.Resources.GetText(Resource.String.about_subscription), MainImage = Resource.Drawable.about_home_premium, ArrowImage = Resource.Drawable.ic_back });
            }

            AboutOptionsList.Add(new AboutOptionsModel() { Id = 2, Title = context.Resources.GetText(Resource.String.app_wizards), MainImage = Resource.Drawable.ic_app_wizard_market, ArrowImage = Resource.Drawable.ic_back });
            AboutOptionsList.Add(new AboutOptionsModel() { Id = 3, Title = context.Resources.GetText(Resource.String.rateapp_btn_txt), MainImage = Resource.Drawable.about_home_like, ArrowImage = Resource.Drawable.ic_back });
            AboutOptionsList.Add(new AboutOptionsModel() { Id = 4, Title = context.Resources.GetText(Resource.String.app_name_version), MainImage = Resource.Drawable.ic_about_home_version, ArrowImage = Resource.Drawable.ic_back });
            AboutOptionsList.Add(new AboutOptionsModel() { Id = 5, Title = context.Resources.GetText(Resource.String.credits), MainImage = Resource.Drawable.about_home_credits, ArrowImage = Resource.Drawable.ic_back });
            AboutOptionsList.Add(new AboutOptionsModel() { Id = 6, Title = context.Resources.GetText(Resource.String.about_settings), MainImage = Resource.Drawable.about_home_settings, ArrowImage = Resource.Drawable.ic_back });
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is AboutOptionsViewHolder optionViewHolder)
            {
                var item = AboutOptionsList[position];
                if (item != null)
                {
                    optionViewHolder.OptionImg.SetImageResource(item.MainImage);
                    optionViewHolder.ArrowImg.SetImageResource(item.ArrowImage);
                    optionViewHolder.OptionText.Text = item.Title;
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context)?.Inflate(Resource.Layout.row_main_about_options, parent, false);
           
            // Click is handed to each holder so that its taps reach ItemClick subscribers.
            return new AboutOptionsViewHolder(itemView, Click);
        }

        public AboutOptionsModel GetItem(int position) => AboutOptionsList[position];
        public override long GetItemId(int position) => position;


        /// <summary>
        /// Each position gets its own view type, but OnCreateViewHolder ignores viewType and
        /// inflates the same layout for every row.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            return position;
        }

        /// <summary>
        /// With no subscribers the null-conditional call drops the click silently.
        /// </summary>
        private void Click(AboutOptionsAdapterClickEventArgs args) => ItemClick?.Invoke(this, args);
    }
}
