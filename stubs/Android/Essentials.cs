// Stand-in for the phone platform: Xamarin.Essentials as it behaves on this phone.
using Android;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }

        /// <summary>Permission answers come straight from <see cref="Permissions.RequestAsync{TPermission}"/> here, so there is nothing to route.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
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
    /// on Android 10 and older denied until asked, then allowed by the phone's user (printed as a system line), and a grant is
    /// kept in the data folder as Android keeps it.</summary>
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

        public static async Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            if (await CheckStatusAsync<TPermission>() != PermissionStatus.Granted)
            {
                Directory.CreateDirectory(Phone.DataDir);
                File.AppendAllLines(GrantsFile, new[] { new TPermission().Name });
                Phone.Print("system: " + new TPermission().Name + " granted");
            }
            return PermissionStatus.Granted;
        }
    }
}
