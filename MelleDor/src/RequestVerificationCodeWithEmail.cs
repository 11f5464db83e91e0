/*
 * Lets a user request a verification code with an email address and a mobile number, then sign in
 * with the code received. One AuthenticationManager serves both buttons: Next sends
 * RequestVerificationKeyEmailMobile, and button2 sends VerifyEmailPassword with the typed code.
 * Its VerificationCompleted event tells apart a rejection, a sent code with no account, and a
 * login. Only a login calls LoginSuccessful, which saves the account and navigates away. The
 * screen field tracks the ViewFlipper page, so Back steps through the pages before the activity
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using MelleDor.Core;
using MelleDor.Net;
using Android.Views;
using LorroTiaLocalization;

namespace MelleDor
{
    [Activity(Label = "Login Title", MainLauncher = false, Icon = "@drawable/icon", Theme = ("@style/Theme.MyTheme"))]
    [Security(Level = AccessLevel.Anonymous)]
    [Menu(MenuVisible = true, MenuIsBack = true)]
    public class RequestVerificationCodeWithEmail : BaseActivity
    {
        private ViewFlipper flipper;
        private EditText emailDisplay;
        private EditText mobileNumber;
        /// <summary>
        /// Index of the current flipper page; at 0, the first page, Back leaves the activity.
        /// </summary>
        private int screen;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // A local instance captured by the handlers below, so it lives as long as those
            // handlers do.
            AuthenticationManager mngr = new AuthenticationManager();
            SetContentView(Resource.Layout.login_verification_request_email);
            InitializeHeaderTitle();
            flipper = FindViewById<ViewFlipper>(Resource.Id.flipper);
            // The in and out animations are set once and used for every page change, including
            // ShowPrevious.
            flipper.SetInAnimation(this, Resource.Animation.flipper_next_in);
            flipper.SetOutAnimation(this, Resource.Animation.flipper_next_out);
            FindViewById<TextView>(Resource.Id.textView1).Text = TranslationManager.Translate("Email Label");
            emailDisplay = FindViewById<EditText>(Resource.Id.editText2);
            emailDisplay.Hint = TranslationManager.Translate("Register Placeholder Email");
            FindViewById<TextView>(Resource.Id.section1Label).Text = TranslationManager.Translate("Pincode lost mobile");
            FindViewById<TextView>(Resource.Id.section1Description).Text = TranslationManager.Translate("Pincode lost instructions j2m");
            mobileNumber = FindViewById<EditText>(Resource.Id.editText1);
            mobileNumber.Hint = TranslationManager.Translate("Register Placeholder Mobile");
            FindViewById<TextView>(Resource.Id.section2Label).Text = TranslationManager.Translate("Pincode lost enter verification code");  
            var verificationCode = FindViewById<EditText>(Resource.Id.editText3);
            

            var button2 = FindViewById<Button>(Resource.Id.button2);

            // A sent code (valid, no account) only ends the progress, so the code can be typed below; on
            // a login LoginSuccessful runs on the thread that raised the event and switches to the UI
            // thread only for navigation.
            mngr.VerificationCompleted += (s, valid, a, p, r) =>
            {
                // A rejection enables button2 again. A non-blank r is appended to the Wrong App
                // message; otherwise the unknown-error text is shown.
                if (!valid)
                {
                    RunOnUiThread(() =>
                    {
                        HideProgress();
                        button2.Enabled = true;
                        if (!String.IsNullOrWhiteSpace(r))
                        {
                            GaltatoToast.ShowToast(this, TranslationManager.Translate("Login Data Wrong App") + r, ToastType.Error);
                        }
                        else
                        {
                            GaltatoToast.ShowToast(this, TranslationManager.Translate("Login Data Unknown Error"), ToastType.Error);
                        }
                    });
                    return;
                }
                if (a == null)
                {
                    RunOnUiThread(HideProgress);
                    return;
                }

                LoginSuccessful(valid, a, p, r);
            };

            // Progress is hidden on the UI thread. The toast then depends on connectivity when the
            // failure arrives: no Wi-Fi or mobile gives the network message, and anything else
            // gives Pincode reset failed.
            mngr.RequestFailed += (s, e) =>
            {
                RunOnUiThread(() =>
                {
                    HideProgress();
                    button2.Enabled = true;
                });

                if (!Connection.HasWifiOrMobile())
                {
                    GaltatoToast.ShowToast(this, TranslationManager.Translate("No network connection"), ToastType.Error);
                    return;
                }

                GaltatoToast.ShowToast(this, TranslationManager.Translate("Pincode reset failed"), ToastType.Error);

            };

            var next = FindViewById<Button>(Resource.Id.btnLogin);
            next.Text = TranslationManager.Translate("Next button");
            BaseActivity.StyleButton(this, next);

            next.Click += delegate
            {
                ExtensionMethods.HideSoftKeyboard(this);
                
                // The email must contain non-whitespace text, while the mobile number only needs
                // to be non-empty, so a number made only of spaces passes.
                if (!String.IsNullOrWhiteSpace(emailDisplay.Text) && !String.IsNullOrEmpty(mobileNumber.Text))
                {
                    ShowProgress(TranslationManager.Translate("Login Title"), TranslationManager.Translate("Loading"), true);
                    // Next is not disabled here, so it can be tapped again while a code request is
                    // pending.
                    mngr.RequestVerificationKeyEmailMobile(emailDisplay.Text, mobileNumber.Text);
                }
                else
                {
                    GaltatoToast.ShowToast(this, TranslationManager.Translate("Enter email and phone"));
                }


            };

            button2.Text = TranslationManager.Translate("Login Title");
            BaseActivity.StyleButton(this, button2);
            button2.Click += delegate
            {
                ShowProgress(TranslationManager.Translate("Login Title"), TranslationManager.Translate("Loading"), true);
                // Stays disabled until a rejection or RequestFailed enables it again. Unlike Next,
                // no field check is made before this call.
                button2.Enabled = false;
                mngr.VerifyEmailPassword(emailDisplay.Text, verificationCode.Text, (int)DateTime.Now.ToUnixTimestamp());
            };
        }

        

        /// <summary>
        /// Uses the same account update and destination choice as LoginWithEmail, but without
        /// clearing the menu or syncing, so navigation follows as soon as the account is saved.
        /// </summary>
        void LoginSuccessful(bool valid, Core.Model.Account a, Core.Model.Practice practice, string redirect)
        {
            a.TermsAccepted = true;
            a.TermsAcceptedTimestamp = (int)DateTime.Now.ToUnixTimestamp();
            a.PushOptInAsked = true;
            a.PushOptInAllowed = true;

            BL.Managers.AccountManager.Save(a);
            BL.Managers.AccountManager.SetActiveAccount(a);

            Intent i = new Intent();
            // set forward flags
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb)
            {
                i.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            }
            else
            {
                i.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
            }

            i.PutExtra("activity", typeof(AccountHome).FullName);

            // With a pincode, the first upcoming active program leads to AccountHome with
            // program_id, and no program leads to EExerciseWeb with showinfo 1. Without a pincode
            // the target is PincodeSet.
            if (Pincode.IsSet())
            {
                var program = BL.Managers.EExerciseManager.GetUpcomingActive(this.GetAccount()).FirstOrDefault();

                if (program == null)
                {
                    i.PutExtra("showinfo", 1);
                    i.SetClass(this, typeof(EExerciseWeb));
                }
                else
                {
                    i.PutExtra("program_id", program.Id);
                    i.SetClass(this, typeof(AccountHome));
                }

            }
            else
            {
                i.SetClass(this, typeof(PincodeSet));
            }

            // Progress, StartActivity and Finish run together on the UI thread, because
            // LoginSuccessful is reached from the thread that raised the manager's event.
            RunOnMyUIThread(delegate
            {
                HideProgress();
                StartActivity(i);
                Finish();
            });
        }


        #region Key down for going back a page
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // On any page after the first, Back moves one page back and consumes the key; on page
            // 0 the base handling applies. For example, screen 1 becomes 0 and the first page
            // shows.
            if (keyCode == Keycode.Back && screen > 0)
            {
                screen--;
                flipper.ShowPrevious();
                return true;
            }

            return base.OnKeyDown(keyCode, e);
        }
        #endregion

        public override void Finish()
        {
            // The flipper and both EditText wrappers are disposed before base.Finish, and any null
            // entry in the list is skipped.
            var disposeThese = new List<IDisposable>() {
                flipper,
                emailDisplay,
                mobileNumber,
            };
            foreach (var obj in disposeThese)
            {
                if (obj != null)
                {
                    obj.Dispose();
                }
            }
            base.Finish();
        }
    }
}
