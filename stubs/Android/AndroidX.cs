// Stand-in for the phone platform: AndroidX (fragments, RecyclerView, ViewPager2, window insets) and Material views.
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.Fragment.App
{
    public class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager(FragmentActivity activity) { Activity = activity; }
        internal FragmentActivity Activity { get; }
        /// <summary>
        /// In this stub the state counts as saved only once the activity is destroyed; in AndroidX
        /// it becomes true as soon as the activity's state is saved, which happens before it is
        /// destroyed.
        /// </summary>
        public bool IsStateSaved => Activity.IsDestroyed;
    }

    public class FragmentActivity : Android.App.Activity
    {
        FragmentManager fragmentManager;
        public FragmentManager SupportFragmentManager => fragmentManager ??= new FragmentManager(this);
    }

    public class Fragment : Java.Lang.Object
    {
        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public Android.Content.Res.Resources Resources => Activity?.Resources;
        public bool IsAdded { get; internal set; }
        public View View { get; internal set; }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
    }

    public class DialogFragment : Fragment
    {
        public Android.App.Dialog Dialog { get; private set; }

        public virtual Android.App.Dialog OnCreateDialog(Bundle savedInstanceState) => new Android.App.Dialog(Context);

        /// <summary>
        /// Here the dialog, view creation and OnViewCreated all run before Show returns, and the
        /// tag is ignored; AndroidX commits a fragment transaction and runs these callbacks later.
        /// </summary>
        public void Show(FragmentManager manager, string tag)
        {
            Activity = manager.Activity;
            IsAdded = true;
            Dialog = OnCreateDialog(null);
            Dialog.Owner = GetType().Name;
            Dialog.Dismissed += () => { IsAdded = false; View = null; };
            View = OnCreateView(LayoutInflater.From(Context), null, null);
            if (View != null)
            {
                Dialog.SetContentView(View);
                OnViewCreated(View, null);
            }
            Dialog.Show();
        }

        public void Dismiss()
        {
            Dialog?.Dismiss();
            IsAdded = false;
        }
    }
}

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        Adapter adapter;

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// The layout manager is ignored here; a real RecyclerView lays out no items without one.
        /// </summary>
        public void SetLayoutManager(LayoutManager layout) { }

        public void SetAdapter(Adapter newAdapter)
        {
            adapter?.Views.Remove(this);
            adapter = newAdapter;
            adapter?.Views.Add(this);
            // As on Android, the items are bound on the next layout pass, after the caller's code has run.
            if (Android.Phone.IsRunning) Android.Phone.Post(Refresh); else Refresh();
        }

        /// <summary>The holders of the items now shown, item N at index N.</summary>
        public List<ViewHolder> Holders { get; } = new List<ViewHolder>();

        /// <summary>Creates and binds a holder for every item of the adapter.</summary>
        internal void Refresh()
        {
            if (!Android.Phone.IsUiThread && Android.Phone.IsRunning) { Android.Phone.Post(Refresh); return; }
            RemoveAllViews();
            Holders.Clear();
            if (adapter == null) return;
            // Unlike a real RecyclerView, which creates and recycles holders only for the visible
            // items, this stub builds a holder for every item.
            for (int i = 0; i < adapter.ItemCount; i++)
            {
                var holder = adapter.OnCreateViewHolder(this, adapter.GetItemViewType(i));
                holder.AdapterPosition = i;
                adapter.OnBindViewHolder(holder, i);
                Holders.Add(holder);
                AddView(holder.ItemView);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Views = new List<RecyclerView>();

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;
            public virtual long GetItemId(int position) => -1;

            void Changed()
            {
                foreach (var view in Views.ToList()) view.Refresh();
            }

            public void NotifyDataSetChanged() => Changed();
            /// <summary>
            /// Any change notice rebuilds every item here; AndroidX rebinds or animates only the
            /// affected positions.
            /// </summary>
            public void NotifyItemChanged(int position) => Changed();
            public void NotifyItemInserted(int position) => Changed();
            public void NotifyItemRemoved(int position) => Changed();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }

            public View ItemView { get; }
            public int AdapterPosition { get; internal set; } = -1;
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context) { }
    }
}

namespace AndroidX.ViewPager2.Widget
{
    using AndroidX.RecyclerView.Widget;

    /// <summary>Shows only the page at CurrentItem.</summary>
    public class ViewPager2 : ViewGroup
    {
        RecyclerView.Adapter adapter;
        readonly List<OnPageChangeCallback> callbacks = new List<OnPageChangeCallback>();

        public ViewPager2(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int CurrentItem { get; private set; }
        public RecyclerView.ViewHolder Page { get; private set; }

        public RecyclerView.Adapter Adapter
        {
            get => adapter;
            set { adapter = value; CurrentItem = 0; ShowPage(); }
        }

        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null || item < 0 || item >= adapter.ItemCount || item == CurrentItem) return;
            CurrentItem = item;
            ShowPage();
            foreach (var callback in callbacks.ToList()) callback.OnPageSelected(item);
        }

        /// <summary>
        /// The transformer is ignored here; AndroidX applies it to the pages while they scroll.
        /// </summary>
        public void SetPageTransformer(IPageTransformer transformer) { }
        public void RegisterOnPageChangeCallback(OnPageChangeCallback callback) => callbacks.Add(callback);

        void ShowPage()
        {
            RemoveAllViews();
            Page = null;
            if (adapter == null || adapter.ItemCount == 0) return;
            Page = adapter.OnCreateViewHolder(this, adapter.GetItemViewType(CurrentItem));
            Page.AdapterPosition = CurrentItem;
            adapter.OnBindViewHolder(Page, CurrentItem);
            AddView(Page.ItemView);
        }

        public interface IPageTransformer
        {
            void TransformPage(View page, float position);
        }

        public abstract class OnPageChangeCallback : Java.Lang.Object
        {
            public virtual void OnPageSelected(int position) { }
        }
    }
}

namespace AndroidX.Core.View
{
    public class WindowInsetsCompat : Java.Lang.Object
    {
        public static class Type
        {
            public static int SystemBars() => 7;
        }
    }

    public class WindowInsetsControllerCompat : Java.Lang.Object
    {
        public const int BehaviorShowTransientBarsBySwipe = 2;

        public WindowInsetsControllerCompat(Window window, Android.Views.View view) { }

        public int SystemBarsBehavior { get; set; }
        /// <summary>
        /// This stub hides nothing; AndroidX hides the system bars of the given types.
        /// </summary>
        public void Hide(int types) { }
    }
}

namespace Google.Android.Material.ProgressIndicator
{
    public class CircularProgressIndicator : ProgressBar
    {
        public CircularProgressIndicator(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.BottomSheet
{
    /// <summary>Holds its view in a FrameLayout with the id design_bottom_sheet, as Material does.</summary>
    public class BottomSheetDialog : AndroidX.AppCompat.App.AppCompatDialog
    {
        public BottomSheetDialog(Context context) : base(context) { }

        public override void SetContentView(View view)
        {
            var sheet = new FrameLayout(Context) { Id = global::Android.Runtime.ResourceTable.IdOf("id", "design_bottom_sheet") };
            sheet.AddView(view);
            base.SetContentView(sheet);
        }
    }

    public class BottomSheetDialogFragment : AndroidX.Fragment.App.DialogFragment
    {
        public override global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState) => new BottomSheetDialog(Context);
    }

    public class BottomSheetBehavior : Java.Lang.Object
    {
        public const int StateExpanded = 3;

        public int State { get; set; }

        /// <summary>
        /// Each call gives a new, unattached behavior, so setting State changes nothing; Material
        /// returns the behavior attached to the view and throws if the view has none.
        /// </summary>
        public static BottomSheetBehavior From(View view) => new BottomSheetBehavior();
    }
}

namespace Google.Android.Material.Tabs
{
    public class TabLayout : Java.Lang.Object
    {
        public class Tab : Java.Lang.Object
        {
        }
    }

    public class TabLayoutMediator : Java.Lang.Object
    {
        public interface ITabConfigurationStrategy
        {
            void OnConfigureTab(TabLayout.Tab tab, int position);
        }
    }
}

namespace Bumptech.Glide
{
    using Bumptech.Glide.Request;

    public class Glide : Java.Lang.Object
    {
        public static RequestManager With(Context context) => new RequestManager();
    }

    public class RequestManager : Java.Lang.Object
    {
        public RequestBuilder Load(string path) => new RequestBuilder(path);
        public RequestBuilder Load(int resourceId) => new RequestBuilder("@" + global::Android.Runtime.ResourceTable.NameOf(resourceId));
    }

    /// <summary>Into(imageView) records what the image view shows.</summary>
    public class RequestBuilder : Java.Lang.Object
    {
        readonly string model;

        internal RequestBuilder(string model) { this.model = model; }

        public RequestBuilder Apply(RequestOptions options) => this;
        public RequestBuilder Thumbnail(float sizeMultiplier) => this;
        /// <summary>
        /// Nothing is loaded here: the request options are ignored and Into only records the path
        /// or resource name.
        /// </summary>
        public void Into(ImageView view) => view.Shows = model;
    }
}

namespace Bumptech.Glide.Request
{
    public class RequestOptions : Java.Lang.Object
    {
        public RequestOptions Override(int width, int height) => this;
        public RequestOptions CenterCrop() => this;
        public RequestOptions Placeholder(int resourceId) => this;
        public RequestOptions Error(int resourceId) => this;
    }
}
