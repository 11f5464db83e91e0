using System;
using System.IO;
using System.Threading;
using MelleDor.BL.Managers;
using MelleDor.Core.Model;

namespace MelleDor.Tests
{
	/// <summary>
	/// A fresh app data folder for each test, and accounts with ids no other test uses (the managers keep
	/// per-account caches for the life of the process).
	/// </summary>
	static class TestData
	{
		static int lastId = 1000;

		public static string NewDataFolder()
		{
			var folder = Path.Combine(Path.GetTempPath(), "melledor-tests", Guid.NewGuid().ToString("N"));
			Android.StandIn.Host.DataFolder = folder;
			GlobalStateStorageManager.Cache.Clear();
			PracticeManager.InvalidateCache();
			return folder;
		}

		public static Account NewAccount(string role = "client")
		{
			return new Account(Interlocked.Increment(ref lastId), "user" + lastId, "key-" + lastId, role);
		}
	}
}
