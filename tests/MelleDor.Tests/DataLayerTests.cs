/*
 * Exercises the managers' storage on a fresh data folder for each test, made in the constructor
 * because xUnit builds the class anew for each test. Account-bound managers take the account as
 * first argument and must keep different accounts' rows apart, even when ids are equal. Practices,
 * locations and global values are saved without an account. Other tests check ordering, the
 * global-value cache, deletions that take effect at once, per-section refresh times and media
 * bytes kept in files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelleDor.BL.Managers;
using MelleDor.Core.Model;
using Xunit;

namespace MelleDor.Tests
{
	public class DataLayerTests
	{
		public DataLayerTests()
		{
			TestData.NewDataFolder();
		}

		[Fact]
		public void EachAccountReadsOnlyItsOwnRows()
		{
			var anna = TestData.NewAccount();
			var piet = TestData.NewAccount("practitioner");
			// Saved with ids 12 then 11, the clients come back with 11 first, an order that both
			// id and name give here.
			ClientManager.SaveAll(anna, new List<Client> { new Client { Id = 12, Name = "Bert" }, new Client { Id = 11, Name = "Anna" } });
			ClientManager.Save(piet, new Client { Id = 13, Name = "Cor" });
			AppointmentManager.Save(anna, new Appointment3 { Id = 21, StartDate = DateTime.Now.AddDays(2), Duration = 30 });
			AppointmentManager.Save(anna, new Appointment3 { Id = 22, StartDate = DateTime.Now.AddDays(-2), Duration = 30 });
			// The practitioner account gets an appointment with the same id 21 as the first
			// account's; each account must still read only its own.
			AppointmentManager.Save(piet, new Appointment3 { Id = 21, StartDate = DateTime.Now.AddDays(2), Duration = 30 });
			NewsItemManager.Save(anna, new NewsItem3 { Id = 31, Title = "Open", Date = DateTime.Now });
			ProgramManager.Save(anna, new Program { Id = 41, Name = "Knee" });
			PractitionerManager.Save(anna, new Practitioner { Id = 51, Name = "Dr. Jansen" });

			Assert.Equal(new[] { "Anna", "Bert" }, ClientManager.GetAll(anna).Select(o => o.Name));
			Assert.Equal("Cor", ClientManager.GetAll(piet).Single().Name);
			// Client 11 belongs to the first account, so the practitioner's lookup finds nothing.
			Assert.Null(ClientManager.Get(piet, 11));
			// Appointments come back by start date: 22 (two days ago) before 21 (in two days), the
			// reverse of id order. GetRecent returns only 21, the one still ahead.
			Assert.Equal(new[] { 22, 21 }, AppointmentManager.GetAll(anna).Select(o => o.Id));
			Assert.Equal(21, AppointmentManager.GetRecent(anna).Single().Id);
			Assert.Equal(21, AppointmentManager.GetAll(piet).Single().Id);
			Assert.Equal("Open", NewsItemManager.Get(anna, 31).Title);
			Assert.Equal("Knee", ProgramManager.Get(anna, 41).Name);
			// The practitioner account has no program, although the other account has one.
			Assert.Empty(ProgramManager.GetAll(piet));
			Assert.Equal("Dr. Jansen", PractitionerManager.Get(anna, 51).Name);
		}

		[Fact]
		public void PracticesAndLocationsAreSharedByAllAccounts()
		{
			// A practice can be looked up by id or by code.
			PracticeManager.Save(new Practice { Id = 1, Code = "FYS1", Name = "Fysio Oost" });
			PracticeManager.Save(new Practice { Id = 2, Code = "FYS2", Name = "Fysio West" });
			LocationManager.SaveAll(new List<Location> { new Location { Id = 7, Name = "Centrum" }, new Location { Id = 8, Name = "Noord" } });

			Assert.Equal("Fysio West", PracticeManager.Get(2).Name);
			Assert.Equal("Fysio Oost", PracticeManager.Get("FYS1").Name);
			Assert.Equal(2, PracticeManager.GetAll().Count);
			Assert.Equal("Noord", LocationManager.Get(8).Name);
			// The ids are sorted before comparing, so GetAll's own order is not checked.
			Assert.Equal(new[] { 7, 8 }, LocationManager.GetAll().Select(o => o.Id).OrderBy(o => o));
		}

		[Fact]
		public void TheActiveAccountAndGlobalStateAreKept()
		{
			var first = TestData.NewAccount();
			var second = TestData.NewAccount();
			AccountManager.Save(first);
			AccountManager.Save(second);
			AccountManager.SetActiveAccount(second);
			GlobalStateStorageManager.Save(new GlobalStateStorage(GlobalStateStorageManager.PincodeValue, "1234"));
			GlobalStateStorageManager.Save(new GlobalStateStorage(GlobalStateStorageManager.DeviceID, "device-1"));
			// Clearing the cache makes the two Get calls below read what storage holds, not what
			// Save left in memory.
			GlobalStateStorageManager.Cache.Clear();

			Assert.Equal(second.Id, AccountManager.GetActiveAccount().Id);
			// GetFirst gives the first saved account, while the active one is the second.
			Assert.Equal(first.Id, AccountManager.GetFirst().Id);
			Assert.Equal(2, AccountManager.GetAll().Count);
			Assert.Equal("1234", GlobalStateStorageManager.Get(GlobalStateStorageManager.PincodeValue).Value);
			Assert.Equal("device-1", GlobalStateStorageManager.Get(GlobalStateStorageManager.DeviceID).Value);
		}

		[Fact]
		public void ARemovedGlobalValueIsGoneAtOnce()
		{
			var pin = new GlobalStateStorage(GlobalStateStorageManager.PincodeValue, "1234");
			GlobalStateStorageManager.Save(pin);
			// The cache is not cleared here, so Remove itself must drop the cached value or Get
			// would still return it.
			GlobalStateStorageManager.Remove(pin);

			Assert.Null(GlobalStateStorageManager.Get(GlobalStateStorageManager.PincodeValue));
		}

		[Fact]
		public void SettingsAreKeptPerAccount()
		{
			var anna = TestData.NewAccount();
			var bert = TestData.NewAccount();
			SettingsManager.Save(anna, new SettingsContainer { DepartureTime = 45, AppointmentReminderSMS = true });
			SettingsManager.Save(bert, new SettingsContainer { DepartureTime = 15 });

			Assert.Equal(45, SettingsManager.Get(anna).DepartureTime);
			Assert.True(SettingsManager.Get(anna).AppointmentReminderSMS);
			Assert.Equal(15, SettingsManager.Get(bert).DepartureTime);
			// The settings row carries the account's id, which is also the id Delete is given in
			// the next test.
			Assert.Equal(anna.Id, SettingsManager.GetAll(anna).Single().Id);
		}

		[Fact]
		public void DeletedSettingsAreGoneAtOnce()
		{
			var anna = TestData.NewAccount();
			SettingsManager.Save(anna, new SettingsContainer { DepartureTime = 45 });
			Assert.Equal(45, SettingsManager.Get(anna).DepartureTime);

			SettingsManager.Delete(anna, anna.Id);
			Assert.Null(SettingsManager.Get(anna));
		}

		[Fact]
		public void PracticesGotStayWhenAPracticeIsSaved()
		{
			PracticeManager.Save(new Practice { Id = 1, Code = "FYS1", Name = "Fysio Oost" });
			var practices = PracticeManager.GetAll();

			PracticeManager.Save(new Practice { Id = 2, Code = "FYS2", Name = "Fysio West" });
			// The list returned before the second save still holds one practice, so a later save
			// does not change a list already handed out; a new GetAll sees both.
			Assert.Equal("Fysio Oost", practices.Single().Name);
			Assert.Equal(2, PracticeManager.GetAll().Count);
		}

		[Fact]
		public void LastRefreshIsRememberedPerSection()
		{
			var anna = TestData.NewAccount();
			// A section never refreshed reads as DateTime.MinValue, not null. Saving stamps the
			// current time, and DeleteAllForAccount brings back MinValue.
			Assert.Equal(DateTime.MinValue, LastRefreshManager.Get(anna, Refresh.Appointments).DateUpdated);

			LastRefreshManager.Save(anna, new LastRefresh(anna, Refresh.Appointments));
			Assert.True(LastRefreshManager.Get(anna, Refresh.Appointments).DateUpdated > DateTime.Now.AddMinutes(-1));

			LastRefreshManager.DeleteAllForAccount(anna);
			Assert.Equal(DateTime.MinValue, LastRefreshManager.Get(anna, Refresh.Appointments).DateUpdated);
		}

		[Fact]
		public void RawMediaBytesAreStoredInTheirFile()
		{
			var anna = TestData.NewAccount();
			var photo = new RawMedia { Caption = "knee", MediaType = RawMediaType.Photo };
			// SetData holds the bytes and Save writes them to the file at FullFilePath, which ends
			// in .png for a photo.
			photo.SetData(new byte[] { 1, 2, 3, 4, 5, 6 });
			RawMediaManager.Save(anna, photo);
			var voice = new RawMedia { Caption = "note", MediaType = RawMediaType.Voice };
			voice.SetData(new byte[] { 9 });
			RawMediaManager.Save(anna, voice);

			var stored = RawMediaManager.GetAll(anna);
			Assert.Equal(2, stored.Count);
			Assert.EndsWith(".png", photo.FullFilePath);
			Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, File.ReadAllBytes(photo.FullFilePath));

			// Saving the same photo again with two new bytes replaces the file's content, and the
			// path that Get returns points at those bytes.
			photo.SetData(new byte[] { 7, 8 });
			RawMediaManager.Save(anna, photo);
			Assert.Equal(new byte[] { 7, 8 }, File.ReadAllBytes(RawMediaManager.Get(anna, photo.Id).FullFilePath));
		}
	}
}
