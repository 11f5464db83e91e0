// Stand-in of the Android host: where the phone keeps the app's data (SQLite file, shared preferences, file cache).
using System;
using System.IO;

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
	}
}
