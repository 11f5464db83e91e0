/*
 * Shows one day's appointments for the account's practitioner, or for a practitioner picked from
 * the header, and moves a day back or forward with two buttons. OnCreate builds the views, then
 * InitData loads the account and starts the first fetch through RefreshCurrentDate. If the
 * practitioner record is not found, an employee sync runs and reloads the day when it completes.
 * Each fetch goes through AppointmentSyncer.FetchAppointments, whose success callback
 * LoadListIntoViewAndFlip turns the appointments into list items. It then puts them on one of the
 * ViewFlipper's two pull-to-refresh list views and slides the flipper. The shown date changes only
 * when a fetch succeeds.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using MelleDor.Adapters;
using MelleDor.Core.BusinessLayer;
using MelleDor.Core.Model;
using MelleDor.Core;
using MelleDor.Core.SyncServices;
using System.Collections.Generic;
using MelleDor.Helpers;
using System.Threading;
using MelleDor.PullToRefresh;
using MelleDor.BL.Managers;
using System.Linq;
using LorroTiaLocalization;

namespace MelleDor
{
    /// <summary>
    /// Activity showing the appointments a therapist has on a given date.
    /// </summary>
    [Activity (Label = "Appointments title", ConfigurationChanges= Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenLayout | Android.Content.PM.ConfigChanges.ScreenSize, Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme")]
    [MelleDor.Core.Security(Level = AccessLevel.Subscribed)]
    [MelleDor.Core.Menu(MenuVisible = true)]
    public class PractitionerAppointments: BasePracticeActivity
	{
        #region Fields
        /// <summary>
        /// Created hidden in OnCreate; only GetSecondaryButton makes it visible, and only for
        /// practitioner accounts.
        /// </summary>
        private Button selectPractitioner;   
        /// <summary>
        /// Items behind the list page in view; OnListViewItemClick reads from it.
        /// LoadListIntoViewAndFlip replaces it with a new list rather than filling list1 or list2.
        /// </summary>
        private List<MelleDor.Adapters.GenericItem> activeList = new List<MelleDor.Adapters.GenericItem>();
        private readonly List<MelleDor.Adapters.GenericItem> list1 = new List<MelleDor.Adapters.GenericItem>();
        private readonly List<MelleDor.Adapters.GenericItem> list2 = new List<MelleDor.Adapters.GenericItem>();
        /// <summary>
        /// Value 1 picks listview1 and 2 picks listview2; LoadListIntoViewAndFlip recomputes it
        /// from the flipper on every successful load.
        /// </summary>
        private int activeListNumber = 1;
        /// <summary>
        /// Counts consecutive failed fetches from RefreshCurrentDate; a success or the fourth
        /// failure sets it back to zero.
        /// </summary>
        private int failedLoads;
        
        /// <summary>
        /// The day on screen. GetNextDate and GetPreviousDate count from it, and only
        /// LoadListIntoViewAndFlip changes it, after a fetch has succeeded.
        /// </summary>
        DateTime currentDate = DateTime.Now;
        Account account;
        Practice practice;

        LinearLayout innerContent;

        Button datePrevious;
        Button dateNext;
        ViewFlipper viewFlipper;
        TextView currentDateView;

        PullToRefreshListView listview1;
        PullToRefreshListView listview2;

        TextView accountName;
        LinearLayout header;

        View _content;
        MelleDor.Core.Model.Practitioner practitioner;

        #endregion

        protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.practitionerappointments);

            //Content
            _content = GetContentView();

            // Made in code rather than the layout, so it stays Gone until GetSecondaryButton
            // styles it.
            selectPractitioner = new Button(this) { Visibility = ViewStates.Gone };

            innerContent = (LinearLayout)_content.FindViewById(Resource.Id.innerContent);

            accountName = _content.FindViewById<TextView>(Resource.Id.accountName);
            viewFlipper = (ViewFlipper)_content.FindViewById(Resource.Id.viewFlipper);

            datePrevious = (Button)_content.FindViewById(Resource.Id.datePrevious);
            dateNext = (Button)_content.FindViewById(Resource.Id.dateNext);
            currentDateView = (TextView)_content.FindViewById(Resource.Id.currentDate);
		    header = _content.FindViewById<LinearLayout>(Resource.Id.header);
		    header.SetBackgroundColor(HeaderBackgroundColor);

            // The date label and both buttons stay hidden until the first load succeeds;
            // LoadListIntoViewAndFlip makes them visible.
            currentDateView.Visibility = ViewStates.Invisible;
            datePrevious.Visibility = ViewStates.Invisible;
            dateNext.Visibility = ViewStates.Invisible;
            
            // Must run before the next line, which reads account; it also starts the first fetch
            // for today.
            InitData();
            practitioner = PractitionerManager.Get(account, account.Id);

            //Execute the sync blocking manually
            if (practitioner == null)
            {
                // The sync's Completed handler reloads the current day on the UI thread, so the
                // list is fetched again once employee data is in.
                var syncManager = new SyncDataManager(account);
                syncManager.Completed += (a, b) =>
                {
                    RunOnMyUIThread(() =>
                    {
                        RefreshCurrentDate("");
                    });
                };
                syncManager.Sync(SyncFlags.Employees, TimeSpan.Zero);
                
            }

            this.InitializeHeaderTitle(false);

            // Creates listview1 and listview2. LoadListIntoViewAndFlip assigns its adapter to one
            // of these two fields.
            InitializePractitionerListContainer();

            

            // The slide animations are set before the fetch, so the ShowPrevious call (flip 2)
            // made after the load uses them.
            datePrevious.Click += (a, b) =>
            {
                ShowProgress(TranslationManager.Translate("Menu Appointments"), TranslationManager.Translate("Loading"), false);
                viewFlipper.SetInAnimation(this, Resource.Animation.slide_left_in);
                viewFlipper.SetOutAnimation(this, Resource.Animation.slide_right_out);
                // Cycles 2 to 1 and 1 to 2; the load recomputes the number anyway.
                activeListNumber--;
                if (activeListNumber < 1)
                {
                    activeListNumber = 2;
                }
                activeList = activeListNumber == 1 ? list1 : list2;

                var date = GetPreviousDate();
                // On failure only the progress dialog is hidden, so the flipper and currentDate
                // stay on the old day. The date buttons pass true as the first flag, where
                // RefreshCurrentDate passes false.
                AppointmentSyncer.FetchAppointments(account, date, (sender, d, appointments, refreshDate) =>
                        LoadListIntoViewAndFlip(d, appointments, 2, refreshDate),
                    (i, l, d) =>
                    {
                        HideProgress();
                    }, true, false);


            };

            // Same flow as the previous-day button, but with mirrored animations and flip 1, which
            // calls ShowNext.
            dateNext.Click += (a, b) =>
            {
                ShowProgress(TranslationManager.Translate("Menu Appointments"), TranslationManager.Translate("Loading"), false);
                viewFlipper.SetInAnimation(this, Resource.Animation.slide_right_in);
                viewFlipper.SetOutAnimation(this, Resource.Animation.slide_left_out);
                activeListNumber++;
                if (activeListNumber > 2)
                {
                    activeListNumber = 1;
                }
                activeList = activeListNumber == 1 ? list1 : list2;


                var date = GetNextDate();
                AppointmentSyncer.FetchAppointments(account, date, (sender, d, appointments, refreshDate) =>
                        LoadListIntoViewAndFlip(d, appointments, 1, refreshDate), (i, l, d) =>
                        {
                            HideProgress();
                        }, true, false);
            };

			
        }

        /// <summary>
        /// Returns null for an account that is not a practitioner. Otherwise it styles the hidden
        /// button, makes it visible and hooks its click to a practitioner picker.
        /// </summary>
        public override Button GetSecondaryButton()
        {
            if (account.IsPractitioner == false)
                return null;

            selectPractitioner.Visibility = ViewStates.Visible;
            selectPractitioner.Text = TranslationManager.Translate("Practitioners Select");
            selectPractitioner.TextSize = 13;
            selectPractitioner.Background = null;
            selectPractitioner.SetTextColor(Core.AppConfig.Current.GetHeaderFgColorRGB());

            selectPractitioner.Click += (a, b) =>
            {
                // Lists every practitioner except those whose name contains the quoted text. Each
                // one is wrapped in a GenericItem whose Tag holds the practitioner, so the dialog
                // can hand it back.
                var genericItems = PractitionerManager.GetAll(account).Where(o=>!o.Name.Contains("Account t.b.v.")).Select(e => new GenericItem() { HasAudio = false, HasImage = false, Icon = 0, Line1 = e.Name, Line2 = string.Empty, Tag = e }).ToList();

                Dialogs.ShowGenericPersonDialog<MelleDor.Core.Model.Practitioner>(this, TranslationManager.Translate("Therapist Select"), genericItems, (dialog, dEvent) =>
                    {
                        if ((dEvent).Object == null)
                            return;
                        var practitioner = (MelleDor.Core.Model.Practitioner)dEvent.Object;
                        // The choice is stored on the account. RefreshCurrentDate then shows that
                        // practitioner's name through GetSelectedPractitioner and reloads the same
                        // day.
                        account.SelectedPractitionerId = practitioner.Id;
                        ShowProgress(Resource.String.GettingData, Resource.String.PleaseWait, true);
                        RefreshCurrentDate(string.Empty);
                        
                        
                    }, null);
            };
            return selectPractitioner;
        }

        #region Methods

        /// <summary>
        /// AddDays carries over month and year ends, e.g. 31 Dec gives 1 Jan.
        /// </summary>
        private DateTime GetNextDate()
        {
            return currentDate.AddDays(1);
        }

        private DateTime GetPreviousDate()
        {
            return currentDate.AddDays(-1);
        }

        /// <summary>
        /// flip 0 reloads in place, 1 calls ShowNext, 2 calls ShowPrevious. The progress dialog is
        /// hidden before the null check, so a null list throws on the caller's thread after the
        /// dialog is gone.
        /// </summary>
        private void LoadListIntoViewAndFlip(DateTime date, IEnumerable<Appointment3> appointments, int flip, DateTime lastUpdate)
        {
            HideProgress();
            if (appointments == null)
                throw new ArgumentNullException("appointments");

            var iconColorName = AppConfig.Current.GetListIconFgColorName();

            RunOnMyUIThread(() =>
            {

                this.currentDate = date;
                this.currentDateView.Visibility = ViewStates.Visible;
                this.datePrevious.Visibility = ViewStates.Visible;
                this.dateNext.Visibility = ViewStates.Visible;
                // The button labels show the days they lead to, one before and one after the
                // loaded date.
                this.datePrevious.Text = this.currentDate.AddDays(-1).ToMyNumericDayMonth();
                this.dateNext.Text = this.currentDate.AddDays(1).ToMyNumericDayMonth();

                // The icon name is built from the configured colour name and the numeric
                // LocationType. GetIdentifier returns 0 when no drawable has that name.
                activeList = appointments.Select(a => new GenericItem()
                {

                    Line1 = a.ClientName,
                    Line2 = GetSecondLine(a),
                    Time = a.StartDate.ToMyShortTime(),
                    Icon = Resources.GetIdentifier(string.Format("ic_afspraken_{0}_{1}", iconColorName, (int)a.LocationType), "drawable", PackageName),
                    Tag = a,
                    Excluded = a.Excluded
                }).ToList();

                // An empty day gets one placeholder row with a null Tag, so tapping it opens
                // nothing.
                if (activeList.Count == 0)
                {
                    var item = new GenericItem
                    {
                        Line1 = TranslationManager.Translate("No appointments"),
                        Line2 = TranslationManager.Translate("No appointments description"),
                        Time = "",
                        Icon = Resources.GetIdentifier(string.Format("ic_afspraken_{0}_{1}", iconColorName, 0), "drawable", PackageName),
                        Tag = null

                    };
                    activeList.Add(item);
                }

                // Each day has its own list view inside the flipper. The adapter goes into the page
                // the flipper shows after this load: the other page for a flip, the shown one for a
                // refresh, so a failed or overtaken fetch cannot leave the counter on a hidden page.
                activeListNumber = (flip == 0 ? viewFlipper.DisplayedChild : 1 - viewFlipper.DisplayedChild) + 1;
                // Example: DisplayedChild is 0 and flip is 1, so the number is (1 - 0) + 1 = 2.
                // listview2 gets the adapter and ShowNext then shows child 1. A refresh while
                // child 1 shows gives 1 + 1 = 2 as well.
                var currentList = activeListNumber == 1 ? this.listview1 : this.listview2;
                currentList.Adapter = new GenericItemAdapter(this, activeList);

                // DateTime.MinValue means no refresh time was given, so the label is left as it
                // is. An IllegalStateException from setting the label is ignored.
                if (currentList != null && lastUpdate != DateTime.MinValue)
                    try
                    {
                        currentList.SetLastUpdated(lastUpdate.ToMyShortTime());
                    }
                    catch (Java.Lang.IllegalStateException) {}

                this.currentDateView.Text = date.ToDayMonth();
                // flip 0 leaves the flipper on the page just filled.
                switch (flip)
                {
                    case 1:
                        viewFlipper.ShowNext();
                        break;
                    case 2:
                        viewFlipper.ShowPrevious();
                        break;
                }
                
            });

        }

        /// <summary>
        /// Joins the room and the formatted duration with ", ". Either part is left out when blank
        /// or not above zero, so an appointment with neither gives an empty string.
        /// </summary>
        private static string GetSecondLine(Appointment3 appointment)
        {
            var result = new List<string>();
            if (!string.IsNullOrWhiteSpace(appointment.Room))
                result.Add(appointment.Room);
            if (appointment.Duration > 0)
                result.Add(appointment.Duration.MinutesToTime(""));
            return string.Join(", ", result.ToArray());
        }

        /// <summary>
        /// Both list views are built the same way. A tap goes to OnListViewItemClick and a pull
        /// goes to RefreshCurrentDate, so either page reloads currentDate.
        /// </summary>
        protected void InitializePractitionerListContainer()
        {
            var p1 = _content.FindViewById<LinearLayout>(Resource.Id.practitionerListContainer1);
            var p2 = _content.FindViewById<LinearLayout>(Resource.Id.practitionerListContainer2);

            this.listview1 = new PullToRefreshListView(this);

            // A transparent drawable with a one-pixel height makes the divider an empty gap.
            using (var d = AndroidX.Core.Content.ContextCompat.GetDrawable(this, Resource.Drawable.transparent))
            {
                listview1.Divider = d;
            }
            listview1.DividerHeight = 1;
            listview1.HorizontalFadingEdgeEnabled = false;
            listview1.VerticalFadingEdgeEnabled = false;
            listview1.ItemClick += OnListViewItemClick;
            listview1.Refresh += RefreshCurrentDate;

            this.listview2 = new PullToRefreshListView(this);
            using (var d = AndroidX.Core.Content.ContextCompat.GetDrawable(this, Resource.Drawable.transparent))
            {
                listview2.Divider = d;
            }
            listview2.DividerHeight = 1;
            listview2.HorizontalFadingEdgeEnabled = false;
            listview2.VerticalFadingEdgeEnabled = false;
            listview2.ItemClick += OnListViewItemClick;
            listview2.Refresh += RefreshCurrentDate;

            // A single LayoutParams instance, filling its parent, is shared by both list views.
            var parameters = new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            this.listview1.LayoutParameters = this.listview2.LayoutParameters = parameters;

            p1.AddView(listview1);
            p2.AddView(listview2);

        }

        /// <summary>
        /// The argument is not used. The header shows the selected practitioner's name, or else the
        /// account's own practitioner. If neither exists, the label is left unchanged.
        /// </summary>
        void RefreshCurrentDate(string lastUpdated)
        {
            ShowProgress(TranslationManager.Translate("Menu Appointments"), TranslationManager.Translate("Loading"), false);
            var selected = account.GetSelectedPractitioner();
            if (selected != null)
            {
                accountName.Text = selected.GetFormattedName();
            }
            else
            {
                if (practitioner != null)
                {
                    accountName.Text = practitioner.GetFormattedName();
                }
            }
            AppointmentSyncer.FetchAppointments(account, currentDate, (sender, d, appointments, refreshDate) =>
            {
                // A success ends any retry run and loads the list in place without a flip.
                failedLoads = 0;
                LoadListIntoViewAndFlip(d, appointments, 0, refreshDate);
            }, (a, b, d) =>
            {
                HideProgress();
                // A failed load is tried again up to three times, 600 ms apart (Thread.Sleep blocks
                // the web callback's thread, not the UI); after that a pull on the list asks again.
                if (++failedLoads > 3)
                {
                    failedLoads = 0;
                    return;
                }
                Thread.Sleep(600);
                RunOnMyUIThread(() => RefreshCurrentDate(""));
            }
                , false, false);
        }

        /// <summary>
        /// List positions are one ahead of activeList: position 1 maps to activeList[0]. Position 0
        /// or a position past the end yields null from ElementAtOrDefault, so the method returns.
        /// </summary>
        void OnListViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var selectedItem = activeList.ElementAtOrDefault(e.Position - 1);
            if (selectedItem == null)
                return;

            var item = activeList[e.Position - 1].Tag;

            // A tag whose type name starts with "appointment", ignoring case, opens
            // AppointmentActivity with the appointment's Id in the "id" extra. Placeholder rows
            // have a null tag and are skipped.
            if (item != null && item.GetType().Name.ToLower().StartsWith("appointment"))
            {
                Intent goToObj = new Intent();
                goToObj.SetClass(this, typeof(AppointmentActivity));
                goToObj.PutExtra("id", ((Appointment3)item).Id);
                this.StartActivity(goToObj);
            }
        }

        /// <summary>
        /// After the base call, innerContent is disposed if it was set; null entries are skipped.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            System.Collections.Generic.List<global::System.IDisposable> references = new System.Collections.Generic.List<IDisposable> { innerContent };
            foreach (var reference in references)
            {
                if (reference != null)
                {
                    reference.Dispose();
                }
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Account and practice must be loaded before InitializePracticeData. The first fetch then
        /// targets currentDate, which starts as the moment the activity was created.
        /// </summary>
        protected void InitData()
        {
            account = GetAccount();
            practice = account.GetPractice();

            InitializePracticeData(account, practice);

            RefreshCurrentDate(string.Empty);
        }

        /// <summary>
        /// Does nothing until the account and both list views exist. Otherwise it empties both item
        /// lists and points activeList at list1.
        /// </summary>
        protected void UpdateScreenData()
        {
            if (account == null)
                return;

            if (listview1 == null || listview2 == null)
                return;

            list1.Clear();
            list2.Clear();
            activeList = list1;
            
        }

        /// <summary>
        /// Returns only the short time for an appointment on today's day of the year. Any other
        /// date gets the date format with a day prefix.
        /// </summary>
        string GetAppointmentReadableDate(DateTime date)
        {
            // The day is checked against five seconds ago. Only DayOfYear is compared, so the same
            // day in another year also counts as today.
            var fiveSecondsAgo = DateTime.Now.Subtract(new TimeSpan(0, 0, 5));

            if (date.DayOfYear == fiveSecondsAgo.DayOfYear)
            {
                return date.ToMyShortTime();
            }

            return date.ToMyDateNoZeroPaddingWithDayPrefix();
        }
        
        #endregion
    }
}
