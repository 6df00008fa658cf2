// Stand-in for the phone platform: the activity stack, its lifecycle in Android's order, dialogs and system screens.
using Android.App;
using Android.Content;

namespace Android.Runtime
{
    public static class ActivityStack
    {
        public const string ActionManageAllFiles = "android.settings.MANAGE_APP_ALL_FILES_ACCESS_PERMISSION";

        public static readonly List<Activity> Activities = new List<Activity>();
        public static readonly List<Dialog> Dialogs = new List<Dialog>();

        /// <summary>A system screen (picker or settings) waiting for the user's answer.</summary>
        public static (Activity Caller, int RequestCode, Intent Intent)? Pending { get; private set; }

        public static Activity Top => Activities.LastOrDefault();

        public static void Start(Context from, Intent intent, int requestCode)
        {
            // With a component set, requestCode is ignored and no result comes back when that
            // activity finishes, unlike Android's startActivityForResult.
            if (intent.Component != null)
            {
                Phone.Post(() => Launch(intent));
                return;
            }
            var caller = from as Activity;
            switch (intent.Action)
            {
                case Intent.ActionOpenDocumentTree:
                case Intent.ActionCreateDocument:
                case ActionManageAllFiles:
                    Pending = (caller, requestCode, intent);
                    Phone.Post(() => caller?.PerformStop());
                    Phone.Print(intent.Action == ActionManageAllFiles
                        ? "system: all-files access for " + Manifest.PackageName + "? (allow/deny)"
                        : intent.Action == Intent.ActionCreateDocument
                            ? "system: save as " + intent.GetStringExtra(Intent.ExtraTitle) + "? (pick PATH)"
                            : "system: choose a folder (pick PATH)");
                    break;
                // Other actions only print a line here; Android would open the app that handles
                // the intent.
                default:
                    var verb = intent.Action?.Substring(intent.Action.LastIndexOf('.') + 1);
                    Phone.Print(("system: " + verb + " " + intent.Data + " " + intent.Type).TrimEnd());
                    break;
            }
        }

        static void Launch(Intent intent)
        {
            var previous = Top;
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            Activities.Add(activity);
            activity.PerformCreate();
            if (activity.IsFinishing) return;
            activity.PerformStart();
            previous?.PerformStop();
        }

        public static void Finish(Activity activity)
        {
            if (activity.IsFinishing) return;
            activity.IsFinishing = true;
            Phone.Post(() =>
            {
                var wasTop = Top == activity;
                Activities.Remove(activity);
                Dialogs.RemoveAll(d => d.Context == activity);
                if (wasTop) Top?.PerformStart();
                activity.PerformStop();
                activity.PerformDestroy();
                activity.IsDestroyed = true;
            });
        }

        /// <summary>The system screen's answer: the activity starts again and gets the result.</summary>
        public static void Answer(Result result, Intent data)
        {
            var (caller, requestCode, _) = Pending.Value;
            Pending = null;
            if (caller == null) return;
            caller.PerformStart();
            caller.PerformActivityResult(requestCode, result, data);
        }

        internal static void ShowDialog(Dialog dialog) => Dialogs.Add(dialog);
        internal static void HideDialog(Dialog dialog) => Dialogs.Remove(dialog);

        /// <summary>Back cancels a waiting system screen or denies a waiting permission request, else dismisses a cancelable
        /// dialog on top, else finishes the top activity.</summary>
        public static void Back()
        {
            if (Pending != null) { Answer(Result.Canceled, null); return; }
            if (Xamarin.Essentials.Permissions.Asking) { Xamarin.Essentials.Permissions.Answer(false); return; }
            var dialog = Dialogs.LastOrDefault();
            if (dialog != null)
            {
                if (dialog.Cancelable) dialog.Dismiss();
                return;
            }
            if (Top != null) Finish(Top);
        }
    }
}
