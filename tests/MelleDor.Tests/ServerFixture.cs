using System;
using System.IO;
using System.Text.Json.Nodes;
using ApiServer;
using MelleDor.Core;
using MelleDor.Core.Model;

namespace MelleDor.Tests
{
	/// <summary>
	/// The stand-in server with its shipped data, on a free loopback port, and the app's config pointed at it.
	/// </summary>
	sealed class ServerFixture : IDisposable
	{
		public StandInServer Server { get; }

		public ServerFixture()
		{
			Server = new StandInServer(Path.Combine(AppContext.BaseDirectory, "data.json"));
			Server.Start();
			Environment.SetEnvironmentVariable("MELLEDOR_SERVER_URL", Server.BaseUrl);
			AppConfig.Current = Config();
		}

		/// <summary>The app's config asset, as the app loads it.</summary>
		public static AppConfig Config() => new AppConfig(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", "AppConfig-store.json")));

		/// <summary>The patient of the data file.</summary>
		public static Account Client() => new Account(101, "Anna de Boer", "client-key-101") { PracticeId = 1, Birthday = "12-04-1980" };

		/// <summary>The practitioner of the data file.</summary>
		public static Account Practitioner() => new Account(7, "Jeroen de Vries", "practitioner-key-7", "practitioner") { PracticeId = 1, Birthday = "30-09-1975" };

		/// <summary>One item of a collection of the server's state.</summary>
		public JsonObject Item(string collection, int id)
		{
			lock (Server.SyncRoot)
			{
				foreach (var o in Server.Data[collection].AsArray())
				{
					if ((int)o["id"] == id) return o.AsObject();
				}
				return null;
			}
		}

		public void Dispose()
		{
			Server.Stop();
		}
	}
}
