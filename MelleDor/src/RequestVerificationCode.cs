/*
 * Requests a verification code in a two-page ViewFlipper. The user picks a birth date and types a
 * mobile number, and Next sends both through AuthenticationManager.RequestVerificationKey. A valid
 * reply flips to the page with the message that includes the app title. screen counts the pages
 * moved forward, so Back steps back through them before leaving, and Finish disposes the view
 * wrappers first.
 */
using System;
using LorroTiaLocalization;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using MelleDor.BL.Managers;
using MelleDor.Core;
using MelleDor.Core.Model;
using MelleDor.Net;

namespace MelleDor
{
    [Activity(Label = "Request Password Title", MainLauncher = false, Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme")]
    [Security(Level = AccessLevel.Public)]
    [Menu(MenuVisible = true, MenuIsBack = true)]
    public class RequestVerificationCode : BaseActivity
    {
        private ViewFlipper flipper;
        private EditText dateDisplay;
        private EditText mobileNumber;
        private Dialog dialog;
        /// <summary>
        /// Seeds the date picker: January 1 twenty years before the current year, replaced by each
        /// picked date.
        /// </summary>
        private DateTime date;
        /// <summary>
        /// Number of pages flipped forward; it rises on a valid verification and falls on Back.
        /// </summary>
        private int screen;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.RequestVerificationCode);

            date = new DateTime(DateTime.Now.Year - 20, 1, 1);

            InitializeHeaderTitle(false);

            // Captured so the toasts in the handlers below have this activity as their context.
            RequestVerificationCode me = this;

            flipper = FindViewById<ViewFlipper>(Resource.Id.viewFlipper1);

            flipper.SetInAnimation(this, Resource.Animation.flipin_reverse);
            flipper.SetOutAnimation(this, Resource.Animation.flipout_reverse);

            FindViewById<TextView>(Resource.Id.textView1).Text =
                TranslationManager.Translate("Pincode lost birthdate");

            dateDisplay = FindViewById<EditText>(Resource.Id.activateDate);
            dateDisplay.Hint =
                TranslationManager.Translate("Pincode lost birthdate description");

            FindViewById<TextView>(Resource.Id.textView2).Text =
                TranslationManager.Translate("Pincode lost mobile");
            FindViewById<TextView>(Resource.Id.textView3).Text =
                TranslationManager.Translate("Pincode lost enter number");

            mobileNumber = FindViewById<EditText>(Resource.Id.activatePhonenumber);
            mobileNumber.Hint = TranslationManager.Translate("Pincode lost mobile");

            FindViewById<TextView>(Resource.Id.message_code).Text =
                string.Format(TranslationManager.Translate("Request Password Text2"), AppConfig.Current.AppTitle);




            if (dateDisplay != null)
            {
                dateDisplay.Click += (a, b) =>
                {
                    


                // Nougat gets AlternativeDateDialog; other versions above Honeycomb get the
                // translucent-themed DatePickerDialog. date.Month - 1 is needed because the
                // Android picker counts months from 0 while DateTime counts from 1.
                if (Build.VERSION.SdkInt == BuildVersionCodes.Nougat)
                    {
                        dialog = new AlternativeDateDialog(this, date, OnDateSet);
                        dialog.SetCancelable(true);
                    }
                    else if (Build.VERSION.SdkInt > BuildVersionCodes.Honeycomb)
                    {
                        dialog = new DatePickerDialog(this, Resource.Style.Theme_Dialog_TranslucentFlat, OnDateSet, date.Year, date.Month - 1, date.Day);
                    }
                    else
                    {
                        dialog = new DatePickerDialog(this, OnDateSet, date.Year, date.Month - 1, date.Day);
                    }

                    //super hacky way of forcing the picker into spinner mode
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb && Build.VERSION.SdkInt < BuildVersionCodes.Nougat)
                    {
                        try
                        {
                            (dialog as DatePickerDialog).DatePicker.SpinnersShown = true;
                            (dialog as DatePickerDialog).DatePicker.CalendarViewShown = false;
                        }
                        catch (Exception)
                        {
                            //swallow it, not the end of the world if this fails
                        }
                    }

                    // Only a DatePickerDialog gets the lower bound; AlternativeDateDialog is left
                    // unchanged.
                    if (dialog is DatePickerDialog)
                    {
                        (dialog as DatePickerDialog).DatePicker.MinDate = -2207520000000;
                    }

                    dialog.Show();
                };
            }

            var nextButton = FindViewById<Button>(Resource.Id.nextBtn);
            nextButton.Text = TranslationManager.Translate("Next button");
            StyleButton(this, nextButton);

            AuthenticationManager mngr = new AuthenticationManager();
            // A valid result flips forward and raises screen. An invalid result shows a toast. In
            // both cases the Next button is enabled again on the UI thread.
            mngr.VerificationCompleted += delegate(object sender1, bool valid, Account account, Practice practice, string redirect)
            {
                if (valid)
                {
                    // Skipped once the screen is finishing: Finish has disposed the flipper.
                    RunOnMyUIThread(() => flipper.ShowNext());
                    screen++;
                }
                else
                {
                    GaltatoToast.ShowToast(me,
                        TranslationManager.Translate("Enter mobile and phone"), ToastType.Error);
                }

                RunOnUiThread(() => nextButton.Enabled = true);
            };

            // Re-enables Next, then uses Connection.HasWifiOrMobile to tell a missing connection
            // apart from other failures.
            mngr.RequestFailed += delegate
            {
                RunOnUiThread(() => nextButton.Enabled = true);
                if (!Connection.HasWifiOrMobile(false))
                {
                    GaltatoToast.ShowToast(me,
                        TranslationManager.Translate("No network connection"), ToastType.Error);
                    return;
                }

                GaltatoToast.ShowToast(me, TranslationManager.Translate("Unknown error description"),
                    ToastType.Error);
            };

            nextButton.Click += (a, b) =>
            {
                this.HideSoftKeyboard();

                // The date is checked with IsNullOrWhiteSpace and the number with IsNullOrEmpty.
                // Next is disabled until a handler above re-enables it, which blocks a second
                // request.
                if (!string.IsNullOrWhiteSpace(dateDisplay.Text) && !string.IsNullOrEmpty(mobileNumber.Text))
                {
                    nextButton.Enabled = false;
                    mngr.RequestVerificationKey(dateDisplay.Text, mobileNumber.Text);
                }
                else
                {
                    GaltatoToast.ShowToast(me, TranslationManager.Translate("Enter mobile and phone"));
                }
            };

            var back = FindViewById<Button>(Resource.Id.goBackBtn);

            back.Text = TranslationManager.Translate("Login Title");

            StyleButton(this, back);

            //Login Back
            back.Click += (a, b) =>
            {
                Finish();
            };
        }

        /// <summary>
        /// The picker's 0-based month is turned back into 1-based. Years before 1910 or after the
        /// current year become the current year minus 10. The loop lowers day until the date is
        /// valid; for example, February 31 tries 30, then 29, and ends at 28 in a non-leap year.
        /// </summary>
        private void OnDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            int day = e.DayOfMonth;
            int month = e.Month + 1;
            int year = e.Year;

            if (year < 1910 || year > DateTime.Now.Year)
            {
                year = DateTime.Now.Year - 10;
            }

            DateTime dateSetTo;

            while (true)
            {
                try
                {
                    dateSetTo = new DateTime(year, month, day);
                    break;
                }
                catch (ArgumentOutOfRangeException)
                {
                    day--;
                }
            }

            date = dateSetTo;

            UpdateDisplay();
            // The text field already holds the new date when the dialog hides.
            dialog.Hide();

            // After a 100 ms pause on a background task, focus moves to the mobile field on the UI
            // thread. The keyboard is requested there, and the result of ShowSoftInput is written
            // to the console.
            new System.Threading.Tasks.TaskFactory().StartNew(() =>

            {

                System.Threading.Thread.Sleep(100);

                RunOnUiThread(() =>
                {
                    var mobileview = FindViewById<EditText>(Resource.Id.activatePhonenumber);
                    mobileview.RequestFocus();
                    Console.WriteLine(((InputMethodManager)GetSystemService(Context.InputMethodService)).ShowSoftInput(mobileview, Android.Views.InputMethods.ShowFlags.Implicit));
                });
            }, System.Threading.Tasks.TaskCreationOptions.LongRunning);

        }

        private void UpdateDisplay()
        {
            // The text set here is what Next later sends as the birth date.
            dateDisplay.Text = date.ToMyDate();
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Back on a later page steps one page back and consumes the key; on the first page,
            // normal back handling runs.
            if (keyCode == Keycode.Back)
            {
                if (screen > 0)
                {
                    screen--;
                    flipper.ShowPrevious();
                    return true;
                }
            }
            return base.OnKeyDown(keyCode, e);
        }

        public override void Finish()
        {
            // Both the login-back button and a normal Back on the first page come through here, so
            // the view wrappers are disposed before base.Finish.
            var disposables = new System.Collections.Generic.List<IDisposable>()
            {
                flipper
            ,dateDisplay
            ,mobileNumber
            };
            foreach (var disposable in disposables)
            { if (disposable != null) { disposable.Dispose(); } }
            base.Finish();
        }
    }
}
