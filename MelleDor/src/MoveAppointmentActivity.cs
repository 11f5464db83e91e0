/*
 * Lets the user move one stored appointment, shown in a Xamarin.Forms page hosted as a fragment.
 * OnCreate reads the appointment id from the intent and closes at once if there is none. Otherwise
 * it loads that appointment for the active account, builds the page with a header in the
 * activity's colour and places its fragment in page_container. Finally it passes the page the
 * appointment and two callbacks: GotoContact and AppointmentMoved. OnDestroy clears both static
 * references, so a closed activity is not kept in memory through them.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using MelleDor.BL;
using MelleDor.BL.Managers;
using MelleDor.Core;
using MelleDor.Core.Model;
using MelleDor.Core.Utils;
using MelleDor.Helpers;
using MelleDor.XForms;
using LorroTiaLocalization;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;

namespace MelleDor
{
    [Activity(Label = "Move Appointment Title", ConfigurationChanges =ConfigChanges.Orientation|ConfigChanges.Keyboard|ConfigChanges.KeyboardHidden, Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme")]
    [Security(Level = AccessLevel.PR2)]
    [Menu(MenuVisible = true, MenuIsBack = true)]
    [XamarinForms(Init = true)]
    public partial class MoveAppointmentActivity : BaseActivity
    {
        private View _content;
        /// <summary>
        /// Static, so other screens can reach it; set on every OnCreate and let go in OnDestroy.
        /// </summary>
        public static MoveAppointmentPage MoveAppPage;
        /// <summary>
        /// Holds the fragment made from MoveAppPage. It is static like the page, and OnDestroy
        /// clears both together.
        /// </summary>
        private static AndroidX.Fragment.App.Fragment MoveAppPageFragment = null;
        private int appointmentId;
        private String appointmentDate;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Uses the same layout as the exercise result screen, which provides the
            // page_container that receives the fragment.
            SetContentView(Resource.Layout.exercise_results);
            _content = GetContentView();

            InitializeHeaderTitle();

            appointmentId = this.Intent.GetIntExtra("id", 0);

            // A missing id extra also reads as 0, so the screen closes before any lookup or page
            // creation.
            if (appointmentId == 0)
            {
                Finish();
                return;
            }
            // The appointment is fetched for the currently active account before the page exists,
            // so the page gets a ready object in Init.
            var appointment = AppointmentManager.Get(AccountManager.GetActiveAccount(), appointmentId);
            MoveAppPage = new MoveAppointmentPage();
            var color = HeaderBackgroundColor.ToColor();
            MoveAppPage.SetHeaderColor(color);
            MoveAppPageFragment = MoveAppPage.CreateSupportFragment(this);

            var fragmentManager = this.GetFragmentManager();
            var fragmentTransaction = fragmentManager.BeginTransaction();
            fragmentTransaction.Replace(Resource.Id.page_container, MoveAppPageFragment);
            fragmentTransaction.Commit();


            // The page does not open the contact screen itself. It calls GotoContact back here,
            // and it reports a moved appointment through AppointmentMoved.
            MoveAppPage.Init(appointment, GotoContact, AppointmentMoved);
            HideProgress();
        }

        protected void GotoContact()
        {
            this.StartActivity(typeof(Contact));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The page and its fragment hold this activity and its views.
            MoveAppPage = null;
            MoveAppPageFragment = null;
        }
    }
}
