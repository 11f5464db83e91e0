// Stand-in of the Android host: Android.OS, Util, Net, Provider, Text, Media, Locations, Runtime and the android resource ids.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.OS
{
	public enum BuildVersionCodes
	{
		Honeycomb = 11, HoneycombMr2 = 13, JellyBean = 16, Kitkat = 19, Lollipop = 21, M = 23, N = 24, Nougat = 24, Q = 29
	}

	public static class Build
	{
		public static string Manufacturer => "StandIn";
		public static string Model => "Phone";

		public static class VERSION
		{
			/// <summary>The Android version the phone plays (Android 10 unless the host says otherwise).</summary>
			public static BuildVersionCodes SdkInt => (BuildVersionCodes)Android.StandIn.Host.SdkInt;
		}
	}

	public static class SystemClock
	{
		static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		/// <summary>
		/// Counts from when this class is first used, not from boot as Android's elapsedRealtime
		/// does.
		/// </summary>
		public static long ElapsedRealtime() => clock.ElapsedMilliseconds;
	}

	/// <summary>Key-value extras and saved state.</summary>
	public class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		internal void Put(string key, object value) => values[key] = value;
		internal object Get(string key) => values.TryGetValue(key, out var v) ? v : null;

		public bool ContainsKey(string key) => values.ContainsKey(key);
		public ICollection<string> KeySet() => values.Keys.ToList();
		public void PutString(string key, string value) => values[key] = value;
		public string GetString(string key) => Get(key) as string;
		public string GetString(string key, string defaultValue) => Get(key) as string ?? defaultValue;
		public int GetInt(string key, int defaultValue = 0) => Get(key) is int v ? v : defaultValue;
		public bool GetBoolean(string key, bool defaultValue = false) => Get(key) is bool v ? v : defaultValue;

		public override string ToString() => "{" + string.Join(", ", values.Select(p => p.Key + "=" + (p.Value is string[] a ? "[" + string.Join(",", a) + "]" : p.Value))) + "}";
	}
}

namespace Android.Util
{
	public enum LogPriority { Verbose = 2, Debug = 3, Info = 4, Warn = 5, Error = 6, Assert = 7 }

	public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

	/// <summary>Logcat: written to stderr when the host turns logging on, else dropped.</summary>
	public static class Log
	{
		public static int WriteLine(LogPriority priority, string tag, string msg)
		{
			if (Android.StandIn.Host.Logcat) Console.Error.WriteLine("{0}/{1}: {2}", priority.ToString()[0], tag, msg);
			// Returns 0 in this stub, where Android's Log methods return the number of bytes
			// written.
			return 0;
		}

		public static int Debug(string tag, string format, params object[] args) => WriteLine(LogPriority.Debug, tag, args.Length == 0 ? format : string.Format(format, args));
		public static int Info(string tag, string format, params object[] args) => WriteLine(LogPriority.Info, tag, args.Length == 0 ? format : string.Format(format, args));
		public static int Error(string tag, string format, params object[] args) => WriteLine(LogPriority.Error, tag, args.Length == 0 ? format : string.Format(format, args));
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		public float Density { get; set; } = 1f;
	}

	public static class TypedValue
	{
		/// <summary>
		/// Sp is scaled by Density here, while Android scales it by the scaled density that
		/// includes the user's font size.
		/// </summary>
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit == ComplexUnitType.Px ? value : value * metrics.Density;
	}

	public static class StateSet
	{
		public static IList<int> WildCard { get; } = Array.Empty<int>();
	}

	/// <summary>The attributes of a view's layout XML element.</summary>
	public interface IAttributeSet
	{
		string GetAttributeValue(string namespaceUri, string name);
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string text;

		Uri(string text) { this.text = text; }

		public static Uri Parse(string uriString) => new Uri(uriString);
		public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

		public string Path => text.StartsWith("file://") ? text.Substring(7) : System.Uri.TryCreate(text, UriKind.Absolute, out var u) ? u.AbsolutePath : text;

		public override string ToString() => text;
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		public static class System
		{
			/// <summary>
			/// Every setting reads as null in this stub, unlike Android, which returns the stored
			/// value.
			/// </summary>
			public static string GetString(Android.Content.ContentResolver resolver, string name) => null;
		}
	}

	public static class MediaStore
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE", ExtraOutput = "output";

		public static class Images
		{
			public static class Media
			{
				public static Android.Graphics.Bitmap GetBitmap(Android.Content.ContentResolver resolver, Android.Net.Uri uri)
				{
					using var stream = resolver.OpenInputStream(uri);
					return Android.Graphics.BitmapFactory.DecodeStream(stream);
				}
			}
		}
	}
}

namespace Android.Text.Method
{
	public interface IMovementMethod { }

	public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
	{
		public static LinkMovementMethod Instance { get; } = new LinkMovementMethod();
	}
}

namespace Android.Text.Util
{
	[Flags]
	public enum MatchOptions { All = 15 }

	public static class Linkify
	{
		/// <summary>
		/// Adds no links and always returns true, whereas Android adds link spans and returns
		/// whether any were found.
		/// </summary>
		public static bool AddLinks(Android.Widget.TextView text, MatchOptions mask) => true;
	}
}

namespace Android.Media
{
	public enum AudioUsageKind { Notification = 5 }

	public enum AudioContentType { Sonification = 4 }

	public class AudioAttributes : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			/// <summary>
			/// Usage and content type are ignored here; Android's builder stores them in the
			/// attributes it builds.
			/// </summary>
			public Builder SetUsage(AudioUsageKind usage) => this;
			public Builder SetContentType(AudioContentType type) => this;
			public AudioAttributes Build() => new AudioAttributes();
		}
	}
}

namespace Android.Locations
{
	public class Location : Java.Lang.Object
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}
}

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string Camera = "android.permission.CAMERA", AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
		}
	}

	/// <summary>The android framework's own resource ids (only ids and state attributes).</summary>
	public static class Resource
	{
		public static class Attribute
		{
			public const int StateEnabled = 16842910, StatePressed = 16842919;
		}

		public static class Id
		{
			public const int Content = 16908290, List = 16908298;
		}
	}
}

namespace Android.Runtime
{
	public interface IJavaObject : IDisposable { }

	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute
	{
		public bool AllMembers;
		public bool Conditional;
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute { }

	public class JavaList<T> : List<T> { }

	public static class Extensions
	{
		public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject =>
			instance == null ? null : instance as TResult ?? throw new InvalidCastException(instance.GetType().Name + " is not " + typeof(TResult).Name);
	}
}
