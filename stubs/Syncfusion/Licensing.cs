// Stand-in of Syncfusion.Licensing: the licence registration, which accepts no key (the products stay unlicensed).
using System.Collections.Generic;

namespace Syncfusion.Licensing
{
	/// <summary>Takes the app's licence key. No key is valid for the stand-in: each attempt is recorded and the products stay unlicensed.</summary>
	public static class SyncfusionLicenseProvider
	{
		/// <summary>How many keys were registered (all refused).</summary>
		public static int Attempts { get; private set; }

		/// <summary>Whether a valid licence was registered; never.</summary>
		public static bool IsLicensed { get; private set; }

		public static void RegisterLicense(string licenseKey)
		{
			Attempts++;
			IsLicensed = false;
		}
	}
}
