/*
 * Shows one appointment, chosen by the integer "id" intent extra, with its date, duration, room,
 * location type, address and client contact details. OnCreate finds the views and wires the
 * address and phone click handlers. OnStart attaches the keyboard layout listener and loads the
 * account and practice. OnResume then calls UpdateScreenData unless the lock screen is open.
 * UpdateScreenData fetches the appointment on a long-running background task and fills the views
 * on the UI thread. The appointment field is shared state: it stays null until that load finishes,
 * and the click handlers read it. The header's secondary button, built in GetSecondaryButton,
 * opens ProgramResults.
 */
using System;
using System.Collections.Generic;    
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MelleDor.BL.Managers;
using MelleDor.Core;
using MelleDor.Core.Model;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using static Android.Resource;
using System.Threading.Tasks;
using MelleDor.Helpers;
using Android.Net;
using LorroTiaLocalization;

namespace MelleDor
{
    /// <summary>
    /// Listing orientation, screen size, keyboard and layout changes makes Android deliver them to
    /// the running activity instead of recreating it, so the loaded appointment and the registered
    /// listeners survive a rotation.
    /// </summary>
    [Activity(Label = "Appointment title", ConfigurationChanges = (Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenLayout), Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme")]
    [Security(Level = AccessLevel.patient | AccessLevel.practitioner)]
    [Menu(MenuVisible = true, MenuIsBack = true)]
    public class PractitionerAppointment : BasePracticeActivity, ViewTreeObserver.IOnGlobalLayoutListener
    {


        /// <summary>
        /// Appointment id from the "id" extra; it is -1 when the extra is absent, and
        /// UpdateScreenData loads nothing unless it is above zero.
        /// </summary>
        private int id;
        private Activity me;

        private Account account;
        private Practice practice;

        private View rootView;
        private ScrollView scrollView;
        /// <summary>
        /// Set by GetSecondaryButton and may be null, so every use checks it first; it becomes
        /// visible only after an appointment with ClientId zero or less is loaded.
        /// </summary>
        private Button secundaryButtonFromHeader;
        private View _content;
        private TextView googleMapsButton;
        private TextView patientPhone;
        private TextView patientMobilePhone;
        /// <summary>
        /// Written by the background task in UpdateScreenData and read on the UI thread and by the
        /// click handlers; it is null until that task has run.
        /// </summary>
        private Appointment3 appointment;



        /// <summary>
        /// Menu footer that OnGlobalLayout hides while the soft keyboard is up; it stays null when
        /// the content has no MenuFooter view.
        /// </summary>
        View footer;



        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.PractitionerAppointment);

            _content = GetContentView();
            this.scrollView = _content.FindViewById<ScrollView>(Resource.Id.PractitionerAppointment_ScrollView);
            // Kept invisible until UpdateScreenData has filled the fields, so the screen never
            // shows a half-empty appointment.
            this.scrollView.Visibility = ViewStates.Invisible;
            // The footer is looked up inside the MenuFooter view found on the content, so a layout
            // without that view leaves footer null and OnGlobalLayout does nothing.
            View view = _content.FindViewById(Resource.Id.MenuFooter);
            if (view != null)
            {
                this.footer = view.FindViewById(Resource.Id.MenuFooter);
            }
           
            InitializeHeaderTitle(false);
         
            // Hidden until an appointment is loaded; the null check covers a header that has no
            // secondary button.
            if (this.secundaryButtonFromHeader != null)
            {
                this.secundaryButtonFromHeader.Visibility = ViewStates.Invisible;
            }
            this.patientPhone = base.FindViewById<TextView>(Resource.Id.patientPhone);
            this.patientMobilePhone = base.FindViewById<TextView>(Resource.Id.patientMobilePhone);
            this.googleMapsButton = _content.FindViewById<TextView>(Resource.Id.PractitionerAppointment_Address); 
            this.googleMapsButton.Click += this.GoogleMapsButtonClicked;
            this.patientPhone.Click += this.PatientPhoneClicked;
            this.patientMobilePhone.Click += this.PatientMobilePhoneClicked;
            me = this;
            // A missing extra gives -1, which UpdateScreenData treats as nothing to load.
            this.id = base.Intent.GetIntExtra("id", -1);
        }


        protected override void OnStart()
        {
            base.OnStart();
            // The root content is looked up on every start, so the layout listener is always
            // attached to the current view.
            this.rootView = this._content.FindViewById<LinearLayout>(Resource.Id.root_content);
            if (this.rootView != null)
            {
                try
                {
                    ViewTreeObserver viewTreeObserver = this.rootView.ViewTreeObserver;
                    if (viewTreeObserver != null)
                    {
                        // The layout listener hides the footer while the soft keyboard takes
                        // screen height. It is removed first, so a restart does not add it again.
                        viewTreeObserver.RemoveOnGlobalLayoutListener(this);
                        viewTreeObserver.AddOnGlobalLayoutListener(this);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[EXCEPTION] " + ex.Message);
                    Console.WriteLine(ex.StackTrace);
                }
            }
            // Account and practice are reloaded on each start, before OnResume runs, so
            // UpdateScreenData always reads a fresh account.
            this.account = this.GetAccount();
            this.practice = this.account.GetPractice();
            this.InitializePracticeData(account, practice);
        }



        public Appointment3 GetAppointment()
        {
            return this.appointment;
        }


        protected override void OnResume()
        {
            base.OnResume();
            // While BaseActivity.lockscreenOpen is set, the appointment is not reloaded and the
            // views keep their previous state.
            if (BaseActivity.lockscreenOpen)
            {
                return;
            }
            this.UpdateScreenData();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Releases the managed wrappers of the kept views after the base teardown; null
            // entries, such as a secondary button that was never built, are skipped.
            new List<IDisposable>() {
                secundaryButtonFromHeader,scrollView,rootView
            }.ForEach(delegate (IDisposable d)
            {
                if (d != null)
                {
                    d.Dispose();
                }
            });
        }

        protected void UpdateScreenData()
        {
            var settings = SettingsManager.Get(account);
            if (this.id > 0)
            {
                // The appointment is fetched off the UI thread with a long-running task, and only
                // the view updates are posted back through RunOnMyUIThread.
                Task.Factory.StartNew(delegate ()
                {
                    // Skips the load when the activity is already finishing by the time the task
                    // starts.
                    if (IsFinishing)
                    {
                        return;
                    }

                    this.appointment = AppointmentManager.Get(this.account, this.id);
                    if (this.appointment != null)
                    {
                        // The location is resolved here on the background thread, so the UI
                        // delegate below only reads the captured value.
                        Location l = appointment.GetLocation();
                        appointment.GetPractitioner(account);

                        this.RunOnMyUIThread(delegate
                        {
                            // The Resultaat button is shown only for an appointment whose ClientId
                            // is zero or less.
                            if (this.secundaryButtonFromHeader != null && appointment.ClientId <= 0)
                            {
                                this.secundaryButtonFromHeader.Visibility = ViewStates.Visible;
                            }
                            this.scrollView.Visibility = ViewStates.Visible;
                            string dayStr = appointment.StartDate.ReadableDate();
                            // Any readable day text containing "volgende week" is cut down to that
                            // phrase alone.
                            if (dayStr.Contains("volgende week"))
                            {
                                dayStr = "volgende week";
                            }
                            // The time view receives the long date plus the short time joined by
                            // "om", while the date view receives the relative day text from
                            // ReadableDate.
                            string dateStr = appointment.StartDate.ToMyLongDate();
                            dateStr = string.Format("{0} om {1}", dateStr, appointment.StartDate.ToMyShortTime());
                            TextView appointmentTime = this._content.FindViewById<TextView>(Resource.Id.PractitionerAppointment_AppointmentTime);
                            appointmentTime.SetText(dateStr, TextView.BufferType.Normal);
                            TextView appointmentDate = this._content.FindViewById<TextView>(Resource.Id.PractitionerAppointment_AppointmentDate);
                            appointmentDate.SetText(dayStr, TextView.BufferType.Normal);
                            TextView appointmentDurationText = this._content.FindViewById<TextView>(Resource.Id.PractitionerAppointment_AppointmentDuration);
                            appointmentDurationText.Text = this.appointment.Duration.MinutesToTime("");

                            TextView AppointmentRoomTextView = FindViewById<TextView>(Resource.Id.PractitionerAppointment_AppointmentRoom);
                            // The room line is shown only for a non-blank room and is removed from
                            // the layout otherwise.
                            if (!String.IsNullOrWhiteSpace(appointment.Room))
                            {
                                AppointmentRoomTextView.Text = string.Format("Ruimte {0}", appointment.Room);
                                AppointmentRoomTextView.Visibility = ViewStates.Visible;
                            }
                            else
                            {
                                AppointmentRoomTextView.Visibility = ViewStates.Gone;
                            }

                            TextView appointmentTypeText = FindViewById<TextView>(Resource.Id.PractitionerAppointment_AppointmentType);
                            appointmentTypeText.Text = appointment.LocationType.ToString();

                            // Disposing releases the managed references to these local views once
                            // their text is set; the views stay in the layout.
                            appointmentTime.Dispose();
                            appointmentDate.Dispose();
                            appointmentDurationText.Dispose();
                            AppointmentRoomTextView.Dispose();
                            appointmentTypeText.Dispose();




                            TextView locationText = FindViewById<TextView>(Resource.Id.PractitionerAppointment_Address);
                            LinearLayout locationRow = FindViewById<LinearLayout>(Resource.Id.row_pract_app_map);
                            // The address row starts visible and is hidden below only when the
                            // address is unknown.
                            locationRow.Visibility = ViewStates.Visible;

                            // Practice appointments use the location address joined by newlines.
                            // Other types use the client address, and any address containing
                            // "onbekend" in any letter case hides the row, though its text is
                            // still set.
                            if (appointment.LocationType == AppointmentLocationType.Practice)
                            {
                                if (l != null)
                                {
                                    locationText.Text = l.GetAddress("\n");
                                }
                                else
                                {
                                    // Without a location the text is set to "Onbekend", but the
                                    // row is hidden anyway.
                                    locationText.Text = "Onbekend";
                                    locationRow.Visibility = ViewStates.Gone;
                                }
                            }
                            else
                            {
                                string address = appointment.GetClientAddress(false);
                                if (address.ToLower().IndexOf("onbekend") > -1)
                                {
                                    locationRow.Visibility = ViewStates.Gone;
                                }
                                locationText.Text = address;
                            }

                            locationText.Dispose();
                            locationRow.Dispose();


                            TextView patientNameTextView = FindViewById<TextView>(Resource.Id.PractitionerAppointment_PatientName);
                            patientNameTextView.Text = appointment.ClientName;



                            // Null or empty numbers display "Niet beschikbaar"; the matching click
                            // handlers then do nothing.
                            patientPhone.Text = string.IsNullOrEmpty(appointment.ClientPhone) ? "Niet beschikbaar" : appointment.ClientPhone;
                            patientMobilePhone.Text = string.IsNullOrEmpty(appointment.ClientMobile) ? "Niet beschikbaar" : appointment.ClientMobile;


                            patientNameTextView.Dispose();

                        });
                    }
                }, TaskCreationOptions.LongRunning);
            }
        }

        /// <summary>
        /// Treats a gap of more than 100 pixels between the window root height and the content
        /// height as an open soft keyboard. For example, a root of 1900 and content of 1100 give
        /// 800, so the footer is hidden; a gap of 100 or less shows it again.
        /// </summary>
        public void OnGlobalLayout()
        {
            try
            {
                // Returns without changes until both the content view and its window root exist.
                if (this.rootView == null || this.rootView.RootView == null)
                {
                    return;
                }
                if (this.rootView.RootView.Height - this.rootView.Height > 100)
                {
                    if (this.footer != null)
                    {
                        this.footer.Visibility = ViewStates.Gone;
                    }
                }
                else if (this.footer != null)
                {
                    this.footer.Visibility = ViewStates.Visible;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception in OnGlobalLayout: " + ex.Message);
            }
        }

        /// <summary>
        /// Video appointments open the FAQ screen behind a progress dialog instead of a map. All
        /// other types launch a geo: view intent for an installed map app to answer.
        /// </summary>
        private void GoogleMapsButtonClicked(object sender, EventArgs e)
        {

            if (this.appointment.LocationType == AppointmentLocationType.Video)
            {
                this.ShowProgress(TranslationManager.Translate("Menu FAQ"), TranslationManager.Translate("Loading"), false);
                Intent intent = new Intent();
                intent.PutExtra("fromHome", true);
                intent.PutExtra("public", false);
                intent.SetClass(this, typeof(FAQ));
                this.StartActivity(intent);
            }
            else
            {
                Location location = appointment.GetLocation();
                // The geo:0,0?q= form asks the map app to search for the query text rather than to
                // show a fixed coordinate.
                string str = "geo:0,0?q={0}";

                // Only practice appointments with a known location use the practice address.
                // Everything else, including a practice appointment without a location, builds
                // "street number, city" from the client fields, e.g. "Street 12, City".
                if (appointment.LocationType == AppointmentLocationType.Practice && location != null)
                {
                    
                    str = string.Format(str, System.Net.WebUtility.UrlEncode(location.GetAddress("\n")));

                }
                else
                {
                    str = string.Format(str, System.Net.WebUtility.UrlEncode($"{appointment.ClientAddress} {appointment.ClientHouseNumber}, {appointment.ClientCity}"));
                }


                // The address is URL-encoded (spaces become '+', newlines from GetAddress, '#' and
                // '&' are escaped), so the query stays one URI component.
                str = str.Replace(" ", "+");
                Android.Net.Uri geoLocation = Android.Net.Uri.Parse(str);
                Intent intent = new Intent(Intent.ActionView, geoLocation);
                this.StartActivity(intent);
            }
        }

        /// <summary>
        /// Opens the dialler with the client phone filled in; ACTION_DIAL does not place the call
        /// itself, and an empty number does nothing.
        /// </summary>
        private void PatientPhoneClicked(object sender, EventArgs e)
        { 
            if (!String.IsNullOrEmpty(this.appointment.ClientPhone)) {
                Android.Net.Uri uri = Android.Net.Uri.Parse(string.Format("tel:{0}", this.appointment.ClientPhone));
                Intent intent = new Intent(Intent.ActionDial);
                intent.SetData(uri);
                this.StartActivity(intent);
            }
        }

        /// <summary>
        /// Same as PatientPhoneClicked, but for the client mobile number.
        /// </summary>
        private void PatientMobilePhoneClicked(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(this.appointment.ClientMobile))
            {
                Android.Net.Uri uri = Android.Net.Uri.Parse(string.Format("tel:{0}", this.appointment.ClientMobile));
                Intent intent = new Intent(Intent.ActionDial);
                intent.SetData(uri);
                this.StartActivity(intent);
            }
        }

        /// <summary>
        /// Builds the header's Resultaat button and stores it in the field so that OnCreate and
        /// UpdateScreenData can hide and show it. Its click opens ProgramResults only when the
        /// account has a selected client, that is when SelectedClientId is not -1.
        /// </summary>
        public override Button GetSecondaryButton()
        {
            this.secundaryButtonFromHeader = BaseActivity.GetSecundaryButtonFromHeader(this);
            this.secundaryButtonFromHeader.SetBackgroundResource(Resource.Drawable.appointment_add_button);
            this.secundaryButtonFromHeader.Text = "Resultaat";
            this.secundaryButtonFromHeader.Click += delegate (object a, EventArgs b)
            {
                if (this.account.SelectedClientId == -1)
                {
                    return;
                }
                base.StartActivity(typeof(ProgramResults));
            };
            return this.secundaryButtonFromHeader;
        }


    }
}
