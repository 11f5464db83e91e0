/*
 * Drives the app's agenda screens through typed phone commands against the server fixture: a
 * client's list, a practitioner's day pages and therapist choice, moving an appointment to a free
 * slot, the birth-date dialog and video calls. Most tests first write appointment dates or tokens
 * into the server's data and then sign in, which syncs that data to the device, so edits made
 * before OpenAgenda are what the app shows. xUnit builds the class anew for each test, so each
 * test gets its own AppFixture. Dispose puts back the Host and Phone statics that single tests
 * change.
 */
using System;
using System.Linq;
using Android.StandIn;
using MelleDor.BL.Managers;
using MelleDor.Helpers;
using MelleDor.XForms;
using Xunit;

namespace MelleDor.Tests
{
	public class AppointmentTests : IDisposable
	{
		/// <summary>
		/// Its constructor points the app at a fresh data folder and clears the statics the app
		/// keeps (config, menu, active program, PIN state).
		/// </summary>
		readonly AppFixture app = new AppFixture();

		public void Dispose()
		{
			// Puts back what single tests below change (SdkInt 24 or 19, no front camera, a
			// 10-second timeout), because these statics outlive the test and would otherwise carry
			// into the next one; app.Dispose then resets the phone and stops the server.
			Host.SdkInt = 29;
			Host.FrontCamera = true;
			Phone.Timeout = TimeSpan.FromSeconds(30);
			app.Dispose();
		}

		/// <summary>Logs in (from Home) and opens the agenda from the menu.</summary>
		void OpenAgenda(MelleDor.Core.Model.Account account)
		{
			// Signing in stores the account, syncs the server's data and sets PIN 1234, the same
			// PIN EnterPin types below after Start launches the app.
			app.SignedIn(account);
			app.Start();
			app.EnterPin("1234");
			app.Do("menu");
			// Menu row 1 opens the agenda; which agenda screen appears depends on the account:
			// Appointments for a client and PractitionerAppointments for a practitioner, as the
			// tests assert.
			app.Do("tap menu_title 1");
		}

		/// <summary>Sets an appointment's date on the server (before the app syncs it).</summary>
		void At(int id, DateTime date)
		{
			// Holds the server's SyncRoot lock while changing its data, as AppFixture.UserValue
			// does when reading it; the date goes in as text in yyyy-MM-dd HH:mm:ss form.
			lock (app.Api.Server.SyncRoot)
			{
				app.Api.Item("appointments", id)["date"] = date.ToString("yyyy-MM-dd HH:mm:ss");
			}
		}

		static void Open(Type screen, int id)
		{
			// Unlike AppFixture.Open, this passes the appointment id as the "id" extra and does
			// not call Phone.RunUntilIdle.
			Phone.Start(new Android.Content.Intent(Android.App.Application.Context, screen).PutExtra("id", id));
		}

		[Fact]
		public void APatientsAgendaListsTheAppointmentsAndOpensOne()
		{
			// DateTime.Today is midnight, so this is tomorrow at 10:00 whatever the current hour,
			// and the row's time always reads 10:00.
			var day = DateTime.Today.AddDays(1).AddHours(10);
			At(1, day);
			OpenAgenda(ServerFixture.Client());
			Assert.Equal("Appointments", app.Screen);
			Assert.Contains("[0] " + day.ReadableDate() + " | Jeroen de Vries | 10:00", app.Show());

			// Row 0 is the only appointment placed; its detail screen shows day, name, room and
			// address, and tapping the address answers with a VIEW intent carrying a geo: query.
			app.Do("tap ListView 0");
			Assert.Equal("AppointmentActivity", app.Screen);
			var screen = app.Show();
			Assert.Contains("textview_day  TextView  \"" + day.ToMyLongDate().ToUpperFirstChar() + " at 10:00\"", screen);
			Assert.Contains("textview_name  TextView  \"Jeroen de Vries\"", screen);
			Assert.Contains("appointment_room  TextView  \"Room Behandelkamer 1\"", screen);
			Assert.Contains("text_address  TextView  \"Lindelaan 12", screen);
			Assert.Contains("intent: Intent { android.intent.action.VIEW geo:0,0?q=Lindelaan+12", app.Do("tap text_address_Layout"));
		}

		[Fact]
		public void APractitionersDayAgendaPagesChoosesATherapistAndOpensAnAppointment()
		{
			var tomorrow = DateTime.Today.AddDays(1);
			// Appointment 2 falls tomorrow at 14:00 and appointment 4 tomorrow at 11:00. The
			// agenda opens on today, which has none, so one dateNext shows appointment 2 and one
			// datePrevious returns to the empty day.
			At(2, tomorrow.AddHours(14));
			At(4, tomorrow.AddHours(11));
			OpenAgenda(ServerFixture.Practitioner());
			Assert.Equal("PractitionerAppointments", app.Screen);
			Assert.Contains("No appointments", app.Show());

			app.Do("tap dateNext");
			Assert.Contains("currentDate  TextView  \"" + tomorrow.ToDayMonth() + "\"", app.Show());
			Assert.Contains("Anna de Boer | 30 min | 14:00", app.Show());
			app.Do("tap datePrevious");
			Assert.Contains("No appointments", app.Show());

			// The Button opens the list of therapists; row 1 switches the agenda to another
			// therapist, named in accountName, whose page for tomorrow holds appointment 4 at
			// 11:00.
			app.Do("tap Button");
			app.Do("tap android:list 1");
			app.Do("tap dateNext");
			var screen = app.Show();
			Assert.Contains("accountName  TextView  \"Sanne Bakker\"", screen);
			Assert.Contains("Bram Jansen | Behandelkamer 3, 30 min | 11:00", screen);

			app.Do("tap PullToRefreshListView 1");
			Assert.Equal("AppointmentActivity", app.Screen);
			Assert.Contains("textview_name  TextView  \"Bram Jansen\"", app.Show());
			// Tapping the name offers the patient's numbers, and action_mobile answers with a tel:
			// intent.
			app.Do("tap textview_name");
			Assert.Contains("tel:0611122233", app.Do("tap action_mobile"));

			// Opens the practitioner's detail screen for appointment 4 directly; its phone and
			// address rows answer with tel: and geo: intents.
			Open(typeof(PractitionerAppointment), 4);
			screen = app.Show();
			Assert.Contains("PractitionerAppointment_PatientName  TextView  \"Bram Jansen\"", screen);
			Assert.Contains("PractitionerAppointment_AppointmentTime  TextView  \"" + tomorrow.ToMyLongDate() + " om 11:00\"", screen);
			Assert.Contains("tel:020-5556677", app.Do("tap patientPhone"));
			Assert.Contains("geo:0,0?q=Parkweg+3", app.Do("tap PractitionerAppointment_Address"));
		}

		[Fact]
		public void AFailedDayLoadIsNotTriedForeverAndARefreshLoadsItLater()
		{
			At(2, DateTime.Today.AddHours(14));
			OpenAgenda(ServerFixture.Practitioner());
			// With the server down and the timeout cut to 10 seconds, the refresh's answer must
			// not contain "still busy", so the failed load has to settle within that time.
			app.Api.Server.Stop();
			Phone.Timeout = TimeSpan.FromSeconds(10);
			Assert.DoesNotContain("still busy", app.Do("tap PullToRefreshListView 0"));

			// Restarts on the same port so the address the app already uses reaches the server
			// again; the full timeout is back for the load that now succeeds.
			app.Api.Server.Start(app.Api.Server.Port);
			Phone.Timeout = TimeSpan.FromSeconds(30);
			app.Do("tap PullToRefreshListView 0");
			Assert.Contains("Anna de Boer | 30 min | 14:00", app.Show());
		}

		[Fact]
		public void AFailedDayChangeLeavesTheNextOneOnTheShownPage()
		{
			var yesterday = DateTime.Today.AddDays(-1);
			At(2, yesterday.AddHours(14));
			OpenAgenda(ServerFixture.Practitioner());
			app.Api.Server.Stop();
			// This step back fails while the server is down. After the restart, one more
			// datePrevious shows yesterday (today minus 1), so the failed step left today on the
			// page; had it moved the date, the page would show today minus 2.
			app.Do("tap datePrevious");

			app.Api.Server.Start(app.Api.Server.Port);
			app.Do("tap datePrevious");
			var screen = app.Show();
			Assert.Contains("currentDate  TextView  \"" + yesterday.ToDayMonth() + "\"", screen);
			Assert.Contains("Anna de Boer | 30 min | 14:00", screen);
		}

		[Fact]
		public void AnAppointmentMovesToAFreeSlotAndTheAgendaShowsTheNewTime()
		{
			var day = DateTime.Today.AddDays(1).AddHours(10);
			At(1, day);
			OpenAgenda(ServerFixture.Client());
			app.Do("tap ListView 0");
			// Opens the move screen from the appointment's detail screen; its listView must hold
			// at least row 0, a free slot.
			app.Do("tap layout_move_appointment_text");
			Assert.Equal("MoveAppointmentActivity", app.Screen);
			Assert.Contains("listView  ListView\n      [0] ", app.Show());

			app.Do("tap listView 0");
			Assert.Contains("Confirm the move", app.Show());
			// Confirming writes the new date to the server. The test reads it back from there to
			// check that the detail screen and, after back, the agenda row both show the moved
			// time.
			app.Do("button positive");
			var moved = DateTime.Parse((string)app.Api.Item("appointments", 1)["date"]);
			Assert.NotEqual(day, moved);
			Assert.Equal("AppointmentActivity", app.Screen);
			Assert.Contains(moved.ToMyLongDate().ToUpperFirstChar() + " at " + moved.ToMyShortTime(), app.Show());

			app.Do("back");
			Assert.Contains(moved.ReadableDate() + " | Jeroen de Vries | " + moved.ToMyShortTime(), app.Show());
		}

		[Fact]
		public void ASlotTakenMeanwhileIsRefusedAndTheAppointmentStays()
		{
			var day = DateTime.Today.AddDays(1).AddHours(10);
			At(1, day);
			OpenAgenda(ServerFixture.Client());
			app.Do("tap ListView 0");
			app.Do("tap layout_move_appointment_text");
			app.Do("tap listView 0");
			// Between choosing slot 0 and confirming, appointment 3 is put on that very slot on
			// the server, using the date read from the move page's view model, so the confirmation
			// is refused.
			At(3, ((MoveAppointmentPageViewModel)MoveAppointmentActivity.MoveAppPage.BindingContext).Alternatives[0].Date);
			app.Do("button positive");
			Assert.Contains("The chosen time is already taken.", app.Show());
			Assert.Equal("MoveAppointmentActivity", app.Screen);
			// The stored appointment 1 keeps its old start, tomorrow at 10:00.
			Assert.Equal(day, AppointmentManager.Get(AccountManager.GetActiveAccount(), 1).StartDate);
		}

		[Fact]
		public void TheBirthDateDialogReturnsThePickedDate()
		{
			// At API level 24 the birthday field opens AlternativeDateDialog, as asserted below;
			// this test runs without signing in.
			Host.SdkInt = 24;
			app.Start();
			app.Do("tap birthday");
			Assert.Contains("-- AlternativeDateDialog", app.Show());
			app.Do("type year 1980");
			app.Do("type month 4");
			app.Do("type day 12");
			app.Do("tap buttonClose");
			// Year 1980, month 4 and day 12 come back as 12-04-1980: day, then month, then year.
			Assert.Contains("birthday  TextView  \"12-04-1980\"", app.Show());
		}

		[Fact]
		public void TheBirthDateDialogKeepsTheDayInTheMonth()
		{
			Host.SdkInt = 24;
			app.Start();
			app.Do("tap birthday");
			app.Do("type year 1981");
			// Day 31 is set before month 2 of 1981, not a leap year, so the month change has to
			// pull the day down to 28.
			app.Do("type day 31");
			app.Do("type month 2");
			Assert.Contains("day  NumberPicker  28 ", app.Show());
		}

		[Fact]
		public void AVideoAppointmentOpensTheCallScreenAndJoinsItsRoom()
		{
			// Appointment 2, five minutes from now, is shown as a video call with a start button.
			At(2, DateTime.Now.AddMinutes(5));
			OpenAgenda(ServerFixture.Client());
			app.Do("tap ListView 0");
			var screen = app.Show();
			Assert.Contains("appointment_location  TextView  \"Video call\"", screen);
			Assert.Contains("start_video_call  Button  \"Start video call\"\n", screen);

			app.Do("tap start_video_call");
			Assert.Equal("VideoCallActivity", app.Screen);
			// Connections.Last() is the room this tap joined: its name and token come from
			// appointment 2, and its local video track is capturing.
			var room = TwilioVideo.Video.Connections.Last();
			Assert.Equal(("room-appointment-2", "stand-in-token-2", TwilioVideo.RoomState.Connected), (room.Name, room.AccessToken, room.State));
			Assert.True(room.LocalParticipant.LocalVideoTracks[0].IsCapturing);
			Assert.Contains("room-appointment-2", app.Show());

			// Hanging up disconnects the room, stops capture and returns to the appointment.
			app.Do("tap video_hangup");
			Assert.Equal(TwilioVideo.RoomState.Disconnected, room.State);
			Assert.False(room.LocalParticipant.LocalVideoTracks[0].IsCapturing);
			Assert.Equal("AppointmentActivity", app.Screen);

			// A second call, left with back instead of hangup, must also end disconnected, with
			// both local tracks released.
			app.Do("tap start_video_call");
			room = TwilioVideo.Video.Connections.Last();
			app.Do("back");
			Assert.Equal(TwilioVideo.RoomState.Disconnected, room.State);
			Assert.True(room.LocalParticipant.LocalVideoTracks[0].IsReleased && room.LocalParticipant.LocalAudioTracks[0].IsReleased);
		}

		[Fact]
		public void AVideoAppointmentTakesTheTokenTheServerGivesNow()
		{
			At(2, DateTime.Now.AddMinutes(5));
			lock (app.Api.Server.SyncRoot)
			{
				// The token is emptied before sign-in, so the synced appointment carries none. The
				// token set after sign-in can only reach the call if the app takes it from the
				// server when the call starts.
				app.Api.Item("appointments", 2)["access_token"] = "";
			}
			OpenAgenda(ServerFixture.Client());
			lock (app.Api.Server.SyncRoot)
			{
				app.Api.Item("appointments", 2)["access_token"] = "stand-in-token-3";
			}
			app.Do("tap ListView 0");
			Assert.Contains("start_video_call  Button  \"Start video call\"\n", app.Show());

			app.Do("tap start_video_call");
			Assert.Equal("stand-in-token-3", TwilioVideo.Video.Connections.Last().AccessToken);
		}

		[Fact]
		public void APhoneWithoutAFrontCameraHasNoCameraToSwitch()
		{
			// Without a front camera, asking for the front camera gives no active capturer, and
			// SwitchCamera does not find one either. The same holds for a capturer built at API
			// level 19.
			Host.FrontCamera = false;
			var capturer = new CameraCapturerCompat(Android.App.Application.Context, CameraCapturerCompat.Source.FrontCamera);
			capturer.SwitchCamera();
			Assert.Null(capturer.ActiveCapturer);

			Host.SdkInt = 19;
			Assert.Null(new CameraCapturerCompat(Android.App.Application.Context, CameraCapturerCompat.Source.FrontCamera).ActiveCapturer);
		}

		[Fact]
		public void APractitionerSwitchesAnAppointmentToVideo()
		{
			app.SignedIn(ServerFixture.Practitioner());
			app.Start();
			app.EnterPin("1234");
			// Appointment 1 is opened directly by id. Here layout_move_appointment asks to change
			// the appointment and warns that the client gets a new confirmation.
			Open(typeof(AppointmentActivity), 1);
			app.Do("tap layout_move_appointment");
			Assert.Contains("De cliënt ontvangt een nieuwe afspraakbevestiging", app.Show());
			Assert.Contains("toast: Aangepast", app.Do("button positive"));
			// After confirming, the server's location_type for appointment 1 is 3, and the screen
			// now offers the video call button.
			Assert.Equal(3, (int)app.Api.Item("appointments", 1)["location_type"]);
			Assert.Contains("start_video_call  Button", app.Show());
		}
	}
}
