// Stand-in for Android.Content (+ .PM, .Res) of Mono.Android: contexts, intents, the installed package and the app's resources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views.InputMethods;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string PowerService = "power", NotificationService = "notification", InputMethodService = "input_method", DownloadService = "download";
		public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;
		public Android.Content.Res.Resources.Theme Theme { get; } = new Android.Content.Res.Resources.Theme();
		public int ThemeResId { get; private set; }
		public virtual Context ApplicationContext => Application.Context;
		public string PackageName => Manifest.Package;
		public ApplicationInfo ApplicationInfo => new ApplicationInfo(Manifest.Debuggable ? ApplicationInfoFlags.Debuggable : 0);
		public PackageManager PackageManager { get; } = new PackageManager();
		public ContentResolver ContentResolver { get; } = new ContentResolver();
		public Java.IO.File FilesDir => Dir("files");
		public Java.IO.File CacheDir => Dir("cache");
		static Java.IO.File Dir(string name) { var dir = new Java.IO.File(Stubs.Phone.DataDir, name); dir.Mkdirs(); return dir; }
		public Java.Lang.Object GetSystemService(string name) => name switch
		{
			PowerService => new PowerManager(),
			NotificationService => new NotificationManager(),
			InputMethodService => new InputMethodManager(),
			DownloadService => new DownloadManager(),
			_ => null
		};
		/// <summary>
		/// With Stubs.Phone.StartActivity unset, nothing happens, where Android starts the activity
		/// or throws ActivityNotFoundException.
		/// </summary>
		public virtual void StartActivity(Intent intent) => Stubs.Phone.StartActivity?.Invoke(this, intent);
		public Drawable GetDrawable(int id) => new Drawable(AppResources.Name("Drawable", id));
		public void SetTheme(int resId) => ThemeResId = resId;
		public string GetString(int resId) => Resources.GetString(resId);
		/// <summary>
		/// Every call throws here, while Android throws only for a receiver that is not registered.
		/// </summary>
		public void UnregisterReceiver(BroadcastReceiver receiver) => throw new ArgumentException("Receiver not registered: " + receiver);
	}

	public class ContextWrapper : Context { }

	[Flags]
	public enum ActivityFlags
	{
		GrantReadUriPermission = 0x1, SingleTop = 0x20000000, NewTask = 0x10000000, ClearTop = 0x4000000,
		BroughtToFront = 0x400000, ClearTask = 0x8000
	}

	public class Intent : Java.Lang.Object, IParcelable
	{
		public const string ActionView = "android.intent.action.VIEW", ActionSend = "android.intent.action.SEND", ActionChooser = "android.intent.action.CHOOSER", ActionMain = "android.intent.action.MAIN";
		public const string CategoryDefault = "android.intent.category.DEFAULT", CategoryBrowsable = "android.intent.category.BROWSABLE", CategoryLauncher = "android.intent.category.LAUNCHER";
		public const string ExtraStream = "android.intent.extra.STREAM", ExtraEmail = "android.intent.extra.EMAIL", ExtraSubject = "android.intent.extra.SUBJECT", ExtraText = "android.intent.extra.TEXT", ExtraIntent = "android.intent.extra.INTENT", ExtraTitle = "android.intent.extra.TITLE";

		public Intent() { }
		public Intent(string action) => Action = action;
		public Intent(string action, Android.Net.Uri uri) : this(action) => Data = uri;
		/// <summary>
		/// The context is ignored in this stub, while Android takes the package name from it for
		/// the component.
		/// </summary>
		public Intent(Context packageContext, Type type) => Component = type;
		public Intent(Intent o)
		{
			(Action, Data, Type, Package, Component, Flags) = (o.Action, o.Data, o.Type, o.Package, o.Component, o.Flags);
			Categories.AddRange(o.Categories);
			if (o.Extras != null) Extras = new Bundle(o.Extras);
		}

		public string Action { get; set; }
		public Android.Net.Uri Data { get; private set; }
		public string DataString => Data?.ToString();
		public string Type { get; private set; }
		public string Package { get; private set; }
		public Type Component { get; set; }
		public ActivityFlags Flags { get; private set; }
		public List<string> Categories { get; } = new List<string>();
		public Bundle Extras { get; private set; }

		public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
		public Intent SetData(Android.Net.Uri data) { Data = data; Type = null; return this; }
		public Intent SetType(string type) { Type = type; Data = null; return this; }
		public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
		public Intent SetPackage(string package) { Package = package; return this; }
		public Intent AddCategory(string category) { Categories.Add(category); return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
		Intent Put(string name, object value) { (Extras ??= new Bundle()).Values[name] = value; return this; }
		public Intent PutExtra(string name, string value) => Put(name, value);
		public Intent PutExtra(string name, string[] value) => Put(name, value);
		public Intent PutExtra(string name, long value) => Put(name, value);
		public Intent PutExtra(string name, IParcelable value) => Put(name, value);
		public Intent PutExtras(Bundle extras) { foreach (var pair in extras.Values) Put(pair.Key, pair.Value); return this; }
		public string GetStringExtra(string name) => Extras != null && Extras.Values.TryGetValue(name, out var value) ? value as string : null;
		public long GetLongExtra(string name, long defaultValue) => Extras != null && Extras.Values.TryGetValue(name, out var value) && value is long l ? l : defaultValue;

		public override string ToString() => "Intent {" + string.Concat(new[]
		{
			Action == null ? null : " act=" + Action, Categories.Count == 0 ? null : " cat=[" + string.Join(",", Categories) + "]",
			Data == null ? null : " dat=" + Data, Type == null ? null : " typ=" + Type, Package == null ? null : " pkg=" + Package,
			Component == null ? null : " cmp=" + Component.FullName, Flags == 0 ? null : " flg=" + Flags, Extras == null ? null : " extras=" + Extras
		}) + " }";
	}

	public class ActivityNotFoundException : Exception { public ActivityNotFoundException(string message) : base(message) { } }

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public class ContentResolver : Java.Lang.Object
	{
		/// <summary>
		/// The type is guessed from the file extension of a content URI, whereas Android asks the
		/// content provider that owns the URI.
		/// </summary>
		public string GetType(Android.Net.Uri uri)
		{
			if (uri?.Scheme != "content") return null;
			return System.IO.Path.GetExtension(uri.Path).ToLowerInvariant() switch
			{
				".pdf" => "application/pdf", ".csv" => "text/csv", ".png" => "image/png", ".jpg" or ".jpeg" => "image/jpeg",
				".txt" => "text/plain", ".html" or ".htm" => "text/html", ".zip" => "application/zip", _ => "application/octet-stream"
			};
		}
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) => Which = which;
		public int Which { get; }
	}
}

namespace Android.Content.PM
{
	[Flags] public enum PackageInfoFlags { None = 0 }
	[Flags] public enum ApplicationInfoFlags { Debuggable = 0x2 }
	[Flags] public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }
	public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
	public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }

	public class PackageManager : Java.Lang.Object
	{
		public class NameNotFoundException : Java.Lang.Exception { public NameNotFoundException(string name) : base(name) { } }
		/// <summary>
		/// Only the app's own package is known in this stub, while Android answers for any
		/// installed package the app can see.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
			packageName != null && packageName == Manifest.Package ? new PackageInfo(Manifest.VersionName, Manifest.VersionCode) : throw new NameNotFoundException(packageName);
	}

	public class PackageInfo : Java.Lang.Object
	{
		internal PackageInfo(string versionName, int versionCode) => (VersionName, VersionCode) = (versionName, versionCode);
		public string VersionName { get; }
		public int VersionCode { get; }
	}

	public class ApplicationInfo : Java.Lang.Object
	{
		internal ApplicationInfo(ApplicationInfoFlags flags) => Flags = flags;
		public ApplicationInfoFlags Flags { get; }
	}

	internal static class Manifest
	{
		const string AndroidNs = "http://schemas.android.com/apk/res/android";
		static (string Path, XElement Root) _installed;
		// Read again when the phone's app folder changes (another build of the app installed).
		static XElement Root => (_installed.Path == Stubs.Phone.AppDir ? _installed : _installed = (Stubs.Phone.AppDir,
			File.Exists(Path.Combine(Stubs.Phone.AppDir, "AndroidManifest.xml")) ? XDocument.Load(Path.Combine(Stubs.Phone.AppDir, "AndroidManifest.xml")).Root : new XElement("manifest"))).Root;
		public static string Package => (string)Root.Attribute("package");
		public static string VersionName => (string)Root.Attribute(XName.Get("versionName", AndroidNs));
		public static int VersionCode => int.TryParse((string)Root.Attribute(XName.Get("versionCode", AndroidNs)), out var code) ? code : 0;
		public static bool Debuggable => string.Equals((string)Root.Element("application")?.Attribute(XName.Get("debuggable", AndroidNs)), "true", StringComparison.OrdinalIgnoreCase);
	}
}

namespace Android.Content.Res
{
	public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

	public class Configuration : Java.Lang.Object
	{
		public Orientation Orientation { get; set; } = Orientation.Portrait;
	}

	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources Instance = new Resources();
		public class Theme : Java.Lang.Object { }
		public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
		public Configuration Configuration { get; } = new Configuration();
		public string GetString(int id) => AppResources.Value("string", AppResources.Name("String", id));
		public Color GetColor(int id, Theme theme) => new Color(AppResources.ParseColor(AppResources.Value("color", AppResources.Name("Color", id))));
		/// <summary>
		/// Units other than dp, dip and sp are returned as plain numbers here, whereas Android also
		/// converts pt, in and mm.
		/// </summary>
		public float GetDimension(int id) => AppResources.ParseDimension(AppResources.Value("dimen", AppResources.Name("Dimension", id)), DisplayMetrics);
		/// <summary>
		/// Rounding alone can give 0 here, while Android makes any non-zero dimension at least one
		/// pixel.
		/// </summary>
		public int GetDimensionPixelSize(int id) => (int)System.Math.Round(GetDimension(id));
		public class NotFoundException : Exception { public NotFoundException(string message) : base(message) { } }
	}

	public class ColorStateList : Java.Lang.Object
	{
		readonly Dictionary<int, int> _states = new Dictionary<int, int>();
		readonly int _default;
		public ColorStateList(int color) => _default = color;
		public ColorStateList(int[][] states, int[] colors) { _default = colors[^1]; for (var i = 0; i < states.Length; i++) if (states[i].Length > 0) _states[states[i][0]] = colors[i]; }
		public int DefaultColor => _default;
		/// <summary>
		/// Only the first state of each spec is kept, and the lookup follows stateSet order; with
		/// no match the last color is returned rather than defaultColor. Android matches whole
		/// specs in list order and falls back to defaultColor.
		/// </summary>
		public int GetColorForState(int[] stateSet, Color defaultColor) => stateSet.Where(_states.ContainsKey).Select(s => (int?)_states[s]).FirstOrDefault() ?? _default;
	}

	internal static class AppResources
	{
		static Type _resource;
		static readonly Dictionary<string, Dictionary<int, string>> _names = new Dictionary<string, Dictionary<int, string>>();
		static readonly Dictionary<string, Dictionary<string, int>> _ids = new Dictionary<string, Dictionary<string, int>>();
		static Dictionary<string, string> _values;
		static int _nextId = 0x7f990000;

		static Type Resource => _resource ??= AppDomain.CurrentDomain.GetAssemblies().Where(a => a != typeof(AppResources).Assembly)
			.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
			.FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);

		static void Load(string kind)
		{
			if (_ids.ContainsKey(kind)) return;
			var ids = new Dictionary<string, int>();
			foreach (var field in Resource?.GetNestedType(kind)?.GetFields(BindingFlags.Public | BindingFlags.Static) ?? new FieldInfo[0])
				if (field.FieldType == typeof(int)) ids[field.Name] = (int)field.GetValue(null);
			_ids[kind] = ids;
			_names[kind] = ids.GroupBy(p => p.Value).ToDictionary(g => g.Key, g => g.First().Key);
		}

		public static string Name(string kind, int id)
		{
			lock (_ids) { Load(kind); return _names[kind].TryGetValue(id, out var name) ? name : throw new Resources.NotFoundException($"Resource ID #0x{id:x} ({kind})"); }
		}

		public static int Id(string kind, string name)
		{
			name = Field(name);
			lock (_ids)
			{
				Load(kind);
				if (!_ids[kind].TryGetValue(name, out var id)) { _ids[kind][name] = id = _nextId++; _names[kind][id] = name; }
				return id;
			}
		}

		public static string Value(string type, string name)
		{
			lock (_ids)
			{
				if (_values == null)
				{
					_values = new Dictionary<string, string>();
					var dir = Path.Combine(Stubs.Phone.AppDir, "Resources", "values");
					foreach (var file in Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml") : new string[0])
						foreach (var element in XDocument.Load(file).Root.Elements())
							if (element.Attribute("name") != null) _values[element.Name.LocalName + "/" + Field((string)element.Attribute("name"))] = element.Value.Trim();
				}
				for (var depth = 0; depth < 10; depth++)
				{
					if (!_values.TryGetValue(type + "/" + Field(name), out var value)) throw new Resources.NotFoundException($"{type}/{name}");
					if (!value.StartsWith("@") || !value.Contains('/')) return type == "string" ? value.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n") : value;
					(type, name) = (value.Substring(1, value.IndexOf('/') - 1), value.Substring(value.IndexOf('/') + 1));
				}
				throw new Resources.NotFoundException(name);
			}
		}

		static string Field(string name) => System.Text.RegularExpressions.Regex.Replace(name, "[^A-Za-z0-9_]", "_");

		public static string Resolve(string text) => text != null && text.StartsWith("@") && text.Contains('/') ? Value(text.Substring(1, text.IndexOf('/') - 1).Split(':').Last(), text.Substring(text.IndexOf('/') + 1)) : text;
		public static float Dimension(string text) => ParseDimension(Resolve(text), Resources.Instance.DisplayMetrics);
		public static int? Color(string text) => text != null && (text.StartsWith("#") || text.StartsWith("@color/")) ? ParseColor(Resolve(text)) : (int?)null;

		public static int ParseColor(string text)
		{
			var hex = text.TrimStart('#');
			if (hex.Length <= 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
			var value = uint.Parse(hex, NumberStyles.HexNumber);
			return (int)(hex.Length == 6 ? value | 0xFF000000 : value);
		}

		public static float ParseDimension(string text, DisplayMetrics metrics)
		{
			var unit = new string(text.SkipWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
			var number = float.Parse(text.Substring(0, text.Length - unit.Length), CultureInfo.InvariantCulture);
			return unit switch { "dp" or "dip" => number * metrics.Density, "sp" => number * metrics.ScaledDensity, _ => number };
		}
	}
}
