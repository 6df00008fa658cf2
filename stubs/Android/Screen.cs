// Stand-in for the phone platform: starting the app, the user's commands and the screen as text.
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager2.Widget;

namespace Android
{
    public static partial class Phone
    {
        /// <summary>Creates the app's [Application] class, runs its OnCreate, then starts the launcher activity.</summary>
        public static void Start(Assembly app)
        {
            App = app;
            StartUiThread();
            Run(() =>
            {
                var types = app.GetTypes();
                var appType = types.FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
                var application = appType != null
                    ? (Application)Activator.CreateInstance(appType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
                    : new Application();
                Application.Context = application;
                application.OnCreate();
                var launcher = types.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                application.StartActivity(new Intent(application, launcher));
            });
            WaitIdle();
        }

        /// <summary>Closes every screen of the app, as when its process ends.</summary>
        public static void Stop()
        {
            Run(() =>
            {
                foreach (var dialog in ActivityStack.Dialogs.ToList()) dialog.Dismiss();
                foreach (var activity in ActivityStack.Activities.AsEnumerable().Reverse().ToList()) activity.Finish();
            });
            WaitIdle();
        }

        /// <summary>Runs one user command, waits until the app is idle and returns the screen.</summary>
        public static string Command(string line)
        {
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return Screen();
            var verb = parts[0];
            var arg = parts.Length > 1 ? parts[1] : null;
            var rest = parts.Length > 2 ? parts[2] : null;
            try
            {
                switch (verb)
                {
                    case "tap":
                        Run(() => Tap(arg, rest));
                        break;
                    case "type":
                        Run(() => Find<EditText>(arg).Text = rest ?? "");
                        break;
                    case "enter":
                        Run(() => Find<EditText>(arg).OnEditorAction(Android.Views.InputMethods.ImeAction.Done));
                        break;
                    case "dialog":
                        Run(() =>
                        {
                            var dialog = ActivityStack.Dialogs.OfType<AlertDialog>().LastOrDefault() ?? throw new InvalidOperationException("no dialog");
                            dialog.Click(arg == "negative" ? DialogButtonType.Negative : DialogButtonType.Positive);
                        });
                        break;
                    case "back":
                        Run(ActivityStack.Back);
                        break;
                    case "pick":
                        Run(() => Pick(line.Trim().Substring(5).Trim()));
                        break;
                    case "allow":
                    case "deny":
                        Run(() =>
                        {
                            if (Xamarin.Essentials.Permissions.Asking) { Xamarin.Essentials.Permissions.Answer(verb == "allow"); return; }
                            if (ActivityStack.Pending?.Intent.Action != ActivityStack.ActionManageAllFiles) throw new InvalidOperationException("no access request");
                            AllFilesAccess = verb == "allow";
                            ActivityStack.Answer(Result.Canceled, null);
                        });
                        break;
                    case "swipe":
                        Run(() => Visible(Root()).OfType<ViewPager2>().First().SetCurrentItem(int.Parse(arg), true));
                        break;
                    case "wait":
                        Thread.Sleep(TimeSpan.FromSeconds(arg == null ? 1 : double.Parse(arg, System.Globalization.CultureInfo.InvariantCulture)));
                        break;
                    case "screen":
                        break;
                    default:
                        return "unknown command: " + verb;
                }
            }
            catch (Exception ex)
            {
                Print("error: " + ex.Message);
            }
            WaitIdle();
            return Screen();
        }

        static void Tap(string id, string rest)
        {
            View view;
            var more = rest?.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (more != null && more.Length > 0 && int.TryParse(more[0], out var index))
            {
                var list = Find<RecyclerView>(id);
                if (index >= list.Holders.Count) throw new InvalidOperationException(id + " has no item " + index);
                view = list.Holders[index].ItemView;
                if (more.Length > 1)
                {
                    view = Visible(view).FirstOrDefault(v => v.Id != -1 && ResourceTable.NameOf(v.Id) == more[1])
                        ?? throw new InvalidOperationException("no " + more[1] + " in item " + index);
                }
            }
            else
            {
                view = Find<View>(id);
            }
            // A touch on a view without a click handler goes to the nearest clickable parent, as on Android.
            while (view != null && !view.HasClickHandler) view = view.Parent;
            if (view == null) throw new InvalidOperationException(id + " does not respond to taps");
            if (!view.PerformClick()) Print("error: " + id + " is disabled");
        }

        /// <summary>The picker's answer: a folder's tree URI or a new document's URI on the storage provider.</summary>
        static void Pick(string path)
        {
            var pending = ActivityStack.Pending ?? throw new InvalidOperationException("no picker is open");
            if (pending.Intent.Action == ActivityStack.ActionManageAllFiles) throw new InvalidOperationException("answer allow or deny");
            var full = System.IO.Path.GetFullPath(path);
            if (Android.Provider.ExternalStorageDocuments.DocumentIdOf(full) == null) throw new InvalidOperationException(path + " is on no storage volume of the phone");
            // Only the parent folders are made here, and the file itself appears only when the app
            // opens the URI for writing. Android's save picker instead creates the empty document
            // before it returns the URI.
            if (pending.Intent.Action == Intent.ActionCreateDocument) Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full));
            var uri = pending.Intent.Action == Intent.ActionOpenDocumentTree
                ? Android.Provider.ExternalStorageDocuments.TreeUriOf(full)
                : Android.Provider.ExternalStorageDocuments.DocumentUriOf(full);
            ActivityStack.Answer(Result.Ok, new Intent().SetData(uri));
        }

        /// <summary>The view tree that takes the user's touches: the top dialog's, else the top activity's.</summary>
        static View Root()
        {
            var dialog = ActivityStack.Dialogs.LastOrDefault();
            if (dialog != null) return dialog.ContentView;
            return ActivityStack.Top?.Window.DecorView ?? throw new InvalidOperationException("the app is closed");
        }

        static T Find<T>(string id) where T : View
        {
            // A shown dialog is modal: only its own views take taps.
            return Visible(Root()).OfType<T>().FirstOrDefault(v => v.Id != -1 && ResourceTable.NameOf(v.Id) == id)
                ?? throw new InvalidOperationException("no " + id + " on the screen");
        }

        static IEnumerable<View> Visible(View view)
        {
            if (view == null || view.Visibility != ViewStates.Visible) yield break;
            yield return view;
            if (view is ViewGroup group)
            {
                foreach (var child in group.Children.ToList())
                {
                    foreach (var v in Visible(child)) yield return v;
                }
            }
        }

        /// <summary>The screen as text: the activity, its shown views, a sheet or dialog, then toasts and system lines.</summary>
        public static string Screen()
        {
            var text = new StringBuilder();
            Run(() =>
            {
                var top = ActivityStack.Top;
                text.AppendLine(top == null ? "== (app closed) ==" : "== " + top.GetType().Name + " ==");
                if (top != null) Describe(top.Window.DecorView, 0, text);
                foreach (var dialog in ActivityStack.Dialogs)
                {
                    if (dialog is AlertDialog alert)
                    {
                        text.AppendLine("== dialog ==");
                        if (!string.IsNullOrEmpty(alert.Title)) text.AppendLine("title: " + alert.Title);
                        if (!string.IsNullOrEmpty(alert.Message)) text.AppendLine("message: " + alert.Message);
                        foreach (var (which, button) in alert.Buttons.OrderBy(b => -(int)b.Key))
                        {
                            text.AppendLine(which.ToString().ToLowerInvariant() + ": " + button.Button.Text);
                        }
                    }
                    else
                    {
                        text.AppendLine("== sheet " + dialog.Owner + " ==");
                        Describe(dialog.ContentView, 0, text);
                    }
                }
            });
            while (Output.TryDequeue(out var line)) text.AppendLine(line);
            return text.ToString().TrimEnd();
        }

        static void Describe(View view, int depth, StringBuilder text)
        {
            if (view == null || view.Visibility != ViewStates.Visible) return;
            var line = new StringBuilder();
            if (view.Id != -1) line.Append(ResourceTable.NameOf(view.Id)).Append(' ');
            if (view.Id != -1 || !string.IsNullOrEmpty(view.ScreenText))
            {
                line.Append(view.GetType().Name);
                if (!string.IsNullOrEmpty(view.ScreenText)) line.Append(" \"").Append(view.ScreenText.Replace("\n", "\\n")).Append('"');
                if (!view.Enabled) line.Append(" (disabled)");
                if (view is ImageView image && image.Shows != null) line.Append(' ').Append(image.Shows.StartsWith("@") ? image.Shows : "'" + image.Shows + "'");
                text.Append(' ', depth * 2).AppendLine(line.ToString());
                depth++;
            }
            if (view is ViewGroup group)
            {
                var holders = (view as RecyclerView)?.Holders;
                foreach (var child in group.Children)
                {
                    var index = holders?.FindIndex(h => h.ItemView == child) ?? -1;
                    if (index >= 0)
                    {
                        text.Append(' ', depth * 2).AppendLine("[" + index + "]");
                        Describe(child, depth + 1, text);
                    }
                    else
                    {
                        Describe(child, depth, text);
                    }
                }
            }
        }
    }
}
