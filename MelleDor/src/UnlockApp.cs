/*
 * Unlocks the app after a lost pincode: the user confirms identity with a birthdate and a
 * verification code, and on success is sent to PincodeSet to choose a new pincode. OnCreate wires
 * the views and an AuthenticationManager whose Verify call reports back through RequestFailed or
 * VerificationCompleted. OnStart loads the first account on each start and fills in the masked
 * user name, the practice logo and any stored birthday. It attaches the date picker only when no
 * birthday is stored. The date field keeps the picked date between dialog openings, and Finish
 * releases the view wrappers before closing.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using Android.Views.InputMethods;
using MelleDor.Core;
using LorroTiaLocalization;
using Android.Views;
using System.Collections.Generic;
using MelleDor.Core.Utils.Web;
using static Android.App.DatePickerDialog;
using MelleDor.Core.Model;
using MelleDor.BL.Managers;

namespace MelleDor
{
    [Menu(MenuVisible = false)]
    [MelleDor.Core.Security(Level = AccessLevel.PINCODE)]
    [Activity(Label = "Unlock App Title", MainLauncher = false, Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme")]
    public class UnlockApp : BaseActivity
    {
        private TextView dateDisplay;
        private TextView verificationCode;
        private TextView requestVerificationCode;
        private DateTime date;
        private Button next;
        private AuthenticationManager authMngr;
        private Account firstAccount;
        private TextView profileNameView;
        private ImageView profileImageView;
        private Practice practice;
        private bool datePickerAttached;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.UnlockApp);

            InitializeHeaderTitle(false);

            // Captured by the handlers below as the context for their toasts.
            var me = this;

            // User Info
            profileNameView = FindViewById<TextView>(Resource.Id.profile_name);
            profileImageView = FindViewById<ImageView>(Resource.Id.profile_image);

            // Date Birthdate

            dateDisplay = FindViewById<TextView>(Resource.Id.date_display);

            // Verification Code

            verificationCode = FindViewById<TextView>(Resource.Id.verificationCode);

            next = FindViewById<Button>(Resource.Id.next);
            next.Text = TranslationManager.Translate("Next button");
            BaseActivity.StyleButton(this, next);


            requestVerificationCode = FindViewById<TextView>(Resource.Id.requestVerificationCode);

            requestVerificationCode.Clickable = true;

            // Users without a code are sent to PincodeLost instead, and this screen closes.
            requestVerificationCode.Click += (a, b) =>
                {
                    StartActivity(typeof(PincodeLost));
                    Finish();
                };
            
            requestVerificationCode.FocusChange += ((sender, args) =>
                {
                    if (args.HasFocus)
                    {
                        Toast.MakeText(me, Resources.GetString(Resource.String.unlock_app_hintText), ToastLength.Short).Show();
                    }
                });

            // Both fields must be non-empty before the server check; the code's format is not
            // checked here.
            next.Click += (sender, e) =>
            {
                // User presses next
                if (String.IsNullOrEmpty(verificationCode.Text) || String.IsNullOrEmpty(dateDisplay.Text))
                {
                    GaltatoToast.ShowToast(me, Resource.String.unlockapp_validation_message);
                    return;
                }

                // There is only one account active at this point
                if (authMngr != null)
                {
                    // authMngr is assigned further down in OnCreate, before any click can arrive;
                    // the outcome comes back through the callbacks below.
                    authMngr.Verify(dateDisplay.Text, verificationCode.Text,
                                    GetAccount().TermsAcceptedTimestamp);
                }
            };

            date = DateTime.Today;

            authMngr = new AuthenticationManager();

            // Callback
            authMngr.RequestFailed += (s, e) =>
                {
                    GaltatoToast.ShowToast(me, Resource.String.unlockapp_validation_message);
                };

            // Callback
            authMngr.VerificationCompleted += (s, valid, a, p, redirect) =>
                {
                    // Success needs a valid result for the same account as firstAccount, which
                    // OnStart loads. A valid result for another account is treated as a failure.
                    if (valid && firstAccount != null && firstAccount.Id == a.Id)
                    {
                        // The lost flag and the old pincode are cleared before PincodeSet opens.
                        // PincodeSet receives AccountHome's name as the screen to start once the
                        // new code is saved.
                        Pincode.SetLost(false);

                        Pincode.Clear();

                        Intent intent = new Intent();

                        //Afterwards start Home or Skeleton screens
                        intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
                        intent.PutExtra("activity", typeof(AccountHome).FullName);
                        intent.SetClass(this, typeof(PincodeSet));

                        StartActivity(intent);
                        Finish();
                    }
                    else
                    {
                        GaltatoToast.ShowToast(me, LorroTiaLocalization.Resource.String.changesettings_verificationfail);
                    }
                };
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Reloaded on every start. With no account, the name, logo and birthday stay empty.
            firstAccount = AccountManager.GetFirst();

            if (firstAccount == null)
            {
                return;
            }
            practice = firstAccount.GetPractice();
            if (practice != null && !string.IsNullOrWhiteSpace(practice.Logo))
            {
                // The logo download is asynchronous. Its callback moves to the UI thread, skips
                // the update if the screen is already finishing, and scales the decoded image down
                // to 72 dp before showing it.
                AdvanchedWebClient.GetImage(firstAccount, Webservice.ServerUrl + practice.Logo,
                    (sender, args) =>
                    {
                        RunOnUiThread(() =>// so we can update the UI
                        {
                            if (IsFinishing) return;

                            using (Bitmap imageBitmap = BitmapFactory.DecodeByteArray(args.Data, 0, args.Data.Length))
                            {
                                using (Bitmap output = Graphics.ScaleDownBitmap(imageBitmap, ScreenUtils.DpToPixels(72), true))
                                {
                                    profileImageView.SetImageBitmap(output);
                                }
                            }
                        });
                    }
                    );
            }
            // Only the first two characters of the user name are shown, e.g. "jansen" becomes
            // "ja***".
            profileNameView.Text = firstAccount.UserName.SafeSubString(0, 2) + "***";

            // Without a stored birthday the date the user picked stays when the screen starts again.
            if (!string.IsNullOrEmpty(firstAccount.Birthday))
                dateDisplay.Text = firstAccount.Birthday;

            // The date picker is offered only when the account has no stored birthday, and its
            // handlers are attached once, not again on each start.
            if (string.IsNullOrEmpty(firstAccount.Birthday) && !datePickerAttached)
            {
                datePickerAttached = true;
                dateDisplay.Click += (a, b) =>
                {
                    showDialog();
                };

                dateDisplay.FocusChange += ((sender, args) =>
                {
                    if (args.HasFocus)
                    {
                        showDialog();
                    }
                });
            }
        }

        /// <summary>
        /// Picks the dialog by Android version: an AlternativeDateDialog on Android 7.0 (N), a
        /// themed DatePickerDialog on versions after Honeycomb, and a plain one otherwise.
        /// </summary>
        private void showDialog()
        {
            Dialog dialogToShow = null;
            if (Build.VERSION.SdkInt == BuildVersionCodes.N)
            {
                dialogToShow = new AlternativeDateDialog(this, date, OnDateSet);
                dialogToShow.SetCancelable(true);
            }
            else if (Build.VERSION.SdkInt > BuildVersionCodes.Honeycomb)
            {
                // DatePickerDialog takes a zero-based month while DateTime's is one-based, so 15
                // March is passed as year, 2, 15.
                dialogToShow = new DatePickerDialog(this, Resource.Style.ThemeOverlay_Custom_DatePicker, OnDateSet, date.Year, date.Month - 1, date.Day);
            }
            else
            {
                dialogToShow = new DatePickerDialog(this, OnDateSet, date.Year, date.Month - 1,
                date.Day);
            }

            // From Honeycomb up to but not including N, the spinner style is forced and the
            // calendar hidden; if this throws, the dialog keeps its default look.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb && Build.VERSION.SdkInt < BuildVersionCodes.N)
            {
                try
                {
                    ((DatePickerDialog)dialogToShow).DatePicker.SpinnersShown = true;
                    ((DatePickerDialog)dialogToShow).DatePicker.CalendarViewShown = false;
                }
                catch (Exception)
                {
                }
            }
            // MinDate is in milliseconds since the Unix epoch and stops earlier dates from being
            // picked.
            if (dialogToShow is DatePickerDialog)
            {
                ((DatePickerDialog)dialogToShow).DatePicker.MinDate = -2207520000000L;
            }
            dialogToShow.Show();
        }

        private void UpdateDisplay()
        {
            dateDisplay.Text = date.ToMyDate();
        }

        /// <summary>
        /// Keeps the picked date so the next dialog opens on it, shows it through ToMyDate, and
        /// moves focus on to the verification code.
        /// </summary>
        private void OnDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            date = e.Date;
            UpdateDisplay();
            FindViewById<EditText>(Resource.Id.verificationCode).RequestFocus();
        }

        private const int DATE_DIALOG_ID = 0;

        /// <summary>
        /// Managed-dialog path: id 0 builds the same picker without a theme, and any other id
        /// returns null.
        /// </summary>
        [Obsolete]
        protected override Dialog OnCreateDialog(int id)
        {
            switch (id)
            {
                case DATE_DIALOG_ID:
                    return new DatePickerDialog(this, OnDateSet, date.Year, date.Month - 1,
                                            date.Day);
            }

            return null;
        }

        /// <summary>
        /// Releases the view wrappers before closing. Both the PincodeLost and the PincodeSet paths
        /// call Finish, so they run this too.
        /// </summary>
        public override void Finish()
        {
            var toDispose = new List<IDisposable>
            {
                dateDisplay,verificationCode,requestVerificationCode, next,profileNameView, profileImageView
            };

            foreach (var c in toDispose)
            {
                if (c != null)
                {
                    c.Dispose();
                }
            }

            base.Finish();
        }
    }
}
