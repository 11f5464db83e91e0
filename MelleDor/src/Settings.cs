/*
 * Settings screen for a signed-in account. OnCreate fills every label from translations and wires
 * the rows to other activities, logout, cache clearing and a push test. In Join2Move mode it
 * replaces the notification rows with switches that save and sync the account's settings. It
 * finishes with an asynchronous download of the practice logo. The push test sends a request and
 * then polls the "test_push_timestamp" preference in the "aas" store from a background task. It
 * counts as successful once that value grows past the value read before the request. Tapping the
 * version text adds debug reminders through ProgramWeb.CreateReminder.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using LorroTiaLocalization;
using AndroidX.Core.Graphics.Drawable;
using MelleDor.BL.Managers;
using MelleDor.Core;
using MelleDor.Core.Model;
using MelleDor.Core.Utils.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelleDor.Net;

namespace MelleDor
{
    [Security(Level = AccessLevel.AUTHENTICATED), Activity(Label = "Settings Title", Theme = "@style/Theme.MyTheme", Icon = "@drawable/icon", ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.ScreenSize), Menu(MenuVisible = true)]
    public class Settings : BaseActivity
    {
        /// <summary>
        /// Set at the start of OnCreate and used by the click handlers, the logo download and
        /// SendPushTest.
        /// </summary>
        Account account;
        /// <summary>
        /// Set near the end of OnCreate; it stays null when the account has no practice.
        /// </summary>
        Practice practice;
        View _content;
        /// <summary>
        /// Fields rather than locals because SendPushTest and its background polling task update
        /// them after OnCreate has finished.
        /// </summary>
        TextView textViewTestNotifications, textViewPushTestResult;
        ProgressBar progressBarTestNotifications;
        TextView textViewRefreshResult;

        /// <summary>
        /// Builds the settings screen. The early returns at the end skip only the practice logo:
        /// without a practice, or with neither an icon nor a logo, no logo is loaded.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);


            SetContentView(Resource.Layout.settings);
            _content = GetContentView();

            // The account is used right away (account.UserName below), so OnCreate expects
            // GetAccount to return one.
            account = GetAccount();

            InitializeHeaderTitle(false);

            FindViewById<TextView>(Resource.Id.textViewHeaderUsers).Text = TranslationManager.Translate("Settings Users Header").ToUpperInvariant();

            ImageView accountImage = FindViewById<ImageView>(Resource.Id.imageViewPracticeLogo);

            FindViewById<TextView>(Resource.Id.textViewUsername).Text = account.UserName;
            FindViewById<TextView>(Resource.Id.textViewUserActive).Text = TranslationManager.Translate("Settings User Active");
            FindViewById<TextView>(Resource.Id.textViewInvalidateLabel).Text = TranslationManager.Translate("Settings Remove Current Account");

            FindViewById<TextView>(Resource.Id.textViewHeaderEmployee).Text = TranslationManager.Translate("Settings Employee Header").ToUpperInvariant();
            FindViewById<TextView>(Resource.Id.textViewEmployeeTitle).Text = TranslationManager.Translate("Settings Manage Employee Settings");

            FindViewById<TextView>(Resource.Id.textViewHeaderNotifications).Text = TranslationManager.Translate("Settings Notifications Header").ToUpperInvariant();
            TextView textViewNotificationTitle = FindViewById<TextView>(Resource.Id.textViewNotificationTitle);
            textViewNotificationTitle.Text = TranslationManager.Translate("Settings Manage Notifications");
            textViewTestNotifications = FindViewById<TextView>(Resource.Id.textViewTitelTestNotifications);
            textViewTestNotifications.Text = TranslationManager.Translate("Settings Test Notifications");

            FindViewById<TextView>(Resource.Id.textViewHeaderOther).Text = TranslationManager.Translate("Settings Other Header").ToUpperInvariant();
            FindViewById<TextView>(Resource.Id.textViewTitleTerms).Text = TranslationManager.Translate("Settings Terms");
            FindViewById<TextView>(Resource.Id.textViewTitleRefresh).Text = TranslationManager.Translate("Settings Clear Cache");

            textViewRefreshResult = FindViewById<TextView>(Resource.Id.textViewRefreshResult);
            textViewRefreshResult.Visibility = ViewStates.Gone;

            PackageInfo packageInfo = PackageManager.GetPackageInfo(PackageName, 0);

            TextView textViewVersion = FindViewById<TextView>(Resource.Id.textViewVersion);
            // The shown text is the app title, the translated version label and the package's
            // VersionName.
            textViewVersion.Text = AppConfig.Current.AppTitle + " " + TranslationManager.Translate("Settings Version App") + " " + packageInfo.VersionName;
            // The captured counter only goes up, so each threshold fires once per activity
            // instance. Tap 10 turns on experimental mode and creates a find-practice reminder,
            // and tap 12 creates an HWO reminder. Tap 14 creates an E-Exercise reminder and tap 16
            // creates another find-practice reminder. Taps after 16 do nothing.
            int tapCounter = 0;
            textViewVersion.Click += (a, b) =>
            {
                tapCounter++;
                if (tapCounter == 10)
                {
                    AppConfig.Current.ExpirimentalMode = true;

                    ShowSimpleAlert("Expirimental Mode", "You just enabled expirimental mode", "OK");
                    CreateFindPracticeReminder(null, null);
                }
                if (tapCounter == 12)
                {
                    ShowSimpleAlert("HWO reminder created", "You just created a HWO reminder. Hide the app in the background", "OK");
                    CreateHWOReminder(null, null);
                }
                if (tapCounter == 14)
                {
                    ShowSimpleAlert("E-Exercise reminder created", "You just created a e-Exericse reminder. Hide the app in the background", "OK");
                    CreateEExerciseReminder(null, null);
                }
                if (tapCounter == 16)
                {
                    ShowSimpleAlert("Find Practice notification created", "You just created a find practice notification. Hide the app in the background", "OK");
                    CreateFindPracticeReminder(null, null);
                }
            };

            LinearLayout linearLayoutAccount = FindViewById<LinearLayout>(Resource.Id.linearLayoutAccount);
            linearLayoutAccount.Clickable = true;
            // In Join2Move mode the row is still marked clickable but gets no handler, so tapping
            // it opens nothing.
            if (!AppConfig.Current.GetJoin2Move())
            {
                linearLayoutAccount.Click += (sender, e) =>
                {
                    this.StartActivity(typeof(Accounts));
                };
            }

            View linearLayoutInvalidate = FindViewById<LinearLayout>(Resource.Id.linearLayoutInvalidate);
            linearLayoutInvalidate.Clickable = true;
            linearLayoutInvalidate.Click += (sender, e) =>
            {
                // During a pre-launch test run the logout row does nothing.
                if (AppConfig.Current.RunningInPreLaunchTest)
                {
                    return;
                }

                ShowSimpleAlert(TranslationManager.Translate("Logout Confirm Title"), TranslationManager.Translate("Logout Confirm Description"), TranslationManager.Translate("Ok confirm"), TranslationManager.Translate("Button cancel"), () =>
                {
                    ShowProgress(TranslationManager.Translate("Loading"), TranslationManager.Translate("Loading"), false);
                    // Both handlers are attached before Logout is called, so whichever event the
                    // manager raises finds a handler in place.
                    AuthenticationManager am = new AuthenticationManager();
                    // The lambda's account and practice parameters hide the fields inside it. The
                    // verification result is not checked: on completion Home is always started as
                    // a fresh task and this activity finishes.
                    am.VerificationCompleted += (s3, valid, account, practice, redirect) =>
                    {
                        RunOnMyUIThread(() =>
                        {
                            HideProgress();

                            Intent mi = new Intent(this, typeof(Home));
                            // ClearTask exists only from Honeycomb on, so older versions fall back
                            // to ClearTop.
                            if (Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb)
                            {
                                mi.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
                            }
                            else
                            {
                                mi.SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
                            }
                            this.StartActivity(mi);
                            this.Finish();
                        });
                    };
                    am.RequestFailed += (s3, e2) =>
                    {
                        RunOnMyUIThread(() =>
                        {
                            HideProgress();

                            // On failure the user stays on this screen after an alert that has no
                            // cancel button and an empty callback.
                            ShowSimpleAlert(TranslationManager.Translate("Error"), TranslationManager.Translate("Logout Unknown Error"), TranslationManager.Translate("Ok confirm"), null, () =>
                            {
                            });
                        });
                    };
                    am.Logout(account);
                });
            };

            LinearLayout linearLayoutPractitionerSettings = FindViewById<LinearLayout>(Resource.Id.linearLayoutPractitionerSettings);
            // Hidden by default and shown only for practitioner accounts.
            linearLayoutPractitionerSettings.Visibility = ViewStates.Gone;
            if (account.IsPractitioner)
            {
                linearLayoutPractitionerSettings.Visibility = ViewStates.Visible;
                linearLayoutPractitionerSettings.Clickable = true;
                linearLayoutPractitionerSettings.Click += (sender, e) =>
                {
                    this.StartActivity(typeof(PractitionerSettings));
                };
            }

            LinearLayout linearLayoutNotificationSettings = FindViewById<LinearLayout>(Resource.Id.linearLayoutNotificationSettings);
            LinearLayout linearLayoutSecondNotificationSettings = FindViewById<LinearLayout>(Resource.Id.linearLayoutSecondNotificationSettings);
            linearLayoutSecondNotificationSettings.Visibility = ViewStates.Gone;
            // In Join2Move mode the notification rows become switches, which need the account's
            // settings container; without one they are left as they are and the rows below are
            // still wired up.
            SettingsContainer settings = AppConfig.Current.GetJoin2Move() ? SettingsManager.Get(account) : null;
            if (settings != null)
            {
                var imageview = FindViewById<ImageView>(Resource.Id.imageviewFirstArrow);
                imageview.Visibility = ViewStates.Gone;

                // The switches are created in code and appended to the existing rows, and their
                // arrow images are hidden.
                Switch sw1 = new Switch(this);

                linearLayoutNotificationSettings.AddView(sw1);
                // The counter is shared by both switches. After five changes in total, whichever
                // switch fires the next change disables itself, and the other one disables itself
                // on its own next change. For example, three taps on the first switch and two on
                // the second leave both enabled, and the following tap on either disables that
                // switch. Every change is still saved.
                int cnter = 0;
                sw1.Checked = settings.ExerciseReminderApp;
                sw1.CheckedChange += (a, b) =>
                {
                    cnter++;
                    if (cnter > 4)
                    {
                        sw1.Enabled = false;
                    }

                    settings.ExerciseReminderApp = sw1.Checked;
                    // The change is marked dirty and saved locally every time, but synced with
                    // SyncFlags.Settings only when a network connection is reported.
                    settings.IsDirty = true;
                    SettingsManager.Save(account, settings);
                    if (Connection.HasWifiOrMobile(true))
                    {
                        SyncDataManager sdm = new SyncDataManager(account);
                        sdm.Sync(SyncFlags.Settings);
                    }
                };

                textViewNotificationTitle.Text = TranslationManager.Translate("Notification Settings ExerciseReminders");
                // The switch takes the input, so the row itself is made non-clickable.
                linearLayoutNotificationSettings.Clickable = false;

                linearLayoutSecondNotificationSettings.Visibility = ViewStates.Visible;

                var remindersTitle = FindViewById<TextView>(Resource.Id.textViewTitelECTS);
                remindersTitle.Text = TranslationManager.Translate("Notification Settings ActivityReminders");

                var imageview3 = FindViewById<ImageView>(Resource.Id.imageviewSecondArrow);
                imageview3.Visibility = ViewStates.Gone;

                Switch sw2 = new Switch(this);

                linearLayoutSecondNotificationSettings.AddView(sw2);
                sw2.Checked = settings.ActivityReminderApp;
                sw2.CheckedChange += (a, b) =>
                {

                    cnter++;
                    if (cnter > 4)
                    {
                        sw2.Enabled = false;
                    }

                    settings.ActivityReminderApp = sw2.Checked;
                    settings.IsDirty = true;
                    SettingsManager.Save(account, settings);
                    if (Connection.HasWifiOrMobile(true))
                    {
                        SyncDataManager sdm = new SyncDataManager(account);
                        sdm.Sync(SyncFlags.Settings);
                    }
                };
            }
            else if (!AppConfig.Current.GetJoin2Move())
            {
                // Reached only outside Join2Move mode. In Join2Move mode without a settings
                // container, this row gets neither a switch nor a click handler.
                linearLayoutNotificationSettings.Clickable = true;
                linearLayoutNotificationSettings.Click += (sender, e) =>
                {
                    this.StartActivity(typeof(NotificationSettings));
                };
            }

            textViewPushTestResult = FindViewById<TextView>(Resource.Id.textViewPushTestResult);
            textViewPushTestResult.Visibility = ViewStates.Gone;

            progressBarTestNotifications = FindViewById<ProgressBar>(Resource.Id.progressBarTestNotifications);
            // Invisible rather than Gone, so the bar keeps its space in the row before a test is
            // started.
            progressBarTestNotifications.Visibility = ViewStates.Invisible;


            View linearLayoutTest = FindViewById<LinearLayout>(Resource.Id.linearLayoutTest);
            linearLayoutTest.Clickable = true;
            linearLayoutTest.Click += (this.SendPushTest);

            View linearLayoutTerms = FindViewById<LinearLayout>(Resource.Id.linearLayoutTerms);
            linearLayoutTerms.Clickable = true;
            linearLayoutTerms.Click += (sender, e) =>
            {
                this.StartActivity(typeof(Terms));
            };

            ProgressBar progressBarRemoveCache = FindViewById<ProgressBar>(Resource.Id.progressBarRemoveCache);
            progressBarRemoveCache.Visibility = ViewStates.Invisible;
            View linearLayoutRemoveCache = FindViewById<LinearLayout>(Resource.Id.linearLayoutRemoveCache);
            linearLayoutRemoveCache.Clickable = true;
            linearLayoutRemoveCache.Click += (sender, e) =>
            {
                progressBarRemoveCache.Indeterminate = true;
                progressBarRemoveCache.Visibility = ViewStates.Visible;
                textViewRefreshResult.Visibility = ViewStates.Gone;

                // Runs off the UI thread: it clears offline data and drops the active program's
                // Program. Success is shown on the UI thread before the webview databases are
                // deleted, so any failure deleting them is swallowed and does not change the
                // message.
                new TaskFactory().StartNew(() =>
                {
                    SyncDataManager.ClearOfflineData(account, true);
                    if (ActiveProgram != null)
                    {
                        ActiveProgram.Program = null;
                    }

                    RunOnMyUIThread(() =>
                    {
                        progressBarRemoveCache.Visibility = ViewStates.Gone;
                        textViewRefreshResult.Visibility = ViewStates.Visible;
                        textViewRefreshResult.Text = TranslationManager.Translate("Settings Push Test Succeed");
                    });
                    try
                    {
                        DeleteDatabase("webview.db");
                        DeleteDatabase("webviewCache.db");
                    }
                    catch { }
                });
            };

            practice = account.GetPractice();
            if (practice == null)
            {
                return;
            }

            // Stops when neither the icon nor the logo is set; the icon is used when set, else the
            // logo.
            if (string.IsNullOrEmpty(practice.Icon) && string.IsNullOrEmpty(practice.Logo))
            {
                return;
            }

            // The server is asked for a 100 dp image in pixels, while the view is capped at 50 by
            // 50. For example, where 100 dp is 300 pixels, the query ends in
            // "?width=300&height=300".
            int width = ScreenUtils.DpToPixels(100);
            int height = ScreenUtils.DpToPixels(100);
            accountImage.SetMaxWidth(50);
            accountImage.SetMaxHeight(50);
            // Uses the practice icon when it is set and otherwise the logo, appended to the server
            // URL.
            string url = Core.Webservice.ServerUrl + (string.IsNullOrEmpty(practice.Icon) ? practice.Logo : practice.Icon) + "?width=" + width + "&height=" + height;
            AdvanchedWebClient.GetImage(account, url, (sender, args) =>
            {
                try
                {
                    RunOnUiThread(() =>
                    {
                        // The download can finish after the user has left; a finishing activity is
                        // not updated.
                        if (IsFinishing)
                        {
                            return;
                        }

                        if (args.Data != null && args.Data.Length > 0)
                        {
                            using (var image = Graphics.ReadBitmap(args.Data, false))
                            {
                                // Image data that cannot be decoded gives no bitmap; the logo is
                                // then left unchanged.
                                if (image == null)
                                {
                                    return;
                                }

                                try
                                {
                                    // The decoded image is padded by 30 on each axis and drawn
                                    // with a corner radius of 40. An ArgumentException while doing
                                    // this leaves the logo as it was.
                                    using (var paddedImage = padBitmap(image, 30, 30))
                                    {
                                        using (RoundedBitmapDrawable bitmapDrawable = RoundedBitmapDrawableFactory.Create(Resources, paddedImage))
                                        {
                                            bitmapDrawable.CornerRadius = 40;
                                            accountImage.SetImageDrawable(bitmapDrawable);
                                        }
                                    }

                                    accountImage.Visibility = ViewStates.Visible;
                                }
                                catch (ArgumentException) { }
                            }
                        }
                        else
                        {
                            Console.WriteLine("Something wrong with image data");
                        }
                    });
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error downloading image {0} ", ex.Message);
                    // Hides the logo when an exception comes out of the success callback.
                    accountImage.Visibility = ViewStates.Invisible;
                }
            }, (sender, args) =>
            {
                // The failure can come from another thread; the view is changed on the UI thread.
                RunOnUiThread(() => accountImage.Visibility = ViewStates.Invisible);
            }, false, true, url);
        }

        public void CreateHWOReminder(object s, EventArgs e)
        {
            // Uses the first program GetRecent returns; with no recent program no reminder is
            // created.
            Program p = ProgramManager.GetRecent(GetAccount()).FirstOrDefault();
            if (p == null)
            {
                return;
            }

            ProgramWeb.CreateReminder(this, "HWO", "Ga oefenen", 5, 0, "hwo", p.Id.ToString());
        }
        public void CreateEExerciseReminder(object s, EventArgs e)
        {
            // Needs an active program with a loaded Program; otherwise no reminder is created.
            if (ActiveProgram?.Program == null)
            {
                return;
            }
            ProgramWeb.CreateReminder(this, "E-Exercise", ActiveProgram.Program.Name, 5, 0, "eexercise", ActiveProgram?.Program?.Id.ToString());
        }
        public void CreateFindPracticeReminder(object s, EventArgs e)
        {
            // Passes an empty id, since this reminder refers to no particular item.
            ProgramWeb.CreateReminder(this, "Vind een fysio", "Bij jou in de buurt", 5, 0, "find_practice", "");
        }
        public void CreateFaqPracticeReminder(object s, EventArgs e)
        {
            ProgramWeb.CreateReminder(this, "Help", "Wat is je vraag?", 10, 10, "faq", "195231759");
        }

        public void SendPushTest(object s, EventArgs e)
        {

            // Without a network connection, only the message is shown and no request is sent.
            if (!Connection.HasWifiOrMobile(true))
            {
                textViewPushTestResult.Text = TranslationManager.Translate("No network connection");
                textViewPushTestResult.Visibility = ViewStates.Visible;
                progressBarTestNotifications.Visibility = ViewStates.Gone;
                return;
            }

            // The timestamp of the last test push before this test; only a later one counts as success.
            double initialTimestamp = Convert.ToDouble(GetSharedPreferences("aas", FileCreationMode.Private).GetString("test_push_timestamp", "0"));
            // Without a push token, the test row's title is replaced by a "not enabled" message.
            // No request is sent and the progress bar is not changed.
            if (!string.IsNullOrWhiteSpace(DeviceInfo.GetPushToken()))
            {
                Dictionary<string, object> par = new Dictionary<string, object>();
                par.Add("pushToken", DeviceInfo.GetPushToken());
                par.Add("deviceModel", DeviceInfo.DeviceModel());
                // Both callbacks are empty, because the result is judged only by the stored
                // timestamp changing, not by the server response.
                AdvanchedWebClient.GetJson<bool>(account, Webservice.BaseUrlV1 + "/pushTest", (a, b) => { }, (a, b) =>
                {

                }, AdvanchedWebClient.HttpMethod.POST, par, false, null, 5000);
            }
            else
            {
                textViewTestNotifications.Text = TranslationManager.Translate("Settings Push Test Not Enabled");
                return;
            }

            progressBarTestNotifications.Indeterminate = true;
            textViewPushTestResult.Visibility = ViewStates.Gone;
            progressBarTestNotifications.Visibility = ViewStates.Visible;

            // Read once here and then polled from the background task.
            ISharedPreferences preferences = GetSharedPreferences("aas", FileCreationMode.Private);

            // Waits one second and then checks up to 101 times, 650 ms apart. The final check
            // therefore happens about 1 + 100 × 0.65 = 66 seconds after starting. The first check
            // that finds a stored timestamp greater than initialTimestamp shows success and stops
            // the loop.
            new TaskFactory().StartNew(() =>
            {
                Thread.Sleep(1000);
                for (int i = 0; i <= 100; i++)
                {
                    if (Convert.ToDouble(preferences.GetString("test_push_timestamp", "0")) > initialTimestamp)
                    {
                        RunOnMyUIThread(() =>
                        {
                            textViewPushTestResult.Text = TranslationManager.Translate("Settings Push Test Succeed");
                            textViewPushTestResult.Visibility = ViewStates.Visible;
                            progressBarTestNotifications.Visibility = ViewStates.Gone;
                        });
                        break;
                    }

                    // Failure is shown only after the 101st check (i = 100) also fails. The loop
                    // then sleeps once more and ends.
                    if (i >= 100)
                    {
                        RunOnMyUIThread(() =>
                        {
                            textViewPushTestResult.Text = TranslationManager.Translate("Unknown error description");
                            textViewPushTestResult.Visibility = ViewStates.Visible;
                            progressBarTestNotifications.Visibility = ViewStates.Gone;
                        });
                    }

                    Thread.Sleep(650);
                }
            });
        }
    }
}
