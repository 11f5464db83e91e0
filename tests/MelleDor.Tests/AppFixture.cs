using System;
using Android.StandIn;
using MelleDor.Core;
using MelleDor.Core.Model;

namespace MelleDor.Tests
{
	/// <summary>
	/// The app on the phone stand-in, as the host program runs it: a fresh data folder, the stand-in server
	/// with its shipped data, and commands typed as a user would.
	/// </summary>
	sealed class AppFixture : IDisposable
	{
		public ServerFixture Api { get; } = new ServerFixture();

		public AppFixture()
		{
			AndroidHost.AppHost.Configure(TestData.NewDataFolder());
			AppConfig.Current = null;
			BaseActivity.menu = null;
			BaseActivity.ActiveProgram = new EExerciseActiveProgramContainer(null);
			StateReminder.EnteredPincode = false;
		}

		/// <summary>Starts the app's launcher (which reads its config asset, as on a phone) and gives the first screen.</summary>
		public string Start()
		{
			AppConfig.Current = null;
			return AndroidHost.AppHost.Start();
		}

		/// <summary>Types a command (tap, type, back, ...) and gives what the phone answered.</summary>
		public string Do(string command) => Phone.Execute(command);

		public string Show() => Phone.Execute("show");

		/// <summary>The type name of the screen on top.</summary>
		public string Screen => Phone.Top?.GetType().Name;

		/// <summary>Stores an account with a PIN on the device, as a finished login leaves it (synced with <paramref name="flags"/>).</summary>
		public Account SignedIn(Account account, string pin = "1234", int termsAccepted = int.MaxValue, SyncFlags flags = SyncFlags.SYNC_REQUIRED)
		{
			AppConfig.Current = ServerFixture.Config();
			account.TermsAccepted = true;
			account.TermsAcceptedTimestamp = termsAccepted;
			BL.Managers.AccountManager.Save(account);
			BL.Managers.AccountManager.SetActiveAccount(account);
			var synced = new System.Threading.ManualResetEventSlim();
			var sync = new SyncDataManager(account);
			sync.Completed += (sender, e) => synced.Set();
			sync.Sync(flags);
			synced.Wait(System.TimeSpan.FromSeconds(20));
			Pincode.Set(pin);
			return account;
		}

		/// <summary>Types a PIN on the lock screen's keypad.</summary>
		public void EnterPin(string pin)
		{
			foreach (var digit in pin)
			{
				Do("tap pincode_keypad_" + digit);
			}
		}

		/// <summary>The value of a key of a user in the server's data.</summary>
		public string UserValue(int id, string key)
		{
			lock (Api.Server.SyncRoot)
			{
				return Api.Item("users", id)[key]?.ToString();
			}
		}

		/// <summary>Starts a screen as another screen of the app would.</summary>
		public void Open(Type screen)
		{
			Phone.Start(new Android.Content.Intent(Android.App.Application.Context, screen));
			Phone.RunUntilIdle();
		}

		public void Dispose()
		{
			Phone.Reset();
			Api.Dispose();
		}
	}
}
