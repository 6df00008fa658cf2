// Stand-in for the phone platform: Java.Lang, Java.IO.File over the real file system, and Android.Runtime.

namespace Java.Lang
{
    /// <summary>Base class of the objects the Android platform hands out.</summary>
    public class Object : IDisposable
    {
        public Object()
        {
        }

        public void Dispose()
        {
        }
    }

    public class IllegalStateException : System.Exception
    {
    }
}

namespace Java.IO
{
    /// <summary>A file path, as java.io.File: the path is normalized, and every query goes to the real file system.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = Normalize(path);
        }

        public string Path { get; }

        public string Name => Path.Substring(Path.LastIndexOf('/') + 1);

        public string AbsolutePath => System.IO.Path.IsPathRooted(Path) ? Path : Normalize(System.IO.Path.GetFullPath(Path));

        /// <summary>Size of the volume holding this file, 0 when it does not exist.</summary>
        public long TotalSpace => Exists() ? new DriveInfo(AbsolutePath).TotalSize : 0;

        public bool IsDirectory => Directory.Exists(Path);

        public bool Exists()
        {
            return System.IO.File.Exists(Path) || Directory.Exists(Path);
        }

        /// <summary>Length of a file in bytes; 0 for a directory or a missing file.</summary>
        public long Length()
        {
            return System.IO.File.Exists(Path) ? new FileInfo(Path).Length : 0;
        }

        /// <summary>The entries of a directory, in the file system's order; null when this is no readable directory.</summary>
        public File[] ListFiles()
        {
            try
            {
                return Directory.GetFileSystemEntries(Path).Select(entry => new File(entry)).ToArray();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return null;
            }
        }

        /// <summary>Deletes a file or an empty directory.</summary>
        public bool Delete()
        {
            try
            {
                if (System.IO.File.Exists(Path))
                    System.IO.File.Delete(Path);
                else if (Directory.Exists(Path))
                    Directory.Delete(Path);
                else
                    return false;
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        // java.io.File drops repeated and trailing separators.
        static string Normalize(string path)
        {
            var normal = System.Text.RegularExpressions.Regex.Replace(path, "/+", "/");
            return normal.Length > 1 ? normal.TrimEnd('/') : normal;
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>Called by the phone when an exception escapes a UI handler, before the app crashes.</summary>
        internal static void RaiseUnhandled(Exception exception)
        {
            UnhandledExceptionRaiser?.Invoke(null, new RaiseThrowableEventArgs(exception));
        }
    }
}
