// Stand-in for the phone platform: SharedPreferences, kept as Android keeps them, one XML file per name in the data folder.
using System.Xml.Linq;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : IDisposable
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        void Apply();
        bool Commit();
    }

    /// <summary>The SharedPreferences of the phone: one object per name, in the file <c>Phone.DataDir/shared_prefs/&lt;name&gt;.xml</c>.</summary>
    public static class FilePreferences
    {
        static readonly Dictionary<string, FileSharedPreferences> open = new Dictionary<string, FileSharedPreferences>();

        public static ISharedPreferences Get(string name) => Open(name);

        internal static FileSharedPreferences Open(string name)
        {
            lock (open)
            {
                if (!open.TryGetValue(name, out var preferences))
                    open[name] = preferences = new FileSharedPreferences(name);
                return preferences;
            }
        }
    }

    /// <summary>Values are read from the file (again when it changed on disk); every Apply or Commit writes it at once, in call order.</summary>
    internal class FileSharedPreferences : ISharedPreferences
    {
        readonly string name;
        Dictionary<string, object> values = new Dictionary<string, object>();
        (string, bool, DateTime, long) loadedStamp;

        internal FileSharedPreferences(string name)
        {
            this.name = name;
        }

        /// <summary>Found in the phone's data folder at each use, so a handle stays valid when the phone is started on another folder.</summary>
        string path => Path.Combine(Phone.DataDir, "shared_prefs", name + ".xml");

        public string GetString(string key, string defValue)
        {
            lock (this)
                return Load().TryGetValue(key, out var value) ? (string)value : defValue;
        }

        internal bool GetBoolean(string key, bool defValue)
        {
            lock (this)
                return Load().TryGetValue(key, out var value) ? (bool)value : defValue;
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        Dictionary<string, object> Load()
        {
            var stamp = Stamp();
            if (stamp == loadedStamp)
                return values;
            values = new Dictionary<string, object>();
            if (stamp.Item2)
            {
                foreach (var entry in XDocument.Load(path).Root.Elements())
                {
                    var key = (string)entry.Attribute("name");
                    // Every element not named boolean is read as a string, so an int, long, float
                    // or set entry becomes its text; Android keeps each of those types.
                    values[key] = entry.Name.LocalName == "boolean" ? (bool)entry.Attribute("value") : (object)entry.Value;
                }
            }
            loadedStamp = stamp;
            return values;
        }

        (string, bool, DateTime, long) Stamp()
        {
            var info = new FileInfo(path);
            return info.Exists ? (path, true, info.LastWriteTimeUtc, info.Length) : (path, false, default, 0);
        }

        void Write(Dictionary<string, object> changes)
        {
            lock (this)
            {
                var current = Load();
                foreach (var change in changes)
                {
                    if (change.Value == null)
                        current.Remove(change.Key);
                    else
                        current[change.Key] = change.Value;
                }
                var map = new XElement("map", current.Select(entry => entry.Value is bool flag
                    ? new XElement("boolean", new XAttribute("name", entry.Key), new XAttribute("value", flag ? "true" : "false"))
                    : new XElement("string", new XAttribute("name", entry.Key), (string)entry.Value)));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var temp = path + ".tmp";
                new XDocument(new XDeclaration("1.0", "utf-8", "yes"), map).Save(temp);
                File.Move(temp, path, true);
                loadedStamp = Stamp();
            }
        }

        class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly FileSharedPreferences preferences;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();

            public Editor(FileSharedPreferences preferences)
            {
                this.preferences = preferences;
            }

            /// <summary>A null value removes the key, as on Android.</summary>
            public ISharedPreferencesEditor PutString(string key, string value)
            {
                changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value)
            {
                changes[key] = value;
                return this;
            }

            /// <summary>
            /// Writes the file before returning, as Commit does; Android's Apply updates memory at
            /// once and writes the file later in the background.
            /// </summary>
            public void Apply() => Commit();

            public bool Commit()
            {
                preferences.Write(changes);
                changes.Clear();
                // True in every case in this stub, since a failed write throws out of Write
                // instead; Android's Commit returns false when the write fails.
                return true;
            }
        }
    }
}
