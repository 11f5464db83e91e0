using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Speech.Tts;
using Android.StandIn;
using cdeutsch;
using MelleDor.Core;
using MelleDor.Core.Model;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xunit;

namespace MelleDor.Tests
{
	public class ExerciseTests : IDisposable
	{
		readonly AppFixture app = new AppFixture();

		public void Dispose() => app.Dispose();

		/// <summary>Logs in and unlocks; the app reads its config asset as on a phone (Home loads it when none is loaded).</summary>
		void Home(Account account)
		{
			app.SignedIn(account);
			AppConfig.Current = null;
			app.Start();
			app.EnterPin("1234");
		}

		/// <summary>The web app of the screen on top fires a command; gives what the app fired back into it.</summary>
		string Command(object data)
		{
			int before = JsBridge.Fired.Count;
			JsBridge.RaiseEvent((Android.Webkit.WebView)Phone.Top.FindViewById(Resource.Id.webView), "app", data).Wait();
			Phone.RunUntilIdle();
			return string.Join("\n", JsBridge.Fired.Skip(before).Select(f => f.Name + " " + f.Json));
		}

		/// <summary>Opens the results of program 1 as ProgramWeb's "programresult" does.</summary>
		void OpenResultAs(Account account)
		{
			Home(account);
			Phone.Start(new Intent(Android.App.Application.Context, typeof(ProgramResult)).PutExtra("program", 1).PutExtra("shouldSync", true));
			Phone.RunUntilIdle();
		}

		static IEnumerable<Element> All(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(All));

		[Fact]
		public void TheExerciseProgramOpensAndAnswersTheWebApp()
		{
			Home(ServerFixture.Client());
			app.Do("tap genericListView 6");
			Assert.Contains("webView  WebView  url " + app.Api.Server.BaseUrl + "/web/hwo/#/", app.Show());
			Assert.Contains("\"apiKey\":\"client-key-101\"", Command(new { command = "getuser" }));
			Assert.Contains("\"cmd\":\"speak\",\"status\":true", Command(new { command = "speak", value = "Lift your leg &amp; hold", lang = "en" }));
			Assert.Equal(("Lift your leg & hold", "en"), (TextToSpeech.Spoken.Last().Text, TextToSpeech.Spoken.Last().Language));

			Command(new { command = "program", value = 2, weekNr = 3 });
			Assert.Equal(2, Phone.Top.Intent.GetIntExtra("id", -1));

			app.Do("back");
			app.Do("back");
			app.Do("tap genericListView 4");
			Assert.Contains("url " + app.Api.Server.BaseUrl + "/web/e-exercise/#/activities/", app.Show());
		}

		[Fact]
		public void TheResultPageOfTheWebAppLocksTheMenuSwipe()
		{
			Home(ServerFixture.Client());
			app.Open(typeof(ProgramWeb));
			Command(new { command = "state", name = "root.programs.detail.result" });
			Assert.False(Phone.Top.FindViewById<Helpers.MySlidingPanelLayout>(Resource.Id.sliding_layout).SlidingEnabled);
		}

		[Fact]
		public void AboutEExerciseShowsItsPage()
		{
			Home(ServerFixture.Client());
			app.Do("menu");
			app.Do("tap menu_title 5");
			Assert.Contains("webView1  WebView  html", app.Show());
			Assert.Contains("e-exercise", ((Android.Webkit.WebView)Phone.Top.FindViewById(Resource.Id.webView1)).Data);
		}

		[Fact]
		public void AProgramsResultsShowInTheListAndItsPage()
		{
			Home(ServerFixture.Client());
			app.Do("menu");
			app.Do("tap menu_title 6");
			Assert.Contains("[3] Knierevalidatie | 2 results", app.Show());

			app.Do("tap android:list 1");
			Assert.Contains("Week 1: 1:25 uur, Q1 6, Q2 3", app.Show());
			var series = All(EExerciseResult.ResultsPage).OfType<SfChart>().First().Series.Cast<LineSeries>().ToList();
			Assert.Equal(new[] { 6.0, 4.0 }, series[0].Points.Select(p => p.Y));
		}

		[Fact]
		public void APractitionerSeesTheResultsOfTheChosenClient()
		{
			Home(ServerFixture.Practitioner());
			app.Do("menu");
			app.Do("tap menu_title 3");
			app.Do("tap Button");
			app.Do("tap android:list 0");
			Assert.Contains("[1] Rugoefeningen | Week 2", app.Show());
		}

		[Fact]
		public void AProgramResultOpensFromTheWebApp()
		{
			Home(ServerFixture.Client());
			app.Do("tap genericListView 6");
			Command(new { command = "programresult", value = 1 });
			Assert.Equal("ProgramResult", app.Screen);
			Assert.Contains("program_name  TextView  \"Rugoefeningen\"", app.Show());
			app.Do("tap btnTable");
			Assert.Equal(3, ((Android.Widget.TableLayout)Phone.Top.FindViewById(Resource.Id.resultTable)).ChildCount);
		}

		[Fact]
		public void ASearchReplacesTheShownRowsOnlyWhenItsResultsArePublished()
		{
			app.Start();
			var adapter = new Adapters.GenericItemAdapter(Phone.Top, new List<Adapters.GenericItem> { new Adapters.GenericItem { Line1 = "Anna de Boer" }, new Adapters.GenericItem { Line1 = "Bert Jansen" } });
			using var drawing = new System.Threading.ManualResetEventSlim();
			Phone.Post(() => drawing.Wait());

			adapter.Filter.InvokeFilter("bert");
			bool changedWhileDrawing = System.Threading.SpinWait.SpinUntil(() => adapter.Count != 2, 1000);
			drawing.Set();
			Phone.RunUntilIdle();
			Assert.False(changedWhileDrawing);
			Assert.Equal(new[] { "Bert Jansen" }, Enumerable.Range(0, adapter.Count).Select(i => adapter.GetItemAtPosition(i).Line1));
		}

		[Fact]
		public void ARecycledRowShowsTheIconOfItsNewItem()
		{
			app.Start();
			var adapter = new Adapters.GenericItemAdapter(Phone.Top, new List<Adapters.GenericItem> { new Adapters.GenericItem { Line1 = "Geen resultaten" }, new Adapters.GenericItem { Line1 = "Rugoefeningen", Icon = Resource.Drawable.icon } });
			var row = Phone.Invoke(() => adapter.GetView(1, adapter.GetView(0, null, null), null));
			Assert.Equal(Android.Views.ViewStates.Visible, row.FindViewById(Resource.Id.listIcon).Visibility);
		}

		[Fact]
		public void APractitionersCoachMessageReachesTheClientButNotAnEmptyOne()
		{
			// The client on this phone too: its start reports the push token, its login synced the practitioners.
			var client = app.SignedIn(ServerFixture.Client(), flags: SyncFlags.SYNC_REQUIRED | SyncFlags.Employees);
			app.Start();
			app.EnterPin("1234");
			var practitioner = ServerFixture.Practitioner();
			practitioner.SelectedClientId = 101;
			OpenResultAs(practitioner);
			app.Do("tap btnMsg");
			Assert.Contains("Voer een motivatiebericht in", app.Do("tap btnSendMessage"));

			app.Do("type editTextMsg Goed bezig, ga zo door!");
			Assert.Contains("The message has been sent.", app.Do("tap btnSendMessage"));
			lock (app.Api.Server.SyncRoot)
			{
				var sent = app.Api.Server.Data["coach_messages"].AsArray().Single();
				Assert.Equal("Goed bezig, ga zo door!", (string)sent["message"]);
				Assert.Equal(101, (int)sent["client_id"]);
			}

			string shown = null;
			Assert.True(System.Threading.SpinWait.SpinUntil(() => (shown = Phone.Events.ToArray().FirstOrDefault(e => e.StartsWith("notification ") && e.EndsWith(": MelleDor - Goed bezig, ga zo door!"))) != null, 5000));
			BL.Managers.AccountManager.SetActiveAccount(client);
			Phone.OpenNotification(int.Parse(shown.Split(' ', ':')[1]));
			Assert.Equal(("ProgramResult", 1), (app.Screen, Phone.Top.Intent.GetIntExtra("program", -1)));
			Assert.Contains("coachMsgMessage  TextView  \"Jeroen de Vries: Goed bezig, ga zo door!\"", app.Show());
		}

		[Fact]
		public void WithoutASelectedClientNoCoachMessageIsSent()
		{
			OpenResultAs(ServerFixture.Practitioner());
			app.Do("tap btnMsg");
			app.Do("type editTextMsg Goed bezig");
			Assert.Contains("Please select a client first.", app.Do("tap btnSendMessage"));
			lock (app.Api.Server.SyncRoot)
			{
				Assert.Null(app.Api.Server.Data["coach_messages"]);
			}
		}

		[Fact]
		public void AReminderFromTheWebAppOpensItsScreen()
		{
			Home(ServerFixture.Client());
			app.Do("tap genericListView 6");
			Command(new { command = "reminder", title = "Oefenen", body = "Tijd voor uw oefeningen", seconds = 60, requestId = "r1", screen = "hwo", id = "1" });
			Assert.Equal(0, Phone.FireAlarms());
			Assert.Equal(1, Phone.FireAlarms(all: true));

			Phone.OpenNotification(1337);
			Assert.Equal("ProgramWeb", app.Screen);
			Assert.Equal(1, Phone.Top.Intent.GetIntExtra("id", -1));
		}
	}
}
