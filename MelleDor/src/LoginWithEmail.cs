/*
 * Signs a user in with an email address and a verification code, then hands over to the next
 * screen. OnCreate wires up the AuthenticationManager events and the localised labels. The login
 * button runs DoLogin on a background task, which validates the input and calls
 * VerifyEmailPassword. The VerificationCompleted and RequestFailed events decide the outcome. A
 * valid result saves and activates the account, chooses the next activity from the pincode and
 * upcoming program state, and starts it only after a data sync completes. The next button stays
 * disabled while a request is pending and is enabled again on each failure path.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using MelleDor.BL.Managers;
using MelleDor.Core;
using MelleDor.Core.Model;
using MelleDor.Net;
using LorroTiaLocalization;

namespace MelleDor
{
    [Activity(Label = "Login Title", MainLauncher = false, Icon = "@drawable/icon", Theme = ("@style/Theme.MyTheme"))]
    [Security(Level = AccessLevel.Anonymous)]
    [Menu(MenuVisible = false, SecondaryVisible = true)]
    public class LoginWithEmail : BaseActivity
    {
       
        TextView emailDisplay;
        TextView requestVerificationCode;
        EditText verificationCode;
        AuthenticationManager auth;
        Button next;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.login_with_email);
            Title = "Login Title";
            InitializeHeaderTitle();

            
            auth = new AuthenticationManager();
            // Results arrive through these events rather than as a return value, so the handlers
            // route their view changes through RunOnMyUIThread.
            auth.VerificationCompleted += AccountVerifyCompleted;
            
            auth.RequestFailed += AccountVerifyError;

            verificationCode = FindViewById<EditText>(Resource.Id.editText1);

            // Typing exactly the text portrait into the code field stores lock_portrait = true in
            // the private shared preferences named after the package. Any other text, including
            // Portrait, does nothing here.
            verificationCode.TextChanged += (sender, e) =>
            {
                if (e.Text != null)
                {
                    if (e.Text.ToString() == "portrait")
                    {
                        ISharedPreferencesEditor editor = GetSharedPreferences(PackageName, FileCreationMode.Private).Edit();
                        editor.PutBoolean("lock_portrait", true);
                        editor.Commit();
                    }
                }
            };

            // The lost-code link opens RequestVerificationCodeWithEmail, where a code can be
            // requested with an email address and a mobile number.
            requestVerificationCode = FindViewById<TextView>(Resource.Id.lost);
            if (requestVerificationCode != null)
            {
                requestVerificationCode.Clickable = true;
                requestVerificationCode.Click += (a, b)=>
                {
                    StartActivity(typeof(RequestVerificationCodeWithEmail));
                };
            }
            TextView emailLabel = FindViewById<TextView>(Resource.Id.textView1);
            emailLabel.Text = TranslationManager.Translate("Email Label");
            emailLabel.SetTextColor(AppConfig.Current.GetContentFgColorRGB());

            emailDisplay = FindViewById<TextView>(Resource.Id.editText2);
            emailDisplay.Hint = TranslationManager.Translate("Login Enter Email Error");

            TextView lblPassword = FindViewById<TextView>(Resource.Id.passwordLabel2);
            lblPassword.Text = TranslationManager.Translate("Login Password");
            lblPassword.SetTextColor(AppConfig.Current.GetContentFgColorRGB());

            TextView resetpw = FindViewById<TextView>(Resource.Id.textView3);
            resetpw.Text = TranslationManager.Translate("Login Help About Password");
            resetpw.SetTextColor(AppConfig.Current.GetContentFgColorRGB());

            // This is the same editText1 view held in verificationCode; only its hint is set here.
            FindViewById<EditText>(Resource.Id.editText1).Hint = TranslationManager.Translate("Login Enter Code Error");

            // Resource.Id.lost is looked up a second time. It is the same view as
            // requestVerificationCode, so this label and accent colour apply to the link set up
            // above.
            TextView tryNoPassword = FindViewById<TextView>(Resource.Id.lost);
            tryNoPassword.Text = TranslationManager.Translate("Login No Password Button");
            tryNoPassword.SetTextColor(AppConfig.Current.GetAccentColorRGB());

            next = FindViewById<Button>(Resource.Id.login);
            next.Text = TranslationManager.Translate("Login Login");
            BaseActivity.StyleButton(this, next);
            next.Click += DoLogin;
            
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // The keys key and email pair with the reads in OnRestoreInstanceState below.
            outState.PutString("key", verificationCode.Text);
            outState.PutString("email", emailDisplay.Text);
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
            string key = savedInstanceState.GetString("key");
            string email = savedInstanceState.GetString("email");
            // Blank saved values are skipped, so they do not overwrite text already in the field.
            if (!String.IsNullOrWhiteSpace(key))
            {
                verificationCode.Text = key;
            }
            if (!String.IsNullOrWhiteSpace(email))
            {
                emailDisplay.Text = email;
            }
        }
   

        void DoLogin(object sender, EventArgs e)
        {
            // Progress is shown before the background task starts, and each early return inside
            // the task hides it again.
            ShowProgress(TranslationManager.Translate("Login Title"), TranslationManager.Translate("Loading"));
            
            ExtensionMethods.HideSoftKeyboard(this);
            // LongRunning runs the checks and the request off the UI thread. The checks run in the
            // order network, email, code, and the first one that fails shows its toast and ends
            // the task. For example, with no network an empty email is not reported.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {

                if (!Connection.HasWifiOrMobile())
                {
                    HideProgress();
                    GaltatoToast.ShowToast(this, TranslationManager.Translate("No network connection"), ToastType.Error);
                    return;
                }

                else if (String.IsNullOrEmpty(emailDisplay.Text))
                {
                    HideProgress();
                    GaltatoToast.ShowToast(this, TranslationManager.Translate("Register Error Email"), ToastType.Warning);
                    return;
                }
                else if (String.IsNullOrEmpty(verificationCode.Text))
                {
                    HideProgress();
                    GaltatoToast.ShowToast(this, TranslationManager.Translate("Login Enter Code Error"), ToastType.Warning);
                    return;
                }

                RunOnMyUIThread(delegate
                {
                    // Disabled on the UI thread so a second tap cannot start another request while
                    // one is pending. AccountVerifyError or a rejected result enables it again.
                    next.Enabled = false;
                });

                // The current time is passed as a Unix timestamp cast to int. For example,
                // 1700000000 seconds fits, since int holds values up to 2147483647.
                auth.VerifyEmailPassword(emailDisplay.Text, verificationCode.Text, (int)DateTime.Now.ToUnixTimestamp());

            }, System.Threading.Tasks.TaskCreationOptions.LongRunning);
        }

        void SecondaryButtonClick(object sender, EventArgs e)
        {
            ShowProgress(TranslationManager.Translate("Menu FAQ"), TranslationManager.Translate("Loading"));
            Intent i = new Intent();
            i.PutExtra("fromHome", true);

            // This one is always public
            i.PutExtra("public", true);
            i.SetClass(this, typeof(FAQ));
            this.StartActivity(i);
        }

        void AccountVerifyError(object s, EventArgs e2)
        {
            // Only the button change goes through the UI thread; progress and the generic error
            // toast are issued from the calling thread.
            RunOnMyUIThread(delegate
            {
                next.Enabled = true;
            });

            HideProgress();
            GaltatoToast.ShowToast(this, Resource.String.CONST_UNKNOWN_ERROR, ToastType.Error);
        }

        void AccountVerifyCompleted(object s, bool valid, Core.Model.Account foundAccount, Core.Model.Practice practice, string redirect)
        {
            // For a rejected login, a non-blank redirect is appended to the Login Data Wrong App
            // message; otherwise the unknown-error text is shown.
            if (!valid)
            {
                RunOnMyUIThread(delegate
                {
                    next.Enabled = true;
                    HideProgress();
                    if (!String.IsNullOrWhiteSpace(redirect))
                    {
                        GaltatoToast.ShowToast(this, TranslationManager.Translate("Login Data Wrong App") + redirect, ToastType.Error);
                    }
                    else
                    {
                        GaltatoToast.ShowToast(this, TranslationManager.Translate("Login Data Unknown Error"), ToastType.Error);
                    }
                });
                return;
            }

         
            // Terms and push opt-in are marked accepted, with the current timestamp, before the
            // save, so the stored account already carries them.
            foundAccount.TermsAccepted = true;
            foundAccount.TermsAcceptedTimestamp = (int)DateTime.Now.ToUnixTimestamp();
            foundAccount.PushOptInAsked = true;
            foundAccount.PushOptInAllowed = true;

            AccountManager.Save(foundAccount);
            AccountManager.SetActiveAccount(foundAccount);
            BaseActivity.menu = null;
            
            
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

            // The activity extra always names AccountHome, even when the class set below is
            // EExerciseWeb or PincodeSet.
            i.PutExtra("activity", typeof(AccountHome).FullName);

            // Without a pincode the target is PincodeSet. With a pincode, the first upcoming
            // active program leads to AccountHome with its program_id, and no program leads to
            // EExerciseWeb with showinfo 1.
            if (Pincode.IsSet())
            {
                // This lookup runs after the account has been saved and made active above.
                var program = EExerciseManager.GetUpcomingActive(this.GetAccount()).FirstOrDefault();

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

            // Navigation waits for the sync. The Completed handler hides progress, starts the
            // chosen activity and finishes this one, all on the UI thread.
            UpdateProgress(TranslationManager.Translate("Loading"));
            SyncDataManager sync = new SyncDataManager(foundAccount);
            sync.Completed += delegate
            {

                RunOnMyUIThread(delegate
                {
                    HideProgress();
                    StartActivity(i);
                    Finish();
                });
            };
            // The three sync flags are combined into a single sync request.
            sync.Sync(SyncFlags.SyncOnStart | SyncFlags.SyncOnDashboard | SyncFlags.SyncOnMessages);
        }

       protected override void OnDestroy()
        {
            // The view wrappers are disposed after base.OnDestroy, and the null checks cover
            // fields that were never assigned.
            base.OnDestroy();
            if(emailDisplay != null)
            {
                emailDisplay.Dispose();
            }
            if(requestVerificationCode != null)
            {
                requestVerificationCode.Dispose();
            }
            if(verificationCode != null)
            {
                verificationCode.Dispose();
            }
            if(next != null)
            {
                next.Dispose();
            }
        }


    }
}
