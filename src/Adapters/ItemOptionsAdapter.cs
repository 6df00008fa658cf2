/*
 * Shows a list of settings option models supplied by the caller as text-only rows. When a row is
 * tapped, the tapped model itself, rather than its position, is handed to a callback given in the
 * constructor.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using DCAndroidPort.Models;
using DCAndroidPort.ViewHolders;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AView = Android.Views.View;

namespace DCAndroidPort.Adapters
{
    class ItemOptionsAdapter : RecyclerView.Adapter
    {
        public ObservableCollection<SettingsOptionsModel> ItemOptionList = new ObservableCollection<SettingsOptionsModel>();
        public event Action<object> ItemClick;

        public ItemOptionsAdapter(Activity context, List<SettingsOptionsModel> items, Action<object> resultClicked)
        {
            // The items are copied into a new collection, so entries added to the caller's list
            // later are not shown. A null list makes the collection constructor throw
            // ArgumentNullException.
            ItemOptionList = new ObservableCollection<SettingsOptionsModel>(items);
            // The callback is assigned to the event directly, so at first it is the only handler.
            ItemClick = resultClicked;
        }

        public override int ItemCount => ItemOptionList?.Count ?? 0;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var viewListItem = LayoutInflater.From(parent.Context)?.Inflate(Resource.Layout.item_options_template, parent, false);

            ItemOptionAdapterViewHolder viewHolder = new ItemOptionAdapterViewHolder(viewListItem, Click);
            return viewHolder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            if (viewHolder is ItemOptionAdapterViewHolder holder)
            {
                var item = ItemOptionList[position];
                // A null entry is skipped and its row is left unbound.
                if (item == null)
                {
                    return;
                }
                holder.ContentText.Text = item.OptionTitle;
            }
        }

        public SettingsOptionsModel GetItem(int position)
        {
            return ItemOptionList[position];
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override int GetItemViewType(int position)
        {
            return position;
        }

        /// <summary>
        /// Looks up the model by the tapped position. The argument is typed as object, so receivers
        /// must cast it back to SettingsOptionsModel.
        /// </summary>
        void Click(SettingsAdapterClickEventArgs args) => ItemClick?.Invoke(ItemOptionList[args.Position]);
    }
}
