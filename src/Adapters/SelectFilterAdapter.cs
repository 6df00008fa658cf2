/*
 * Shows a list of filters where exactly one can be selected. A tap clears every flag, marks the
 * tapped row and redraws the whole list. A selected row is drawn with white text on the
 * gradient_wine background, and any other row with black text on a transparent one.
 * GetSelectedItem returns the marked model, or null if none is marked.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using DCAndroidPort.Models;
using DCAndroidPort.ViewHolders;
using System;
using System.Collections.Generic;
using System.Linq;
using AView = Android.Views.View;

namespace DCAndroidPort.Adapters
{
    class SelectFilterAdapter : RecyclerView.Adapter
    {
        public List<SelectFilterModel> ItemOptionList = new List<SelectFilterModel>();

        public SelectFilterAdapter(List<SelectFilterModel> items)
        {
            // The list is copied, but the models are shared, so the IsSelected changes made here
            // are visible on the caller's objects.
            ItemOptionList = new List<SelectFilterModel>(items);
        }

        public override int ItemCount => ItemOptionList?.Count ?? 0;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var viewListItem = LayoutInflater.From(parent.Context)?.Inflate(Resource.Layout.select_filter_template, parent, false);

            SelectFilterAdapterViewHolder viewHolder = new SelectFilterAdapterViewHolder(viewListItem, Click);
            return viewHolder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            if (viewHolder is SelectFilterAdapterViewHolder holder)
            {
                var item = ItemOptionList[position];
                if (item == null)
                {
                    return;
                }
                holder.ContentText.Text = item.Title;
                holder.ContentText.SetTextColor(item.IsSelected ? Color.White : Color.Black);
                holder.ContentLayout.SetBackgroundResource(item.IsSelected ? Resource.Drawable.gradient_wine : Resource.Drawable.transparent_gradient);
            }
        }

        void Click(SelectFilterAdapterClickEventArgs args)
        {
            // Because every flag is cleared first, flipping the tapped one always sets it to true.
            // Tapping an already selected row keeps it selected. For example, with A selected,
            // tapping B leaves A false and B true.
            ItemOptionList.ForEach(i => i.IsSelected = false);
            var item = ItemOptionList[args.Position];
            item.IsSelected = !item.IsSelected;
            // Both the old and the new selected rows change, so the whole list is redrawn.
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Returns null until the first tap, unless a model arrives already selected. If several
        /// arrive selected, the first in list order is returned.
        /// </summary>
        public SelectFilterModel GetSelectedItem() => ItemOptionList.FirstOrDefault(x => x.IsSelected);
    }

    public class SelectFilterAdapterClickEventArgs : EventArgs
    {
        public Android.Views.View View { get; set; }
        public int Position { get; set; }
    }
}
