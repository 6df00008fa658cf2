/*
 * Runs an onboarding tutorial. OnCreate hides the system bars, builds a fixed list of twelve
 * slides, and hands them to a ViewPager2 through a RecyclerView adapter that inflates one slide
 * layout and scales the image according to the slide kind. The left and right arrows step one page
 * at a time. A page-change callback hides the arrow at either end and enables Done only on the
 * last slide. Skip and Done both save a "done" flag in the "onboarding" shared preferences, start
 * the home screen and finish. SetupPager must run before SetupButtons, because the button code
 * reads the pager's current item.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager2.Widget;
using Google.Android.Material.Tabs;
using DCAndroidPort; // for Resource

namespace DCAndroidPort.Activities
{
    /// <summary>
    /// Not the launcher entry point, so this screen opens only when other code starts it with an
    /// intent; its look comes from the TutorialActivity theme style.
    /// </summary>
    [Activity(MainLauncher = false, Theme = "@style/TutorialTheme")]
    public class TutorialActivity : AppCompatActivity
    {
        private ViewPager2 _pager;
        private TutorialAdapter _adapter;
        /// <summary>
        /// Set once by BuildSlides and shared by reference with the adapter, the arrow bounds
        /// checks and the Done check, so it must be filled before SetupPager runs.
        /// </summary>
        private IList<TutorialSlide> _slides;
        private ImageView _arrowLeft, _arrowRight;
        /// <summary>
        /// Stays null until SetupButtons runs; the page callback registered earlier in SetupPager
        /// checks for null for that reason.
        /// </summary>
        private Button _doneButton;

        // Slide data; IsIconSlide controls whether a slide shows an icon or a screenshot
        private class TutorialSlide
        {
            public int TitleRes { get; }
            public int DescRes { get; }
            public int ImageRes { get; }
            /// <summary>
            /// True makes the adapter report view type 0 and scale the image with CenterInside;
            /// false gives view type 1 and FitCenter.
            /// </summary>
            public bool IsIconSlide { get; }

            public TutorialSlide(int titleRes, int descRes, int imageRes, bool isIconSlide = false)
            {
                TitleRes = titleRes;
                DescRes = descRes;
                ImageRes = imageRes;
                IsIconSlide = isIconSlide;
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Use the dedicated tutorial layout.
            SetContentView(DCAndroidPort.Resource.Layout.activity_tutorial);

            // 1) Hide the system UI (status + navigation) -> responsive full screen
            EnterImmersiveMode();

            // 2) Slide data
            BuildSlides();

            // SetupButtons reads _pager.CurrentItem without a null check, so it depends on
            // SetupPager having already assigned the pager, which throws if the layout lacks it.
            SetupPager();
            SetupButtons();
        }

        void BuildSlides()
        {
            // List order is page order; the last entry is the only page where Done is enabled and
            // the right arrow is hidden, and the last two entries reuse the same Scan1 image with
            // different texts.
            _slides = new List<TutorialSlide>
            {
                // First screen (icon)
                new TutorialSlide(Resource.String.tutorial_slide1_title, Resource.String.tutorial_slide1_desc, Resource.Drawable.og_new, true),

                // Icon slides
                new TutorialSlide(Resource.String.idmax_page1_title, Resource.String.idmax_page1_desc, Resource.Drawable.idmax, true),
                new TutorialSlide(Resource.String.supportme_page1_title, Resource.String.supportme_page1_desc, Resource.Drawable.weblogo, true),
                new TutorialSlide(Resource.String.supportme_page2_title, Resource.String.supportme_page2_desc, Resource.Drawable.googleplay_icon, true),

                // Screenshot slides
                new TutorialSlide(Resource.String.share_page1_title, Resource.String.share_page1_desc, Resource.Drawable.tutorial_1, false),
                new TutorialSlide(Resource.String.search_manual_title_pre, Resource.String.search_manual_text_pre, Resource.Drawable.Movefotos, false),
                new TutorialSlide(Resource.String.rename_manual_title_pre, Resource.String.rename_manual_text_pre, Resource.Drawable.Movefotos2, false),
                new TutorialSlide(Resource.String.share_title, Resource.String.share_text, Resource.Drawable.Movefotos3, false),
                new TutorialSlide(Resource.String.checksum_manual_title, Resource.String.checksum_manual_text, Resource.Drawable.Movefotos4, false),
                new TutorialSlide(Resource.String.imgcompare_manual_title, Resource.String.imgcompare_manual_text, Resource.Drawable.Movefotos5, false),
                new TutorialSlide(Resource.String.scans_manual_title_pre, Resource.String.scans_manual_text_pre, Resource.Drawable.Scan1, false),
                new TutorialSlide(Resource.String.scans_manual_title_pre2, Resource.String.scans_manual_text_pre2, Resource.Drawable.Scan1, false)
            };
        }

        void SetupPager()
        {
            // Check if the ViewPager2 exists before using it
            _pager = FindViewById<ViewPager2>(DCAndroidPort.Resource.Id.tutorialPager)
                    ?? throw new InvalidOperationException("tutorialPager ViewPager2 not found. Check layout & Build Action.");

            // The adapter keeps this same list instance, so its item count and the activity's
            // bounds checks always agree.
            _adapter = new TutorialAdapter(_slides, this);
            _pager.Adapter = _adapter;

            // Page transformer for a "smooth" fade effect
            _pager.SetPageTransformer(new FadePageTransformer());

            // Page navigator
            _arrowLeft = FindViewById<ImageView>(DCAndroidPort.Resource.Id.arrowLeft);
            _arrowRight = FindViewById<ImageView>(DCAndroidPort.Resource.Id.arrowRight);

            // Make arrows clickable and functional
            if (_arrowLeft != null)
            {
                _arrowLeft.Clickable = true;
                _arrowLeft.Click += (_, __) => MoveRelative(-1); // Go back one slide
            }
            if (_arrowRight != null)
            {
                _arrowRight.Clickable = true;
                _arrowRight.Click += (_, __) => MoveRelative(1); // Go forward one slide
            }

            // Update visual state of arrows
            UpdateArrowHints(0);

            // Callback when the page changes: update arrows and the "Done" button
            _pager.RegisterOnPageChangeCallback(new PagerCallback(pos =>
            {
                UpdateArrowHints(pos);
                if (_doneButton != null)
                {
                    // With twelve slides Count - 1 is 11, so Done is enabled only when pos is 11,
                    // and swiping back to 10 disables it again.
                    _doneButton.Enabled = (pos == _slides.Count - 1);
                }
            }));
        }

        /// <summary>
        /// Moves by delta pages from the current item and quietly ignores moves past either end;
        /// for example, on page 0 a delta of -1 gives a target of -1, and on page 11 of 12 a delta
        /// of +1 gives 12, and both return without moving.
        /// </summary>
        void MoveRelative(int delta)
        {
            if (_pager == null || _slides == null || _slides.Count == 0) return;

            var target = _pager.CurrentItem + delta;
            if (target < 0 || target >= _slides.Count) return;

            // Navigate with smooth animation
            _pager.SetCurrentItem(target, true);
        }

        void SetupButtons()
        {
            var skip = FindViewById<Button>(DCAndroidPort.Resource.Id.skipButton);
            if (skip != null) skip.Click += (_, __) => FinishAndGoHome();

            var done = FindViewById<Button>(DCAndroidPort.Resource.Id.doneButton);
            if (done != null) done.Click += (_, __) => FinishAndGoHome();

            _doneButton = done;
            if (_doneButton != null)
            {
                // Sets the starting state because the page callback updates it only on a page
                // change; with a single slide, Count - 1 is 0 and Done would be enabled at once.
                _doneButton.Enabled = (_pager.CurrentItem == _slides.Count - 1);
            }
        }

        // Show/hide arrows based on current position
        void UpdateArrowHints(int position)
        {
            // Invisible rather than Gone keeps each arrow's space in the layout, so nearby views
            // do not shift when the first or last page is reached.
            if (_arrowLeft != null)
                _arrowLeft.Visibility = position == 0 ? ViewStates.Invisible : ViewStates.Visible;

            if (_arrowRight != null)
                _arrowRight.Visibility = position == _slides.Count - 1 ? ViewStates.Invisible : ViewStates.Visible;
        }

        // Modern immersive mode implementation for API 31+
        void EnterImmersiveMode()
        {
            // Tries the AndroidX insets controller first; if anything in this block throws, the
            // catch falls back to the older system UI visibility flags so the screen still goes
            // full screen.
            try
            {
                // Modern approach for API 31+
                Window.SetDecorFitsSystemWindows(false);
                var controller = new AndroidX.Core.View.WindowInsetsControllerCompat(Window, Window.DecorView);
                if (controller != null)
                {
                    controller.Hide(AndroidX.Core.View.WindowInsetsCompat.Type.SystemBars());
                    // Bars hidden this way reappear briefly when the user swipes from a screen
                    // edge, then hide again.
                    controller.SystemBarsBehavior = AndroidX.Core.View.WindowInsetsControllerCompat.BehaviorShowTransientBarsBySwipe;
                }
            }
            catch
            {
                // Fallback for older implementations in Android 11+
                var flags = SystemUiFlags.Fullscreen
                          | SystemUiFlags.HideNavigation
                          | SystemUiFlags.ImmersiveSticky;
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
            }
        }

        void FinishAndGoHome()
        {
            // Skip and Done both call this method, so skipping also saves the flag as completed in
            // the private "onboarding" preferences file.
            using (var ed = GetSharedPreferences("onboarding", FileCreationMode.Private).Edit())
            {
                ed.PutBoolean("done", true);
                // Commit writes synchronously, so the flag is stored before the home screen starts
                // and this activity finishes.
                ed.Commit();
                GoHomeScreen();
            }
        }

        void GoHomeScreen()
        {
            var intent = new Intent(this, typeof(HomeScreenActivity));
            // Starts the home screen in a new task; Finish then removes the tutorial so pressing
            // Back does not return to it.
            intent.SetFlags(ActivityFlags.NewTask);
            StartActivity(intent);
            Finish();
        }

        // Custom adapter to handle two view types
        private class TutorialAdapter : RecyclerView.Adapter
        {
            private readonly IList<TutorialSlide> _slides;
            private readonly AppCompatActivity _activity;

            // View type definitions
            private const int VIEW_TYPE_ICON = 0;
            private const int VIEW_TYPE_SCREENSHOT = 1;

            public TutorialAdapter(IList<TutorialSlide> slides, AppCompatActivity activity)
            {
                _slides = slides;
                _activity = activity;
            }

            /// <summary>
            /// RecyclerView keeps holders of each view type in separate recycling pools, although
            /// both types here inflate the same layout.
            /// </summary>
            public override int GetItemViewType(int position)
            {
                // Determine which view type to use based on slide data
                var slide = _slides[position];
                return slide.IsIconSlide ? VIEW_TYPE_ICON : VIEW_TYPE_SCREENSHOT;
            }

            public override int ItemCount => _slides.Count;

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                // The cast relies on OnCreateViewHolder creating only SlideVH instances.
                var vh = (SlideVH)holder;
                var s = _slides[position];

                // Set text content
                vh.Title.Text = _activity.GetText(s.TitleRes);
                vh.Desc.Text = _activity.GetText(s.DescRes);

                // Set image
                vh.Image.SetImageResource(s.ImageRes);

                // Adjust image display for icons vs screenshots
                if (s.IsIconSlide)
                {
                    // CenterInside never enlarges an image past its own size, so small icons keep
                    // their natural size, while FitCenter scales screenshots up or down to fit the
                    // view with the aspect ratio kept.
                    vh.Image.SetScaleType(ImageView.ScaleType.CenterInside);
                }
                else
                {
                    vh.Image.SetScaleType(ImageView.ScaleType.FitCenter);
                }
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                // attachToRoot is false because RecyclerView attaches the view itself; parent is
                // passed only so the layout params resolve against it.
                var v = _activity.LayoutInflater.Inflate(
                            DCAndroidPort.Resource.Layout.item_tutorial_slide,
                            parent, false);
                return new SlideVH(v);
            }

            private sealed class SlideVH : RecyclerView.ViewHolder
            {
                public TextView Title { get; }
                public TextView Desc { get; }
                public ImageView Image { get; }

                public SlideVH(View itemView) : base(itemView)
                {
                    // The lookups run once per holder, so every later bind reuses these references
                    // instead of searching the view tree again.
                    Title = itemView.FindViewById<TextView>(DCAndroidPort.Resource.Id.slideTitle);
                    Desc = itemView.FindViewById<TextView>(DCAndroidPort.Resource.Id.slideDesc);
                    Image = itemView.FindViewById<ImageView>(DCAndroidPort.Resource.Id.slideImage);
                }
            }
        }

        /// <summary>
        /// Passes ViewPager2's page selection to a delegate; only OnPageSelected is overridden, so
        /// scroll progress and scroll state events are ignored.
        /// </summary>
        private sealed class PagerCallback : ViewPager2.OnPageChangeCallback
        {
            private readonly Action<int> _onSelected;
            public PagerCallback(Action<int> onSelected) => _onSelected = onSelected;
            public override void OnPageSelected(int position) => _onSelected(position);
        }

        // Simple fade-slide transition similar to modern apps
        private sealed class FadePageTransformer : Java.Lang.Object, ViewPager2.IPageTransformer
        {
            /// <summary>
            /// position is the page's offset from the centre in page widths: 0 is fully shown and
            /// ±1 is one page away. At 0.5, alpha is 0.5 and TranslationX is -0.5 × width, which
            /// cancels the pager's own sideways shift, so pages crossfade in place instead of
            /// sliding.
            /// </summary>
            public void TransformPage(View page, float position)
            {
                page.Alpha = 1 - Math.Abs(position);
                page.TranslationX = page.Width * -position;
            }
        }

        // Helper class for TabLayoutMediator
        private sealed class EmptyTabConfigStrategy : Java.Lang.Object, TabLayoutMediator.ITabConfigurationStrategy
        {
            /// <summary>
            /// Leaves every tab as created, with no text or icon set.
            /// </summary>
            public void OnConfigureTab(TabLayout.Tab tab, int position) { }
        }
    }
}
