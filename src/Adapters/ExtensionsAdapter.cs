/*
 * Lists extension strings as rows and lets each row delete itself. The view holder reports a
 * delete along with the row position. The adapter removes that entry, tells the RecyclerView about
 * that single removal, and writes the remaining list back to CommonPageData.CustomExtensionsData
 * as one string.
 */
using Android.Content;
using Android.Text;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using DCAndroidPort.DataLayer;
using DCAndroidPort.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace DCAndroidPort.Adapters
{
    class ExtensionsAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// The list is public and filled by callers. Changes made outside this class need their own
        /// Notify call.
        /// </summary>
        public List<string> Items = new List<string>();

        public override int ItemCount
        {
            get { return Items.Count; }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            if (viewHolder is ViewHolders.ExtensionsViewHolder holder)
            {
                var item = Items[position];
                if (item != null)
                {
                    holder.FeatureText.Text = item;
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var viewListItem = LayoutInflater.From(parent.Context)?.Inflate(Resource.Layout.extensions_item, parent, false);

            ViewHolders.ExtensionsViewHolder viewHolder = new ViewHolders.ExtensionsViewHolder(viewListItem, OnDeleteClicked);
            return viewHolder;
        }

        private void OnDeleteClicked(ExtensionsAdapterClickEventArgs args)
        {
            // Removing an entry shifts every later index down by one. For example, deleting
            // position 1 from [a, b, c] leaves [a, c], and only row 1 is animated out.
            Items.RemoveAt(args.Position);
            NotifyItemRemoved(args.Position);
            CommonPageData.CustomExtensionsData = FileUtility.ExtensionsToStringConverter(Items);
        }
    }
}
