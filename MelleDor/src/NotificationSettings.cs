/*
 * Lets a user choose which reminders and notifications they get, then stores the choice locally
 * and on the server. OnCreate translates the labels, wires the controls, and builds the
 * departure-time dialog. OnResume loads the account and settings, syncing from the server first
 * when none are stored locally. UpdateScreen then copies the settings into the controls, and it
 * enables or disables the app-based options from the account's push state. SaveSettings copies the
 * controls back, saves locally, and syncs when a connection exists. The push opt-in screen's
 * result adjusts the checkboxes in OnActivityResult.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MelleDor.BL.Managers;
using LorroTiaLocalization;
using ArgumentException = System.ArgumentException;
using ArgumentNullException = System.ArgumentNullException;
using MelleDor.Core;
using MelleDor.Core.Model;
using LogPriority = Android.Util.LogPriority;

namespace MelleDor
{
	[Activity(Label = "Notification Settings Title",
		ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.ScreenLayout | ConfigChanges.KeyboardHidden,
		Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme")]
	[Security(Level = AccessLevel.NotificationSettings)]
	[Menu(MenuVisible = true, MenuIsBack = true)]
	public class NotificationSettings : BasePracticeActivity
	{
		/// <summary>
		/// Null until OnResume loads or syncs it; UpdateScreen and SaveSettings both do nothing
		/// with the controls while it is null.
		/// </summary>
		SettingsContainer settings;
		Account account;
		Practice practice;

		TextView leaveReminderTime;

		RadioButton appointmentNoReminder;
		RadioButton appRemViaApp, appRemViaSMS, appRemViaEmail;
		CheckBox departRemApp;
		CheckBox exerciseRemViaApp;
		CheckBox activityRemViaApp;
		CheckBox practiceTweetsViaApp;
		CheckBox econsultReminders;

		ScrollView settingsList;
		TextView noSettings;
		TextView pushDeclined;

		LinearLayout exerciseSettings, activitySettings, tweetSettings, linearLayoutClientSetings;
		View _content;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.notification_settings);
			
			_content = this.GetContentView();

			InitializeHeaderTitle(false);
			noSettings = FindViewById<TextView>(Resource.Id.no_settings_error);
			noSettings.Text = TranslationManager.Translate("Unknown error description");

			FindViewById<TextView>(Resource.Id.notification_settings_ws_link).Visibility = ViewStates.Gone;

			var save = FindViewById<Button>(Resource.Id.settings_save);
			save.Text = TranslationManager.Translate("Settings Save");

			save.Click += SaveSettings;
			StyleButton(this, save);

			FindViewById<TextView>(Resource.Id.notification_title_appointment).Text = TranslationManager.Translate("Notification Settings AppointmentReminders");
			appointmentNoReminder = FindViewById<RadioButton>(Resource.Id.reminder_never);
			appointmentNoReminder.Text = TranslationManager.Translate("Settings Reminders None");
			FindViewById<TextView>(Resource.Id.btnRemViaApp).Text = TranslationManager.Translate("Settings Reminders App");
			FindViewById<TextView>(Resource.Id.btnRemViaSMS).Text = TranslationManager.Translate("Settings Reminders SMS");
			FindViewById<TextView>(Resource.Id.btnRemViaEmail).Text = TranslationManager.Translate("Settings Reminders Email");
			var titlePushTestNotEnabled = FindViewById<TextView>(Resource.Id.push_declined_text);
			titlePushTestNotEnabled.Text = TranslationManager.Translate("Settings Push Test Not Enabled");titlePushTestNotEnabled.SetTextColor(AccentColor);

			FindViewById<TextView>(Resource.Id.notification_title_departure).Text = TranslationManager.Translate("Notification Settings DepartureReminders");
			var titleReminder = FindViewById<TextView>(Resource.Id.notification_leave_reminder_time);
			titleReminder.Text = TranslationManager.Translate("Notification Settings DepartureReminders Time");titleReminder.SetTextColor(AccentColor);
			FindViewById<TextView>(Resource.Id.btnDepartRemViaApp).Text = TranslationManager.Translate("Notification Settings DepartureReminders Via App");
			FindViewById<TextView>(Resource.Id.notification_title_exercise).Text = TranslationManager.Translate("Notification Settings ExerciseReminders");
			FindViewById<TextView>(Resource.Id.btnExerciseRemViaApp).Text = TranslationManager.Translate("Notification Settings ExerciseReminders Via App");
			FindViewById<TextView>(Resource.Id.notification_title_activity).Text = TranslationManager.Translate("Notification Settings ActivityReminders");
			FindViewById<TextView>(Resource.Id.btnActivityRemViaApp).Text = TranslationManager.Translate("Notification Settings ExerciseReminders Via App");
			FindViewById<TextView>(Resource.Id.notification_title_tweets).Text = TranslationManager.Translate("Notification Settings PracticeMessages");
			practiceTweetsViaApp = FindViewById<CheckBox>(Resource.Id.tweetBtnRemViaApp);
			practiceTweetsViaApp.Text = TranslationManager.Translate("Notification Settings PracticeMessages Via App");

			FindViewById<TextView>(Resource.Id.econsult_notification_settings_title).Text = TranslationManager.Translate("Notification Settings VideoCall Titel");
			econsultReminders = FindViewById<CheckBox>(Resource.Id.admin_remind_videocall_account);
			econsultReminders.Text = TranslationManager.Translate("Notification Settings VideoCall Desc");

			settingsList = _content.FindViewById<ScrollView>(Resource.Id.settings_list);
			// Both panels start hidden; UpdateScreen shows exactly one of them once settings are
			// known.
			settingsList.Visibility = ViewStates.Gone;
			noSettings.Visibility = ViewStates.Gone;

			pushDeclined = _content.FindViewById<TextView>(Resource.Id.push_declined_text);


			pushDeclined.Click += (object sender, System.EventArgs e) =>
			{

				// Opens the push opt-in screen; its answer comes back through OnActivityResult
				// with the PUSH_PERMISSION code.
				StartActivityForResult(typeof(PushOptIn), PUSH_PERMISSION);

			};
			
			leaveReminderTime = _content.FindViewById<TextView>(Resource.Id.notification_leave_reminder_time);
			appRemViaApp = _content.FindViewById<RadioButton>(Resource.Id.btnRemViaApp);
			appRemViaSMS = _content.FindViewById<RadioButton>(Resource.Id.btnRemViaSMS);
			appRemViaEmail = _content.FindViewById<RadioButton>(Resource.Id.btnRemViaEmail);

			linearLayoutClientSetings = FindViewById<LinearLayout>(Resource.Id.linearLayoutClientSetings);
			// Only shown for accounts that are not practitioners, decided in OnResume.
			linearLayoutClientSetings.Visibility = ViewStates.Gone;

			appointmentNoReminder.Click += (object sender, System.EventArgs e) =>
			{
				// Choosing "no reminder" clears all three delivery options, which keeps the radio
				// group consistent.
				appRemViaApp.Checked = false;
				appRemViaEmail.Checked = false;
				appRemViaSMS.Checked = false;
			};

			departRemApp = _content.FindViewById<CheckBox>(Resource.Id.btnDepartRemViaApp);

			exerciseRemViaApp = _content.FindViewById<CheckBox>(Resource.Id.btnExerciseRemViaApp);

			activityRemViaApp = _content.FindViewById<CheckBox>(Resource.Id.btnActivityRemViaApp);

			exerciseSettings = _content.FindViewById<LinearLayout>(Resource.Id.exercise_settings);
			activitySettings = _content.FindViewById<LinearLayout>(Resource.Id.activity_settings);
            tweetSettings = _content.FindViewById<LinearLayout>(Resource.Id.tweet_settings);

			// The departure-time dialog edits settings.DepartureTime directly on OK, so a later
			// Save sends the chosen value.
			leaveReminderTime.Click += (object sender, System.EventArgs e) =>
			{
				Dialog d = new Dialog(this);
				d.SetContentView(Resource.Layout.notification_settings_departure_dialog);
				d.SetTitle(TranslationManager.Translate("Notification Settings DepartureReminders Time"));
				// Not cancelable, so it closes only through its OK or Cancel button.
				d.SetCancelable(false);
				TextView time = (TextView)d.FindViewById(Resource.Id.txtValue);
				SeekBar sb = (SeekBar)d.FindViewById(Resource.Id.progressBar);
				Button okBtn = (Button)d.FindViewById(Resource.Id.btnSave);
				Button cancelBtn = (Button)d.FindViewById(Resource.Id.btnCancel);
                okBtn.SetBackgroundColor(Brand2Color);
                okBtn.SetTextColor(ContrastFgColor);

                cancelBtn.SetBackgroundColor(Brand2Color);
                cancelBtn.SetTextColor(ContrastFgColor);

				// The slider runs over minutes, 0 to 360 by default. It is widened when the stored
				// time is larger, so that value can still be shown, e.g. a stored 420 raises Max
				// to 420.
				sb.Max = 360;
				if (sb.Max < this.settings.DepartureTime)
				{
					sb.Max = this.settings.DepartureTime;
				}
				// This reads this.settings, which OnResume must have set before the dialog is
				// opened.
				sb.Progress = this.settings.DepartureTime;
				time.SetText(sb.Progress.MinutesToTime(TranslationManager.Translate("Before departure"))
				                       , TextView.BufferType.Normal);

				cancelBtn.Click += (object s, System.EventArgs eve) =>
				{
					d.Dismiss();
				};

				okBtn.Click += (object s, System.EventArgs eve) =>
				{
					// Writes into the settings object only; nothing is persisted until
					// SaveSettings runs.
					settings.DepartureTime = sb.Progress;
					leaveReminderTime.Text = sb.Progress.MinutesToTime(TranslationManager.Translate("Before departure"));
					d.Dismiss();
				};

				sb.ProgressChanged += (object s, SeekBar.ProgressChangedEventArgs eve) =>
				{
					var p = sb.Progress;
					// Rounds the value down to a multiple of five: for 23 it gives (23 - 5) + (5 -
					// 3) = 20, and for 25 it gives 20 + 5 = 25.
					var newP = (p - 5) + (5 - p % 5);
					sb.Progress = newP;
					time.Text = sb.Progress.MinutesToTime(TranslationManager.Translate("Before departure"));
				};
				d.Show();
			};
		}

		protected override void OnResume()
		{
			base.OnResume();
			if (lockscreenOpen) { return; }

			account = this.GetAccount();

			if (!account.IsPractitioner)
				linearLayoutClientSetings.Visibility = ViewStates.Visible;
			practice = account.GetPractice();

			
			// Local settings are used when present; otherwise a settings sync runs first and the
			// screen is filled when it completes.
			if ((settings = SettingsManager.Get(account)) == null)
			{
				//retreive it from the server.
				var sdm = new SyncDataManager(account);
				sdm.Completed += (a, b) =>
				{
					// If the server still supplies nothing, a fresh container is marked dirty, so
					// saving it will push it to the server.
					this.settings = SettingsManager.Get(account) ?? new SettingsContainer() { IsDirty = true };
					UpdateScreen();
				};
				sdm.Sync(SyncFlags.Settings);
			}
			else
			{
				UpdateScreen();
			}
		}

		protected void UpdateScreen()
		{
			// With no settings, only the error text is shown and the method stops before touching
			// any control.
			settingsList.Visibility = settings != null ? ViewStates.Visible : ViewStates.Gone;
			noSettings.Visibility = settings != null ? ViewStates.Gone : ViewStates.Visible;

			// Exercise and practice-message options are shown only for the two premium license
			// types, and hidden when the practice is unknown.
			exerciseSettings.Visibility = practice != null && (practice.LicenseType == LicenseType.Premium || practice.LicenseType == LicenseType.PremiumAutoRenew)
				? ViewStates.Visible
				: ViewStates.Gone;
            tweetSettings.Visibility = practice != null && (practice.LicenseType == LicenseType.Premium || practice.LicenseType == LicenseType.PremiumAutoRenew)
				? ViewStates.Visible
				: ViewStates.Gone;

			if (settings == null)
			{
				return;
			}

			leaveReminderTime.SetText(settings.DepartureTime.MinutesToTime(TranslationManager.Translate("Before departure"))
			                          , TextView.BufferType.Normal);

			// "No reminder" is checked exactly when none of the three appointment channels is on.
			appointmentNoReminder.Checked = !settings.AppointmentReminderApp &&
			                                !settings.AppointmentReminderEmail &&
													!settings.AppointmentReminderSMS;
			appRemViaApp.Checked = settings.AppointmentReminderApp;
			appRemViaEmail.Checked = settings.AppointmentReminderEmail;
			departRemApp.Checked = settings.DepartureReminderApp;
			exerciseRemViaApp.Checked = settings.ExerciseReminderApp;

			activityRemViaApp.Checked = settings.ActivityReminderApp;

			practiceTweetsViaApp.Checked = settings.PracticeNewsReminderApp;
			econsultReminders.Checked = settings.EConsultReminder;


			// When push opt-in is allowed, app options follow whether a push token has been sent
			// and SMS follows the practice's SMS support. Otherwise every app option and SMS are
			// disabled and the push-declined text is shown, which lets the user open the opt-in
			// screen.
			if (account.PushOptInAllowed)
			{
				appRemViaApp.Enabled = account.PushTokenSent;
				appRemViaSMS.Enabled = settings.PracticeHasSMS;
				departRemApp.Enabled = account.PushTokenSent;
				exerciseRemViaApp.Enabled = account.PushTokenSent;
				activityRemViaApp.Enabled = account.PushTokenSent;
				practiceTweetsViaApp.Enabled = account.PushTokenSent;

				pushDeclined.Visibility = ViewStates.Gone;


				// The SMS choice is only loaded when the practice offers SMS, so the radio keeps
				// its default otherwise.
				if (settings.PracticeHasSMS) { appRemViaSMS.Checked = settings.AppointmentReminderSMS; }
			} else
			{
				appRemViaApp.Enabled = account.PushTokenSent;
				appRemViaSMS.Enabled = settings.PracticeHasSMS;
				departRemApp.Enabled = account.PushTokenSent;
				exerciseRemViaApp.Enabled = account.PushTokenSent;
				activityRemViaApp.Enabled = account.PushTokenSent;
				practiceTweetsViaApp.Enabled = account.PushTokenSent;
				if (settings.PracticeHasSMS) { appRemViaSMS.Checked = settings.AppointmentReminderSMS; }

				// These assignments override the Enabled values set just above, leaving all
				// push-based options and SMS disabled.
				appRemViaApp.Enabled = false;
				departRemApp.Enabled = false;
				exerciseRemViaApp.Enabled = false;
				activityRemViaApp.Enabled = false;
				practiceTweetsViaApp.Enabled = false;
				appRemViaSMS.Enabled = false;
				pushDeclined.Visibility = ViewStates.Visible;
			}
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			// Only Result.Ok for the PUSH_PERMISSION request is handled. Any other result, or another
			// request code, leaves the checkboxes as they are.
			if (resultCode == Result.Ok && requestCode == PUSH_PERMISSION)
			{
				// The opt-in screen reports its choice in the "accepts_push" extra, read as false
				// when absent.
				if (data.Extras.GetBoolean("accepts_push", false))
				{
					// Either answer checks the app options when a push token has been sent, and
					// checks SMS when it has not.
					appRemViaApp.Checked = account.PushTokenSent;
					appRemViaSMS.Checked = !account.PushTokenSent;
					departRemApp.Checked = account.PushTokenSent;
					exerciseRemViaApp.Checked = account.PushTokenSent;
					practiceTweetsViaApp.Checked = account.PushTokenSent;
				} else
				{
					appRemViaApp.Checked = account.PushTokenSent;
					appRemViaSMS.Checked = !account.PushTokenSent;
					departRemApp.Checked = account.PushTokenSent;
					exerciseRemViaApp.Checked = account.PushTokenSent;
					practiceTweetsViaApp.Checked = account.PushTokenSent;

					// When push is declined, the app options are also disabled, and SMS is checked
					// and enabled only if the practice supports it.
					appRemViaApp.Enabled = false;
					departRemApp.Enabled = false;
					exerciseRemViaApp.Enabled = false;
					practiceTweetsViaApp.Enabled = false;

					appRemViaSMS.Checked = settings.PracticeHasSMS;
					appRemViaSMS.Enabled = settings.PracticeHasSMS;
				}
			}

			base.OnActivityResult(requestCode, resultCode, data);
		}

		private void SaveSettings(object s, System.EventArgs e)
		{

			// Nothing is saved, and the screen stays open, while settings are still null.
			if (settings != null)
			{
				// Marked dirty so the settings sync below sends the changed values to the server.
				settings.IsDirty = true;
				settings.AppointmentReminderApp = appRemViaApp.Checked;

				// Without SMS support at the practice, the stored SMS choice is left untouched.
				if (settings.PracticeHasSMS)
					settings.AppointmentReminderSMS = appRemViaSMS.Checked;

				settings.AppointmentReminderEmail = appRemViaEmail.Checked;

				settings.DepartureReminderApp = departRemApp.Checked;

				settings.ExerciseReminderApp = exerciseRemViaApp.Checked;

				settings.ActivityReminderApp = activityRemViaApp.Checked;

				settings.PracticeNewsReminderApp = practiceTweetsViaApp.Checked;
				settings.EConsultReminder = econsultReminders.Checked;

				// Saved locally first, so the choice survives even when the server sync cannot
				// run.
				SettingsManager.Save(account, settings);

				if (Net.Connection.HasWifiOrMobile(true))
				{
					this.ShowProgress(
						TranslationManager.Translate("Settings Title"),
						TranslationManager.Translate("Settings Busy Saving"), false);

					var dataSync = new SyncDataManager(account);
					// The screen closes only after the sync completes, and the progress dialog is
					// hidden at that point.
					dataSync.Completed += (sender, e1) =>
					{
						this.HideProgress();
						Finish();
					};
					dataSync.Sync(SyncFlags.Settings);
				}
				else
				{	
					// Offline, the user is told the settings will be sent later, relying on the
					// dirty flag set above.
					GaltatoToast.ShowToast(this, TranslationManager.Translate("Settings Not Stored But Later"), ToastType.Notify);
					Finish();
				}
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// The control wrappers are disposed after base.OnDestroy; null entries are skipped.
			var disposables = new List<IDisposable>();
			disposables.Add(leaveReminderTime);

			disposables.Add(appRemViaApp);
			disposables.Add(appRemViaSMS);
			disposables.Add(appRemViaEmail);
			disposables.Add(departRemApp);
			disposables.Add(exerciseRemViaApp);
			disposables.Add(practiceTweetsViaApp);
			disposables.Add(econsultReminders);

			disposables.Add(settingsList);
			disposables.Add(noSettings);
			disposables.Add(pushDeclined);

			foreach (var disposable in disposables)
			{
				if (disposable != null)
					disposable.Dispose();
			}
		}

	}
}
