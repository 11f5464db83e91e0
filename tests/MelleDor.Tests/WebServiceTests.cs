using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MelleDor.BL.Managers;
using MelleDor.Core;
using MelleDor.Core.BusinessLayer;
using MelleDor.Core.Model;
using MelleDor.Core.Utils.Web;
using Xunit;

namespace MelleDor.Tests
{
	public class WebServiceTests : IDisposable
	{
		readonly ServerFixture api = new ServerFixture();

		public WebServiceTests()
		{
			// The constructor runs per test, so each test starts from a new data folder.
			TestData.NewDataFolder();
		}

		public void Dispose()
		{
			api.Dispose();
		}

		static T Await<T>(Action<TaskCompletionSource<T>> start)
		{
			var done = new TaskCompletionSource<T>();
			start(done);
			// Both callbacks complete the source, so a failure gives false or null instead of
			// hanging; only a missing answer fails here, after 20 seconds.
			Assert.True(done.Task.Wait(TimeSpan.FromSeconds(20)), "no answer");
			return done.Task.Result;
		}

		[Fact]
		public void AProgramIsDownloadedAndUpdatedOnTheServer()
		{
			var anna = ServerFixture.Client();
			Assert.True(Await<bool>(done => ProgramManager.Download(anna, 1, () => done.SetResult(true), () => done.SetResult(false))));
			var program = ProgramManager.Get(anna, 1);
			Assert.Equal("Rugoefeningen", program.Name);

			program.Name = "Rug en nek";
			Assert.True(Await<bool>(done => ProgramManager.UpdateOnServer(anna, program, () => done.SetResult(true), () => done.SetResult(false))));
			Assert.Equal("Rug en nek", (string)api.Item("programs", 1)["title"]);
		}

		[Fact]
		public void AnEExerciseProgramIsDownloadedAndUpdatedOnTheServer()
		{
			var anna = ServerFixture.Client();
			Assert.True(Await<bool>(done => EExerciseManager.Download(anna, 1, () => done.SetResult(true), () => done.SetResult(false))));
			var program = EExerciseManager.GetUpcomingActive(anna).Single();
			Assert.Equal("e-Exercise Heup", program.Name);

			program.Status = "ended";
			Assert.True(Await<bool>(done => EExerciseManager.UpdateOnServer(anna, program, () => done.SetResult(true), () => done.SetResult(false))));
			Assert.Equal("ended", (string)api.Item("eexercise_programs", 1)["status"]);
			// Once its status is "ended", the program drops out of the upcoming active list.
			Assert.Empty(EExerciseManager.GetUpcomingActive(anna));
		}

		[Fact]
		public void UnsynchronisedProgramsAndResultsAreUploaded()
		{
			var anna = ServerFixture.Client();
			var program = new UnsynchronisedProgram { Name = "Schouder", Status = "active", StartWeek = 1, EndWeek = 4 };
			UnsynchronisedProgramManager.Save(anna, program);
			Assert.True(Await<bool>(done => UnsynchronisedProgramManager.PostUnsynchronisedProgramToServer(anna, program, (s, e) => done.SetResult(true), (s, e) => done.SetResult(false))));
			// The post sets ServerId, and the same id then finds the program on the server and
			// locally.
			Assert.Equal("Schouder", (string)api.Item("programs", program.ServerId)["title"]);
			Assert.Equal("Schouder", ProgramManager.Get(anna, program.ServerId).Name);

			var result = new UnsynchronisedProgramResult { ProgramId = program.ServerId, Date = DateTime.Now, Sec = 600, PainScore = 20 };
			UnsynchronisedProgramResultManager.Save(anna, result);
			Assert.True(Await<bool>(done => UnsynchronisedProgramResultManager.PostUnsynchronisedProgramResultToServer(anna, result, (s, e) => done.SetResult(true), (s, e) => done.SetResult(false))));
			Assert.True(UnsynchronisedProgramResultManager.Get(anna, result.Id).IsSynchronised);
			// Server data is read and changed under SyncRoot, as AddNews does.
			lock (api.Server.SyncRoot)
			{
				Assert.Contains(api.Server.Data["program_results"].AsArray(), o => (int)o["program_id"] == program.ServerId && (int)o["sec"] == 600);
			}
		}

		[Fact]
		public void APractitionerUpdatesSettingsAndPhoto()
		{
			var jeroen = ServerFixture.Practitioner();
			var photo = new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
			Assert.True(Await<bool>(done => PractitionerManager.PostPractitionerUpdateToServer(jeroen, false, photo, true, () => done.SetResult(true), () => done.SetResult(false))));

			var stored = PractitionerManager.Get(jeroen, 7);
			Assert.True((bool)api.Item("practitioners", 7)["displayinformalname"]);
			var image = Await<byte[]>(done => AdvanchedWebClient.GetImage(jeroen, Webservice.ServerUrl + stored.PictureUrl, (s, a) => done.SetResult(a.Data), (s, a) => done.SetResult(null)));
			Assert.Equal(photo, image);
		}

		[Fact]
		public void FreeSlotsAreListedAndTheAppointmentMoves()
		{
			var anna = ServerFixture.Client();
			var appointment = Await<Appointment3>(done => AdvanchedWebClient.GetJson<Appointment3>(anna, Webservice.BaseUrlV1 + "/appointment/1", (s, a) => done.SetResult(a.Object as Appointment3), (s, a) => done.SetResult(null)));
			var service = new AppointmentService(anna);
			// The handler is subscribed before the load so that an immediate answer is not missed.
			var slots = Await<List<DateTime>>(done => { service.AvailableTimesLoaded += (s, valid, list) => done.SetResult(valid ? list : null); service.LoadAvailableTimes(appointment); });
			Assert.NotEmpty(slots);
			Assert.DoesNotContain(appointment.StartDate, slots);

			var result = Await<RescheduleResult>(done => { service.MoveAppointmentResult += (s, valid, r) => done.SetResult(valid ? r : null); service.MoveAppointment(appointment, slots[0]); });
			Assert.Equal("success", result.Status);
			// Only the minute-precision start of the stored date is compared.
			Assert.StartsWith(slots[0].ToString("yyyy-MM-dd HH:mm"), (string)api.Item("appointments", 1)["date"]);
		}

		[Fact]
		public void APractitionerWithoutAClientGetsNoSlots()
		{
			var jeroen = ServerFixture.Practitioner();
			var service = new AppointmentService(jeroen);
			bool? valid = null;
			service.AvailableTimesLoaded += (s, v, list) => valid = v;
			service.LoadAvailableTimes(new Appointment3 { Id = 1, StartDate = DateTime.Now.AddDays(1) });
			// There is no wait here because the event fires before LoadAvailableTimes returns,
			// with valid false.
			Assert.False(valid);
		}

		[Fact]
		public void TheResultsOverviewLeavesOutReading()
		{
			var service = new ResultsService(ServerFixture.Client());
			var list = Await<ResultListResponse>(done => { service.ResultListLoaded += (s, valid, r) => done.SetResult(valid ? r : null); service.LoadResultList(); });
			Assert.Equal(new[] { "Rugoefeningen" }, list.Therapy.Select(o => o.Title));
			Assert.NotEmpty(list.HWO);
		}

		[Fact]
		public void ACachedFetchIsServedFromTheCacheUntilItExpires()
		{
			// CachedDataClient is created without an account, so an active account is set first.
			AccountManager.Save(ServerFixture.Client());
			AccountManager.SetActiveAccount(ServerFixture.Client());
			var url = Webservice.BaseUrlV1 + "/news";
			var client = new CachedDataClient();
			// The fetch with 0 does not keep its answer: the next fetch already sees news 90.
			// Example: 3 items first, 4 after adding 90, still 4 after adding 91, because the
			// second fetch with 5 comes from the cache.
			var count = client.Fetch<List<NewsItem3>>(url, 0).Result.Count;

			AddNews(90);
			Assert.Equal(count + 1, client.Fetch<List<NewsItem3>>(url, 5).Result.Count);
			AddNews(91);
			Assert.Equal(count + 1, client.Fetch<List<NewsItem3>>(url, 5).Result.Count);
		}

		void AddNews(int id)
		{
			lock (api.Server.SyncRoot)
			{
				api.Server.Data["news"].AsArray().Add(new System.Text.Json.Nodes.JsonObject { ["id"] = id, ["practiceid"] = 1, ["title"] = "Nieuw", ["text"] = "Nieuw bericht", ["date"] = "2026-01-01 10:00:00" });
			}
		}

		[Fact]
		public void AServerErrorReachesTheErrorHandler()
		{
			var args = Await<AdvanchedWebClient.WebResponseEventArgs>(done => AdvanchedWebClient.GetJson<Program>(ServerFixture.Client(), Webservice.BaseUrlV1 + "/program/999", (s, a) => done.SetResult(null), (s, a) => done.SetResult(a)));
			Assert.Equal(HttpStatusCode.NotFound, args.Status);
			// A 404 body is parsed as JsonError and handed to the error callback; the success
			// callback would give null.
			Assert.Equal(404, Assert.IsType<JsonError>(args.Object).Code);
		}
	}
}
