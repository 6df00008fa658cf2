// Stand-in for the phone platform: the phone runtime (manifest, resources by name, layout inflation, activity stack).
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.Runtime
{
    /// <summary>The app's AndroidManifest.xml, copied beside its assembly.</summary>
    public static class Manifest
    {
        static string packageName;

        public static string PackageName => packageName ??=
            (string)XDocument.Load(Path.Combine(ResourceTable.AppDir, "AndroidManifest.xml")).Root.Attribute("package");
    }

    /// <summary>Maps resource ids back to names through the app's generated Resource class, and reads values by name.</summary>
    public static class ResourceTable
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static Dictionary<int, (string Kind, string Name)> names;
        static Dictionary<(string, string), int> ids;
        static Dictionary<string, string> strings;
        static Dictionary<string, string[]> arrays;

        public static string AppDir => Path.GetDirectoryName(Phone.App.Location);

        static void Load()
        {
            if (names != null) return;
            var n = new Dictionary<int, (string, string)>();
            var i = new Dictionary<(string, string), int>();
            foreach (var kind in Phone.App.GetType("DCAndroidPort.Resource").GetNestedTypes())
            {
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                {
                    var key = (kind.Name.ToLowerInvariant(), field.Name);
                    n[(int)field.GetRawConstantValue()] = key;
                    i[key] = (int)field.GetRawConstantValue();
                }
            }
            var s = new Dictionary<string, string>();
            var a = new Dictionary<string, string[]>();
            foreach (var file in Directory.GetFiles(Path.Combine(AppDir, "Resources", "values"), "*.xml"))
            {
                var root = XDocument.Load(file).Root;
                foreach (var e in root.Elements("string")) s[(string)e.Attribute("name")] = Unescape(e.Value);
                foreach (var e in root.Elements("string-array")) a[(string)e.Attribute("name")] = e.Elements("item").Select(x => x.Value).ToArray();
            }
            strings = s;
            arrays = a.ToDictionary(p => p.Key, p => p.Value.Select(v => Text(v)).ToArray());
            ids = i;
            names = n;
        }

        static string Unescape(string value)
        {
            value = value.Trim();
            if (value.Length > 1 && value[0] == '"' && value[^1] == '"') value = value[1..^1];
            return value.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n").Replace("\\@", "@");
        }

        /// <summary>A literal, or the text of a @string/name reference.</summary>
        public static string Text(string value) =>
            value != null && value.StartsWith("@string/") ? Str(value.Substring(8)) : value == null ? null : Unescape(value);

        static string Str(string name)
        {
            Load();
            return strings.TryGetValue(name, out var text) ? text : throw new KeyNotFoundException("string/" + name);
        }

        public static string NameOf(int id)
        {
            Load();
            return names.TryGetValue(id, out var entry) ? entry.Name : throw new KeyNotFoundException("resource 0x" + id.ToString("x"));
        }

        public static int IdOf(string kind, string name)
        {
            Load();
            return ids.TryGetValue((kind, name), out var id) ? id : throw new KeyNotFoundException(kind + "/" + name);
        }

        /// <summary>
        /// A missing id or name throws KeyNotFoundException here, where Android's Resources throws
        /// Resources.NotFoundException.
        /// </summary>
        public static string GetString(int id) => Str(NameOf(id));

        public static string[] GetStringArray(int id)
        {
            Load();
            return arrays.TryGetValue(NameOf(id), out var items) ? items : throw new KeyNotFoundException("array/" + NameOf(id));
        }

        internal static string LayoutFile(int id) => Path.Combine(AppDir, "Resources", "layout", NameOf(id) + ".xml");

        internal static XName Android(string name) => AndroidNs + name;
    }

    /// <summary>Builds views from the app's layout files.</summary>
    public static class LayoutReader
    {
        public static View Inflate(Context context, int layoutId) => Build(context, XDocument.Load(ResourceTable.LayoutFile(layoutId)).Root);

        static View Build(Context context, XElement element)
        {
            var type = ViewType(element.Name.LocalName);
            var ctor = type.GetConstructor(new[] { typeof(Context), typeof(Android.Util.IAttributeSet) });
            // The attribute set is passed as null in every case, so a view's constructor sees none
            // of its XML attributes; Android's inflater passes them in.
            var view = ctor != null ? (View)ctor.Invoke(new object[] { context, null }) : (View)Activator.CreateInstance(type, context);

            // Only id, text, visibility and enabled are taken from the element; Android's inflater
            // applies the other attributes too, layout sizes and margins among them.
            var id = (string)element.Attribute(ResourceTable.Android("id"));
            if (id != null) view.Id = ResourceTable.IdOf("id", id.Substring(id.IndexOf('/') + 1));
            if (view is TextView textView)
            {
                textView.Text = ResourceTable.Text((string)element.Attribute(ResourceTable.Android("text"))) ?? "";
            }
            switch ((string)element.Attribute(ResourceTable.Android("visibility")))
            {
                case "invisible": view.Visibility = ViewStates.Invisible; break;
                case "gone": view.Visibility = ViewStates.Gone; break;
            }
            if ((string)element.Attribute(ResourceTable.Android("enabled")) == "false") view.Enabled = false;

            foreach (var child in element.Elements())
            {
                ((ViewGroup)view).AddView(Build(context, child));
            }
            return view;
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        static Type ViewType(string tag)
        {
            if (types.TryGetValue(tag, out var known)) return known;
            IEnumerable<string> names = tag.Contains('.')
                ? new[] { tag.StartsWith("com.") ? tag.Substring(4) : tag }
                : new[] { "Android.Widget." + tag, "Android.Views." + tag };
            var all = new[] { typeof(View).Assembly, Phone.App }.SelectMany(a => a.GetTypes());
            var type = all.FirstOrDefault(t => names.Any(n => string.Equals(t.FullName, n, StringComparison.OrdinalIgnoreCase)))
                ?? throw new InvalidOperationException("No view class for <" + tag + ">");
            return types[tag] = type;
        }
    }
}
