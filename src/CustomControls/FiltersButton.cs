/*
 * Compound view that inflates the filters_button layout into itself and exposes SetText for its
 * ratingText label. It has only the XML-inflation constructor, so _textView is already set before
 * SetText can run.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace DCAndroidPort.CustomControls
{
    internal class FiltersButton : FrameLayout
    {
        private TextView _textView;

        public FiltersButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        private void Initialize(Context context)
        {
            LayoutInflater.From(context).Inflate(Resource.Layout.filters_button, this, true);

            _textView = FindViewById<TextView>(Resource.Id.ratingText);
        }

        public void SetText(string text)
        {
            _textView.Text = text;
        }
    }
}
