// Stand-in for the phone platform: Xamarin.Essentials as it behaves on this phone.
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }

        /// <summary>The activity hands the user's answer on here; it ends the waiting <see cref="Permissions.RequestAsync{TPermission}"/>.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            var request = Permissions.asking;
            Permissions.asking = null;
            request?.SetResult(grantResults.All(r => r == Android.Content.PM.Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }
    }

    /// <summary>Kept in the SharedPreferences named <c>&lt;package&gt;.xamarinessentials</c>, as Xamarin.Essentials keeps them.</summary>
    public static class Preferences
    {
        static FileSharedPreferences Store => FilePreferences.Open(Application.Context.PackageName + ".xamarinessentials");

        public static string Get(string key, string defaultValue) => Store.GetString(key, defaultValue);

        public static bool Get(string key, bool defaultValue) => Store.GetBoolean(key, defaultValue);

        /// <summary>A null value removes the key.</summary>
        public static void Set(string key, string value) => Store.Edit().PutString(key, value).Apply();

        public static void Set(string key, bool value) => Store.Edit().PutBoolean(key, value).Apply();
    }

    public static class FileSystem
    {
        /// <summary>The app's files folder in the phone's data folder.</summary>
        public static string AppDataDirectory => Directory.CreateDirectory(Path.Combine(Phone.DataDir, "files")).FullName;
    }

    public enum NetworkAccess
    {
        Internet = 4,
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public readonly struct DeviceIdiom
    {
        readonly string name;

        internal DeviceIdiom(string name)
        {
            this.name = name;
        }

        public override string ToString() => name;
    }

    public static class DeviceInfo
    {
        public static Version Version => new Version(Phone.AndroidVersion, 0);

        public static string VersionString => Phone.AndroidVersion.ToString();

        public static string Model => "Stand-in phone";

        public static string Manufacturer => "DCAndroidPort";

        public static DeviceIdiom Idiom => new DeviceIdiom("Phone");
    }

    public enum PermissionStatus
    {
        Denied = 1,
        Granted = 3,
    }

    /// <summary>Runtime permissions: granted from Android 11 on (the app asks for all-files access there instead);
    /// on Android 10 and older denied until asked, then asked with a system line that waits for the user's allow or deny, and a
    /// grant is kept in the data folder as Android keeps it.</summary>
    public static class Permissions
    {
        public abstract class BasePermission
        {
            internal abstract string Name { get; }
        }

        public class StorageRead : BasePermission
        {
            internal override string Name => "android.permission.READ_EXTERNAL_STORAGE";
        }

        public class StorageWrite : BasePermission
        {
            internal override string Name => "android.permission.WRITE_EXTERNAL_STORAGE";
        }

        static string GrantsFile => Path.Combine(Phone.DataDir, "runtime_permissions");

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            var granted = Phone.AndroidVersion > 10
                || (File.Exists(GrantsFile) && File.ReadAllLines(GrantsFile).Contains(new TPermission().Name));
            return Task.FromResult(granted ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        internal static TaskCompletionSource<PermissionStatus> asking;

        /// <summary>True while the system's permission dialog waits for the user's answer.</summary>
        internal static bool Asking => asking != null;

        public static async Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            if (await CheckStatusAsync<TPermission>() == PermissionStatus.Granted) return PermissionStatus.Granted;
            asking = new TaskCompletionSource<PermissionStatus>();
            Phone.Print("system: allow " + Manifest.PackageName + " to access files on the phone? (allow/deny)");
            return await asking.Task;
        }

        /// <summary>The user's answer, handed to the top activity's OnRequestPermissionsResult as Android hands it. READ and
        /// WRITE external storage are one permission group, so one answer is for both.</summary>
        internal static void Answer(bool allow)
        {
            var names = new[] { new StorageRead().Name, new StorageWrite().Name };
            if (allow) { Directory.CreateDirectory(Phone.DataDir); File.AppendAllLines(GrantsFile, names); }
            var result = allow ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
            ActivityStack.Top.OnRequestPermissionsResult(0, names, new[] { result, result });
        }
    }
}
