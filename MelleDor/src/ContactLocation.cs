/*
 * Shows one practice location's name, address, phone, email, website, WhatsApp number, opening
 * hours and a map marker, and turns each filled-in row into a tap target that hands off to another
 * app through an Intent. OnCreate gets the location id from the launching intent. It takes the
 * location from the static Location field if a caller set it, or else loads it by id, and it
 * finishes early when the id, the location or the active account is missing. Website and WhatsApp
 * data come from the account's practice, not from the location. The map fragment is added at the
 * end of OnCreate, and OnMapReady runs later through the nested MyOnMapReady callback to place the
 * marker and camera.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using MelleDor.Core;
using MelleDor.Core.Model;
using LorroTiaLocalization;
using MelleDor.Activities;
using MelleDor.BL.Managers;
using MelleDor.Helpers;
using Android.Webkit;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using Android.Graphics;
using Android.Net;

namespace MelleDor
{
    /// <summary>
    /// Activity showing the contact details, opening hours and map of a practice location.
    /// </summary>
    [Activity(Label = "Location title", Theme = "@style/Theme.MyTheme", Icon = "@drawable/icon", ConfigurationChanges = Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenLayout | Android.Content.PM.ConfigChanges.ScreenSize)]
    [Security(Level = AccessLevel.Authenticated)]
    [Menu(MenuVisible = true, MenuIsBack = false)]
    public class ContactLocation : BaseActivity, INavigationBarActivity
    {
        /// <summary>
        /// Static hand-off slots set by a caller before starting this activity: OnCreate uses
        /// Location instead of a lookup by id and then resets it to null, while Practice is only
        /// read here, so a value once set keeps the practice row visible in later instances.
        /// </summary>
        public static Location Location;
        public static Practice Practice;
        /// <summary>
        /// Created at the end of OnCreate and disposed in OnDestroy; map stays null until
        /// OnMapReady has run.
        /// </summary>
        private MapFragment mapView;
        private GoogleMap map;

        private TextView locationName;
        private TextView address;
        private TextView phone;
        private TextView email;
        private TextView website;
        private TextView openingHoursLabel;

        private TextView practiceName;
        private TextView labelPractice;
        private TextView whatsapp;
        private WebView openingHours;
        private TableRow rowAddress;
        private TableRow rowPhone;
        private TableRow rowEmail;
        private TableRow rowWebsite;
        private TableRow rowPractice;
        private TableRow rowWhatsApp;
        /// <summary>
        /// The location this instance shows; click handlers, OnMapReady and OpenLocation read it
        /// after OnCreate has returned.
        /// </summary>
        private Location location;

        private Account account;

        private int locationId;

        private MySlidingPanelLayout _slidingLayout;
        private LinearLayout _menu;
        private ViewGroup _content;

        /// <summary>
        /// When non-null, the DrawerClosed handler in SetContentView starts this intent, finishes
        /// the activity and resets the field to null.
        /// </summary>
        private Android.Content.Intent menuIntentAfterClosed = null;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Goes through the override below, which inflates either this layout or the sliding
            // menu template, depending on IsMenuEnabled.
            SetContentView(Resource.Layout.FragmentLocationDetails);

            // The "lock_portrait" flag is read from private preferences named after the package
            // and defaults to false; SensorPortrait still allows both upright and upside-down
            // portrait.
            if (GetSharedPreferences(PackageName, FileCreationMode.Private).GetBoolean("lock_portrait", false))
            {
                RequestedOrientation = Android.Content.PM.ScreenOrientation.SensorPortrait;
            }

            InitializeHeaderTitle(false);

            // -1 is the value returned when the launching intent has no "location" extra, so such
            // a launch finishes the activity at once.
            var locationId = Intent.GetIntExtra("location", -1);

            if (locationId == -1)
            {
                Finish();
                return;
            }
            else
            {
                this.locationId = locationId;
            }
            // Several of these lookups are guarded by null checks further down before their views
            // are used.
            this.practiceName = GetContentView().FindViewById<TextView>(Resource.Id.tv_practice_name);
            this.labelPractice = GetContentView().FindViewById<TextView>(Resource.Id.practice);
            this.locationName = GetContentView().FindViewById<TextView>(Resource.Id.tv_location_name);
            this.address = GetContentView().FindViewById<TextView>(Resource.Id.tv_address);
            this.phone = GetContentView().FindViewById<TextView>(Resource.Id.tv_phone);
            this.email = GetContentView().FindViewById<TextView>(Resource.Id.tv_email);
            this.website = GetContentView().FindViewById<TextView>(Resource.Id.tv_website);
            this.whatsapp = GetContentView().FindViewById<TextView>(Resource.Id.tv_whatsapp);
            this.openingHours = GetContentView().FindViewById<WebView>(Resource.Id.opening_hours);
            this.openingHoursLabel = GetContentView().FindViewById<TextView>(Resource.Id.openingHoursLabel);

            this.rowAddress = GetContentView().FindViewById<TableRow>(Resource.Id.row_address);
            this.rowPhone = GetContentView().FindViewById<TableRow>(Resource.Id.row_phone);
            this.rowEmail = GetContentView().FindViewById<TableRow>(Resource.Id.row_email);
            this.rowWebsite = GetContentView().FindViewById<TableRow>(Resource.Id.row_website);
            this.rowPractice = GetContentView().FindViewById<TableRow>(Resource.Id.row_practice);
            this.rowWhatsApp = GetContentView().FindViewById<TableRow>(Resource.Id.row_whatsapp);


            // ToUpperInvariant keeps the upper-casing independent of the device culture's casing
            // rules.
            GetContentView().FindViewById<TextView>(Resource.Id.tv_locationinfo_label).Text = TranslationManager.Translate("Location Header").ToUpperInvariant();
            GetContentView().FindViewById<TextView>(Resource.Id.tv_contact_label).Text = TranslationManager.Translate("Contact Header").ToUpperInvariant();

            TextView lbl_locationtitle = FindViewById<TextView>(Resource.Id.locationstitle);
            TextView lblAdress = FindViewById<TextView>(Resource.Id.tv_label_address);
            TextView lblPhone = FindViewById<TextView>(Resource.Id.tv_label_phone);
            TextView lblEmail = FindViewById<TextView>(Resource.Id.tv_label_email);
            TextView lblWebsite = FindViewById<TextView>(Resource.Id.tv_label_website);
            TextView lblWhatsapp = FindViewById<TextView>(Resource.Id.tv_label_whatsapp);

            this.labelPractice.Text = TranslationManager.Translate("LocationPracticeLabel");
            lbl_locationtitle.Text = TranslationManager.Translate("Location title");
            lblAdress.Text = TranslationManager.Translate("Address Label");
            lblPhone.Text = TranslationManager.Translate("Phone Label");
            lblEmail.Text = TranslationManager.Translate("Email Label");
            lblWebsite.Text = TranslationManager.Translate("Website Label");
            lblWhatsapp.Text = TranslationManager.Translate("WhatsApp");
            this.openingHoursLabel.Text = TranslationManager.Translate("Location Opening hours").ToUpperInvariant();

            account = AccountManager.GetActiveAccount();

            // The practice row follows the static Practice field, not the account's practice
            // fetched below.
            if (Practice == null)
            {
                this.rowPractice.Visibility = ViewStates.Gone;
            }
            else
            {
                this.practiceName.Text = Practice.Name;
                this.rowPractice.Visibility = ViewStates.Visible;
            }

            // Clearing the static slot after taking it means the next launch loads by id unless a
            // caller fills the slot again.
            if (Location != null)
            {
                this.location = Location;
                ContactLocation.Location = null;
            }
            else
            {
                this.location = LocationManager.Get(this.locationId);
            }

            // Both are needed below: the location for every field, and the account for the
            // practice that supplies the website and WhatsApp data.
            if (account == null || this.location == null)
            {
                this.Finish();
                return;
            }

            Practice practice = account.GetPractice();

            // ACTION_DIAL only opens the dialer with the number filled in, without placing a call;
            // the empty catch keeps a device with no dialer from crashing on the tap.
            if (this.rowPhone != null && !string.IsNullOrWhiteSpace(location.PhoneNumber))
            {
                this.rowPhone.Clickable = true;
                this.rowPhone.Click += (object sender, EventArgs e) =>
                {
                    var uriString = "tel:" + location.PhoneNumber;
                    Intent dialIntent = new Intent(Intent.ActionDial);
                    dialIntent.SetData(Android.Net.Uri.Parse(uriString));

                    try
                    {
                        StartActivity(dialIntent);
                    }
                    catch { }
                };
            }

            // The address goes in EXTRA_EMAIL as a one-element array with an empty subject and
            // body, and a chooser titled with the translated "Send Message" lets the user pick the
            // app.
            if (this.rowEmail != null && !string.IsNullOrWhiteSpace(location.Email))
            {
                this.rowEmail.Clickable = true;
                this.rowEmail.Click += (object sender, EventArgs e) =>
                {
                    var emailIntent = new Intent(Intent.ActionSend);
                    emailIntent.SetType("plain/text");
                    emailIntent.PutExtra(Intent.ExtraEmail, new string[] { location.Email });
                    emailIntent.PutExtra(Intent.ExtraSubject, "");
                    emailIntent.PutExtra(Intent.ExtraText, "");
                    StartActivity(Intent.CreateChooser(emailIntent, TranslationManager.Translate("Send Message")));
                };
            }

            if (this.rowAddress != null)
            {
                // If google maps url is filled in, link to it, otherwise remove image
                if (!string.IsNullOrWhiteSpace(location.GoogleMapsUri))
                {
                    // OpenLocation checks the URI again, so this handler only relays the tap.
                    this.rowAddress.Clickable = true;
                    this.rowAddress.Click += (object sender, EventArgs e) =>
                    {
                        this.OpenLocation();
                    };
                } else if (this.address != null)
                {
                    this.address.SetCompoundDrawables(null, null, null, null);
                }
            }

            // Tapping opens the practice's website URL with ACTION_VIEW in whatever app handles
            // it.
            if (this.rowWebsite != null && !string.IsNullOrWhiteSpace(practice.WebsiteUrl))
            {
                this.rowWebsite.Clickable = true;
                this.rowWebsite.Click += (object sender, EventArgs e) =>
                {
                    var uriString = practice.WebsiteUrl;
                    Intent webIntent = new Intent(Intent.ActionView);
                    webIntent.SetData(Android.Net.Uri.Parse(uriString));
                    StartActivity(webIntent);
                };
            }

            // Stays empty when there are no opening hours; in that case the WebView is hidden
            // below rather than loaded.
            var openingHoursHTML = "";

            if (!string.IsNullOrWhiteSpace(location.OpeningHours))
            {
                // The HTML comes from the location model using the given colour and numeric
                // arguments, then goes through ToSafeWebViewString before being handed to the
                // WebView.
                openingHoursHTML = location.GetOpeningHoursHtml("#ffffff", "#000000", 10, 14).ToSafeWebViewString();
            }

            // The bounds anchor the marker drawable at its bottom centre: for a 40×60 intrinsic
            // size they become (-20, -60, 20, 0). The drawable, canvas and bitmap are all disposed
            // when the using blocks end.
            using (var shadow = ContextCompat.GetDrawable(this, Resource.Drawable.maps_marker))
            {
                shadow.SetBounds(-shadow.IntrinsicWidth / 2, -shadow.IntrinsicHeight, shadow.IntrinsicWidth / 2,
                    0);
                using (var canvas = new Canvas())
                using (var bm = Bitmap.CreateBitmap(shadow.IntrinsicWidth, shadow.IntrinsicHeight,
                    Bitmap.Config.Argb8888))
                {
                    canvas.SetBitmap(bm);
                    shadow.Draw(canvas);
                }
            }

            locationName.SetText(location.Name, TextView.BufferType.Normal);
            address.SetText(location.GetAddress("\n"), TextView.BufferType.Normal);
            phone.SetText(location.PhoneNumber, TextView.BufferType.Normal);
            email.SetText(location.Email, TextView.BufferType.Normal);
            website.SetText(practice.WebsiteUrl, TextView.BufferType.Normal);
            // Label and WebView are shown or hidden together, keyed on the raw OpeningHours text
            // rather than on the generated HTML.
            if (this.openingHours != null && !string.IsNullOrWhiteSpace(location.OpeningHours))
            {
                this.openingHours.LoadData(openingHoursHTML, "text/html", "utf-8");
                this.openingHoursLabel.Visibility = ViewStates.Visible;
            } else
            {
                if (this.openingHours != null) {
                    this.openingHours.Visibility = ViewStates.Gone;
                }

                if (this.openingHoursLabel != null) {
                    this.openingHoursLabel.Visibility = ViewStates.Gone;
                }
            }

            // The row is shown only when a number exists and ContactWhatsapp is positive; with no
            // number at all its visibility is left as the layout sets it.
            if (!string.IsNullOrWhiteSpace(practice.WhatsappMobile))
            {
                if (!string.IsNullOrWhiteSpace(practice.WhatsappMobile) && practice.ContactWhatsapp > 0)
                {
                    this.rowWhatsApp.Visibility = ViewStates.Visible;

                    this.whatsapp.Text = "+" + practice.WhatsappMobile;
                    // The click is attached to the number's TextView rather than to the row.
                    this.whatsapp.Click += (sender, e) =>
                    {
                        var uri = Android.Net.Uri.Parse($"https://wa.me/{practice.WhatsappMobile.Replace(" ", "").TrimStart(new[] {'+'}).Replace("(","").Replace(")","")}");
                        if (uri == null) { return; }

                        var webIntent = new Intent(Intent.ActionView);
                        webIntent.SetData(uri);
                        StartActivity(webIntent);
                    };
                }
                else
                {
                    this.rowWhatsApp.Visibility = ViewStates.Gone;
                }
            }

            // This final pass hides each row whose value is blank, whatever click handling was set
            // up earlier; the address is rebuilt with the same "\n" separator used for display.
            this.rowAddress.Visibility = string.IsNullOrWhiteSpace(location.GetAddress("\n")) ? ViewStates.Gone : ViewStates.Visible;
            this.rowPhone.Visibility = string.IsNullOrWhiteSpace(location.PhoneNumber) ? ViewStates.Gone : ViewStates.Visible;
            this.rowEmail.Visibility = string.IsNullOrWhiteSpace(location.Email) ? ViewStates.Gone : ViewStates.Visible;
            this.rowWebsite.Visibility = string.IsNullOrWhiteSpace(practice.WebsiteUrl) ? ViewStates.Gone : ViewStates.Visible;
            this.mapView = MapFragment.NewInstance();

            // Commit schedules the fragment add into the Resource.Id.map container rather than
            // running it immediately.
            var fragmentTransaction = FragmentManager.BeginTransaction();
            fragmentTransaction.Add(Resource.Id.map, mapView);
            fragmentTransaction.Commit();
            // Subscribing before GetMapAsync ensures the handler is attached by the time the map
            // is delivered.
            MyOnMapReady readyCallback = new MyOnMapReady();
            readyCallback.MapReady += this.OnMapReady;

            mapView.GetMapAsync(readyCallback);
        }

        /// <summary>
        /// When the menu is enabled, the sliding template is inflated instead of layoutResID and
        /// _content points at the template's content group; otherwise the requested layout is used
        /// and _content is the window's standard content frame.
        /// </summary>
        public override void SetContentView(int layoutResID)
        {
            if (IsMenuEnabled(this))
            {
                base.SetContentView(Resource.Layout.SlidingMenuTemplate);
                ViewGroup rightContainer = FindViewById<ViewGroup>(Resource.Id.right_container);
                _content = rightContainer.FindViewById<ViewGroup>(Resource.Id.content);
                _slidingLayout = FindViewById<MySlidingPanelLayout>(Resource.Id.sliding_layout);
                _menu = FindViewById<LinearLayout>(Resource.Id.menu);

                // Navigation waits until the drawer has fully closed; the activity then finishes
                // with a fade transition, and the field is cleared so a later close does not start
                // it again.
                _slidingLayout.DrawerClosed += (object sender, AndroidX.DrawerLayout.Widget.DrawerLayout.DrawerClosedEventArgs e) =>
                {
                    if (menuIntentAfterClosed != null)
                    {
                        StartActivity(menuIntentAfterClosed);
                        this.Finish();
                        this.OverridePendingTransition(Resource.Animation.fade_in, Resource.Animation.fade_out);

                        menuIntentAfterClosed = null;
                    }
                };
            }
            else
            {
                base.SetContentView(layoutResID);
                _content = Window.DecorView.RootView.FindViewById<ViewGroup>(Android.Resource.Id.Content);
            }
        }


        /// <summary>
        /// The sender must be the MyOnMapReady instance, because the cast throws for anything else.
        /// The marker title falls back to a translated text when the name is null, and the address
        /// is the snippet. The camera animates to zoom level 15 centred on the marker.
        /// </summary>
        public void OnMapReady(object sender, EventArgs args)
        {
            MyOnMapReady ready = (MyOnMapReady)sender;
            this.map = ready.Map;
            var pos = new LatLng(location.Latitude, location.Longitude);
            this.map.AddMarker(new MarkerOptions()
                                .SetPosition(pos)
                                .SetTitle(location.Name ?? TranslationManager.Translate("Unknown location"))
                                .SetSnippet(location.GetAddress("\n"))
                                .SetIcon(Android.Gms.Maps.Model.BitmapDescriptorFactory.FromResource(Resource.Drawable.maps_marker)));
            // The marker opens the same URI as the address row; with no GoogleMapsUri the tap does
            // nothing.
            this.map.MarkerClick += (object a, GoogleMap.MarkerClickEventArgs b) =>
            {
                this.OpenLocation();
            };

            var cameraPosition = new CameraPosition.Builder()
                         .Target(pos)
                         .Zoom(15)
                         .Build();
            this.map.AnimateCamera(CameraUpdateFactory.NewCameraPosition(cameraPosition));
            this.map.UiSettings.ZoomControlsEnabled = true;
        }

        /// <summary>
        /// Shared by the address row and the map marker; does nothing when there is no location or
        /// no GoogleMapsUri.
        /// </summary>
        protected void OpenLocation()
        {
            if (location != null && !string.IsNullOrWhiteSpace(location.GoogleMapsUri))
            {
                string uriString = location.GoogleMapsUri;
                Intent intent = new Intent(Intent.ActionView);
                intent.SetData(Android.Net.Uri.Parse(uriString));
                StartActivity(intent);
            }
        }

        /// <summary>
        /// Null entries are skipped, which matters when OnCreate finished early, before the views
        /// or the map fragment were created.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            List<IDisposable> disposables = new List<IDisposable>()
            {
                this.mapView,
                this.locationName,
                this.address,
                this.phone,
                this.email,
                this.website,
                this.openingHoursLabel,
                this.openingHours,
                this.rowAddress,
                this.rowPhone,
                this.rowEmail,
                this.rowWebsite

            };

            foreach (IDisposable disposable in disposables)
            {
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        public bool GetMenuButtonIsBack()
        {
            return false;
        }

        /// <summary>
        /// Toggles the drawer, but only on API level 22 and up; below that it neither opens nor
        /// closes. It needs _slidingLayout, which is set only when SetContentView took the menu
        /// branch.
        /// </summary>
        public void OpenMenu()
        {
            if (!_slidingLayout.IsOpen)
            {
                if ((int)Build.VERSION.SdkInt >= 22)
                {
                    _slidingLayout.Open();
                }
            }
            else if ((int)Build.VERSION.SdkInt >= 22)
            {
                _slidingLayout.Close();
            }
        }


        /// <summary>
        /// Both button getters return null, meaning this screen supplies no menu or secondary
        /// button of its own.
        /// </summary>
        public virtual Button GetMenuButton()
        {
            return null;
        }

        public virtual Button GetSecondaryButton()
        {
            return null;
        }

        /// <summary>
        /// Left empty, so calls have no effect on this screen.
        /// </summary>
        public void DisableSlidingMenu(bool disabled)
        {
        }

        /// <summary>
        /// Derives from Java.Lang.Object so it can be handed to the Java map API as the callback.
        /// It stores the delivered map and raises MapReady with itself as sender, which OnMapReady
        /// casts back to read Map.
        /// </summary>
        public class MyOnMapReady : Java.Lang.Object, IOnMapReadyCallback
        {
            public event EventHandler MapReady;

            /// <summary>
            /// Null until the callback fires; only OnMapReady reads it afterwards.
            /// </summary>
            public GoogleMap Map { get; private set; }

            public void OnMapReady(GoogleMap googleMap)
            {
                Map = googleMap;

                MapReady?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
