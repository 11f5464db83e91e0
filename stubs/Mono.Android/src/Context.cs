// Stand-in of the Android host: Context, Application.Context, Java.IO.File, Color and the runtime attributes the app uses.
using System;
using System.IO;

namespace Android.Content
{
	public class Context
	{
		public virtual Java.IO.File FilesDir => new Java.IO.File(Path.Combine(Android.StandIn.Host.DataFolder, "files"));

		public virtual Java.IO.File CacheDir => new Java.IO.File(Path.Combine(Android.StandIn.Host.DataFolder, "cache"));

		/// <summary>The app's external files folder (type is ignored).</summary>
		public virtual Java.IO.File GetExternalFilesDir(string type) => new Java.IO.File(Path.Combine(Android.StandIn.Host.DataFolder, "external"));
	}
}

namespace Android.App
{
	public class Application : Android.Content.Context
	{
		static Android.Content.Context context;

		public static Android.Content.Context Context
		{
			get { return context ?? (context = new Application()); }
			set { context = value; }
		}
	}
}

namespace Android.Graphics
{
	public struct Color
	{
		public int ToArgb() => argb;

		int argb;

		public static Color ParseColor(string hex) => new Color { argb = Convert.ToInt32(hex.TrimStart('#'), 16) | unchecked((int)0xFF000000) };
	}
}

namespace Java.IO
{
	public class File
	{
		public File(string path)
		{
			AbsolutePath = Path.GetFullPath(path);
		}

		public string AbsolutePath { get; }
	}
}

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute
	{
	}
}
