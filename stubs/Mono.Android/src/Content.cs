// Stand-in of the Android host: Context, Intent, shared preferences, package info, assets and resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.StandIn;

namespace Android.Content
{
	/// <summary>
	/// Imitates Android's Context, Intent, shared preferences, content resolver, package manager,
	/// assets and resources, all backed by files in the host's data and assets folders.
	/// </summary>
	public enum FileCreationMode { Private = 0 }

	[Flags]
	public enum ActivityFlags
	{
		GrantReadUriPermission = 0x1, GrantWriteUriPermission = 0x2, NoHistory = 0x40000000, SingleTop = 0x20000000,
		NewTask = 0x10000000, ClearTop = 0x4000000, ReorderToFront = 0x20000, NoAnimation = 0x10000, ClearTask = 0x8000
	}

	/// <summary>Anything that can reach the app's data, resources and screens; the host keeps one Application.</summary>
	public class Context : Java.Lang.Object
	{
		public const string LayoutInflaterService = "layout_inflater", WindowService = "window", InputMethodService = "input_method",
			CameraService = "camera", NotificationService = "notification", AlarmService = "alarm", ConnectivityService = "connectivity";

		/// <summary>
		/// All contexts share this one cache, so the layout inflater is built with whichever
		/// context asks first and is then handed to every other context, whereas on Android each
		/// activity gets its own inflater.
		/// </summary>
		static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();

		public virtual string PackageName => Host.PackageName;
		public virtual Context ApplicationContext => Android.App.Application.Context;
		public virtual Context BaseContext => Android.App.Application.Context;
		public virtual Res.AssetManager Assets => Res.AssetManager.Instance;
		public virtual Res.Resources Resources => Res.Resources.Instance;
		public virtual PM.PackageManager PackageManager => PM.PackageManager.Instance;
		public virtual ContentResolver ContentResolver => ContentResolver.Instance;
		public virtual Java.IO.File FilesDir => Java.IO.File.Folder("files");
		public virtual Java.IO.File CacheDir => Java.IO.File.Folder("cache");

		/// <summary>The app's external files folder (type is ignored): a folder under the host's data folder.</summary>
		public virtual Java.IO.File GetExternalFilesDir(string type)
		{
			return new Java.IO.File(Path.Combine(Host.DataFolder, "files"));
		}

		public virtual Java.Lang.Object GetSystemService(string name)
		{
			lock (services)
			{
				if (!services.TryGetValue(name, out var service))
				{
					service = name switch
					{
						LayoutInflaterService => new Views.LayoutInflater(this),
						WindowService => new Views.WindowManager(),
						InputMethodService => new Views.InputMethods.InputMethodManager(),
						NotificationService => new App.NotificationManager(),
						AlarmService => new App.AlarmManager(),
						CameraService => new Hardware.Camera2.CameraManager(),
						ConnectivityService => new Net.ConnectivityManager(),
						_ => null
					};
					services[name] = service;
				}
				return service;
			}
		}

		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

		public virtual bool DeleteDatabase(string name)
		{
			// Looks for the file directly in the data folder and deletes only that file, unlike
			// Android, which looks in the app's databases folder and also removes the journal and
			// WAL files.
			var file = Path.Combine(Host.DataFolder, name);
			if (!System.IO.File.Exists(file)) return false;
			System.IO.File.Delete(file);
			return true;
		}

		public virtual string GetString(int resId) => Resources.GetString(resId);
		public virtual string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);
		public virtual string GetText(int resId) => Resources.GetString(resId);
		public Graphics.Drawables.Drawable GetDrawable(int id) => Resources.GetDrawable(id);

		public virtual void StartActivity(Intent intent) => Phone.StartActivity(this, intent, -1);
		public virtual void StartActivity(Type type) => StartActivity(new Intent(this, type));
	}

	public class ContextWrapper : Context
	{
		readonly Context baseContext;

		public ContextWrapper(Context baseContext) { this.baseContext = baseContext; }

		/// <summary>
		/// With a null base, this falls back to the Application context, whereas Android returns
		/// the null base.
		/// </summary>
		public override Context BaseContext => baseContext ?? base.BaseContext;
	}

	public class ActivityNotFoundException : Java.Lang.RuntimeException
	{
		public ActivityNotFoundException(string message) : base(message) { }
	}

	/// <summary>What a screen asks for: an activity class or an action, flags and extras.</summary>
	public class Intent : Java.Lang.Object
	{
		public const string ActionDial = "android.intent.action.DIAL", ActionView = "android.intent.action.VIEW",
			ActionSend = "android.intent.action.SEND", ActionGetContent = "android.intent.action.GET_CONTENT",
			ExtraEmail = "android.intent.extra.EMAIL", ExtraSubject = "android.intent.extra.SUBJECT", ExtraText = "android.intent.extra.TEXT";

		Android.OS.Bundle extras;

		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Context context, Type type) { Component = type; }

		internal Type Component { get; private set; }
		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string Type { get; set; }
		public ActivityFlags Flags { get; set; }

		/// <summary>The extras, or null when none were put (as on Android).</summary>
		public Android.OS.Bundle Extras => extras;

		Android.OS.Bundle Bag => extras ??= new Android.OS.Bundle();

		public Intent SetClass(Context context, Type type) { Component = type; return this; }
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent SetAction(string action) { Action = action; return this; }
		/// <summary>
		/// Unlike Android, SetType keeps Data and SetData keeps Type; Android clears the other
		/// field in each case.
		/// </summary>
		public Intent SetType(string type) { Type = type; return this; }
		public Intent SetData(Android.Net.Uri data) { Data = data; return this; }

		public Intent PutExtra(string name, string value) { Bag.Put(name, value); return this; }
		public Intent PutExtra(string name, int value) { Bag.Put(name, value); return this; }
		public Intent PutExtra(string name, bool value) { Bag.Put(name, value); return this; }
		public Intent PutExtra(string name, string[] value) { Bag.Put(name, value); return this; }
		public Intent PutExtra(string name, Java.Lang.Object value) { Bag.Put(name, value); return this; }

		public string GetStringExtra(string name) => extras?.GetString(name);
		public int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);
		public bool GetBooleanExtra(string name, bool defaultValue) => extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);

		public static Intent CreateChooser(Intent target, string title) =>
			new Intent("android.intent.action.CHOOSER").PutExtra("android.intent.extra.INTENT", target).PutExtra("android.intent.extra.TITLE", title);

		public override string ToString() => "Intent { " + (Component?.Name ?? Action) + (Data != null ? " " + Data : "") + (extras != null ? " " + extras : "") + " }";
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }
		public int Which { get; }
	}

	public interface ISharedPreferences
	{
		bool GetBoolean(string key, bool defValue);
		int GetInt(string key, int defValue);
		string GetString(string key, string defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutInt(string key, int value);
		bool Commit();
	}

	/// <summary>Shared preferences kept as one JSON file per name under DataFolder/shared_prefs.</summary>
	sealed class SharedPreferences : ISharedPreferences
	{
		static readonly object gate = new object();
		readonly string file;

		SharedPreferences(string name)
		{
			file = Path.Combine(Host.DataFolder, "shared_prefs", name + ".json");
		}

		/// <summary>
		/// Unlike Android, which keeps one cached instance per name, this makes a new object on
		/// every call and rereads the file on every get; the mode is ignored.
		/// </summary>
		public static ISharedPreferences Get(string name) => new SharedPreferences(name);

		Dictionary<string, System.Text.Json.JsonElement> Load()
		{
			lock (gate)
			{
				if (!System.IO.File.Exists(file)) return new Dictionary<string, System.Text.Json.JsonElement>();
				return System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, System.Text.Json.JsonElement>>(System.IO.File.ReadAllText(file))
					?? new Dictionary<string, System.Text.Json.JsonElement>();
			}
		}

		bool TryGet(string key, out System.Text.Json.JsonElement value) => Load().TryGetValue(key, out value);

		/// <summary>
		/// A stored value of another kind gives the default here, whereas Android throws
		/// ClassCastException.
		/// </summary>
		public bool GetBoolean(string key, bool defValue) => TryGet(key, out var v) && (v.ValueKind == System.Text.Json.JsonValueKind.True || v.ValueKind == System.Text.Json.JsonValueKind.False) ? v.GetBoolean() : defValue;
		public int GetInt(string key, int defValue) => TryGet(key, out var v) && v.ValueKind == System.Text.Json.JsonValueKind.Number ? v.GetInt32() : defValue;
		public string GetString(string key, string defValue) => TryGet(key, out var v) && v.ValueKind == System.Text.Json.JsonValueKind.String ? v.GetString() : defValue;
		public ISharedPreferencesEditor Edit() => new Editor(this);

		sealed class Editor : ISharedPreferencesEditor
		{
			readonly SharedPreferences owner;
			readonly Dictionary<string, object> changes = new Dictionary<string, object>();

			public Editor(SharedPreferences owner) { this.owner = owner; }

			public ISharedPreferencesEditor PutBoolean(string key, bool value) { changes[key] = value; return this; }
			/// <summary>
			/// A null value is stored as a JSON null, whereas Android treats it as removing the
			/// key.
			/// </summary>
			public ISharedPreferencesEditor PutString(string key, string value) { changes[key] = value; return this; }
			public ISharedPreferencesEditor PutInt(string key, int value) { changes[key] = value; return this; }

			public bool Commit()
			{
				lock (gate)
				{
					var all = owner.Load().ToDictionary(p => p.Key, p => (object)p.Value);
					foreach (var change in changes) all[change.Key] = change.Value;
					Directory.CreateDirectory(Path.GetDirectoryName(owner.file));
					System.IO.File.WriteAllText(owner.file, System.Text.Json.JsonSerializer.Serialize(all));
					return true;
				}
			}
		}
	}

	/// <summary>Content URIs of the stand-in are plain file paths (file:// URIs).</summary>
	public class ContentResolver : Java.Lang.Object
	{
		internal static readonly ContentResolver Instance = new ContentResolver();

		public Stream OpenInputStream(Android.Net.Uri uri) => System.IO.File.OpenRead(Existing(uri));
		public Stream OpenOutputStream(Android.Net.Uri uri) => System.IO.File.Create(uri.Path);
		public Res.AssetFileDescriptor OpenAssetFileDescriptor(Android.Net.Uri uri, string mode) => new Res.AssetFileDescriptor(Existing(uri));

		static string Existing(Android.Net.Uri uri) => System.IO.File.Exists(uri.Path) ? uri.Path : throw new Java.IO.FileNotFoundException(uri.ToString());
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute { }
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges { Keyboard = 0x10, KeyboardHidden = 0x20, Orientation = 0x80, ScreenLayout = 0x100, ScreenSize = 0x400 }

	public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

	public enum ScreenOrientation { Unspecified = -1, Portrait = 1, SensorPortrait = 7 }

	public enum Permission { Denied = -1, Granted = 0 }

	public enum PackageInfoFlags { }

	public class PackageInfo : Java.Lang.Object
	{
		public string VersionName { get; internal set; }
	}

	public class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Instance = new PackageManager();

		/// <summary>
		/// Any package name gives this app's version here, whereas Android throws
		/// NameNotFoundException for an unknown package.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
			new PackageInfo { VersionName = Host.VersionName };
	}
}

namespace Android.Content.Res
{
	/// <summary>The app's Assets folder, set by the host.</summary>
	public class AssetManager : Java.Lang.Object
	{
		internal static readonly AssetManager Instance = new AssetManager();

		public Stream Open(string fileName)
		{
			var path = Path.Combine(Host.AssetsFolder ?? "", fileName);
			if (!System.IO.File.Exists(path)) throw new Java.IO.FileNotFoundException(fileName);
			return System.IO.File.OpenRead(path);
		}
	}

	public class AssetFileDescriptor : Java.Lang.Object
	{
		internal AssetFileDescriptor(string path) { Path = path; }
		internal string Path { get; }
		public Java.IO.FileDescriptor FileDescriptor => new Java.IO.FileDescriptor(Path);
		/// <summary>
		/// Closing does nothing here, whereas Android closes the underlying descriptor.
		/// </summary>
		public void Close() { }
	}

	public class Configuration : Java.Lang.Object { }

	/// <summary>The app's resources: strings, drawables and raw files named through the app's Resource class.</summary>
	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources Instance = new Resources();

		public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics();

		public string GetString(int id) => ResourceTable.String(id);

		public string GetString(int id, params Java.Lang.Object[] formatArgs) =>
			ResourceTable.FormatAndroid(GetString(id), formatArgs.Select(a => (object)a?.ToString()).ToArray());

		/// <summary>
		/// Any id gives a drawable here, whereas Android throws Resources.NotFoundException for an
		/// unknown id.
		/// </summary>
		public Graphics.Drawables.Drawable GetDrawable(int id) => new Graphics.Drawables.Drawable { ResourceId = id };

		public Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => GetDrawable(id);

		public Stream OpenRawResource(int id) => ResourceTable.OpenRaw(id);

		/// <summary>The id of a resource by name and type ("drawable", "string", "id" ...), 0 when unknown.</summary>
		public int GetIdentifier(string name, string defType, string defPackage) => ResourceTable.Identifier(defType, name);

		public class Theme : Java.Lang.Object { }

		public class NotFoundException : Java.Lang.RuntimeException
		{
			public NotFoundException(string message) : base(message) { }
		}
	}
}
