// Stand-in for the phone platform: Android.Widget (the framework widgets the app uses, and toasts).
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Text { get; set; } = "";
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }

        public override string ScreenText => Text;

        /// <summary>
        /// Android's TextView.setTextColor changes the text colour; this stub ignores the colour.
        /// </summary>
        public void SetTextColor(Android.Graphics.Color color) { }

        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>The keyboard's action key on this field.</summary>
        public bool OnEditorAction(Android.Views.InputMethods.ImeAction action)
        {
            var args = new EditorActionEventArgs(action);
            EditorAction?.Invoke(this, args);
            return args.Handled;
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(Android.Views.InputMethods.ImeAction actionId) { ActionId = actionId; }
            public Android.Views.InputMethods.ImeAction ActionId { get; }
            public KeyEvent Event { get; }
            public bool Handled { get; set; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageView : View
    {
        public enum ScaleType { CenterInside, FitCenter }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>What the image view shows: a drawable's name or a file path.</summary>
        public string Shows { get; set; }

        public void SetImageResource(int resId) => Shows = resId == 0 ? null : "@" + Android.Runtime.ResourceTable.NameOf(resId);
        /// <summary>
        /// Ignores the scale type, which Android's ImageView uses to fit the image to the view.
        /// </summary>
        public void SetScaleType(ScaleType scaleType) { }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text) { this.text = text; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        /// <summary>
        /// Prints the text to the console instead of showing it on screen; MakeText also ignores
        /// the context and the duration.
        /// </summary>
        public void Show() => Phone.Print("toast: " + text);
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod
    {
    }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}
