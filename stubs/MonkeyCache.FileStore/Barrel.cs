// Stand-in of the MonkeyCache.FileStore library: each key is a JSON file (its expiry and data) under the app's cache folder.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace MonkeyCache.FileStore
{
	public class Barrel
	{
		class Entry
		{
			public DateTime ExpiresUtc;
			public string Data;
		}

		static readonly object locker = new object();

		/// <summary>The app's name; each app has its own cache folder.</summary>
		public static string ApplicationId { get; set; } = "app";

		public static Barrel Current { get; } = new Barrel();

		static string Folder => Path.Combine(Android.App.Application.Context.CacheDir.AbsolutePath, "MonkeyCache", ApplicationId);

		static string FileOf(string key) => Path.Combine(Folder, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key))));

		/// <summary>Keeps the data under the key until it expires.</summary>
		public void Add<T>(string key, T data, TimeSpan expireIn)
		{
			var entry = new Entry { ExpiresUtc = DateTime.UtcNow.Add(expireIn), Data = JsonConvert.SerializeObject(data) };
			lock (locker)
			{
				Directory.CreateDirectory(Folder);
				File.WriteAllText(FileOf(key), JsonConvert.SerializeObject(entry));
			}
		}

		/// <summary>The data kept under the key (also when expired), or the default when there is none.</summary>
		public T Get<T>(string key)
		{
			var entry = Read(key);
			return entry == null ? default(T) : JsonConvert.DeserializeObject<T>(entry.Data);
		}

		/// <summary>Whether the key's data is past its expiry (true when there is none).</summary>
		public bool IsExpired(string key) => (Read(key)?.ExpiresUtc ?? DateTime.MinValue) <= DateTime.UtcNow;

		/// <summary>Removes everything kept.</summary>
		public void EmptyAll()
		{
			lock (locker)
			{
				if (Directory.Exists(Folder))
				{
					Directory.Delete(Folder, true);
				}
			}
		}

		static Entry Read(string key)
		{
			lock (locker)
			{
				var file = FileOf(key);
				return File.Exists(file) ? JsonConvert.DeserializeObject<Entry>(File.ReadAllText(file)) : null;
			}
		}
	}
}
