// Stand-in for the phone platform: storage (folders, volumes, URIs, documents) over the phone's real folders.
using System.Text;
using Android.Content;
using Android.Provider;

namespace Android.OS
{
    public static class Environment
    {
        public static string DirectoryDownloads => "Download";

        /// <summary>The phone's internal shared storage.</summary>
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Phone.StorageDir);

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(Path.Combine(Phone.StorageDir, type));

        /// <summary>The phone's all-files-access grant for the app.</summary>
        public static bool IsExternalStorageManager => Phone.AllFilesAccess;
    }

    /// <summary>Policies change nothing on this phone.</summary>
    public static class StrictMode
    {
        public static void SetVmPolicy(VmPolicy policy)
        {
        }

        public sealed class VmPolicy
        {
            VmPolicy()
            {
            }

            public sealed class Builder
            {
                public VmPolicy Build() => new VmPolicy();
            }
        }
    }
}

namespace Android.OS.Storage
{
    public class StorageManager : Java.Lang.Object
    {
        /// <summary>Internal storage, then the SD card and the USB drive when the phone has them.</summary>
        public IList<StorageVolume> StorageVolumes
        {
            get
            {
                var volumes = new List<StorageVolume> { new StorageVolume(Phone.StorageDir, null, "Internal shared storage", false) };
                if (Phone.SdCardDir != null)
                    volumes.Add(new StorageVolume(Phone.SdCardDir, Phone.SdCardUuid, "SD card", true));
                if (Phone.UsbDir != null)
                    volumes.Add(new StorageVolume(Phone.UsbDir, Phone.UsbUuid, "USB drive", true));
                return volumes;
            }
        }
    }

    public class StorageVolume : Java.Lang.Object
    {
        readonly string description;

        internal StorageVolume(string directory, string uuid, string description, bool isRemovable)
        {
            Directory = new Java.IO.File(directory);
            Uuid = uuid;
            this.description = description;
            IsRemovable = isRemovable;
        }

        public Java.IO.File Directory { get; }
        public string Uuid { get; }
        public bool IsRemovable { get; }
        public string State => "mounted";

        /// <summary>As Android prints a volume: its description and its Uuid.</summary>
        public override string ToString() => "StorageVolume: " + description + (Uuid != null ? " (" + Uuid + ")" : "");
    }
}

namespace Android.Net
{
    /// <summary>An immutable URI kept as its text, parsed as Android parses it; path parts are returned decoded.</summary>
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + Encode(file.AbsolutePath, "/"));

        public static Uri FromParts(string scheme, string ssp, string fragment)
        {
            return new Uri(scheme + ":" + Encode(ssp) + (fragment != null ? "#" + Encode(fragment) : ""));
        }

        internal string Scheme
        {
            get
            {
                var end = SchemeEnd();
                return end < 0 ? null : text.Substring(0, end);
            }
        }

        internal string Authority
        {
            get
            {
                var start = SchemeEnd() + 1;
                if (string.Compare(text, start, "//", 0, 2) != 0)
                    return null;
                var end = text.IndexOfAny(new[] { '/', '?', '#' }, start + 2);
                return Decode(text[(start + 2)..(end < 0 ? text.Length : end)]);
            }
        }

        public string Path => EncodedPath is string path ? Decode(path) : null;

        public string LastPathSegment => PathSegments.LastOrDefault();

        internal IList<string> PathSegments => (EncodedPath ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Decode).ToList();

        string EncodedPath
        {
            get
            {
                var start = SchemeEnd() + 1;
                if (start > 0 && (start == text.Length || text[start] != '/'))
                    return null;
                if (string.Compare(text, start, "//", 0, 2) == 0)
                {
                    start = text.IndexOfAny(new[] { '/', '?', '#' }, start + 2);
                    if (start < 0 || text[start] != '/')
                        return "";
                }
                var end = text.IndexOfAny(new[] { '?', '#' }, start);
                return text[start..(end < 0 ? text.Length : end)];
            }
        }

        public override string ToString() => text;

        int SchemeEnd()
        {
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == ':')
                    return i;
                if (c == '/' || c == '?' || c == '#')
                    return -1;
            }
            return -1;
        }

        static string Decode(string part) => System.Uri.UnescapeDataString(part);

        /// <summary>Percent-encodes as Android's Uri.encode: letters, digits and <c>_-!.~'()*</c> stay, so do the allowed characters.</summary>
        internal static string Encode(string part, string allow = "")
        {
            var encoded = new StringBuilder();
            foreach (var rune in part.EnumerateRunes())
            {
                var c = rune.ToString();
                if (char.IsAsciiLetterOrDigit(c[0]) || "_-!.~'()*".Contains(c[0]) || allow.Contains(c[0]))
                    encoded.Append(c);
                else
                    foreach (var b in Encoding.UTF8.GetBytes(c))
                        encoded.Append('%').Append(b.ToString("X2"));
            }
            return encoded.ToString();
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionManageAppAllFilesAccessPermission = "android.settings.MANAGE_APP_ALL_FILES_ACCESS_PERMISSION";
    }

    public static class DocumentsContract
    {
        /// <summary>The URI of a document reached through a granted tree: <c>content://&lt;authority&gt;/tree/&lt;tree id&gt;/document/&lt;document id&gt;</c>.</summary>
        public static Android.Net.Uri BuildDocumentUriUsingTree(Android.Net.Uri treeUri, string documentId)
        {
            var treeId = treeUri.PathSegments[1];
            return Android.Net.Uri.Parse("content://" + treeUri.Authority + "/tree/" + Android.Net.Uri.Encode(treeId)
                + "/document/" + Android.Net.Uri.Encode(documentId));
        }
    }

    /// <summary>
    /// The external storage documents provider of the phone: document ids are <c>&lt;volume&gt;:&lt;path in the volume&gt;</c>,
    /// the volume being <c>primary</c> (internal storage) or the Uuid of the SD card or USB drive.
    /// </summary>
    public static class ExternalStorageDocuments
    {
        public const string Authority = "com.android.externalstorage.documents";

        /// <summary>The real path of a document id (<c>primary:DCIM/a.jpg</c>), or null when no volume has that id.</summary>
        public static string PathOf(string documentId)
        {
            var colon = documentId.IndexOf(':');
            var volume = colon < 0 ? default : Volumes().FirstOrDefault(v => v.Id == documentId[..colon]);
            if (volume.Dir == null)
                return null;
            var inVolume = documentId[(colon + 1)..];
            return inVolume.Length == 0 ? volume.Dir : Path.Combine(volume.Dir, inVolume);
        }

        /// <summary>The document id of a real path, or null when the path is on no volume of the phone.</summary>
        public static string DocumentIdOf(string path)
        {
            var full = Path.GetFullPath(path).TrimEnd('/');
            foreach (var (id, dir) in Volumes().OrderByDescending(v => v.Dir.Length))
            {
                if (full == dir)
                    return id + ":";
                if (full.StartsWith(dir + "/"))
                    return id + ":" + full[(dir.Length + 1)..];
            }
            return null;
        }

        /// <summary>The tree URI the folder picker returns for a folder.</summary>
        public static Android.Net.Uri TreeUriOf(string path)
        {
            return Android.Net.Uri.Parse("content://" + Authority + "/tree/" + Android.Net.Uri.Encode(DocumentIdOf(path)));
        }

        /// <summary>The document URI the save-file picker returns for a file.</summary>
        public static Android.Net.Uri DocumentUriOf(string path)
        {
            return Android.Net.Uri.Parse("content://" + Authority + "/document/" + Android.Net.Uri.Encode(DocumentIdOf(path)));
        }

        /// <summary>The document id a URI points at: its document part, else its tree part.</summary>
        internal static string DocumentIdOf(Android.Net.Uri uri)
        {
            var segments = uri.PathSegments;
            if (segments.Count >= 4 && segments[0] == "tree" && segments[2] == "document")
                return segments[3];
            if (segments.Count >= 2 && (segments[0] == "tree" || segments[0] == "document"))
                return segments[1];
            return null;
        }

        /// <summary>The real path behind a <c>file://</c> URI or a URI of this provider; null for any other.</summary>
        internal static string PathOf(Android.Net.Uri uri)
        {
            if (uri.Scheme == "file")
                return uri.Path;
            if (uri.Scheme == "content" && uri.Authority == Authority && DocumentIdOf(uri) is string documentId)
                return PathOf(documentId);
            return null;
        }

        static List<(string Id, string Dir)> Volumes()
        {
            var volumes = new List<(string Id, string Dir)> { ("primary", Phone.StorageDir) };
            if (Phone.SdCardDir != null)
                volumes.Add((Phone.SdCardUuid, Phone.SdCardDir));
            if (Phone.UsbDir != null)
                volumes.Add((Phone.UsbUuid, Phone.UsbDir));
            return volumes.Select(v => (v.Id, Path.GetFullPath(v.Dir).TrimEnd('/'))).ToList();
        }
    }
}

namespace AndroidX.DocumentFile.Provider
{
    /// <summary>A document of the external storage provider (or a file:// URI), acting on the real file behind it.</summary>
    public class DocumentFile : Java.Lang.Object
    {
        DocumentFile(Android.Net.Uri uri)
        {
            Uri = uri;
        }

        /// <summary>The tree's top folder, as a document reached through the tree.</summary>
        public static DocumentFile FromTreeUri(Context context, Android.Net.Uri treeUri)
        {
            return new DocumentFile(DocumentsContract.BuildDocumentUriUsingTree(treeUri, ExternalStorageDocuments.DocumentIdOf(treeUri)));
        }

        public static DocumentFile FromSingleUri(Context context, Android.Net.Uri singleUri) => new DocumentFile(singleUri);

        public Android.Net.Uri Uri { get; }

        /// <summary>The file's name, null when it does not exist; a volume's top folder is named as on Android (<c>0</c> for internal storage, else the Uuid).</summary>
        public string Name
        {
            get
            {
                var path = ExternalStorageDocuments.PathOf(Uri);
                if (path == null || !(File.Exists(path) || Directory.Exists(path)))
                    return null;
                var documentId = ExternalStorageDocuments.DocumentIdOf(Uri);
                if (documentId != null && documentId.EndsWith(':'))
                    return documentId == "primary:" ? "0" : documentId.TrimEnd(':');
                return Path.GetFileName(path);
            }
        }

        /// <summary>Deletes the file, or the folder with all it holds.</summary>
        public bool Delete()
        {
            var path = ExternalStorageDocuments.PathOf(Uri);
            try
            {
                if (path != null && File.Exists(path))
                    File.Delete(path);
                else if (path != null && Directory.Exists(path))
                    Directory.Delete(path, true);
                else
                    return false;
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}

namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>Grants last as long as the phone's folders here, so there is nothing to keep.</summary>
        public void TakePersistableUriPermission(Android.Net.Uri uri, ActivityFlags modeFlags)
        {
        }

        /// <summary>Opens the file behind a document or file URI for writing, creating or truncating it.</summary>
        public Stream OpenOutputStream(Android.Net.Uri uri)
        {
            var path = ExternalStorageDocuments.PathOf(uri) ?? throw new FileNotFoundException("No file for " + uri);
            return new FileStream(path, FileMode.Create, FileAccess.Write);
        }
    }
}

namespace Android.Media
{
    /// <summary>This phone has no media index, so there is nothing to scan.</summary>
    public static class MediaScannerConnection
    {
        public interface IOnScanCompletedListener
        {
        }

        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
        }
    }
}

namespace Android.Webkit
{
    public class MimeTypeMap : Java.Lang.Object
    {
        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        /// <summary>The MIME type of an extension (without the dot), null when unknown.</summary>
        public string GetMimeTypeFromExtension(string extension)
        {
            return MimeTypes.TryGetMimeType("file." + extension, out var mimeType) ? mimeType : null;
        }
    }
}
