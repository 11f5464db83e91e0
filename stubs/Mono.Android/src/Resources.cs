// Stand-in of the Android host: the app's resources — ids through its Resource class, values/*.xml, layout XML inflation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.StandIn
{
	/// <summary>Names and values of the app's resources: the Resource class (Host.ResourceClass) and the Resources folder.</summary>
	public static class ResourceTable
	{
		static readonly Dictionary<int, string> extraIds = new Dictionary<int, string>();
		static readonly Dictionary<string, int> extraIdsByName = new Dictionary<string, int>();
		static string valuesFolder;
		static Dictionary<string, string> strings, colors;

		static Type Kind(string kind)
		{
			var name = kind == "anim" ? "Animation" : kind;
			return Host.ResourceClass?.GetNestedTypes().FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		static IEnumerable<FieldInfo> Fields(string kind) =>
			Kind(kind)?.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)) ?? Enumerable.Empty<FieldInfo>();

		/// <summary>The id of a named resource of a kind ("id", "layout", "drawable", "string" ...), 0 when there is none.</summary>
		public static int Identifier(string kind, string name)
		{
			// A name that differs only in case still matches in this stub, unlike Android's
			// getIdentifier, which is case-sensitive; a missing name gives 0 in both.
			var field = Fields(kind).FirstOrDefault(f => f.Name == name) ?? Fields(kind).FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
			return field == null ? 0 : (int)field.GetValue(null);
		}

		/// <summary>The name of a resource id of a kind, or null.</summary>
		public static string Name(string kind, int id) => Fields(kind).FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name;

		/// <summary>A view id's name: the Resource.Id field, an android id, or the name a layout gave it.</summary>
		public static string IdName(int id)
		{
			if (id == Android.Resource.Id.List) return "android:list";
			if (id == Android.Resource.Id.Content) return "android:content";
			lock (extraIds) if (extraIds.TryGetValue(id, out var extra)) return extra;
			return Name("id", id) ?? "#" + id;
		}

		/// <summary>The id of "@+id/name", "@id/name" or "@android:id/name"; ids missing from Resource.Id get one of their own.</summary>
		internal static int ViewId(string reference)
		{
			if (reference == null) return -1;
			if (reference.StartsWith("@android:id/"))
				return reference.EndsWith("/list") ? Android.Resource.Id.List : reference.EndsWith("/content") ? Android.Resource.Id.Content : -1;
			var name = reference.Substring(reference.IndexOf('/') + 1);
			var id = Identifier("id", name);
			if (id != 0) return id;
			lock (extraIds)
			{
				if (!extraIdsByName.TryGetValue(name, out id))
				{
					id = 0x7f7f0000 + extraIds.Count;
					extraIds[id] = name;
					extraIdsByName[name] = id;
				}
				return id;
			}
		}

		static string Folder(string sub) => Path.Combine(Host.ResourcesFolder ?? "", sub);

		static void LoadValues()
		{
			var folder = Folder("values");
			if (valuesFolder == folder && strings != null) return;
			var s = new Dictionary<string, string>();
			var c = new Dictionary<string, string>();
			if (Directory.Exists(folder))
			{
				foreach (var file in Directory.GetFiles(folder, "*.xml"))
				{
					foreach (var e in XDocument.Load(file).Root.Elements())
					{
						var name = (string)e.Attribute("name");
						if (name == null) continue;
						if (e.Name.LocalName == "string") s[name] = Unescape(e.Value);
						else if (e.Name.LocalName == "color") c[name] = e.Value.Trim();
					}
				}
			}
			strings = s;
			colors = c;
			valuesFolder = folder;
		}

		static string Unescape(string value)
		{
			// Only the whitespace at the ends is trimmed here, while Android also collapses runs
			// of inner whitespace in unquoted strings.
			var v = value.Trim();
			if (v.Length >= 2 && v[0] == '"' && v[^1] == '"') v = v[1..^1];
			return Regex.Replace(v, @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value);
		}

		static Exception NotFound(string kind, int id) => new Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x") + " (" + kind + ") not found");

		/// <summary>A string resource by id, from values/*.xml.</summary>
		public static string String(int id)
		{
			var name = Name("string", id) ?? throw NotFound("string", id);
			LoadValues();
			return strings.TryGetValue(name, out var text) ? text : throw NotFound("string " + name, id);
		}

		/// <summary>A layout attribute's text: "@string/name" is looked up, anything else is the literal text.</summary>
		public static string Text(string value)
		{
			if (value == null || !value.StartsWith("@string/")) return value;
			LoadValues();
			return strings.TryGetValue(value.Substring(8), out var text) ? text : value;
		}

		/// <summary>A colour resource (as ARGB) by id, from values/*.xml.</summary>
		public static int Color(int id)
		{
			var name = Name("color", id) ?? throw NotFound("color", id);
			LoadValues();
			if (!colors.TryGetValue(name, out var value)) throw NotFound("color " + name, id);
			while (value.StartsWith("@color/") && colors.TryGetValue(value.Substring(7), out var next)) value = next;
			return Graphics.Color.ParseColor(value);
		}

		/// <summary>Android's "%1$s", "%s", "%d" placeholders filled with the arguments.</summary>
		internal static string FormatAndroid(string format, object[] args)
		{
			int next = 0;
			return Regex.Replace(format, @"%(?:(\d+)\$)?[sd]", m => Convert.ToString(args[m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++]));
		}

		static string FindFile(string kind, string name)
		{
			var root = Host.ResourcesFolder;
			if (root == null || !Directory.Exists(root)) return null;
			// Folders are tried shortest name first, so the bare folder wins over qualified ones;
			// Android picks the folder that best matches the device configuration.
			var files = Directory.GetDirectories(root, kind + "*").OrderBy(d => d.Length).SelectMany(d => Directory.GetFiles(d)).ToList();
			return files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name)
				?? files.FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>The layout/*.xml file of a layout id (file names match the Resource.Layout field ignoring case).</summary>
		internal static string LayoutFile(int id)
		{
			var name = Name("layout", id) ?? throw NotFound("layout", id);
			return FindFile("layout", name) ?? throw new Content.Res.Resources.NotFoundException("layout/" + name + ".xml not found in " + Folder("layout"));
		}

		internal static int LayoutId(string reference) => reference == null ? 0 : Identifier("layout", reference.Substring(reference.IndexOf('/') + 1));

		internal static Stream OpenDrawable(int id)
		{
			var name = Name("drawable", id) ?? Name("mipmap", id);
			var file = name == null ? null : FindFile("drawable", name) ?? FindFile("mipmap", name);
			// An unknown drawable gives null in this stub, unlike Android, which throws
			// Resources.NotFoundException.
			return file == null ? null : File.OpenRead(file);
		}

		internal static Stream OpenRaw(int id)
		{
			var name = Name("raw", id) ?? throw NotFound("raw", id);
			var file = FindFile("raw", name) ?? throw NotFound("raw " + name, id);
			return File.OpenRead(file);
		}
	}

	/// <summary>The android: attributes of one layout element.</summary>
	internal sealed class LayoutAttributes : IAttributeSet
	{
		internal const string AndroidNs = "http://schemas.android.com/apk/res/android";
		readonly XElement element;

		public LayoutAttributes(XElement element) { this.element = element; }

		public int Id => ResourceTable.ViewId(Get("id"));

		public string Get(string name) => (string)element.Attribute(XName.Get(name, AndroidNs));

		public string Text(string name) => ResourceTable.Text(Get(name));

		public string GetAttributeValue(string namespaceUri, string name) => (string)element.Attribute(XName.Get(name, namespaceUri ?? ""));
	}

	/// <summary>
	/// Builds views from layout XML: an element names a stand-in widget (TextView, LinearLayout ...) or a view class by its
	/// full name (the app's own or an AndroidX one, matched ignoring case); unknown ones become a plain ViewGroup or View.
	/// &lt;include&gt; and &lt;merge&gt; work as on Android.
	/// </summary>
	internal static class Inflater
	{
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		public static View Inflate(Context context, int layoutId, ViewGroup root, bool attachToRoot)
		{
			var element = XDocument.Load(ResourceTable.LayoutFile(layoutId)).Root;
			if (element.Name.LocalName == "merge")
			{
				if (root == null || !attachToRoot) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
				AddChildren(context, element, root);
				return root;
			}
			var view = Build(context, element);
			// With a root but attachToRoot false, the view gets no layout params here, unlike
			// Android, which builds them from the root.
			if (root == null || !attachToRoot) return view;
			root.AddView(view);
			return root;
		}

		static View Build(Context context, XElement element)
		{
			var name = element.Name.LocalName;
			if (name == "include")
			{
				var layout = ResourceTable.LayoutId((string)element.Attribute("layout"));
				var included = Inflate(context, layout, null, false);
				var attributes = new LayoutAttributes(element);
				if (attributes.Get("id") != null) included.Id = attributes.Id;
				if (attributes.Get("visibility") is string v) included.Visibility = v == "gone" ? ViewStates.Gone : v == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
				return included;
			}
			var type = Resolve(name == "view" ? (string)element.Attribute("class") : name, element.HasElements);
			var attrs = new LayoutAttributes(element);
			var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
			var view = ctor != null ? (View)ctor.Invoke(new object[] { context, attrs }) : (View)Activator.CreateInstance(type, context);
			if (view.Id == -1) view.Id = attrs.Id;
			if (view is ViewGroup group) AddChildren(context, element, group);
			return view;
		}

		static void AddChildren(Context context, XElement element, ViewGroup parent)
		{
			// Every child gets wrap_content params whatever its layout_width and layout_height
			// say, and a requestFocus element is dropped; Android honours both.
			foreach (var child in element.Elements().Where(e => e.Name.LocalName != "requestFocus"))
				parent.AddView(Build(context, child), new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent));
		}

		static Type Resolve(string name, bool hasChildren)
		{
			lock (types)
			{
				if (types.TryGetValue(name + hasChildren, out var known)) return known;
				var own = typeof(View).Assembly;
				Type type = null;
				if (!name.Contains('.'))
				{
					type = new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select(ns => own.GetType(ns + name)).FirstOrDefault(t => t != null);
				}
				else
				{
					type = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
						.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
						.FirstOrDefault(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));
				}
				// An unknown class becomes a plain ViewGroup or View here, unlike Android, which
				// throws InflateException.
				if (type == null || !typeof(View).IsAssignableFrom(type) || type.IsAbstract) type = hasChildren ? typeof(ViewGroup) : typeof(View);
				return types[name + hasChildren] = type;
			}
		}
	}
}

namespace Android.Views
{
	public class InflateException : Java.Lang.RuntimeException
	{
		public InflateException(string message) : base(message) { }
	}
}
