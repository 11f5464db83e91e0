/*
 * Shows one appointment, picked by the "id" intent extra, and offers the actions that apply to it:
 * dialling the client, opening a map or the video-calling help, moving or rescheduling, switching
 * to a video call, and starting that call. OnCreate binds the views and handlers, shows or hides
 * parts by account role, and starts an appointment sync. That sync's completion, OnResume and the
 * optional single-appointment sync in OnStart all lead to UpdateScreenData. It reads the stored
 * appointment, draws it through LoadAppointmentToScreen on the UI thread and, for video
 * appointments, fetches the server copy and draws again. ChangeItemsForVideoCalling then sets the
 * title, the options row and the start button from the shared appointment field.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using MelleDor.BL.Managers;
using MelleDor.Core.Model;
using Android.Graphics;
using Android.Content;
using Android.Net;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using MelleDor.Core;
using MelleDor.Core.Utils.Web;
using MelleDor.Core.Interfaces;
using LorroTiaLocalization;
using Exception = System.Exception;
using Debug = System.Diagnostics.Debug;
using Google.Android.Material.BottomSheet;

namespace MelleDor
{
    /// <summary>
    /// Because orientation, keyboard and screen-size changes are declared here, Android keeps this
    /// activity alive across rotation instead of recreating it, so OnCreate and its sync do not
    /// rerun.
    /// </summary>
    [Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenLayout | Android.Content.PM.ConfigChanges.ScreenSize, Icon = "@drawable/icon", Label = "Appointment title", Theme = "@style/Theme.MyTheme")]
    [Core.Security(Level = AccessLevel.Account | AccessLevel.Calendar)] //ignore redirect for account users because we can be redirected to an appointment
    [Core.Menu(MenuVisible = true, MenuIsBack = true)]
    public class AppointmentActivity : BaseActivity
    {
        delegate void callphone(Task str);
        /// <summary>
        /// Set from the "id" extra, with -1 when it is absent; UpdateScreenData loads nothing
        /// unless this is above zero.
        /// </summary>
        private int id;
        /// <summary>
        /// Set from the "syncappointment" extra; when true, OnStart runs an extra
        /// single-appointment sync.
        /// </summary>
        private bool syncAppointment = false;
        /// <summary>
        /// Kept so code that runs outside the activity's own methods can use the activity as the
        /// Context for an Intent, as the video-call start does.
        /// </summary>
        private Activity me;
        private Account account;
        private Practice practice;
        private View rootView;
        private ScrollView scrollView;
        private Button secundaryButtonFromHeader;
        private Button buttonStartVideoCall;

        private View _content; // Use this in onclick listener events
        private TextView name;
        private TextView clientPhone;

        private ImageView iconRescheduleAppointment;
        private LinearLayout appointmentMoveContainer;
        private LinearLayout layoutMoveAppointment;
        private LinearLayout appointmentOptions;
        private TextView appointmentMoveText;
        private TextView appointmentAddress;
        private TextView textviewDepartMessage;
        private ImageView iconLocation;
        private TextView appointmentLocation;

        /// <summary>
        /// Reloaded on every UpdateScreenData; LoadAppointmentToScreen and
        /// ChangeItemsForVideoCalling read it for the reminder text and treat null as "no settings"
        /// or "reminder on".
        /// </summary>
        private SettingsContainer settings;
        /// <summary>
        /// Null until UpdateScreenData has loaded it, which is why most handlers return early on
        /// null. After a video appointment is fetched from the server, this field is replaced by
        /// the server copy.
        /// </summary>
        private Appointment3 appointment;
        /// <summary>
        /// Recreated each time the number-choice sheet opens; the sheet's handlers dismiss whatever
        /// instance this field holds at the moment of the tap.
        /// </summary>
        private BottomSheetDialog mBottomDialogNotificationAction;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.appointment_activity);
            _content = GetContentView();
            scrollView = _content.FindViewById<ScrollView>(Resource.Id.scroll);
            // Kept invisible until LoadAppointmentToScreen has an appointment to show, so the
            // empty layout never flashes on screen.
            scrollView.Visibility = ViewStates.Invisible;
            layoutMoveAppointment = _content.FindViewById<LinearLayout>(Resource.Id.layout_move_appointment);
            // This row switches an existing appointment to a video call. It sits inside
            // appointmentOptions, which stays hidden until ChangeItemsForVideoCalling shows it for
            // practitioners.
            layoutMoveAppointment.Click += BtnOverrideToVideo_TouchUpInside;
            appointmentOptions = _content.FindViewById<LinearLayout>(Resource.Id.layout_move_or_reschedule_appointment);
            appointmentOptions.Visibility = ViewStates.Gone;
            name = FindViewById<TextView>(Resource.Id.textview_name);
            clientPhone = FindViewById<TextView>(Resource.Id.textview_client_phone);
            // Hidden until LoadAppointmentToScreen finds a client number to show.
            clientPhone.Visibility = ViewStates.Gone;
            buttonStartVideoCall = FindViewById<Button>(Resource.Id.start_video_call);
            buttonStartVideoCall.Click += ButtonStartVideoCall_Click;

            InitializeHeaderTitle(noClickEvents: false);

            if (secundaryButtonFromHeader != null)
                secundaryButtonFromHeader.Visibility = ViewStates.Invisible;

            me = this;
            account = GetAccount();
            id = Intent.GetIntExtra("id", -1);
            syncAppointment = Intent.GetBooleanExtra("syncappointment", false);

            // Only practitioners see client details, so only they get tap-to-call on the name and
            // the number.
            if (account.IsPractitioner)
            {
                name.Click += CallPhone;
                clientPhone.Click += CallPhone;
            }

            _content.FindViewById<ImageButton>(Resource.Id.notification_button).Click += (s, e) =>
            {
                StartActivity(typeof(NotificationSettings));
            };

            // kleur op basis van settings
            FindViewById<LinearLayout>(Resource.Id.container_notification).SetBackgroundColor(HeaderBackgroundColor);

            LinearLayout notificationRowLayout = FindViewById<LinearLayout>(Resource.Id.notification_row_layout);
            // Clients get a tappable notification row in the header colour; for practitioners the
            // row is removed and only the notification button opens the settings.
            if (!account.IsPractitioner)
            {
                notificationRowLayout.SetBackgroundColor(HeaderBackgroundColor);
                notificationRowLayout.Clickable = true;
                notificationRowLayout.Click += (sender, e) =>
                {
                    StartActivity(typeof(NotificationSettings));
                };
            }
            else
            {
                notificationRowLayout.Visibility = ViewStates.Gone;
            }

            // Drawables are looked up by name at runtime because several of them depend on the
            // brand colour name. For example, colour "blue" gives "ic_persoon_blue". GetIdentifier
            // returns 0 when no such drawable exists.
            int drawableId = Resources.GetIdentifier("ic_tijd_white", "drawable", PackageName);
            FindViewById<ImageView>(Resource.Id.imageview_timeIcon).SetImageDrawable(ContextCompat.GetDrawable(this, drawableId));
            
            drawableId = Resources.GetIdentifier("ic_reminder_white", "drawable", PackageName);
            FindViewById<ImageView>(Resource.Id.imageview_reminderIcon).SetImageDrawable(ContextCompat.GetDrawable(this, drawableId));
            
            drawableId = Resources.GetIdentifier("ic_persoon_" + AppConfig.Current.GetBrand2ColorName(), "drawable", PackageName);
            FindViewById<ImageView>(Resource.Id.imageView_practitionerIcon).SetImageDrawable(ContextCompat.GetDrawable(this, drawableId));
            
            drawableId = Resources.GetIdentifier("ic_contact_" + AppConfig.Current.GetBrand2ColorName(), "drawable", PackageName);
            iconRescheduleAppointment = FindViewById<ImageView>(Resource.Id.image_view_icon_reschedule_appointment);
            iconRescheduleAppointment.SetImageDrawable(ContextCompat.GetDrawable(this, drawableId));

            var addressLayout = FindViewById<LinearLayout>(Resource.Id.text_address_Layout);
            addressLayout.Clickable = true;
            addressLayout.Click += GoogleMapsButtonClicked;

            appointmentMoveContainer = FindViewById<LinearLayout>(Resource.Id.layout_move_appointment_text);
            appointmentMoveContainer.Clickable = true;
            appointmentMoveContainer.Click += (sender, e) => {
                // A movable appointment opens the move screen with its id, and anything else opens
                // the contact screen. The progress dialog shown here is cleared by HideProgress in
                // OnResume when the user comes back.
                if (appointment.IsMovable)
                {
                    // The loading dialog is shown only while MoveAppointmentActivity.MoveAppPage
                    // is still null, that is, while the move screen has nothing ready to show yet.
                    if (MoveAppointmentActivity.MoveAppPage == null)
                    {
                        ShowProgress(TranslationManager.Translate("Move Appointment Title"),
                                TranslationManager.Translate("Loading"));
                    }
                    Intent intent = new Intent();
                    intent.SetClass(this, typeof(MoveAppointmentActivity));
                    intent.PutExtra("id", appointment.Id);
                    StartActivity(intent);
                }
                else
                {
                    StartActivity(typeof(Contact));
                }
            };

            iconLocation = FindViewById<ImageView>(Resource.Id.image_view_icon_location);
            iconLocation.SetImageDrawable(ContextCompat.GetDrawable(this, Resources.GetIdentifier("ic_locatie_" + AppConfig.Current.GetBrand2ColorName(), "drawable", PackageName)));

            iconRescheduleAppointment.Clickable = true;
            iconRescheduleAppointment.Click += (sender, e) =>
            {
                StartActivity(typeof(Contact));
            };

            Color colorWhite = AppConfig.Current.GetWhiteColorRGB();
            FindViewById<TextView>(Resource.Id.textview_timeSpan).SetTextColor(colorWhite);
            FindViewById<TextView>(Resource.Id.textview_reminder).SetTextColor(colorWhite);
            textviewDepartMessage = FindViewById<TextView>(Resource.Id.textview_depart_message);
            textviewDepartMessage.SetTextColor(colorWhite);

            appointmentLocation = FindViewById<TextView>(Resource.Id.appointment_location);
            appointmentLocation.SetTextColor(Color.Black);
            TextView appointmentMove = FindViewById<TextView>(Resource.Id.textview_appointment_move);
            appointmentMove.SetTextColor(Color.Black);
            appointmentMove.Text = TranslationManager.Translate("Move Appointment Title");

            appointmentMoveText = FindViewById<TextView>(Resource.Id.textview_appointment_move_text);
            appointmentMoveText.SetTextColor(Color.Black);

            // Practitioners cannot move appointments themselves, so the self-service move row is
            // removed for them.
            if (account.IsPractitioner)
            {
                appointmentMoveContainer.Visibility = ViewStates.Gone;
            }

            // The Completed event may fire off the UI thread, so the refresh is posted to it.
            // OnResume also calls UpdateScreenData, so the screen draws from stored data first and
            // again after the sync.
            var dataManager = new SyncDataManager(account);
            dataManager.Completed += (a, b) => RunOnMyUIThread(() => UpdateScreenData());
            dataManager.Sync(SyncFlags.Appointments, new TimeSpan(0, 10, 0));
        }

        #region details options
        private void BtnOverrideToVideo_TouchUpInside(object sender, EventArgs e)
        {
            // Asks for confirmation and, only on OK, posts override=true for this appointment on a
            // worker task.
            ShowSimpleAlert("Afspraaktype aanpassen?", "De cliënt ontvangt een nieuwe afspraakbevestiging met instructies voor videobellen.", "OK", "Annuleren", async () =>
            {
                await Task.Run(() =>
                {
                    Dictionary<string, object> data = new Dictionary<string, object>();
                    data.Add("override", "true");

                    AdvanchedWebClient.GetJson<Appointment3>(account, AppConfig.Current.ServerUrl + AppConfig.Current.BaseUrlV1 + $"/appointment/{appointment.Id}/override",
                        (th, args) =>
                        {
                            GaltatoToast.ShowToast(this, "Aangepast", ToastType.Notify);
                            appointment.LocationType = AppointmentLocationType.eConsult;
                            AppointmentManager.Save(account, appointment, true);
                            UpdateScreenData();
                        }, (th, args) =>
                        {
                            // Only a JsonError reply produces the failure toast; other failures
                            // end without feedback.
                            if (args.Object is JsonError)
                                GaltatoToast.ShowToast(this, "Mislukt", ToastType.Error);
                        }, AdvanchedWebClient.HttpMethod.POST, data,
                        success202: true);
                });
            });
        }
        #endregion

        private void ButtonStartVideoCall_Click(object sender, EventArgs e)
        {
            // The button is only visible for video appointments, but a null appointment or another
            // location type still returns here before anything starts.
            if (appointment == null || appointment.LocationType != AppointmentLocationType.eConsult)
                return;

            // Keeps the screen awake on this window before handing over to the call screen.
            Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);

            Intent intent = new Intent();
            intent.SetClass(me, typeof(VideoCallActivity));
            intent.PutExtra("id", appointment.Id);
            StartActivity(intent);
        }

        /// <summary>
        /// Chooses which number to dial. With both mobile and landline present, the user picks one
        /// in a bottom sheet. With only one present, that number is dialled directly. With neither,
        /// nothing happens.
        /// </summary>
        protected void CallPhone(Object sender, EventArgs args)
        {
            if (appointment == null)
                return;

            if (!string.IsNullOrWhiteSpace(appointment.ClientMobile) && !string.IsNullOrWhiteSpace(appointment.ClientPhone))
            {
                ShowDialogNotificationAction(appointment.ClientMobile, appointment.ClientPhone);
            }
            else if (!string.IsNullOrWhiteSpace(appointment.ClientMobile))
            {
                CallPhone(appointment.ClientMobile);
            }
            else if (!string.IsNullOrWhiteSpace(appointment.ClientPhone))
            {
                CallPhone(appointment.ClientPhone);
            }
        }

        /// <summary>
        /// Opens the phone dialer with the number filled in, for example "tel:" followed by the
        /// number. ActionDial does not place the call; the user still confirms it.
        /// </summary>
        protected void CallPhone(string phone)
        {
            if (String.IsNullOrEmpty(phone) == false)
            {
                var uri = Android.Net.Uri.Parse(String.Format("tel:{0}", phone));
                var intent = new Intent(Intent.ActionDial);
                intent.SetData(uri);
                StartActivity(intent);
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            // rootView is only looked up here, so it stays null if OnStart never ran; OnDestroy
            // allows for that with a null-conditional dispose.
            rootView = _content.FindViewById<RelativeLayout>(Resource.Id.rootview);

            practice = account.GetPractice();

            // Runs only when the caller asked for a fresh copy of this single appointment, and
            // redraws the screen once that sync completes.
            if (syncAppointment)
            {
                var sync = new SyncDataManager(account);
                sync.Completed += (o, args) =>
                {
                    UpdateScreenData();
                };
                sync.Sync(SyncFlags.SingleAppointment);
            }
        }

        /// <summary>
        /// Returns the currently shown appointment, or null before the first UpdateScreenData has
        /// loaded one.
        /// </summary>
        public Appointment3 GetAppointment()
        {
            return appointment;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Clears any progress dialog left from launching the move or FAQ screens before this
            // activity came back to the front.
            HideProgress();

            // lockscreenOpen comes from the base class; while it is set the refresh is skipped,
            // and the data is reloaded on a later resume.
            if (lockscreenOpen)
                return;
            UpdateScreenData();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Releases the managed wrappers of the two views held in fields; the null-conditional
            // covers views that were never assigned.
            var toBeDisposed = new List<IDisposable>
            {
                scrollView,
                rootView
            };
            foreach (var item in toBeDisposed)
            {
                item?.Dispose();
            }
        }

        protected void UpdateScreenData()
        {
            // Settings are read before the appointment, so the rendering below sees the current
            // reminder preferences.
            settings = SettingsManager.Get(account);

            if (id > 0)
            {
                // Read synchronously from local storage. The field is set before the background
                // task starts, so click handlers can use it straight away.
                appointment = AppointmentManager.Get(account, id);

                // The local copy is drawn first and, for video appointments, the server copy is
                // fetched and drawn afterwards, so the screen fills quickly and is then refreshed.
                // This work runs on a long-running task so the blocking web call stays off the UI
                // thread.
                Task.Factory.StartNew(async () =>
                {
                    // Stops work for an activity that is already closing before it touches views.
                    if (IsFinishing)
                        return;

                    LoadAppointmentToScreen(appointment);

                    if (appointment?.LocationType == AppointmentLocationType.eConsult)
                    {
                        Appointment3 serverAppointment = null;
                        await Task.Run(() =>
                        {
                            // synchrone: true makes GetJson handle the reply before returning,
                            // which is why serverAppointment can be read as soon as Task.Run
                            // completes.
                            AdvanchedWebClient.GetJson<Appointment3>(account, AppConfig.Current.ServerUrl + AppConfig.Current.BaseUrlV1 + "/appointment/" + appointment.Id,
                                (th, args) =>
                                {
                                    if (args.Object is Appointment3)
                                        serverAppointment = args.Object as Appointment3;
                                },
                                (th, args) =>
                                {
                                }, synchrone: true);
                        });

                        // The reply has been handled when Task.Run ends. If the request fails, or
                        // returns something other than an appointment, the locally stored version
                        // stays on screen.
                        if (serverAppointment != null)
                        {
                            // The server copy is saved so later local reads and the call screen
                            // see the same data, including token values.
                            AppointmentManager.Save(account, serverAppointment, true);
                            // The call button and the call read the field, so it takes the new token too.
                            appointment = serverAppointment;
                            LoadAppointmentToScreen(serverAppointment);
                        }
                    }
                }, TaskCreationOptions.LongRunning);
            }
        }

        /// <summary>
        /// Location and practitioner are resolved on the calling thread before any view work. All
        /// view changes are then posted to the UI thread in a single block. A null appointment
        /// leaves the screen untouched.
        /// </summary>
        private void LoadAppointmentToScreen(Appointment3 appointment)
        {
            var location = appointment?.GetLocation();
            var practitioner = appointment?.GetPractitioner(account);

            if (appointment != null)
            {
                RunOnMyUIThread(() =>
                {
                    if(settings != null)
                    {
                        // With departure reminders on, the text shows the reminder lead time from
                        // the settings, formatted by MinutesToTime with the "Before departure"
                        // text as suffix.
                        if (settings.DepartureReminderApp)
                        {
                            textviewDepartMessage.Text = settings.DepartureTime.MinutesToTime(TranslationManager.Translate("Before departure"));
                        }
                        else
                        {
                            textviewDepartMessage.Text = TranslationManager.Translate("No departure reminder set");
                        }
                    }

                    scrollView.Visibility = ViewStates.Visible;
                    string title = appointment.StartDate.ToMyLongDate().ToUpperFirstChar();
                    // The translated "Appointment date at" text is a format string: {0} receives
                    // the long date with its first letter upper-cased, and {1} the short start
                    // time.
                    title = string.Format(TranslationManager.Translate("Appointment date at"), title, appointment.StartDate.ToMyShortTime());
                    _content.FindViewById<TextView>(Resource.Id.textview_day).SetText(title, TextView.BufferType.Normal);
                    TextView textviewDuration = _content.FindViewById<TextView>(Resource.Id.textview_duration);
                    // A duration of zero or less hides the duration line instead of showing zero.
                    if (appointment.Duration > 0)
                    {
                        textviewDuration.Text = $"{TranslationManager.Translate("Duration")}: {appointment.Duration.MinutesToTime("")}";
                        textviewDuration.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        textviewDuration.Visibility = ViewStates.Gone;
                    }

                    var roomtextview = this.FindViewById<TextView>(Resource.Id.appointment_room);
                    if (!string.IsNullOrWhiteSpace(appointment.Room))
                    {
                        roomtextview.Text = TranslationManager.Translate("Room") + " " + appointment.Room;
                        roomtextview.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        roomtextview.Visibility = ViewStates.Gone;
                    }

                    var location_textview = this.FindViewById<TextView>(Resource.Id.appointment_location);
                    // The enum name is only a fallback; each branch below overwrites it for the
                    // Practice, eConsult and client-address cases.
                    location_textview.Text = appointment.LocationType.ToString();
                    appointmentAddress = this.FindViewById<TextView>(Resource.Id.text_address);
                    if (appointment.LocationType == AppointmentLocationType.Practice)
                    {
                        // A practice appointment without a resolved location shows the translated
                        // unknown-location text in grey and an empty address.
                        if (location != null)
                        {
                            location_textview.Text = location.Name;
                            appointmentAddress.Text = location.GetAddress("\n");
                        }
                        else
                        {
                            location_textview.Text = TranslationManager.Translate("Unknown location");
                            appointmentAddress.Text = "";
                            location_textview.SetTextColor(Color.Gray);
                        }
                    }
                    else if (appointment.LocationType == AppointmentLocationType.eConsult)
                    {
                        if (iconLocation != null)
                            iconLocation.SetImageResource(this.Resources.GetIdentifier(string.Format("ic_afspraken_{0}_{1}", AppConfig.Current.GetBrand2ColorName(), (int)appointment.LocationType), "drawable", PackageName));
                        location_textview.Text = TranslationManager.Translate("Appointment VideoCalling");
                        appointmentAddress.Text = TranslationManager.Translate("Appointment About VideoCalling");
                    }
                    else
                    {
                        string address = appointment.GetClientAddress(true);

                        // Any client address containing "onbekend", in any letter case, is treated
                        // as unknown. The location text is then greyed out and disabled, and the
                        // address is cleared.
                        if (address.ToLower().IndexOf("onbekend", StringComparison.InvariantCulture) > -1)
                        {
                            location_textview.Text = TranslationManager.Translate("Unknown location");
                            appointmentAddress.Text = "";
                            location_textview.Enabled = false;
                            location_textview.SetTextColor(Color.Gray);
                        }
                        else
                        {
                            location_textview.Text = TranslationManager.Translate("Location at client address");
                            appointmentAddress.Text = address;
                        }
                    }

                    // Practitioners see the client's name and one number, with the mobile number
                    // taking priority over the landline. Clients see the practitioner's name and
                    // no number.
                    if (account.IsPractitioner)
                    {
                        name.Text = appointment.ClientName;
                        clientPhone.Visibility = ViewStates.Gone;

                        if (!string.IsNullOrWhiteSpace(appointment?.ClientMobile))
                        {
                            clientPhone.Text = appointment.ClientMobile;
                            clientPhone.Visibility = ViewStates.Visible;
                        }
                        else if (!string.IsNullOrWhiteSpace(appointment?.ClientPhone))
                        {
                            clientPhone.Text = appointment.ClientPhone;
                            clientPhone.Visibility = ViewStates.Visible;
                        }
                    }
                    else
                    {
                        name.Text = appointment.PractitionerName;
                        clientPhone.Visibility = ViewStates.Gone;
                    }

                    // An appointment that was already moved loses the move row.
                    if (appointment.IsMoved)
                    {
                        appointmentMoveContainer.Visibility = ViewStates.Gone;
                    }
                    // A movable appointment gets the self-service move text and the appointment
                    // icon instead of the contact icon.
                    if (appointment.IsMovable)
                    {
                        appointmentMoveText.Text = TranslationManager.Translate("Move Appointment SelfService");
                        iconRescheduleAppointment.SetImageDrawable(ContextCompat.GetDrawable(this, Resources.GetIdentifier("ic_afspraken_" + AppConfig.Current.GetBrand2ColorName(), "drawable", PackageName)));
                    }
                    // Runs last in the UI block, so its video-call settings override the location
                    // texts and icons set above.
                    ChangeItemsForVideoCalling();
                });

                // Called outside the UI block, on the calling thread; the download callbacks post
                // their own view changes to the UI thread.
                if (practitioner != null) DownloadPractitionerPhoto(practitioner);
            }
        }

        /// <summary>
        /// Reads the appointment field rather than a parameter. After a server reload, the field
        /// has already been set to the server copy, so the button state uses the newest token
        /// values.
        /// </summary>
        private void ChangeItemsForVideoCalling()
        {
            if (appointment == null)
                return;

            if (appointment.LocationType == AppointmentLocationType.eConsult)
            {
                Title = TranslationManager.Translate("Appointment VideoCalling");
            }
            else
            {
                Title = TranslationManager.Translate("Appointment title");
            }

            if (buttonStartVideoCall != null)
            {
                StyleButton(this, buttonStartVideoCall);
                buttonStartVideoCall.Visibility = appointment.LocationType == AppointmentLocationType.eConsult ? ViewStates.Visible : ViewStates.Gone;
                int duration = appointment.Duration;
                // A missing duration counts as 50 minutes for the call window and for the
                // no-connection toast below.
                if (duration == 0)
                    duration = 50;

                if (appointment.LocationType == AppointmentLocationType.eConsult)
                {
                    // The call window comes from the token TTL in seconds when it is set,
                    // otherwise from twice the duration. For example, a TTL of 3600 gives 60
                    // minutes, and a TTL of 0 with a duration of 30 gives 60 minutes.
                    int callDurationMinutes = appointment.TwilioAccessTokenTTL > 0 ? appointment.TwilioAccessTokenTTL / 60 : duration * 2;

                    // The button is enabled once the current Unix time in UTC has reached the
                    // token's not-before value, and until the start time plus the call window has
                    // passed. For example, with a 10:00 start and 60 minutes, it is enabled until
                    // 11:00 local time.
                    if (DateTime.Now.ToUniversalTime().ToUnixTimestamp() >= appointment.TwilioAccessTokenNBF && DateTime.Now < appointment.StartDate.Add(new TimeSpan(0, callDurationMinutes, 0)))
                    {
                        buttonStartVideoCall.Enabled = true;
                    }
                    else
                    {
                        buttonStartVideoCall.Enabled = false;
                    }

                    // Inside the window but without a token the call cannot connect, so the button
                    // is disabled again.
                    if (buttonStartVideoCall.Enabled && string.IsNullOrWhiteSpace(appointment.TwilioAccessToken))
                    {
                        buttonStartVideoCall.Enabled = false;

                        // The toast appears only from 15 minutes before the start until the end of
                        // the appointment's duration, so a missing token outside that time stays
                        // silent.
                        if (DateTime.Now > appointment.StartDate.Subtract(new TimeSpan(0, 15, 0)) && DateTime.Now < appointment.StartDate.Add(new TimeSpan(0, duration, 0)))
                        {
                            GaltatoToast.ShowToast(this, "Er is geen verbinding mogelijk met videobellen. Als dit probleem zich blijft voordoen ga dan naar instellingen > alle gegevens verversen en probeer het opnieuw.");
                        }
                    }
                }
            }

            // Video appointments hide the move-to-video options and show the video icon, texts and
            // start-button label.
            if (appointment.LocationType == AppointmentLocationType.eConsult)
            {
                appointmentOptions.Visibility = ViewStates.Gone;

                if (iconLocation != null)
                {
                    iconLocation.SetImageResource(this.Resources.GetIdentifier("ic_afspraken_" + AppConfig.Current.GetBrand2ColorName() + "_3", "drawable", PackageName));
                }
                if (appointmentLocation != null)
                {
                    appointmentLocation.Text = TranslationManager.Translate("Appointment VideoCalling");
                }
                if (appointmentAddress != null)
                {
                    appointmentAddress.Text = TranslationManager.Translate("Appointment About VideoCalling");
                }
                if (buttonStartVideoCall != null)
                {
                    buttonStartVideoCall.Text = TranslationManager.Translate("Appointment Start VideoCall");
                }
                if (textviewDepartMessage != null)
                {
                    // With no settings loaded the expression evaluates to true, so the reminder is
                    // shown as on.
                    if (settings?.EConsultReminder ?? true == true)
                    {
                        textviewDepartMessage.Text = string.Format(TranslationManager.Translate("Appsointment Setting Videocalling"), TranslationManager.Translate("Aan"));
                    }
                    else
                    {
                        textviewDepartMessage.Text = string.Format(TranslationManager.Translate("Appsointment Setting Videocalling"), TranslationManager.Translate("Uit"));
                    }
                }
            }
            else
            {
                // The switch-to-video options show only to practitioners, and only for
                // appointments that have not started yet.
                if (layoutMoveAppointment != null && account?.IsPractitioner == true && appointment.StartDate > DateTime.Now)
                {
                    appointmentOptions.Visibility = ViewStates.Visible;
                }
                else
                {
                    appointmentOptions.Visibility = ViewStates.Gone;
                }

                if (iconLocation != null)
                {
                    iconLocation.SetImageResource(this.Resources.GetIdentifier("ic_locatie_" + AppConfig.Current.GetBrand2ColorName(), "drawable", PackageName));
                }
            }
        }

        #region Pract photo
        /// <summary>
        /// Requests the photo at 200 dp in both directions, converted to pixels and passed in the
        /// query string. A successful download shows the image and a failed one hides it; both
        /// results are posted to the UI thread.
        /// </summary>
        private void DownloadPractitionerPhoto(Practitioner practitioner)
        {
            if (practitioner != null && !String.IsNullOrEmpty(practitioner.PictureUrl))
            {
                var width = ScreenUtils.DpToPixels(200);
                var height = ScreenUtils.DpToPixels(200);
                AdvanchedWebClient.GetImage(
                    account,
                    Webservice.ServerUrl + practitioner.PictureUrl + "?width=" + width + "&height=" + height,
                    (sender, args) =>
                    {
                        RunOnMyUIThread(() =>
                        {
                            // An empty or missing body leaves the image view as it was.
                            if (args.Data != null && args.Data.Length > 0)
                            {
                                // The bitmap wrapper is disposed when this block ends, after it
                                // has been handed to the image view.
                                using (Bitmap image = Graphics.ReadBitmap(args.Data, false))
                                {
                                    try
                                    {
                                        var imgView = this.FindViewById<ImageView>(Resource.Id.imageView_practitioner);
                                        imgView.SetImageBitmap(image);
                                        imgView.Visibility = ViewStates.Visible;
                                    }
                                    catch (ArgumentException)
                                    {
                                        // ignored
                                    }
                                }
                            }
                        });
                    },
                    (sender, args) =>
                    {
                        RunOnMyUIThread(() =>
                        {
                            this.FindViewById<ImageView>(Resource.Id.imageView_practitioner).Visibility = ViewStates.Gone;
                        });
                    },
                    false,
                    true,
                    "practitionerPhoto");
            }
            else
            {
                // This runs on LoadAppointmentToScreen's background task, so the view is changed on the UI thread.
                RunOnMyUIThread(() =>
                {
                    this.FindViewById<ImageView>(Resource.Id.imageView_practitioner).Visibility = ViewStates.Gone;
                });
            }
        }
        #endregion

        #region googlemaps
        /// <summary>
        /// The address row opens the video-calling FAQ for video appointments, and a map app
        /// otherwise.
        /// </summary>
        private void GoogleMapsButtonClicked(object sender, EventArgs e)
        {
            if (appointment == null)
                return;

            if (appointment.LocationType == AppointmentLocationType.eConsult)
            {
                // This progress dialog is cleared by HideProgress when OnResume runs after
                // returning from the FAQ.
                ShowProgress(TranslationManager.Translate("Menu FAQ"),
                        TranslationManager.Translate("Loading"));

                Intent intentFaq = new Intent();
                intentFaq.PutExtra("fromHome", true);
                intentFaq.PutExtra("public", false);
                intentFaq.PutExtra("faq_label", "videobellen");

                intentFaq.SetClass(this, typeof(FAQ));
                this.StartActivity(intentFaq);
                return;
            }

            var location = appointment.GetLocation();

            // A practice appointment without a resolved location has no address to search for, so
            // nothing opens.
            if (appointment.LocationType == AppointmentLocationType.Practice && location == null)
                return;

            // A geo URI with 0,0 coordinates and a q search text lets the map app find the place
            // from the address alone.
            var geoUri = "geo:0,0?q={0}";
            if (appointment.LocationType == AppointmentLocationType.Practice && location != null)
            {
                geoUri = string.Format(geoUri, System.Net.WebUtility.UrlEncode(location.GetAddress("\n")));
            }
            else
            {
                // Anything other than a resolved practice location, including client-address
                // appointments, searches for the client address as street, house number and city.
                geoUri = string.Format(geoUri, System.Net.WebUtility.UrlEncode($"{appointment.ClientAddress} {appointment.ClientHouseNumber}, {appointment.ClientCity}"));
            }
            // The address is URL-encoded, so the geo query survives URI parsing. For example,
            // "Main St 5,\nTown" becomes "Main+St+5%2C%0ATown".
            geoUri = geoUri.Replace(" ", "+");
            var uri = Android.Net.Uri.Parse(geoUri);
            // ActionView with a geo URI lets Android choose an installed app that handles map
            // locations.
            var intent = new Intent(Intent.ActionView, uri);
            this.StartActivity(intent);
        }
        #endregion

        /// <summary>
        /// Builds a bottom sheet with one row per number and a cancel row. A tap or long press on a
        /// number dials it through CallPhone and closes the sheet, and cancel only closes it.
        /// </summary>
        private void ShowDialogNotificationAction(string mobile, string landline)
        {
            try
            {
                View view = LayoutInflater.Inflate(Resource.Layout.alert_notification_action, null);
                mBottomDialogNotificationAction = new BottomSheetDialog(this);
                mBottomDialogNotificationAction.SetContentView(view);
                mBottomDialogNotificationAction.Show();

                // The sheet's content frame background is removed, so only the inflated layout's
                // own background is drawn.
                View contentFrame = mBottomDialogNotificationAction.FindViewById<AndroidX.AppCompat.Widget.ContentFrameLayout>(Android.Resource.Id.Content);
                if (contentFrame != null)
                {
                    contentFrame.Background = null;
                }

                //"Mobiel" | "Vast"
                TextView actionMobile = mBottomDialogNotificationAction.FindViewById<TextView>(Resource.Id.action_mobile);
                // Each number row is wired only if the layout contains it.
                if (actionMobile != null)
                {
                    actionMobile.Text = $"Mobiel {mobile}";
                    actionMobile.LongClick += (a, b) =>
                    {
                        CallPhone(mobile);
                        mBottomDialogNotificationAction.Dismiss();
                    };
                    actionMobile.Click += (a, b) =>
                    {
                        CallPhone(mobile);
                        mBottomDialogNotificationAction.Dismiss();
                    };
                }

                TextView actionLandline = mBottomDialogNotificationAction.FindViewById<TextView>(Resource.Id.action_landline);
                if (actionLandline != null)
                {
                    actionLandline.Text = $"Vast {landline}";
                    actionLandline.LongClick += (a, b) =>
                    {
                        CallPhone(landline);
                        mBottomDialogNotificationAction.Dismiss();
                    };
                    actionLandline.Click += (a, b) =>
                    {
                        CallPhone(landline);
                        mBottomDialogNotificationAction.Dismiss();
                    };
                }

                // Any exception from inflating or wiring the sheet, including a missing cancel
                // row, is caught below and not reported, and the rest of the sheet is not wired.
                View actionAnnuleren = mBottomDialogNotificationAction.FindViewById<TextView>(Resource.Id.action_annuleren);
                actionAnnuleren.Click += (a, b) =>
                {
                    mBottomDialogNotificationAction.Dismiss();
                };
            }
            catch (Exception)
            {

            }
        }
    }
}
