// Stand-in for the phone platform: Android.Views (views, view groups, inflation, windows).
using Android.Content;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum SystemUiFlags { HideNavigation = 2, Fullscreen = 4, LayoutHideNavigation = 512, LayoutFullscreen = 1024, ImmersiveSticky = 4096 }

    [Flags]
    public enum StatusBarVisibility { }

    public enum KeyEventActions { Down = 0 }

    public enum Keycode { Enter = 66 }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEventActions Action { get; set; }
        public Keycode KeyCode { get; set; }
    }

    public class View : Java.Lang.Object
    {
        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        IOnClickListener clickListener;
        bool enabled = true;

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }

        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewGroup Parent { get; internal set; }
        public ViewStates Visibility { get; set; }
        public virtual bool Enabled { get => enabled; set => enabled = value; }
        public bool Clickable { get; set; }
        public float Alpha { get; set; } = 1;
        public float TranslationX { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }

        public event EventHandler Click;

        public void SetOnClickListener(IOnClickListener listener) => clickListener = listener;
        /// <summary>
        /// On Android this sets the view's background drawable, but in this stub it does nothing.
        /// </summary>
        public void SetBackgroundResource(int resid) { }
        /// <summary>
        /// On Android this schedules a redraw, but in this stub it does nothing.
        /// </summary>
        public void Invalidate() { }
        protected virtual void OnDraw(Android.Graphics.Canvas canvas) { }

        public bool HasClickHandler => Click != null || clickListener != null;

        public bool PerformClick()
        {
            // On Android, performClick still runs the listener of a disabled view. This stub runs
            // no handler and returns false when Enabled is false.
            if (!Enabled) return false;
            if (Click == null && clickListener == null) return false;
            Click?.Invoke(this, EventArgs.Empty);
            clickListener?.OnClick(this);
            return true;
        }

        public virtual View FindViewById(int id) => Id == id ? this : null;
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        /// <summary>The text the phone's screen shows for this view, if any.</summary>
        public virtual string ScreenText => null;
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public IReadOnlyList<View> Children => children;

        public virtual void AddView(View child)
        {
            // On Android, adding a child that already has a parent throws IllegalStateException.
            // This stub instead moves the child from its old parent.
            child.Parent?.RemoveView(child);
            child.Parent = this;
            children.Add(child);
        }

        public void RemoveView(View child)
        {
            if (children.Remove(child)) child.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in children) child.Parent = null;
            children.Clear();
        }

        public override View FindViewById(int id)
        {
            if (Id == id) return this;
            foreach (var child in children)
            {
                var found = child.FindViewById(id);
                if (found != null) return found;
            }
            return null;
        }
    }

    public class Window : Java.Lang.Object
    {
        public Window(Context context) { DecorView = new ViewGroup(context); }
        public ViewGroup DecorView { get; }
        public void SetDecorFitsSystemWindows(bool decorFitsSystemWindows) { }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;

        LayoutInflater(Context context) { this.context = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Android.Runtime.LayoutReader.Inflate(context, resource);
            if (attachToRoot && root != null)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { Go = 2, Send = 4, Done = 6 }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }
}
