/*
 * Selectable item view that inflates selectable_item_child into itself. It keeps references to the
 * inner frame and label so callers can set the text and switch between the selected and unselected
 * look.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace DCAndroidPort.CustomControls
{
    internal class SelectableItemView : FrameLayout
    {
        private TextView ContentText;
        private FrameLayout ContentLayout;

        public SelectableItemView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        private void Initialize(Context context)
        {
            LayoutInflater.From(context).Inflate(Resource.Layout.selectable_item_child, this, true);
            ContentLayout = FindViewById<FrameLayout>(Resource.Id.ContentLayout);
            ContentText = FindViewById<TextView>(Resource.Id.ContentText);
        }

        public void SetText(string text)
        {
            ContentText.Text = text;
        }

        /// <summary>
        /// Selected shows white text on the blue rounded background, and unselected shows black
        /// text on the gray one. Only the appearance changes; no selection flag is stored.
        /// </summary>
        public void SetSelect(bool newSelect)
        {
            ContentText.SetTextColor(newSelect ? Color.White : Color.Black);
            ContentLayout.SetBackgroundResource(newSelect ? Resource.Drawable.rounded_blue_rectangle : Resource.Drawable.rounded_gray_rectangle);
        }
    }
}
