/*
 * Covers the signed-in dashboard and the screens its tiles and menu open: news, about texts,
 * contact locations with a map, the practice lookup by distance and the profile photo. Tests set
 * Host statics for Play Services, location, permission answers and the gallery pick, and Dispose
 * puts them back. Home signs in and types the PIN; Join2MoveHome does the same for the variant
 * with a profile photo. Some tests edit the server's data under its SyncRoot lock before signing
 * in, so the sync at sign-in brings that change to the device.
 */
using System;
using System.Linq;
using Android.Gms.Maps;
using Android.StandIn;
using Android.Webkit;
using Xunit;

namespace MelleDor.Tests
{
	public class DashboardTests : IDisposable
	{
		readonly AppFixture app = new AppFixture();

		public void Dispose()
		{
			// Puts back the Host values that tests below set (Play Services on, a location,
			// refused permissions, a gallery file), because these statics would otherwise carry
			// into the next test.
			Host.PlayServices = false;
			Host.Location = null;
			Host.GrantPermissions = true;
			Host.GalleryPicture = null;
			app.Dispose();
		}

		void Home(Core.Model.Account account = null)
		{
			// Defaults to the client account; PIN 1234 is SignedIn's default.
			app.SignedIn(account ?? ServerFixture.Client());
			app.Start();
			app.EnterPin("1234");
		}

		/// <summary>The dashboard of the Join2Move variant, which has a profile photo.</summary>
		void Join2MoveHome()
		{
			app.SignedIn(ServerFixture.Client());
			// SignedIn set AppConfig.Current, and the flag is added to it here. AppFixture.Start
			// would clear Current and read the config again, dropping Join2Move, so Home is opened
			// directly instead.
			Core.AppConfig.Current.Join2Move = true;
			app.Open(typeof(Home));
			app.EnterPin("1234");
			Assert.Equal("AccountHome", app.Screen);
		}

		/// <summary>
		/// Returns the data loaded into a WebView on the top screen; the about texts are checked
		/// through it.
		/// </summary>
		static string Html(int id) => Phone.Top.FindViewById<WebView>(id).Data;

		[Fact]
		public void TheDashboardShowsTheAccountsDataAndEachTileOpensItsScreen()
		{
			Home();
			var home = app.Show();
			foreach (var text in new[] { "Jeroen de Vries | 14:00", "e-Exercise Heup", "Week 3: volhouden", "Rugoefeningen", "Nieuwe locatie Oost", "Intakevragenlijst", "About the practice | Samen in beweging", "Contact", "Scan document" })
			{
				Assert.Contains(text, home);
			}

			// Pairs each dashboard row with the screen it opens; rows not listed are not tapped.
			// After each one, back must land on AccountHome again.
			var screens = new[] { (1, "AppointmentActivity"), (4, "EExerciseWeb"), (5, "EExerciseWeb"), (6, "ProgramWeb"), (8, "News"), (10, "BriteraForms"), (12, "AboutPractice"), (13, "Contact"), (14, "DocumentScan") };
			foreach (var (tile, screen) in screens)
			{
				app.Do("tap genericListView " + tile);
				Assert.Equal(screen, app.Screen);
				app.Do("back");
				Assert.Equal("AccountHome", app.Screen);
			}
			app.Do("menu");
			Assert.Contains("menu_title 13", app.Show());

			// The dashboard started again after each tile: its header's contact icon still opens Contact once.
			app.Do("back");
			app.Do("tap IconContact");
			Assert.Equal("Contact", app.Screen);
			app.Do("back");
			Assert.Equal("AccountHome", app.Screen);
		}

		[Fact]
		public void APractitionersDashboardShowsClientsAndNoScan()
		{
			Home();
			// The client signs in first, so the practitioner's dashboard is shown with another
			// account already stored on the device.
			Home(ServerFixture.Practitioner());
			var home = app.Show();
			Assert.Contains("Anna de Boer | 14:00", home);
			// A practitioner's dashboard has no scan tile and no questionnaire, and the menu has
			// no Questionnaires entry.
			Assert.DoesNotContain("Scan document", home);
			Assert.DoesNotContain("Intakevragenlijst", home);
			app.Do("menu");
			Assert.DoesNotContain("\"Questionnaires\"", app.Show());
		}

		[Fact]
		public void TheNewsListShowsTheItemsAndALinkOpensInBrowser()
		{
			Home();
			app.Do("tap genericListView 8");
			var news = app.Show();
			Assert.Contains("[0] Vanaf deze maand", news);
			Assert.Contains("[2] Tijdens de feestdagen", news);

			// Row 0 stays on News; row 1 holds a link and opens Browser with its URL.
			app.Do("tap lstNews 0");
			Assert.Equal("News", app.Screen);
			app.Do("tap lstNews 1");
			Assert.Equal("Browser", app.Screen);
			Assert.Contains("webView  WebView  url https://www.example.com/tips", app.Show());
		}

		[Fact]
		public void AboutAppShowsTheAboutText()
		{
			Home();
			app.Do("menu");
			app.Do("tap menu_title 12");
			Assert.Equal("AboutApp", app.Screen);
			Assert.Contains("Deze app hoort bij uw fysiotherapiepraktijk.", Html(Resource.Id.WebViewHtmlContent));
		}

		[Fact]
		public void AboutAppWithoutAnAboutTextShowsTheFallbackAndSyncsTheTextsOnce()
		{
			lock (app.Api.Server.SyncRoot)
			{
				// Removing the first apptexts entry before sign-in leaves the app without the
				// about text, so the fallback asserted below is shown.
				app.Api.Server.Data["apptexts"].AsArray().RemoveAt(0);
			}
			Home();
			// Counts server requests ending in /apptexts, under the SyncRoot lock. Opening
			// AboutApp must add exactly one, so a missing text leads to one sync: neither none nor
			// repeated ones.
			int Syncs() { lock (app.Api.Server.SyncRoot) return app.Api.Server.Requests.Count(r => r.EndsWith("/apptexts")); }
			int before = Syncs();
			app.Do("menu");
			app.Do("tap menu_title 12");
			Assert.Contains("De gevraagde informatie is momenteel niet beschikbaar.", Html(Resource.Id.WebViewHtmlContent));
			Assert.Equal(1, Syncs() - before);
		}

		[Fact]
		public void AboutPracticeShowsThePractice()
		{
			Home();
			app.Do("tap genericListView 12");
			Assert.Contains("TextViewHeaderPractice  TextView  \"Fysiotherapie De Linde\"", app.Show());
			Assert.Contains("Welkom bij Fysiotherapie De Linde.", Html(Resource.Id.WebViewHtmlContent));
		}

		[Fact]
		public void ContactListsTheLocationsAndOpensOne()
		{
			// With Play Services on, the location screen shows a map; the last map created holds a
			// single marker for the chosen location.
			Host.PlayServices = true;
			Home();
			app.Do("tap genericListView 13");
			var contact = app.Show();
			Assert.Contains("[0] Centrum | Lindelaan 12", contact);
			Assert.Contains("[1] Oost | Parkweg 3", contact);

			app.Do("tap android:list 1");
			var location = app.Show();
			Assert.Contains("tv_location_name  TextView  \"Oost\"", location);
			Assert.Contains("tv_address  TextView  \"Parkweg 3\\nAmsterdam\"", location);
			Assert.Contains("tv_phone  TextView  \"020-7654321\"", location);
			Assert.DoesNotContain("row_whatsapp", location);
			var marker = GoogleMap.Maps.Last().Markers.Single();
			Assert.Equal(("Oost", 52.36, 4.93), (marker.Title, marker.Position.Latitude, marker.Position.Longitude));
			Assert.Contains("android.intent.action.DIAL tel:020-7654321", app.Do("tap row_phone"));
			Assert.Contains("android.intent.action.VIEW https://maps.example/?ll=52.36,4.93", app.Do("tap row_address"));
		}

		[Fact]
		public void SyncsOfThePracticeAtOnceAllEnd()
		{
			// As Contact and the dashboard do: each sync stores the practice and its locations.
			var account = app.SignedIn(ServerFixture.Practitioner());
			// Eight syncs of the same account run at once, and each Completed signals the
			// countdown. Wait returns true only if all eight end within 20 seconds.
			using var done = new System.Threading.CountdownEvent(8);
			for (int i = 0; i < 8; i++)
			{
				var sync = new Core.SyncDataManager(account);
				sync.Completed += (sender, e) => done.Signal();
				sync.Sync(Core.SyncFlags.FirstAppointmentAndInformation);
			}
			Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
		}

		[Fact]
		public void APracticeWithOneLocationOpensItAtOnce()
		{
			lock (app.Api.Server.SyncRoot)
			{
				// Dropping the second location leaves practice 1 with one, so both the dashboard
				// tile and the menu's Contact entry go straight to that location.
				app.Api.Item("practices", 1)["locations"].AsArray().RemoveAt(1);
			}
			Home();
			app.Do("tap genericListView 13");
			Assert.Equal("ContactLocation", app.Screen);
			Assert.Contains("tv_location_name  TextView  \"Centrum\"", app.Show());

			app.Do("back");
			app.Do("menu");
			// Finds the menu row whose text is Contact, captures its "menu_title N" and taps it.
			app.Do("tap " + System.Text.RegularExpressions.Regex.Match(app.Show(), "(menu_title \\d+)  TextView  \"Contact\"").Groups[1].Value);
			Assert.Equal("ContactLocation", app.Screen);
			Assert.Contains("tv_location_name  TextView  \"Centrum\"", app.Show());
		}

		[Fact]
		public void ThePracticeLookupListsPracticesByDistance()
		{
			// From 52.38, 4.63 one practice is 0.7 km away and the other 17.7 km; the rows come
			// nearest first.
			Host.Location = (52.38, 4.63);
			Home();
			app.Open(typeof(FindPractice));
			var list = app.Show();
			Assert.Contains("[0] Fysio aan Zee | Haarlem (0.7 km)", list);
			Assert.Contains("[1] Fysiotherapie De Linde | Amsterdam (17.7 km)", list);
		}

		[Fact]
		public void TheProfilePhotoAsksForTheCameraAgainAfterADenial()
		{
			Join2MoveHome();
			// With permissions refused, tapping the photo does not reach the photo source chooser.
			// Once they are granted, two taps bring it up, the same count the next test uses.
			Host.GrantPermissions = false;
			app.Do("tap account_profile_image");
			Assert.DoesNotContain("Select a photo source", app.Show());

			Host.GrantPermissions = true;
			app.Do("tap account_profile_image");
			app.Do("tap account_profile_image");
			Assert.Contains("Select a photo source", app.Show());
		}

		[Fact]
		public void APickedFileThatIsNoImageLeavesTheProfilePhoto()
		{
			// The gallery pick points at a text file in the data folder. Taking it with button 1
			// of the chooser must not crash, must close the chooser and must leave the dashboard
			// on top.
			Host.GalleryPicture = System.IO.Path.Combine(Host.DataFolder, "notes.txt");
			System.IO.File.WriteAllText(Host.GalleryPicture, "not an image");
			Join2MoveHome();
			app.Do("tap account_profile_image");
			app.Do("tap account_profile_image");
			app.Do("button 1");

			Assert.Equal("AccountHome", app.Screen);
			Assert.Empty(Phone.Crashes);
			Assert.DoesNotContain("Select a photo source", app.Show());
		}
	}
}
