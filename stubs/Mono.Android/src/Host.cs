// Stand-in of the Android host: the phone's settings (data, resources and assets folders, locale, version), set by the host program or a test.
using System;
using System.IO;
using System.Xml.Linq;

namespace Android.StandIn
{
	/// <summary>The host's settings, set by the host program or a test before the app runs.</summary>
	public static class Host
	{
		static string dataFolder;

		/// <summary>The folder that holds all app data; MELLEDOR_DATA, else a folder under the temp path.</summary>
		public static string DataFolder
		{
			get
			{
				if (dataFolder == null)
				{
					DataFolder = Environment.GetEnvironmentVariable("MELLEDOR_DATA") ?? Path.Combine(Path.GetTempPath(), "melledor-data");
				}
				return dataFolder;
			}
			set
			{
				Directory.CreateDirectory(value);
				dataFolder = value;
			}
		}

		/// <summary>The app's Android resources folder (layout/, values/, drawable/, raw/), e.g. MelleDor/Resources.</summary>
		public static string ResourcesFolder { get; set; }

		/// <summary>The app's assets folder (Assets.Open reads here), e.g. MelleDor/Assets.</summary>
		public static string AssetsFolder { get; set; }

		/// <summary>The app's generated resource class (e.g. typeof(MelleDor.Resource)) with nested Id, Layout, String ... classes.</summary>
		public static Type ResourceClass { get; set; }

		/// <summary>The phone's locale (Java.Util.Locale.Default).</summary>
		public static string Language { get; set; } = "nl";
		public static string Country { get; set; } = "NL";

		/// <summary>The Android API level the phone plays (29 = Android 10).</summary>
		public static int SdkInt { get; set; } = 29;

		public static string PackageName { get; set; } = "nl.melledor.app";
		public static string VersionName { get; set; } = "1.0";

		/// <summary>Write Android.Util.Log lines to stderr.</summary>
		public static bool Logcat { get; set; }

		/// <summary>Whether Google Play services are installed (they are not on the stand-in by default).</summary>
		public static bool PlayServices { get; set; }

		/// <summary>The last known location the phone reports, or null for none.</summary>
		public static (double latitude, double longitude)? Location { get; set; }

		/// <summary>Whether a permission request is granted (the user taps "allow").</summary>
		public static bool GrantPermissions { get; set; } = true;

		/// <summary>The picture file a gallery app returns when the app asks for an image (GET_CONTENT); null: the user cancels.</summary>
		public static string GalleryPicture { get; set; }

		/// <summary>Whether the phone has a front camera.</summary>
		public static bool FrontCamera { get; set; } = true;

		/// <summary>Whether the phone has a network connection.</summary>
		public static bool Online { get; set; } = true;

		/// <summary>Takes package name and version name from an AndroidManifest.xml.</summary>
		public static void ReadManifest(string manifestFile)
		{
			XNamespace android = "http://schemas.android.com/apk/res/android";
			var root = XDocument.Load(manifestFile).Root;
			PackageName = (string)root.Attribute("package") ?? PackageName;
			VersionName = (string)root.Attribute(android + "versionName") ?? VersionName;
		}
	}
}
