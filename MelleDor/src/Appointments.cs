/*
 * Lists the appointments stored for the current account and, for practitioners, lets the user
 * choose whose agenda to show. OnCreate builds the ListView and calls LoadData. LoadData, on a
 * background task, loads the account and practice, shows the stored appointments and sets up a
 * SyncDataManager whose Completed event redraws the list. UpdateScreenData reads and filters
 * appointments on the calling thread, then rebuilds the shared list and adapter on the UI thread
 * and hides the progress dialog. OnResume redraws only once LoadData has set account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.Content;
using Android.App;
using Android.OS;
using Android.Views;
using AndroidX.Core.Content;
using Android.Widget;

using LorroTiaLocalization;
using MelleDor.Adapters;
using MelleDor.BL.Managers;
using MelleDor.Core;
using MelleDor.Core.Model;
using MelleDor.Helpers;

using StringComparison = System.StringComparison;


namespace MelleDor
{
    #region Activity: Appointments
    [Activity(Label = "Appointments title",
        ConfigurationChanges = global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.ScreenLayout | global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.KeyboardHidden, Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme")]
    [Security(Level = AccessLevel.Level12)]
    [Menu(MenuVisible = true)]
    public class Appointments : BasePracticeActivity
    {
        /// <summary>
        /// Items behind the adapter; UpdateScreenData rebuilds them on the UI thread, and the
        /// ItemClick handler reads them by position.
        /// </summary>
        private readonly List<GenericItem> list = new List<GenericItem>();

        /// <summary>
        /// Created in LoadData; the practitioner picker also uses it to sync again after a
        /// selection.
        /// </summary>
        private SyncDataManager sync;

        private ListView lv;


        private TextView practitionerAgenda;
        /// <summary>
        /// Set by LoadData's background task and null until that runs, which is why OnResume checks
        /// it.
        /// </summary>
        private Account account;
        private Practice practice;
        private LinearLayout innerContent;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.Content_Appointments);

            var view = GetContentView();
            InitializeHeaderTitle();

            var me = this;

            practitionerAgenda = (TextView)view.FindViewById(Resource.Id.practitioner_agenda);
            innerContent = (LinearLayout)view.FindViewById(Resource.Id.inner_content);
            // Without the inner_content container no list is created and LoadData is not called.
            if (innerContent == null)
                return;

            lv = new ListView(this);
            using (var divider = ContextCompat.GetDrawable(this, Resource.Color.lv_divider))
            {
                lv.Divider = divider;
            }
            // One pixel line between rows.
            lv.DividerHeight = 1;
            lv.HorizontalFadingEdgeEnabled = false;
            lv.VerticalFadingEdgeEnabled = false;
            lv.ItemClick += (sender, e) =>
            {
                // Only rows tagged with an appointment open AppointmentActivity with its Id; the
                // empty-list placeholder row has a null tag and does nothing.
                var tag = list[e.Position].Tag;
                if (tag != null && tag.GetType().Name.ToLowerInvariant().StartsWith("appointment", StringComparison.InvariantCulture))
                {
                    var intent = new Intent();
                    intent.SetClass(me, typeof(AppointmentActivity));
                    intent.PutExtra("id", ((Appointment3)tag).Id);
                    StartActivity(intent);
                }
            };

            innerContent.AddView(lv);

            LoadData();
        }

        #region Destructors / Close

        /// <summary>
        /// Disposes lv, innerContent and practitionerAgenda after the base teardown, skipping any
        /// that is null.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            var l = new List<IDisposable> 
            { 
                lv, 
                innerContent,
                practitionerAgenda
            };

            foreach (var v in l)
                if (v != null)
                    v.Dispose();
        }
        #endregion

        protected override void OnResume()
        {
            base.OnResume();

            if (lockscreenOpen)
                return;

            // Coming back (e.g. after moving an appointment) shows the stored appointments again.
            if (account != null)
                UpdateScreenData();
        }

        /// <summary>
        /// The work runs on a long-running task so that database and network calls stay off the UI
        /// thread; UpdateScreenData hides the progress dialog shown here.
        /// </summary>
        protected void LoadData()
        {
            ShowProgress(TranslationManager.Translate("Menu Appointments"),
                TranslationManager.Translate("Loading"), true);

            Task.Factory.StartNew(() =>
            {
                account = GetAccount();
                practice = account.GetPractice();

                InitializePracticeData(account, practice);
                // Shows the stored appointments before any sync, so the list appears without
                // waiting for the network.
                UpdateScreenData();

                sync = new SyncDataManager(account);
                // Every completed sync, including the one started by the practitioner picker,
                // redraws the list from storage.
                sync.Completed += (o, args) => { UpdateScreenData();};

                // A sync starts here only when the screen was not opened from the menu; the
                // TimeSpan argument is 20 seconds.
                if (!FromMenu)
                    sync.Sync(SyncFlags.Appointments, new TimeSpan(0, 0, 20));


                // Check if practitioner viewing, then allow to set filter on practitioner
                if (practitionerAgenda != null)
                {
                    // The click handler is attached on the background task, while label text and
                    // visibility changes are posted to the UI thread.
                    if (account.IsPractitioner)
                    {
                        practitionerAgenda.Click += (a, b) =>
                        {
                            // Each practitioner of the account becomes a picker row with its name
                            // on the first line and the practitioner itself as Tag.
                            var practitioners = PractitionerManager.GetAll(account).Select(e =>
                            new GenericItem
                            {
                                HasAudio = false,
                                HasImage = false,
                                Icon = 0,
                                Line1 = e.Name,
                                Line2 = string.Empty,
                                Tag = e
                            }).ToList();

                            /// show selection dialog
                            Dialogs.ShowGenericPersonDialog<Practitioner>(this,
                                TranslationManager.Translate("Therapist Select"), practitioners, (dialog, dEvent) =>
                                {

                                /// set selected practitioner
                                var practitioner = (Practitioner)dEvent.Object;
                                if (practitioner != null)
                                {
                                    // The choice is stored on the account, and the appointments
                                    // sync that follows ends in UpdateScreenData filtering by this
                                    // id.
                                    account.SelectedPractitionerId = practitioner.Id;

                                    ShowProgress(TranslationManager.Translate("Menu Appointments"), TranslationManager.Translate("Loading"), true);

                                    sync.Sync(SyncFlags.Appointments);

                                    var p = account.GetSelectedPractitioner();
                                    // The label names the selected practitioner only when one
                                    // exists and its Id differs from the account Id; otherwise the
                                    // plain agenda label is used.
                                    practitionerAgenda.Text = p != null
                                                              && account.Id != p.Id
                                                              ? GetString(Resource.String.practitioner_agenda_from, p.Name)
                                                              : GetString(Resource.String.practitioner_agenda);
                                }

                            }, null);
                        };

                        // Applies the same rule as the picker to set the initial label text.
                        var selected = account.GetSelectedPractitioner();
                        var text = (selected != null)
                                    && selected.Id != account.Id
                                   ? GetString(Resource.String.practitioner_agenda_from, selected.Name)
                                   : GetString(Resource.String.practitioner_agenda);
                        RunOnUiThread(() =>
                        {
                            if (IsFinishing)
                            {
                                return;
                            }
                            practitionerAgenda.SetText(text, TextView.BufferType.Normal);
                            practitionerAgenda.Visibility = ViewStates.Visible;
                        });
                    }
                    else
                    {
                        // Accounts that are not practitioners get no filter, so the label is
                        // removed from the layout.
                        RunOnUiThread(() =>
                        {
                            if (IsFinishing)
                            {
                                return;
                            }
                            practitionerAgenda.Visibility = ViewStates.Gone;
                        });
                    }
                }

            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// This is called from LoadData's task, from sync completion and from OnResume, so it can
        /// run on a background thread; for that reason the view work is posted to the UI thread.
        /// </summary>
        protected void UpdateScreenData()
        {
            var items = AppointmentManager.GetAll(GetAccount());

            if (account.IsPractitioner)
            {
                // For a practitioner, a SelectedPractitionerId of 7 keeps only appointments with
                // PractitionerId 7, while 0 keeps those whose PractitionerId equals the account
                // Id; other accounts see every stored appointment.
                items = account.SelectedPractitionerId > 0
                        ? items.Where(o => o.PractitionerId == account.SelectedPractitionerId).ToList()
                        : items.Where(o => o.PractitionerId == account.Id).ToList();
            }

            var last = LastRefreshManager.Get(account, Refresh.Appointments);
            // A record that was never updated, with DateUpdated at DateTime.MinValue, is taken as
            // refreshed now.
            var lastRefreshed = last.DateUpdated == DateTime.MinValue ? DateTime.Now : last.DateUpdated;

            RunOnUiThread(() =>
            {
                if (IsFinishing)
                {
                    return;
                }
                // Update items
                list.Clear();
                // The icon resource name joins the configured colour name and the numeric location
                // type, so colour white with type 2 looks up ic_afspraken_white_2, and
                // GetIdentifier returns 0 when no such drawable exists; Line2 shows the client to
                // practitioners and the practitioner to everyone else.
                list.AddRange(items.Select(a => new GenericItem
                {
                    Line1 = a.StartDate.ReadableDate(),
                    Line2 = account.IsPractitioner ? a.ClientName : a.PractitionerName,
                    Time = a.StartDate.ToMyShortTime(),
                    Date = a.StartDate,
                    Icon = Resources.GetIdentifier("ic_afspraken_" + AppConfig.Current.GetListIconFgColorName() + "_" + ((int)a.LocationType), "drawable", PackageName),
                    Tag = a,
                    Excluded = a.Excluded
                }));

                // An empty result gets one placeholder row with translated text, the type 0 icon
                // and a null tag, so the list shows at least one row.
                if (list.Count == 0)
                {
                    // Create
                    GenericItem nitem = new GenericItem();
                    nitem.Line1 = TranslationManager.Translate("No appointments");
                    nitem.Line2 = TranslationManager.Translate("No appointments description");
                    nitem.Time = "";
                    nitem.Date = DateTime.MinValue;
                    nitem.Icon = Resources.GetIdentifier("ic_afspraken_" + AppConfig.Current.GetListIconFgColorName() + "_0", "drawable", PackageName);
                    nitem.Tag = null;
                    nitem.Excluded = false;

                    // Add to list
                    list.Add(nitem);
                }

                // Set adapter
                lv.Adapter = new GenericItemAdapter(this, list);

                // Hide progress
                HideProgress();
            });
        }

    }
    #endregion
}
