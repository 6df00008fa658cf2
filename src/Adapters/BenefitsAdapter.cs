/*
 * Binds a caller-supplied list of benefit models to rows that show only each item's title, using a
 * single row layout.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using DCAndroidPort.Models;
using DCAndroidPort.ViewHolders;

namespace DCAndroidPort.Adapters
{
    internal class BenefitsAdapter : RecyclerView.Adapter
    {
        public List<BenefitsModel> Benefits = [];

        /// <summary>
        /// Keeps the caller's list object itself, so later changes the caller makes to that list
        /// are what ItemCount and binding read.
        /// </summary>
        public BenefitsAdapter(List<BenefitsModel> items) => Benefits = items;
        public override int ItemCount => Benefits.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            if (viewHolder is BenefitsViewHolder itemViewHolder)
            {
                var item = Benefits[position];
                // Null entries get a row whose text is left as the recycled holder had it.
                if (item != null)
                {
                    itemViewHolder.ContentText.Text = item.Title;
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context)?.Inflate(Resource.Layout.row_benefits_available, parent, false);
            return new BenefitsViewHolder(itemView);
        }
    }
}
