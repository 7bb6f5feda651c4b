// Stand-in for Android's resource system and inflaters (no Android workload here): ids from the app's
// generated Resource class, strings and arrays from Resources/values, layouts and menus inflated from
// Resources/layout and Resources/menu, package facts from Properties/AndroidManifest.xml; the alert
// builder and the shared preferences files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidHost
{
    internal sealed class Res
    {
        static readonly Dictionary<string, int> Framework = new Dictionary<string, int>
        {
            { "id/text1", Android.Resource.Id.Text1 },
            { "id/content", Android.Resource.Id.Content },
            { "layout/simple_list_item_1", Android.Resource.Layout.SimpleListItem1 },
            { "layout/simple_spinner_item", Android.Resource.Layout.SimpleSpinnerItem }
        };

        readonly Dictionary<int, string> names = new Dictionary<int, string>();
        readonly Dictionary<string, Dictionary<string, int>> ids = new Dictionary<string, Dictionary<string, int>>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        readonly Dictionary<string, string[]> arrays = new Dictionary<string, string[]>();
        readonly Dictionary<string, Type> viewTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, XElement> files = new Dictionary<string, XElement>();
        readonly string root;
        int synthetic = -1;

        public Res(Assembly app)
        {
            foreach (var r in app.GetReferencedAssemblies())
            {
                try
                {
                    Assembly.Load(r);
                }
                catch (Exception)
                {
                }
            }
            var dir = Path.GetDirectoryName(app.Location);
            root = Path.Combine(dir, "Resources");
            var type = app.GetType("Resource") ?? AppTypes(app).FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            foreach (var kind in type?.GetNestedTypes() ?? new Type[0])
            {
                ids[kind.Name] = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    names[ids[kind.Name][f.Name] = (int)f.GetValue(null)] = f.Name;
                }
            }
            foreach (var pair in Framework)
            {
                names[pair.Value] = "android:" + pair.Key.Substring(pair.Key.IndexOf('/') + 1);
            }
            var values = Path.Combine(root, "values");
            foreach (var e in (Directory.Exists(values) ? Directory.GetFiles(values, "*.xml") : new string[0]).SelectMany(f => XDocument.Load(f).Root.Elements()))
            {
                if (e.Name.LocalName == "string")
                {
                    strings[(string)e.Attribute("name")] = Unescape(e.Value);
                }
                else if (e.Name.LocalName == "string-array" || e.Name.LocalName == "array")
                {
                    arrays[(string)e.Attribute("name")] = e.Elements("item").Select(i => Unescape(i.Value)).ToArray();
                }
            }
            foreach (var name in arrays.Keys.ToList())
            {
                arrays[name] = arrays[name].Select(Resolve).ToArray();
            }
            var manifest = new[] { Path.Combine(dir, "Properties", "AndroidManifest.xml"), Path.Combine(dir, "AndroidManifest.xml") }.FirstOrDefault(File.Exists);
            var m = manifest != null ? XDocument.Load(manifest).Root : new XElement("manifest");
            Package = (string)m.Attribute("package") ?? "";
            VersionName = Attr(m, "versionName") ?? "";
            VersionCode = int.TryParse(Attr(m, "versionCode"), out int code) ? code : 0;
            AppLabel = Resolve(Attr(m.Element("application"), "label"));
            Permissions = new HashSet<string>(m.Elements("uses-permission").Select(p => Attr(p, "name")));
        }

        public string Package { get; }
        public string VersionName { get; }
        public int VersionCode { get; }
        public string AppLabel { get; }
        public HashSet<string> Permissions { get; }
        static string Attr(XElement e, string name) => (string)e?.Attributes().FirstOrDefault(a => a.Name.LocalName == name);
        public string Name(int id) => names.TryGetValue(id, out var n) ? n : "0x" + id.ToString("x8");

        internal static Type[] AppTypes(Assembly a)
        {
            try
            {
                return a.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }

        static string Unescape(string s)
        {
            s = s.Trim();
            s = s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;
            return Regex.Replace(s, @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value);
        }

        // The id of a resource name of one kind ("id", "layout", "anim"...), 0 if there is none.
        public int Id(string kind, string name)
        {
            var cls = kind == "anim" ? "Animation" : char.ToUpperInvariant(kind[0]) + kind.Substring(1);
            return ids.TryGetValue(cls, out var map) && map.TryGetValue(name, out int id) ? id : 0;
        }

        // "@+id/x", "@id/x", "@layout/x", "@android:id/text1" -> the id; an id the app lacks gets a local number.
        public int Ref(string value)
        {
            var m = Regex.Match(value ?? "", @"^@\+?(android:)?(\w+)/([\w.]+)$");
            string kind = m.Groups[2].Value, name = m.Groups[3].Value;
            if (!m.Success || m.Groups[1].Success)
            {
                return m.Success && Framework.TryGetValue(kind + "/" + name, out int fw) ? fw : 0;
            }
            int id = Id(kind, name);
            if (id == 0 && kind == "id")
            {
                var map = ids.TryGetValue("Id", out var existing) ? existing : ids["Id"] = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                names[id = map[name] = synthetic--] = name;
            }
            return id;
        }

        public string Resolve(string value)
        {
            if (value != null && value.StartsWith("@string/"))
            {
                return strings.TryGetValue(value.Substring(8), out var s) ? s : value;
            }
            return value != null && value.StartsWith("\\@") ? value.Substring(1) : value;
        }

        public string GetString(int id)
        {
            return strings.TryGetValue(Name(id), out var s) ? s : throw new Android.Content.Res.Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
        }

        public string[] GetStringArray(int id)
        {
            return arrays.TryGetValue(Name(id), out var a) ? (string[])a.Clone() : throw new Android.Content.Res.Resources.NotFoundException("Array resource ID #0x" + id.ToString("x"));
        }

        XElement Load(string folder, int id)
        {
            var key = folder + "/" + Name(id);
            if (!files.TryGetValue(key, out var e))
            {
                var dir = Path.Combine(root, folder);
                var path = (Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml") : new string[0])
                    .FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), Name(id), StringComparison.OrdinalIgnoreCase))
                    ?? throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x") + " (" + key + ") has no file under " + root);
                files[key] = e = XDocument.Load(path, LoadOptions.SetLineInfo).Root;
            }
            return e;
        }

        public View Inflate(Context context, int id, ViewGroup parent, bool attach)
        {
            // Any framework layout id gives a bare TextView with id text1, while Android inflates
            // that layout's own XML.
            var e = id > 0 && id < 0x7f000000 ? null : Load("layout", id);
            var view = e == null ? new TextView(context) { Id = Android.Resource.Id.Text1 } : Build(context, e);
            // A parent that is not attached to is ignored here, whereas Android's LayoutInflater
            // uses it to build the root view's layout params.
            if (parent != null && attach)
            {
                parent.AddView(view);
                return parent;
            }
            return view;
        }

        View Build(Context context, XElement e)
        {
            var tag = e.Name.LocalName;
            var a = new AttrSet(e, this);
            if (tag == "include")
            {
                var included = Inflate(context, Ref(a.Get("layout")), null, false);
                included.Id = a.Get("id") != null ? Ref(a.Get("id")) : included.Id;
                // Only "gone" is carried over from an include; Android also applies "invisible"
                // and the include's layout_* attributes.
                included.Visibility = a.Get("visibility") == "gone" ? ViewStates.Gone : included.Visibility;
                return included;
            }
            var type = ViewType(tag);
            // An unknown tag falls back to a plain View or ViewGroup instead of failing, while
            // Android throws an InflateException for a class it cannot find.
            var v = type == null ? (e.HasElements ? new ViewGroup(context, a) : new View(context, a)) : null;
            try
            {
                v = v ?? (View)(type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) })?.Invoke(new object[] { context, a }) ?? Activator.CreateInstance(type, context));
            }
            catch (TargetInvocationException ex)
            {
                // Android reports this failure as an InflateException; this stub throws
                // InvalidOperationException with the same style of message.
                throw new InvalidOperationException("Binary XML file line #" + ((System.Xml.IXmlLineInfo)e).LineNumber + ": Error inflating class " + tag, ex.InnerException);
            }
            v.TypeLabel = type == null ? tag.Substring(tag.LastIndexOf('.') + 1) : null;
            v.Apply(a);
            // XML children of an AdapterView are silently skipped here, where Android fails on
            // addView. A requestFocus tag is dropped rather than giving its parent focus.
            foreach (var c in v is ViewGroup && !(v is AdapterView) ? e.Elements().Where(c => c.Name.LocalName != "requestFocus") : new XElement[0])
            {
                ((ViewGroup)v).AddView(Build(context, c));
            }
            return v;
        }

        // Short names are Android.Widget / Android.Views classes; dotted ones any loaded view, case aside.
        Type ViewType(string tag)
        {
            if (!viewTypes.TryGetValue(tag, out var t))
            {
                var own = typeof(View).Assembly;
                t = !tag.Contains('.') ? own.GetType("Android.Widget." + tag) ?? own.GetType("Android.Views." + tag)
                    : AppDomain.CurrentDomain.GetAssemblies().SelectMany(AppTypes).FirstOrDefault(x => typeof(View).IsAssignableFrom(x) && string.Equals(x.FullName, tag, StringComparison.OrdinalIgnoreCase));
                viewTypes[tag] = t = t != null && !t.IsAbstract ? t : null;
            }
            return t;
        }

        public void InflateMenu(int id, MenuImpl menu) => AddItems(Load("menu", id), menu, null, false, 0);

        void AddItems(XElement parent, MenuImpl menu, object group, bool single, int depth)
        {
            foreach (var c in parent.Elements())
            {
                var a = new AttrSet(c, this);
                if (c.Name.LocalName == "group")
                {
                    AddItems(c, menu, c, a.Get("checkableBehavior") == "single", depth);
                }
                else if (c.Name.LocalName == "item")
                {
                    // Only id, title, visible and checked are read; Android also honours icon,
                    // enabled, checkable, showAsAction and orderInCategory.
                    var item = new MenuItemImpl { Menu = menu, Group = group, SingleChoice = single, Depth = depth, ItemId = Ref(a.Get("id")), Title = a.Text("title"), Visible = a.Get("visible") != "false" };
                    menu.Items.Add(item);
                    item.SetChecked(a.Get("checked") == "true");
                    foreach (var sub in c.Elements().Where(s => s.Name.LocalName == "menu"))
                    {
                        AddItems(sub, menu, null, false, depth + 1);
                    }
                }
            }
        }
    }

    // One layout element's attributes, as the inflater and custom views read them.
    internal sealed class AttrSet : IAttributeSet
    {
        readonly XAttribute[] attrs;
        readonly Res res;

        public AttrSet(XElement e, Res res)
        {
            attrs = e.Attributes().Where(x => !x.IsNamespaceDeclaration).ToArray();
            this.res = res;
        }

        public string Get(string name) => GetAttributeValue(null, name);
        public string Text(string name) => res.Resolve(Get(name));
        public int Ref(string value) => res.Ref(value);

        public string GetAttributeValue(string namespaceUri, string name)
        {
            return attrs.FirstOrDefault(x => x.Name.LocalName == name && (namespaceUri == null || x.Name.NamespaceName == namespaceUri))?.Value;
        }

        // android:onClick="name": the context's method of that name, or the one [Export]ed under it.
        public void InvokeOnClick(Context context, string name, View view)
        {
            // Any one-parameter method of the context itself matches, private or public, with or
            // without [Export]. Xamarin.Android needs an [Export]ed method, and Android also
            // searches wrapped base contexts.
            var method = context.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .FirstOrDefault(m => m.GetParameters().Length == 1 && (m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name ?? m.Name) == name)
                ?? throw new InvalidOperationException("Could not find method " + name + "(View) in a parent or ancestor Context for android:onClick");
            try
            {
                method.Invoke(context, new object[] { view });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    // The alert dialog builder both AlertDialog.Builder classes share.
    public abstract class AlertBuilder<TBuilder, TDialog> where TBuilder : AlertBuilder<TBuilder, TDialog> where TDialog : Dialog
    {
        readonly List<Tuple<int, string, EventHandler<DialogClickEventArgs>>> buttons = new List<Tuple<int, string, EventHandler<DialogClickEventArgs>>>();
        string title, message;
        View view;
        bool cancelable = true;

        internal AlertBuilder(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public TBuilder SetTitle(string value) => Set(() => title = value);
        public TBuilder SetMessage(string value) => Set(() => message = value);
        public TBuilder SetView(View value) => Set(() => view = value);
        /// <summary>
        /// The icon id is ignored, unlike Android's builder, which puts that icon on the dialog.
        /// </summary>
        public TBuilder SetIcon(int iconId) => (TBuilder)this;
        public TBuilder SetCancelable(bool value) => Set(() => cancelable = value);
        public TBuilder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Set(() => buttons.Add(Tuple.Create(-1, text, handler)));
        public TBuilder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Set(() => buttons.Add(Tuple.Create(-2, text, handler)));
        public TBuilder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Set(() => buttons.Add(Tuple.Create(-3, text, handler)));
        internal abstract TDialog Make();

        public TDialog Create()
        {
            var d = Make();
            d.TitleText = title;
            d.Message = message;
            d.Content = view;
            d.SetCancelable(cancelable);
            buttons.ForEach(b => d.SetButton(b.Item1, b.Item2, b.Item3));
            return d;
        }

        public TDialog Show()
        {
            var d = Create();
            d.Show();
            return d;
        }

        TBuilder Set(Action a)
        {
            a();
            return (TBuilder)this;
        }
    }

    // Shared preferences kept as Android keeps them: one XML map per name under shared_prefs/.
    internal sealed class Prefs : Java.Lang.Object, ISharedPreferences
    {
        readonly string file;
        readonly Dictionary<string, string> map = new Dictionary<string, string>();

        public Prefs(string file)
        {
            this.file = file;
            // Only string entries are read, and only they are written back, so typed entries
            // Android would keep (int, boolean, long, float, set) are lost.
            foreach (var e in File.Exists(file) ? XDocument.Load(file).Root.Elements("string") : new XElement[0])
            {
                map[(string)e.Attribute("name")] = e.Value;
            }
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        public string GetString(string key, string defValue)
        {
            lock (map)
            {
                return map.TryGetValue(key, out var v) ? v : defValue;
            }
        }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly Prefs prefs;
            readonly List<KeyValuePair<string, string>> changes = new List<KeyValuePair<string, string>>();

            public Editor(Prefs prefs)
            {
                this.prefs = prefs;
            }

            public ISharedPreferencesEditor PutString(string key, string value) => Add(key, value);
            public ISharedPreferencesEditor Remove(string key) => Add(key, null);
            /// <summary>
            /// Apply writes to disk at once, as Commit does, while Android applies in memory and
            /// writes asynchronously.
            /// </summary>
            public void Apply() => Commit();

            public bool Commit()
            {
                lock (prefs.map)
                {
                    foreach (var c in changes)
                    {
                        if (c.Value == null)
                        {
                            prefs.map.Remove(c.Key);
                        }
                        else
                        {
                            prefs.map[c.Key] = c.Value;
                        }
                    }
                    changes.Clear();
                    Directory.CreateDirectory(Path.GetDirectoryName(prefs.file));
                    new XDocument(new XElement("map", prefs.map.Select(p => new XElement("string", new XAttribute("name", p.Key), p.Value)))).Save(prefs.file);
                }
                // Always true; a failed write throws instead of returning false as Android's
                // commit does.
                return true;
            }

            ISharedPreferencesEditor Add(string key, string value)
            {
                changes.Add(new KeyValuePair<string, string>(key, value));
                return this;
            }
        }
    }
}
