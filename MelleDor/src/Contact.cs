/*
 * Shows a practice's locations in a ListView built in code, and opens the detail screen or the
 * phone dialer for a row. OnCreate builds the list, hands the adapter the same locations list
 * instance that the phone-call handler indexes, wires the adapter's OpenLocation and MakePhoneCall
 * events, and then starts SyncLocations on a long-running task. The static
 * OpenContactOrContactLocation is the way in from other screens. It decides between this list and
 * the single-location ContactLocation screen. OnDestroy disposes what was gathered in disposables.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Runtime;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using AndroidX.Core.Graphics;
using MelleDor.Net;
using MelleDor.Adapters;
using MelleDor.Activities;
using MelleDor.BL.Managers;
using MelleDor.Core;
using MelleDor.Core.Model;
using MelleDor.Core.Utils;
using LorroTiaLocalization;

namespace MelleDor
{
    /// <summary>
	/// Activity for showing the contact information of a practice with multiple locations.
	/// </summary>
    [Activity(Label = "Contact title", Theme = "@style/Theme.MyTheme", Icon = "@drawable/icon", ConfigurationChanges = Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.ScreenLayout)]
    [Security(Level = AccessLevel.NOINTERNETNECCESERY)]
    [MenuAttribute(MenuVisible = true, MenuIsBack = false)]
    public partial class Contact : BaseActivity, INavigationBarActivity
    {
        private ListView listview;
        private List<Location> locations = new List<Location>();
        private SyncDataManager sync;
        private LocationAdapter adapter;
        private Account account;
        /// <summary>
        /// Every entry added here is disposed in OnDestroy; null entries are skipped.
        /// </summary>
        private List<IDisposable> disposables = new List<IDisposable>();

		/// <summary>
		/// The on create event. Is raised when the activity is created.
		/// </summary>
		/// <param name="bundle">The saved instance state.</param>
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.LayoutContactLocations);
			LinearLayout contentLayout = (LinearLayout)GetContentView().FindViewById(Resource.Id.LinearLayoutContent);

            listview = new ListView(this);
            // Gives the list view the platform's list id, android.R.id.list.
            listview.Id = global::Android.Resource.Id.List;

            TextView label = FindViewById<TextView>(Resource.Id.TextViewLocationsHeader);
            // The translated header is upper-cased with the invariant culture, so the casing does
            // not depend on the device's locale.
            label.Text = TranslationManager.Translate("Locations section header").ToUpperInvariant();
           
            using (Drawable divider = ContextCompat.GetDrawable(this, Resource.Drawable.ListDivider))
            {
                listview.Divider = divider;
            }

            listview.Focusable = true;
            listview.DividerHeight = 1;
            listview.HorizontalFadingEdgeEnabled = false;
            listview.VerticalFadingEdgeEnabled = false;

            contentLayout.AddView(listview);

            InitializeHeaderTitle(false);

			// The adapter receives the locations field itself, not a copy, so in-place changes to
			// that list are what the adapter shows.
			adapter = new LocationAdapter(this, locations);
			adapter.OpenLocation += delegate (object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
			{
				Location location = adapter.GetItemAtPosition(e.Position);
				// Type names are compared, so an object of a class derived from Location does not
				// open the detail screen.
				if (location != null && location.GetType().Name == typeof(Location).Name)
				{
					Intent intent = new Intent();
					intent.SetClass(this, typeof(ContactLocation));
					intent.PutExtra("location", location.Id);
					intent.PutExtra("fromHome", true);
					StartActivity(intent);
				}
			};
			adapter.MakePhoneCall += delegate (object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
			{
				if (locations == null) return;

				// Unlike OpenLocation, this handler indexes the locations list directly by the row
				// position instead of asking the adapter.
				var location = locations[e.Position];
				if (location != null && location.GetType().Name == typeof(Location).Name)
				{
					// For a PhoneNumber of "0101234567" the uri is "tel:0101234567". ActionDial
					// only fills in the dialer and does not place the call.
					string tel = "tel:" + location.PhoneNumber;
					Intent callIntent = new Intent(Intent.ActionDial);
					callIntent.SetData(Android.Net.Uri.Parse(tel));
					StartActivity(callIntent);
				}
			};
			listview.Adapter = adapter;

			// The sync runs off the UI thread; LongRunning asks the scheduler for a dedicated
			// thread.
			Task.Factory.StartNew(SyncLocations, TaskCreationOptions.LongRunning);
		}

        private void listview_ItemClick(object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
        {
            GaltatoToast.ShowToast(this, e.View.ToString(), ToastType.Notify);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (resultCode == Result.Ok)
            {
                // Request code REFRESH means a child screen has changed data, so the screen data is
                // reloaded in the background.
                if (requestCode == REFRESH)
                {
                    // The reload runs in the background. Every result and request code still
                    // reaches the base handler below.
                    Task.Factory.StartNew(UpdateScreenData, TaskCreationOptions.LongRunning);
                }
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }

		/// <summary>
		/// The on destroy event. Is raised when the activity is destroyed.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			foreach (var x in disposables)
			{
				// These disposals run after base.OnDestroy has returned.
				if (x != null) x.Dispose();
			}
		}

        /// <summary>
        /// Open the contact screen or the contact with one location screen.
        /// </summary>
        /// <param name="context">The current context.</param>
        /// <param name="practice">The practice to open the contact screen for.</param>
        public static void OpenContactOrContactLocation(Activity context, Practice practice, bool finishCurrent = false, bool fromHome = false, Appointment3 appointment = null)
		{
            // A null practice or a null context opens nothing.
            if (practice == null) return;
            if (context == null) return;

            // The location lookup and StartActivity run on a background task, so this method
            // returns at once and the new screen opens later.
            Task.Factory.StartNew(() =>
            {
                List<Location> locations = practice.GetLocations();
                Intent intent = new Intent();
                // Exactly one location opens ContactLocation for it. Otherwise, an appointment
                // that has a location opens that location; for example, three locations and an
                // appointment at location 7 open ContactLocation for 7 with fromHome set. Any
                // other case opens the list screen.
                if (locations.Count == 1)
                {
                    intent.SetClass(context, typeof(ContactLocation));
                    intent.PutExtra("location", locations[0].Id);
                }
                else
                {
                    if (appointment != null)
                    {
						Location location = appointment.GetLocation();
						if (location != null)
						{
							intent.SetClass(context, typeof(ContactLocation));
							intent.PutExtra("location", location.Id);
							intent.PutExtra("fromHome", true);
						}
						else
						{
							intent.SetClass(context, typeof(Contact));
						}
					}
					else
					{
						intent.SetClass(context, typeof(Contact));
					}
                }
                
                // The fromHome flag is added on every path, including the list screen. The
                // appointment path has already set it.
                if (fromHome)
                {
                    intent.PutExtra("fromHome", true);
                }

                context.StartActivity(intent);

                if (finishCurrent)
                {
                    // The calling activity is finished right after the start request, on the same
                    // background task.
                    context.Finish();
                }
            }, TaskCreationOptions.LongRunning);
        }

        private void SyncCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Matches a RunWorkerCompletedEventArgs completion signature; it only hides the
            // progress indicator.
            HideProgress();
        }
    }
}
