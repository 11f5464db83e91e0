/*
 * Runs the account home screen: it shows a profile header and a list of items (appointments, news,
 * programs, forms, practices nearby, scan and contact entries), and a tap on a row opens the
 * matching screen through ExecuteClickCommand. OnResume loads news and forms in the background,
 * checks for changed terms and starts a SyncDataManager sync. When that sync first completes,
 * OnSyncCompleted starts a second sync and refreshes the screen through UpdateScreenData, which
 * fills the shared fields the list is rebuilt from. In Join2Move mode the header also lets the
 * user replace the profile photo, from the camera or the gallery, stored as one profile.jpg file.
 * For Dutch locales the device location is used to request practices nearby.
 */
using Android;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel;
using MelleDor;
using MelleDor.Core;
using LorroTiaLocalization;
using System.Linq;
using Android.Widget;
using Android.Graphics;
using System.IO;
using System;
using Java.IO;
using Android.Views;
using MelleDor.Adapters;
using MelleDor.BL.Managers;
using Android.Content;
using Android.Text;
using static Android.Views.View;
using MelleDor.Core.BusinessLayer;
using MelleDor.Core.Pages;
using Android.Provider;
using Android.Util;
using Android.Content.Res;
using MelleDor.Core.Model;
using MelleDor.Net;
using static Android.Widget.AdapterView;
using Firebase.Iid;
using AndroidX.Core.Content;
using AndroidX.Core.App;
using AndroidX.Core.Graphics.Drawable;
using Java.Util;
using Android.Locations;

namespace MelleDor
{
    [Activity(Label = "LorroTia", MainLauncher = false, Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.ScreenLayout | ConfigChanges.Orientation | ConfigChanges.KeyboardHidden)]
    [Security(Level = AccessLevel.Basic)]
    [GoogleAnalytics(Title = "AccountHome")]
    [Menu(MenuVisible=true)]
    public partial class AccountHome : BasePracticeActivity
    {
        /// <summary>
        /// Request code for the Terms activity; OnActivityResult saves the acceptance on Ok and
        /// returns to the Accounts screen on Canceled.
        /// </summary>
        private const int ACCEPT_TERMS = 7891;
        /// <summary>
        /// Combined SyncFlags values passed to sync.Sync: firstRun is used on resume for
        /// non-practitioners and secondSync once after the first sync completes.
        /// </summary>
        private const SyncFlags all = (SyncFlags)131068;
        private const SyncFlags ignore = (SyncFlags)8704;
        private const SyncFlags secondSync = (SyncFlags)65728;
        private const SyncFlags firstRun = (SyncFlags)99332;

        private readonly TimeSpan pushUpdateHours = new TimeSpan(0, 4, 0);

        #region fields

        /// <summary>
        /// Fetches web service data by URL into typed lists; it is used for news, forms and weekly
        /// program information.
        /// </summary>
        private Core.BusinessLayer.CachedDataClient cachedDataService = new Core.BusinessLayer.CachedDataClient();

        #endregion fields

        /// <summary>
        /// Builds the views, loads the account and its practice, wires the list adapter and the
        /// sync manager, and picks the banner, photo and location behaviour by mode. Data is not
        /// loaded here; that starts in OnStart and OnResume.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.account_home);
            GetContentView();
            LinearLayout solBanner = FindViewById<LinearLayout>(Resource.Id.banner);
            RelativeLayout j2mBanner = FindViewById<RelativeLayout>(Resource.Id.banner_j2m);
            profileImage = FindViewById<ImageView>(Resource.Id.account_profile_image);
            profileName = FindViewById<TextView>(Resource.Id.account_profile_name);
            programName = FindViewById<TextView>(Resource.Id.account_program_name);

            // OnCreate calls GetPractice on the returned account with no null check, so it needs
            // an active account.
            account = GetAccount();
            practice = account.GetPractice();

            profileImage.SetImageResource(Resource.Drawable.logo_m2m);
            profileName.Text = account.UserName;

            // When the config turns the app title off, the header title is set to an empty string.
            InitializeHeaderTitle(noClickEvents: false);
            if (AppConfig.Current.ShowAppTitle)
                HeaderTitle = AppConfig.Current.AppTitle;
            else
                HeaderTitle = string.Empty;

            // The list and adapter share one List instance, so whatever fills list is what the
            // ListView shows; the click handler indexes the same list by position.
            list = new List<GenericItem>();
            adapter = new GenericItemAdapter(this, list);

            // Get our ListView
            lv = FindViewById<ListView>(Resource.Id.genericListView);

            // Assign the data to the ListView with our adapter
            lv.Adapter = adapter;

            // Completed drives the follow-up sync and screen refresh in OnSyncCompleted; it is
            // subscribed once per activity instance.
            sync = new SyncDataManager(account);
            sync.Completed += OnSyncCompleted;

            // Join2Move mode shows its own banner, a tappable profile photo and, for Dutch
            // locales, practices nearby; otherwise only the other banner is shown.
            if (AppConfig.Current.GetJoin2Move())
            {
                solBanner.Visibility = ViewStates.Gone;
                j2mBanner.Visibility = ViewStates.Visible;

                Android.Net.Uri profileUri = GetProfileUri();
                // When profile.jpg has not been written yet, LoadProfileImage catches the
                // FileNotFoundException and shows the default logo.
                LoadProfileImage(profileUri);
                profileImage.Click += delegate 
                {
                    // With the camera permission already granted, the tap opens the photo source
                    // dialog straight away.
                    if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.Camera) == Permission.Granted)
                    {
                        StartCamera();
                        return;
                    }
                    // The permission is requested on each tap, also after an earlier denial (when
                    // Android asks for a rationale): the user tapped the photo to change it.
                    ActivityCompat.RequestPermissions(this, new string[] { Manifest.Permission.Camera }, 2);
                };
                // Practices nearby are only requested when the default locale's country is "nl".
                if (Locale.Default.Country.ToLowerInvariant().Equals("nl"))
                {
                    // The handler is subscribed before the location request starts, so a result
                    // that arrives quickly is not missed; it runs on the UI thread because
                    // ReloadList changes the list.
                    sync.PracticesNearbyReturned += (sender, args) =>
                    {
                        RunOnUiThread(() =>
                        {
                            nearby = args;
                            ReloadList();
                        });
                    };
                    // GetLastLocationFromDevice blocks on the location task, so it runs as a
                    // long-running background task rather than on the UI thread.
                    if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted)
                    {
                        new TaskFactory().StartNew(GetLastLocationFromDevice, TaskCreationOptions.LongRunning);
                    }
                    else
                    {
                        // The location permission is only requested when Android reports no
                        // rationale is needed; when a rationale would be shown, no request is made
                        // here and no nearby lookup starts.
                        if (!ActivityCompat.ShouldShowRequestPermissionRationale(this, Manifest.Permission.AccessFineLocation))
                        {
                            ActivityCompat.RequestPermissions(this, new string[] { Manifest.Permission.AccessFineLocation }, 1);
                        }
                    }
                }
            }
            else
            {
                solBanner.Visibility = ViewStates.Visible;
                j2mBanner.Visibility = ViewStates.Gone;
            }

            using (Android.Graphics.Drawables.Drawable drw = ContextCompat.GetDrawable(this, Resource.Drawable.divider))
            {
                lv.Divider = drw;
            }

            lv.DividerHeight = 1;
            lv.HorizontalFadingEdgeEnabled = false;
            lv.VerticalFadingEdgeEnabled = false;

            // Each row's Tag decides the target: the first matching type wins, and a string tag
            // that is not "contact", "scan" or "scan_intake" does nothing.
            lv.ItemClick += (sender, e) =>
            {
                GenericItem item = list[e.Position];
                if (item.Tag is MelleDor.Core.Model.Appointment3 a)
                {
                    ExecuteClickCommand(typeof(AppointmentActivity), "appointment", a.Id, -1);
                    return;
                }
                else if (item.Tag is MelleDor.Core.Model.NewsItem3 n)
                {
                    ExecuteClickCommand(typeof(MelleDor.News), "news", n.Id, -1);
                    return;
                }
                else if (item.Tag is MelleDor.Core.Model.EExerciseProgram d)
                {
                    // A "reading" program opens the info page of the active program, not the
                    // tapped item; with no active program the id is -1, and as the subId defaults
                    // to -1 no subId extra is added.
                    if (d.ActivityType == "reading")
                        ExecuteClickCommand(typeof(EExerciseWeb), "info", BaseActivity.ActiveProgram?.Program?.Id ?? -1);
                    else
                        ExecuteClickCommand(typeof(EExerciseWeb), "therapy", d.Id, -1);
                    return;
                }
                else if (item.Tag is MelleDor.Core.Model.Program p)
                {
                    ExecuteClickCommand(typeof(ProgramWeb), "program", p.Id, -1);
                    return;
                }
                else if (item.Tag is MelleDor.Core.Pages.Form f)
                {
                    ExecuteClickCommand(typeof(BriteraForms), "form", f.Id, -1);
                    return;
                }
                else if (item.Tag is Practice pr)
                {
                    // The practice row opens AboutPractice without any extras.
                    this.StartActivity(typeof(AboutPractice));
                    return;
                }
                else if (item.Tag is MelleDor.Core.Model.EExerciseProgramInformation i)
                {
                    // Program information opens the info page with the active program's id and the
                    // information id as subId, e.g. program 12 and item 5 give id 12 and subId 5.
                    ExecuteClickCommand(typeof(EExerciseWeb), "info", BaseActivity.ActiveProgram?.Program?.Id ?? -1, i.Id);
                    return;
                }
                else if (item.Tag is PracticesNearbyEventArgs pn)
                {
                    // A nearby practice passes its Number as the id for FindPractice.
                    ExecuteClickCommand(typeof(FindPractice), "practice", pn.Number, -1);
                    return;
                }
                else if (item.Tag is string s)
                {
                    if (s == "contact")
                    {
                        Contact.OpenContactOrContactLocation(this, practice, finishCurrent: false, fromHome: true);
                        return;
                    }
                    if (s == "scan")
                    {
                        // Both scan entries pass id 0; ExecuteClickCommand turns the name into the
                        // fromIntake extra.
                        ExecuteClickCommand(typeof(DocumentScan), "scan", 0);
                        return;
                    }
                    if (s == "scan_intake")
                    {
                        ExecuteClickCommand(typeof(DocumentScan), "scan_intake", 0);
                        return;
                    }
                }
            };
        }

#pragma warning disable 0414
        /// <summary>
        /// Created in OnCreate and used by OnResume, OnSyncCompleted and the location lookup.
        /// </summary>
        private SyncDataManager sync;
#pragma warning restore 0414

        private Account account;
        private GenericItemAdapter adapter;
        /// <summary>
        /// These first* fields, form, nearby and programInformation are filled by the loaders and
        /// syncs in this class before ReloadList is called.
        /// </summary>
        private Program firstProgram;
        private EExerciseProgram firstTherapyProgram;
        private NewsItem3 firstNewsItem;
        private Form form;
        private Practice practice;
        /// <summary>
        /// True until the first sync completes; it gates the one-time second sync and the loading
        /// dialog in OnResume.
        /// </summary>
        private bool firstSync = true;
        private List<Appointment3> firstAppointments = new List<Appointment3>();

        private ListView lv;
        private List<GenericItem> list;
        private PracticesNearbyEventArgs nearby;
        private EExerciseProgramInformation programInformation;
        private ImageView profileImage;
        private TextView profileName;
        private TextView programName;

        /// <summary>
        /// Only request code 1, the location request, is acted on here; a granted result starts the
        /// nearby lookup on a background task, and every request code is then passed on to the base
        /// class.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == 1 && grantResults.Length > 0)
            {
                Permission val = grantResults[0];
                if (val != Permission.Denied)
                {
                    if (val == Permission.Granted)
                    {
                        new TaskFactory().StartNew(GetLastLocationFromDevice, TaskCreationOptions.LongRunning);
                    }
                }
            }
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Each time the activity starts, notification channels are registered, the current
        /// Firebase push token is stored and reported, and the practice data is initialised for the
        /// account and practice loaded in OnCreate.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            RegisterNotificationChannels();

            Android.Util.Log.Debug("Firebase", "Push Token: {0}", new object[] { FirebaseInstanceId.Instance.Token });
            DeviceInfo.SetPushToken(FirebaseInstanceId.Instance.Token);
            Services.MyFirebaseMessagingService.ReportPushIDsToServer(false);

            InitializePracticeData(account, practice);
        }

        /// <summary>
        /// Reads the last known location from the fused location provider and asks the sync manager
        /// for practices within 150000 of it. GetResult blocks, so this must not run on the UI
        /// thread.
        /// </summary>
        private void GetLastLocationFromDevice()
        {
            Android.Gms.Location.FusedLocationProviderClient fusedLocationClient;
            fusedLocationClient = new Android.Gms.Location.FusedLocationProviderClient(this);
            Android.Locations.Location loc = fusedLocationClient.GetLastLocationAsync().GetAwaiter().GetResult();
            // With no last known location, a fixed coordinate pair is used, so a nearby request is
            // still made.
            if (loc == null)
                sync.GetPracticesNearby(52.1326, 5.2913, 150000);
            else
                sync.GetPracticesNearby(loc.Latitude, loc.Longitude, 150000);
        }

        /// <summary>
        /// Starts the activity of the given type with an "id" extra, an optional "subId" and
        /// "fromHome" set to true. The name only decides the extra modes: "therapy", "program" and
        /// "info" set showInfo to a ReadMode, and the two scan names set fromIntake; any other name
        /// adds no mode extra.
        /// </summary>
        protected void ExecuteClickCommand(Type type, string name, int id, int subId = -1)
        {
            Intent intent = new Intent();
            intent.SetClass(this, type);
            intent.PutExtra("id", id);
            // -1 means no sub item, so that value is never sent as "subId".
            if (subId != -1)
                intent.PutExtra("subId", subId);
            switch (name)
            {
                case "therapy":
                    intent.PutExtra("showInfo", (int)ReadMode.EExercise);
                    break;
                case "program":
                    intent.PutExtra("showInfo", (int)ReadMode.Program);
                    break;
                case "info":
                    intent.PutExtra("showInfo", (int)ReadMode.TipsAdvice);
                    break;
                case "scan":
                    intent.PutExtra("fromIntake", false);
                    break;
                case "scan_intake":
                    intent.PutExtra("fromIntake", true);
                    break;
            }
            intent.PutExtra("fromHome", true);

            this.StartActivity(intent);
        }

        /// <summary>
        /// Runs when a sync finishes. After the first completion it starts one more sync with the
        /// secondSync flags, and every completion then refreshes the screen data on the UI thread.
        /// </summary>
        private void OnSyncCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            HideProgress();

            // firstSync is cleared before the second sync starts, so that sync's own completion
            // does not start a third one.
            if (firstSync)
            {
                firstSync = false;
                sync.Sync(secondSync, new TimeSpan(0, 0, 60));
            }

            RunOnMyUIThread(UpdateScreenData);
        }

        /// <summary>
        /// Skipped while the lock screen is open. Otherwise it loads news and forms in the
        /// background, shows the stored data at once, shows a loading dialog when nothing is loaded
        /// yet, and starts a sync when there is a network connection.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            if (lockscreenOpen)
                return;

            Task.Factory.StartNew(async () => // do this async because await might return on a different thread and block this one
            {
                // Nothing is loaded without an account, and a missing practice is reported through
                // ExceptionOrToast.
                if (account == null) return;
                practice = account.GetPractice();
                if (practice == null) { ExceptionOrToast("practice"); return; }

                // When terms must be accepted again, the Terms activity opens with ClearTop and
                // the new text and timestamp, and news and forms are not loaded on this resume;
                // the result arrives in OnActivityResult as ACCEPT_TERMS.
                if (needsAccess && TermsManager.TermsChanged(account, out string terms, out int termsTimeStamp))
                {
                    var intent = new Intent();
                    intent.SetClass(this, typeof(Terms));
                    intent.PutExtra("terms_text", terms);
                    intent.PutExtra("terms_timestamp", termsTimeStamp);
                    intent.PutExtra("reaccept", true);
                    intent.SetFlags(ActivityFlags.ClearTop);
                    this.RunOnMyUIThread(() =>
                    {
                        StartActivityForResult(intent, ACCEPT_TERMS);
                        GaltatoToast.ShowToast(this, TranslationManager.Translate("TermsChangedTitle"), ToastType.Warning);
                    });

                    return;
                }

                // News and forms are only loaded outside Join2Move mode.
                if (!AppConfig.Current.GetJoin2Move())
                {
                        List<NewsItem3> news = await cachedDataService.Fetch<List<NewsItem3>>(Webservice.BaseUrlV1 + "/news", 5);

                        // Only the newest item is kept; an empty or null result leaves the
                        // previous firstNewsItem in place.
                        NewsItem3 fNews = news?.Take(1).FirstOrDefault();
                        if (fNews != null)
                        {
                            firstNewsItem = fNews;
                        }

                    // Forms are loaded when the practice has a questionnaire or in experimental
                    // mode.
                    if (practice.HasQuestionaire || AppConfig.Current.ExpirimentalMode)
                    {
                        List<MelleDor.Core.Pages.Form> forms = await cachedDataService.Fetch<List<MelleDor.Core.Pages.Form>>(Webservice.BaseUrlV1LaravelApp + $"/external/{practice.Id}/questionnaire/forms?first=2&active=1", 1);
                        // The query asks for at most two forms. With two, a placeholder form with
                        // Id 0 and an empty title stands for the whole set; with one, that form is
                        // used; with none or a null result, form becomes null.
                        if (forms?.Count > 1)
                        { 
                            form = new MelleDor.Core.Pages.Form{ Id = 0, Title="" }; 
                        }
                        else
                        {
                            form = forms?.FirstOrDefault();
                        }
                    }

                    RunOnMyUIThread(ReloadList);
                }

            }, TaskCreationOptions.LongRunning);

            //Now show information
            UpdateScreenData();

            // The loading dialog is shown only before the first sync has completed and while no
            // appointments, news or program are loaded; OnSyncCompleted hides it.
            if (this.firstSync && firstAppointments.Count <= 0 && firstNewsItem == null && firstProgram == null)
            {
                ShowProgress(AppConfig.Current.AppTitle, TranslationManager.Translate("Loading"), true);
            }

            if (Connection.HasWifiOrMobile(false))
            {
                // Practitioners sync only their first appointment and information with a
                // two-minute TimeSpan; other accounts sync the firstRun flags with 25 seconds.
                if (account.IsPractitioner)
                {
                    sync.Sync(SyncFlags.FirstAppointmentAndInformation, new TimeSpan(0, 2, 0));
                }
                else
                {
                    // The active program is cleared before the sync when it was set more than an
                    // hour ago.
                    if (ActiveProgram.LastChecked < DateTime.Now.AddHours(-1))
                    {
                        ActiveProgram.SetActiveProgram(null);
                    }
                    sync.Sync(firstRun, new TimeSpan(0, 0, 25));
                }
            }
        }

        /// <summary>
        /// Refreshes the fields the list is built from, then calls ReloadList. It loads up to two
        /// recent appointments, the first program for non-practitioners and the first upcoming
        /// therapy program, and for the current week picks the program information. Errors are
        /// caught and traced, so a failing load leaves the fields as they were set so far.
        /// </summary>
        internal async void UpdateScreenData(Account myAccount, Practice practice)
        {
            // A closing activity is not refreshed.
            if (IsFinishing)
                return;

            try
            {
                // get our first program if not a practitioner
                if (myAccount.IsPractitioner)
                {
                    // For a practitioner, recent appointments are fetched with
                    // SelectedPractitionerId set to the account's own Id, and the earlier
                    // selection is restored afterwards.
                    int id = myAccount.SelectedPractitionerId;
                    myAccount.SelectedPractitionerId = myAccount.Id;
                    firstAppointments = AppointmentManager.GetRecent(myAccount).Take(2).ToList();
                    myAccount.SelectedPractitionerId = id;
                }
                else if (AppConfig.Current.GetJoin2Move())
                {
                    firstAppointments = new List<Appointment3>();
                }
                else
                {
                    firstAppointments = AppointmentManager.GetRecent(myAccount).Take(2).ToList();
                }

                firstProgram = myAccount.IsPractitioner ? null : ProgramManager.GetAll(myAccount).Take(1).FirstOrDefault();

                firstTherapyProgram = EExerciseManager.GetUpcomingActive(myAccount).Take(1).FirstOrDefault();
                // The active program is replaced only when the id or the status of the first
                // upcoming therapy program differs from it.
                if (ActiveProgram?.Program?.Id != firstTherapyProgram?.Id || ActiveProgram.Program?.Status != firstTherapyProgram?.Status)
                    ActiveProgram.SetActiveProgram(firstTherapyProgram);
                // -1 stands for no current week, and then the menu and program information are
                // left alone.
                var week = ActiveProgram?.GetCurrentWeek() ?? -1;
                if (week != -1)
                {
                    ReloadMenu();
                    if (ActiveProgram.Information != null)
                    {
                        // The information for the current week is the first entry with that
                        // WeekNr, e.g. week 3 picks the first item whose WeekNr is 3, or null if
                        // there is none.
                        programInformation = ActiveProgram?.Information?.Where(o => o.WeekNr == week)?.FirstOrDefault();
                    }
                    else if (firstTherapyProgram != null)
                    {
                        // The first time no information is cached, the list is fetched and stored
                        // on ActiveProgram, and UpdateScreenData runs again; on that run
                        // Information is set, so the week entry is picked from the cache without
                        // another fetch.
                        var informationList = await cachedDataService.Fetch<List<EExerciseProgramInformation>>(Webservice.BaseUrlV1LaravelApp + "/therapy/e-exercise-programs/" + ActiveProgram?.Program?.Id + "/information", 1);
                        if (informationList != null)
                        {
                            ActiveProgram.Information = informationList;
                            programInformation = informationList?.Where(o => o.WeekNr == week)?.FirstOrDefault();
                            RunOnMyUIThread(UpdateScreenData);
                        }
                    }
                }
                ReloadList();
            }
            catch (Exception ex) { Trace.Error(ex); }
        }

        /// <summary>
        /// Loads the account and practice when they are missing and does nothing if either is still
        /// null, so the two-argument overload always gets both.
        /// </summary>
        protected void UpdateScreenData()
        {
            if (account == null)
                account = GetAccount();
            if (account == null) return;
            if (practice == null)
                practice = account.GetPractice();
            if (practice == null)
                return;

            UpdateScreenData(account, practice);
        }

        #region camera methods

        private const int REQ_CODE_CAMERA = 182;
        private const int REQ_CODE_GALLERY = 128;
        /// <summary>
        /// Static, so the profile photo target stays set across activity instances; the string copy
        /// is a fallback for reading the camera result when imageUri is null.
        /// </summary>
        static Android.Net.Uri imageUri = null;
        static string imageUriString = null;
        private Bitmap imageFromCam = null;
        private Bitmap useImage = null;
        private Dialog sourceDialog;

        /// <summary>
        /// Handles the photo results, the REFRESH result and the terms result. On Ok: a gallery or
        /// camera image is written as JPEG into the profile file and shown, REFRESH reloads the
        /// screen data, and accepted terms are saved. A canceled terms screen returns to the
        /// account list and finishes this activity without calling the base handler.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (resultCode == Result.Ok)
            {
                if (requestCode == REQ_CODE_GALLERY)
                {
                    try
                    {
                        if (data.Data != null)
                        {
                            // The picked image is decoded, scaled to 640 wide when larger than
                            // 640x480, and written as JPEG at quality 80 into the profile file,
                            // which is then shown. A file the decoder cannot read leaves the
                            // profile file as it was.
                            using (var inStream = this.ContentResolver.OpenInputStream(data.Data))
                            using (Bitmap galleryImage = imageFromCam = BitmapFactory.DecodeStream(inStream))
                            {
                                if (galleryImage != null)
                                {
                                    // The size check applies to both sides: 600x500 is scaled
                                    // because its height is above 480, while exactly 640x480 is
                                    // used as is.
                                    if (imageFromCam.Width > 640 || imageFromCam.Height > 480)
                                    {
                                        // make max size 640x480
                                        useImage = Graphics.ScaleDownBitmap(imageFromCam, 640f, true);
                                    }
                                    else
                                    {
                                        useImage = imageFromCam;
                                    }

                                    using (var outStream = this.ContentResolver.OpenOutputStream(imageUri))
                                    {
                                        useImage.Compress(Bitmap.CompressFormat.Jpeg, 80, outStream);
                                        outStream.Close();
                                    }
                                }
                            }
                        }
                    }
                    catch (Java.Lang.OutOfMemoryError)
                    {
                        GaltatoToast.ShowToast(this, Resource.String.exception_out_of_memory, ToastType.Error);
                    }
                    catch (Java.Lang.Exception ex)
                    {
                        // Java exceptions while reading or writing the image are shown in a long
                        // toast with their message, and an out-of-memory error gets its own toast.
                        GaltatoToast.ShowToast(this, "Foutmelding B) " + ex.Message, Android.Graphics.Color.Transparent, Android.Graphics.Color.Transparent, null, ToastLength.Long);
                    }

                    // The bitmaps are released after writing, so the next photo starts without
                    // them.
                    if (imageFromCam != null)
                    {
                        imageFromCam?.Dispose();
                        useImage?.Dispose();
                        GC.Collect();
                    }

                    RunOnMyUIThread(() =>
                    {
                        // The source dialog was already dismissed on choosing; dismissing it again
                        // here does nothing.
                        sourceDialog.Dismiss();
                        LoadProfileImage(imageUri);
                    });
                }
                else if (requestCode == REQ_CODE_CAMERA)
                {
                    // The camera wrote its photo to the profile file through ExtraOutput, so the
                    // result is read from that URI, not from the returned intent.
                    try { imageFromCam = Graphics.ReadBitmap(this, imageUri ?? Android.Net.Uri.Parse(imageUriString)); }
                    catch (Java.Lang.OutOfMemoryError)
                    {
                        GaltatoToast.ShowToast(this, Resource.String.exception_out_of_memory, ToastType.Error);
                    }
                    catch (Java.Lang.Exception ex)
                    {
                        GaltatoToast.ShowToast(this, "Foutmelding B) " + ex.Message, Android.Graphics.Color.Transparent, Android.Graphics.Color.Transparent, null, ToastLength.Long);
                    }

                    if (imageFromCam != null)
                    {
                        try
                        {
                            // A large photo is scaled toward 640 wide and the full-size original
                            // is recycled right away; the scaled copy is written back over the
                            // same profile file at quality 80.
                            if (imageFromCam.Width > 640 || imageFromCam.Height > 480)
                            {
                                // make max size 640x480
                                useImage = Graphics.ScaleDownBitmap(imageFromCam, 640f, true);
                                imageFromCam.Recycle();
                            }
                            else
                            {
                                useImage = imageFromCam;
                            }

                            using (var outStream = this.ContentResolver.OpenOutputStream(imageUri))
                            {
                                useImage.Compress(Bitmap.CompressFormat.Jpeg, 80, outStream);
                                outStream.Close();
                            }

                            LoadProfileImage(imageUri);
                        }
                        finally
                        {
                            // The finally releases the bitmaps even if writing the file or showing
                            // the image throws.
                            imageFromCam?.Dispose();
                            useImage?.Dispose();
                        }
                    }
                }

                if (requestCode == REFRESH)
                {
                    UpdateScreenData();
                }

                // The new acceptance and its timestamp are saved on the stored account (read anew,
                // so what was saved meanwhile, such as the push token report, is kept), and the
                // shared menu is cleared so it is built again.
                if (requestCode == ACCEPT_TERMS && data.Extras.ContainsKey("accepted") && data.Extras.GetBoolean("accepted", false))
                {
                    int acceptedTimestamp = data.Extras.GetInt("accepted_ts", 0);
                    account = GetAccount();
                    account.TermsAccepted = true;
                    account.TermsAcceptedTimestamp = acceptedTimestamp;
                    AccountManager.Save(account);
                    AccountManager.SetActiveAccount(account);
                    BaseActivity.menu = null;
                }
            }
            else if (resultCode == Result.Canceled && requestCode == ACCEPT_TERMS)
            {
                this.StartActivity(typeof(Accounts));
                Finish();
                return;
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Shows the bitmap at the URI as a rounded drawable in the header. The corner radius is
        /// half the view's MaxWidth on Jelly Bean and later, and 60 before that. A missing file
        /// shows the default logo instead.
        /// </summary>
        private void LoadProfileImage(Android.Net.Uri uri)
        {
            try
            {
                using (Bitmap mybitmap = Android.Provider.MediaStore.Images.Media.GetBitmap(this.ContentResolver, uri))
                {
                    if (mybitmap != null)
                    {
                        using (RoundedBitmapDrawable roundedDrawable = RoundedBitmapDrawableFactory.Create(this.Resources, mybitmap))
                        {
                            profileImage.SetImageDrawable(roundedDrawable);
                            if (Build.VERSION.SdkInt < BuildVersionCodes.JellyBean)
                                roundedDrawable.CornerRadius = 60f;
                            else
                                roundedDrawable.CornerRadius = profileImage.MaxWidth / 2;
                        }
                    }
                }
                // A non-blocking, compacting collection of generation 1 is requested after each
                // load to free the bitmap memory.
                GC.Collect(1, GCCollectionMode.Optimized, blocking: false, compacting: true);
            }
            catch (Java.IO.FileNotFoundException)
            {
                using (var drawable = ContextCompat.GetDrawable(this, Resource.Drawable.logo_m2m))
                {
                    profileImage.SetImageDrawable(drawable);
                }
            }
        }

        /// <summary>
        /// Sets the profile file as the photo target, in both the URI and its string form, and
        /// shows a dialog to choose camera or gallery; the cancel button only closes the dialog.
        /// </summary>
        private void StartCamera()
        {
            ExtensionMethods.HideSoftKeyboard(this);
            imageUri = GetProfileUri();
            imageUriString = imageUri.ToString();

            string[] titles = new string[2]{
                TranslationManager.Translate("Settings Photo New"),
                TranslationManager.Translate("Settings Photo Select From Library")
            };

            var dialog = new AlertDialog.Builder(this);
            dialog.SetTitle(TranslationManager.Translate("Settings Photo Select Source"));
            dialog.SetSingleChoiceItems(titles, -1, new EventHandler<DialogClickEventArgs>((sender, args) =>
            {
                RunOnMyUIThread(() =>
                {
                    // The choice index follows the titles array: 0 starts the camera and 1 the
                    // gallery picker, and the dialog is dismissed after each.
                    switch (args.Which)
                    {
                        case 0: // Take New Photo
                            UseCameraAsSource();
                            sourceDialog.Dismiss();
                            break;
                        case 1: // Select From Library
                            UseGalleryAsSource();
                            sourceDialog.Dismiss();
                            break;
                    }
                });
            }));

            dialog.SetCancelable(true);
            dialog.SetNegativeButton(TranslationManager.Translate("Button cancel"), new EventHandler<DialogClickEventArgs>((sender, EventArgs) =>
            {
            }));

            sourceDialog = dialog.Create();
            sourceDialog.Show();
        }

        /// <summary>
        /// Returns a FileProvider URI for profile.jpg in a "files" folder under the app's files
        /// directory, creating the folder when needed. The authority is the package name, so the
        /// provider must be declared under that name.
        /// </summary>
        private Android.Net.Uri GetProfileUri()
        {
            var cw = new ContextWrapper(this);
            string path = System.IO.Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "files");
            var directory = new Java.IO.File(path);
            if (!directory.Exists())
            {
                directory.Mkdirs();
            }
            var exportFile = new Java.IO.File(path, "profile.jpg");

            return FileProvider.GetUriForFile(cw, cw.PackageName, exportFile);
        }

        /// <summary>
        /// Asks a camera app to write its photo straight into the profile URI; the read and write
        /// grants let that app open the FileProvider URI. A failed start is shown as a toast.
        /// </summary>
        private void UseCameraAsSource()
        {
            Intent intent = new Intent(MediaStore.ActionImageCapture);
            intent.PutExtra(MediaStore.ExtraOutput, imageUri);
            intent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);

            try
            {
                StartActivityForResult(intent, REQ_CODE_CAMERA);
            }
            catch (Java.Lang.Exception ex)
            {
                GaltatoToast.ShowToast(this, "Foutmelding C) " + ex.Message, Android.Graphics.Color.Transparent, Android.Graphics.Color.Transparent, null, ToastLength.Long);
            }
        }

        /// <summary>
        /// Opens a chooser for any image type through ActionGetContent; the picked image's URI
        /// comes back in the result data and is copied into the profile file in OnActivityResult.
        /// </summary>
        private void UseGalleryAsSource()
        {
            RunOnMyUIThread(() =>
            {
                Intent intent = new Intent();
                intent.SetType("image/*");
                intent.SetAction(Intent.ActionGetContent);
                intent.PutExtra(MediaStore.ExtraOutput, imageUri);
                intent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
                try
                {
                    StartActivityForResult(
                        Intent.CreateChooser(intent, "Selecteer foto"),
                        REQ_CODE_GALLERY);
                }
                catch (Java.Lang.Exception ex)
                {
                    GaltatoToast.ShowToast(this, "Foutmelding C) " + ex.Message, Android.Graphics.Color.Transparent, Android.Graphics.Color.Transparent, null, ToastLength.Long);
                }
            });
        }

        #endregion camera methods

        /// <summary>
        /// Returns the lock button of the header
        /// </summary>
        /// <returns></returns>
        public override Button GetSecondaryButton()
        {
            // Turns the header's secondary button into an icon-only lock button; on Lollipop and
            // later the drawable is loaded from the base context, earlier from Resources.
            Button preferenceButton = GetSecundaryButtonFromHeader(this);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                using (Android.Graphics.Drawables.Drawable drw = this.BaseContext.GetDrawable(Resource.Drawable.ic_lock_open))
                    preferenceButton.SetCompoundDrawablesWithIntrinsicBounds(drw, null, null, null);
            }
            else
            {
                using (Android.Graphics.Drawables.Drawable drw = this.Resources.GetDrawable(Resource.Drawable.ic_lock_open))
                    preferenceButton.SetCompoundDrawablesWithIntrinsicBounds(drw, null, null, null);
            }
            // The left padding pulls the icon toward the centre: a width of 100 gives point1 26
            // and a left padding of minus DpToPixels(26). A button that has no width yet gives (0
            // - 48) / 2 = -24.
            int point1 = (preferenceButton.Width - 48) / 2;
            preferenceButton.SetPadding(0 - ScreenUtils.DpToPixels(point1), 0, 10, 0);
            preferenceButton.Text = string.Empty;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean)
                preferenceButton.ContentDescription = TranslationManager.Translate("Content Description Lock");

            // Clicking the button opens the lock screen through SecondaryButtonClick.
            preferenceButton.Click += new EventHandler(SecondaryButtonClick);
            return preferenceButton;
        }

        /// <summary>
        /// Resets the PIN state and opens the lock screen so that it returns to this screen
        /// afterwards; this is skipped during a pre-launch test run.
        /// </summary>
        private void SecondaryButtonClick(object sender, EventArgs e)
        {
            if (AppConfig.Current.RunningInPreLaunchTest)
                return;

            StateReminder.EnteredPincode = false;
            StartLockScreen(reopenAccountHome: true);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

    }
}
