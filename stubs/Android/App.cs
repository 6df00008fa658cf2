// Stand-in for the phone platform: Android.App and AndroidX.AppCompat.App (activities, application, dialogs).
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public string Label { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public enum DialogButtonType { Positive = -1, Negative = -2 }

    public class Application : Context
    {
        public Application() { }
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        /// <summary>The running app's context; the phone sets it at start.</summary>
        public static Context Context { get; set; }

        public virtual void OnCreate() { }
    }

    public class Activity : Context
    {
        internal View ContentView;
        Window window;

        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed { get; internal set; }
        public Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; }
        public Window Window => window ??= new Window(this);
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        internal void PerformCreate() => OnCreate(null);
        internal bool Started;
        internal void PerformStart() { if (Started) return; Started = true; OnStart(); }
        internal void PerformStop() { if (!Started) return; Started = false; OnStop(); }
        internal void PerformDestroy() => OnDestroy();
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        public void SetContentView(int layoutResID)
        {
            ContentView = LayoutInflater.Inflate(layoutResID, null);
            Window.DecorView.RemoveAllViews();
            Window.DecorView.AddView(ContentView);
        }

        public View FindViewById(int id) => ContentView?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        /// <summary>
        /// This stub always posts the action; Android runs it at once when the caller is already on
        /// the UI thread.
        /// </summary>
        public void RunOnUiThread(Action action) => Phone.Post(action);

        public void StartActivityForResult(Intent intent, int requestCode) => Android.Runtime.ActivityStack.Start(this, intent, requestCode);

        public virtual void Finish() => Android.Runtime.ActivityStack.Finish(this);
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        IDialogInterfaceOnShowListener showListener;

        public Dialog(Context context) { Context = context; }

        public Context Context { get; }
        public bool IsShowing { get; private set; }
        public bool Cancelable { get; private set; } = true;
        internal View ContentView { get; set; }
        internal string Owner { get; set; }
        internal event Action Dismissed;

        public void SetCancelable(bool flag) => Cancelable = flag;
        public void SetOnShowListener(IDialogInterfaceOnShowListener listener) => showListener = listener;
        public virtual void SetContentView(View view) => ContentView = view;
        public T FindViewById<T>(int id) where T : View => (T)ContentView?.FindViewById(id);

        public virtual void Show()
        {
            if (IsShowing) return;
            IsShowing = true;
            Android.Runtime.ActivityStack.ShowDialog(this);
            showListener?.OnShow(this);
        }

        public void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Android.Runtime.ActivityStack.HideDialog(this);
            Dismissed?.Invoke();
        }
    }

    public class AlertDialog : Dialog
    {
        internal readonly Dictionary<DialogButtonType, (Button Button, EventHandler<DialogClickEventArgs> Handler)> Buttons = new();

        public AlertDialog(Context context) : base(context) { }

        public string Title { get; private set; }
        public string Message { get; private set; }

        public void SetTitle(string title) => Title = title;
        public void SetMessage(string message) => Message = message;
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(DialogButtonType.Positive, text, handler);
        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(DialogButtonType.Negative, text, handler);
        /// <summary>
        /// A button is returned here as soon as it is set; Android gives null until the dialog has
        /// been shown.
        /// </summary>
        public Button GetButton(int whichButton) => Buttons.TryGetValue((DialogButtonType)whichButton, out var b) ? b.Button : null;

        internal void AddButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            Buttons[which] = (new Button(Context) { Text = text }, handler);
        }

        /// <summary>A button click runs its handler and dismisses the dialog, as Android does.</summary>
        internal void Click(DialogButtonType which)
        {
            var (_, handler) = Buttons[which];
            handler?.Invoke(this, new DialogClickEventArgs());
            Dismiss();
        }

        public class Builder : Android.Runtime.AlertBuilder<Builder, AlertDialog>
        {
            public Builder(Context context) : base(context, c => new AlertDialog(c)) { }
        }
    }
}

namespace Android.Runtime
{
    public abstract class AlertBuilder<TBuilder, TDialog> : Java.Lang.Object
        where TBuilder : AlertBuilder<TBuilder, TDialog>
        where TDialog : Android.App.AlertDialog
    {
        readonly Context context;
        readonly Func<Context, TDialog> make;
        readonly List<Action<TDialog>> steps = new List<Action<TDialog>>();

        protected AlertBuilder(Context context, Func<Context, TDialog> make)
        {
            this.context = context;
            this.make = make;
        }

        TBuilder Step(Action<TDialog> step) { steps.Add(step); return (TBuilder)this; }

        public TBuilder SetTitle(string title) => Step(d => d.SetTitle(title));
        public TBuilder SetMessage(string message) => Step(d => d.SetMessage(message));
        public TBuilder SetCancelable(bool cancelable) => Step(d => d.SetCancelable(cancelable));
        public TBuilder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.AddButton(Android.App.DialogButtonType.Positive, text, handler));
        public TBuilder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.AddButton(Android.App.DialogButtonType.Negative, text, handler));

        public TDialog Create()
        {
            var dialog = make(context);
            foreach (var step in steps) step(dialog);
            return dialog;
        }

        public TDialog Show()
        {
            var dialog = Create();
            dialog.Show();
            return dialog;
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class ActionBar : Java.Lang.Object
    {
        /// <summary>
        /// Hide does nothing in this stub; AppCompat removes the action bar from the screen.
        /// </summary>
        public void Hide() { }
    }

    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        /// <summary>
        /// This stub always gives an action bar; AppCompat gives null under a theme without one.
        /// </summary>
        public ActionBar SupportActionBar { get; } = new ActionBar();
    }

    public class AppCompatDialog : Android.App.Dialog
    {
        public AppCompatDialog(Context context) : base(context) { }
    }

    public class AlertDialog : Android.App.AlertDialog
    {
        public AlertDialog(Context context) : base(context) { }

        public new class Builder : Android.Runtime.AlertBuilder<Builder, AlertDialog>
        {
            public Builder(Context context) : base(context, c => new AlertDialog(c)) { }
        }
    }
}
