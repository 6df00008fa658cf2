// Stand-in for the phone platform: Android.Content (context, intents, resources, dialog interfaces).
using Android.OS.Storage;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        GrantPersistableUriPermission = 0x40,
        NewTask = 0x10000000,
    }

    public class Context : Java.Lang.Object
    {
        public const string StorageService = "storage";

        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;
        public string PackageName => Android.Runtime.Manifest.PackageName;
        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => FilePreferences.Get(name);

        public string GetText(int resId) => Resources.GetText(resId);

        /// <summary>The app's files folder on each storage volume, internal first.</summary>
        public Java.IO.File[] GetExternalFilesDirs(string type)
        {
            // The type argument is ignored in this stub, so the root files folder is returned on
            // each volume; Android returns the subfolder named by type when type is not null.
            var roots = new[] { Phone.StorageDir, Phone.SdCardDir }.Where(d => d != null);
            return roots.Select(root =>
            {
                var dir = Path.Combine(root, "Android", "data", PackageName, "files");
                Directory.CreateDirectory(dir);
                return new Java.IO.File(dir);
            }).ToArray();
        }

        public object GetSystemService(string name) => name == StorageService ? new StorageManager() : null;

        /// <summary>
        /// Empty in this stub, so no grant is made; Android gives the named package access to the
        /// URI.
        /// </summary>
        public void GrantUriPermission(string toPackage, Android.Net.Uri uri, ActivityFlags modeFlags) { }

        public virtual void StartActivity(Intent intent) => Android.Runtime.ActivityStack.Start(this, intent, -1);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionOpenDocumentTree = "android.intent.action.OPEN_DOCUMENT_TREE";
        public const string ActionCreateDocument = "android.intent.action.CREATE_DOCUMENT";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = type; }

        public string Action { get; set; }
        public Type Component { get; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }

        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;
        /// <summary>
        /// The flags are dropped in this stub; Android keeps them on the intent.
        /// </summary>
        public Intent SetFlags(ActivityFlags flags) => this;
        public Intent AddFlags(ActivityFlags flags) => this;
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        /// <summary>
        /// The category is dropped in this stub; Android adds it to the intent's categories.
        /// </summary>
        public Intent AddCategory(string category) => this;
    }

    public interface IDialogInterface
    {
    }

    public interface IDialogInterfaceOnShowListener
    {
        void OnShow(IDialogInterface dialog);
    }

    public class DialogClickEventArgs : EventArgs
    {
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum ScreenOrientation { Portrait = 1 }

    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Content.Res
{
    /// <summary>The app's resources, read by name from its Resources/values files.</summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public string GetText(int id) => Android.Runtime.ResourceTable.GetString(id);
        public string[] GetStringArray(int id) => Android.Runtime.ResourceTable.GetStringArray(id);
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }
}
