// Stand-in of Firebase.Iid: the app instance's push token, made once and kept in the app's data folder.
using System;
using System.IO;
using System.Security.Cryptography;
using Android.StandIn;

namespace Firebase.Iid
{
	public class FirebaseInstanceId : Java.Lang.Object
	{
		static readonly object gate = new object();

		public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

		FirebaseInstanceId() { }

		/// <summary>The push token of this app install: made on first use and kept in the data folder, so it stays until the app data is cleared.</summary>
		public string Token
		{
			get
			{
				var file = Path.Combine(Host.DataFolder, "firebase", "token");
				lock (gate)
				{
					if (File.Exists(file)) return File.ReadAllText(file);
					var token = Random(16).Substring(0, 22) + ":APA91b" + Random(100);
					Directory.CreateDirectory(Path.GetDirectoryName(file));
					File.WriteAllText(file, token);
					return token;
				}
			}
		}

		static string Random(int bytes) => Convert.ToBase64String(RandomNumberGenerator.GetBytes(bytes)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
	}
}
