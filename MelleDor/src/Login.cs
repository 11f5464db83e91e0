/*
 * Runs the login screen. The user picks a birth date, enters a verification code, accepts the
 * terms and submits them through AuthenticationManager. OnCreate finds the views, sets the
 * translated labels and wires the handlers. OnStart loads the terms text and timestamp that the
 * Terms link, the verify call and the saved account all use. DoLogin checks the input on a
 * background task and then calls Verify. The result comes back through VerificationCompleted or
 * RequestFailed. On success the account is saved and made active, data is synced, and then
 * AccountHome or PincodeSet opens.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MelleDor;
using MelleDor.Core;
using System;
using MelleDor.Core.Model;
using MelleDor.Helpers;
using System.IO;
using MelleDor.Net;
using System.Threading.Tasks;
using MelleDor.BL.Managers;
using Android.App;
using System.Collections.Generic;
using Android.Content.PM;
using Android.Graphics;
using LorroTiaLocalization;

namespace MelleDor
{
    [Activity(Label = "Login Title", MainLauncher = false, Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme")]
	[Security(Level = AccessLevel.ANONYMOUS)]
	[Menu(MenuVisible = false, SecondaryVisible = true)]
	public class Login : BaseActivity
	{
        /// <summary>
        /// Terms HTML, filled in OnStart either from AppTextManager or from the bundled
        /// DefaultTerms.html asset, and handed to the Terms activity when the disclaimer link is
        /// tapped.
        /// </summary>
        private string terms_text = string.Empty;
        private TextView dateDisplay;
        private TextView requestVerificationCode;
        private TextView agreeTerms;
        private EditText verificationCode;
        private Button next;
        private CheckBox termsAgree;

        /// <summary>
        /// Date the picker opens on, which also holds the last birth date chosen in OnDateSet; it
        /// starts 25 years before today.
        /// </summary>
        private DateTime date;
        private AppText terms;
        /// <summary>
        /// Timestamp of the terms, sent with the verify request and stored on the account; only
        /// OnStart sets it, and only when AppTextManager has terms, so with the asset fallback it
        /// keeps its default of 0.
        /// </summary>
        private int terms_ts;
        private AuthenticationManager auth;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
			SetContentView(Resource.Layout.login);

			date = DateTime.Today.AddYears(-25);
            
			Title = "Login Title";
            this.InitializeHeaderTitle(false);
            var me = this;
            
			// The handlers are attached here, before the button can be tapped, so the first Verify
			// call already has listeners for both outcomes.
			auth = new AuthenticationManager();
            auth.VerificationCompleted += this.AccountVerifyCompleted;
            auth.RequestFailed += this.AccountVerifyError;
            
			termsAgree = FindViewById<CheckBox>(Resource.Id.view_login_lblterms);
            // In a pre-launch test run the terms box starts checked, so the terms check in DoLogin
            // does not stop the login.
            if (AppConfig.Current.RunningInPreLaunchTest)
            {
                termsAgree.Checked = true;
            }

            verificationCode = FindViewById<EditText>(Resource.Id.verificationCode);
            // If the field text is exactly "portrait", lock_portrait is set to true in the app's
            // private shared preferences named after the package; the typed text stays in the
            // field.
            verificationCode.TextChanged += (sender, e) =>
            {
                if (e.Text != null && e.Text.ToString() == "portrait")
                {
                    var editor = GetSharedPreferences(PackageName, FileCreationMode.Private).Edit();
                    editor.PutBoolean("lock_portrait", true);
                    editor.Commit();
                }
            };
            agreeTerms = FindViewById<TextView>(Resource.Id.btn_disclaimer);

            if (agreeTerms != null)
            {
                // The extras are read when the link is tapped, so the Terms screen gets the values
                // loaded by the most recent OnStart.
                agreeTerms.Click += (sender, e) =>
                {
                    Intent intent = new Intent();
					intent.PutExtra("terms_text", this.terms_text);
                    intent.PutExtra("terms_timestamp", this.terms_ts);
                    intent.SetClass(me, typeof(Terms));
                    StartActivity(intent);
                };
            }
            requestVerificationCode = FindViewById<TextView>(Resource.Id.btn_call);

            if (requestVerificationCode != null)
            {
                requestVerificationCode.Clickable = true;
                requestVerificationCode.Click += (object sender, EventArgs e) =>
                {
                    StartActivity(typeof(RequestVerificationCode));
                };
            }

			var labelBirthday = FindViewById<TextView>(Resource.Id.lbl_birthdate);
            labelBirthday.Text = TranslationManager.Translate("Login Birthdate");
            labelBirthday.SetTextColor(AppConfig.Current.GetContentFgColorRGB());
            FindViewById<TextView>(Resource.Id.birthday).Hint = TranslationManager.Translate("Login Enter Birthdate Error");
            var labelVerificationCode = FindViewById<TextView>(Resource.Id.verification_code_label);
            labelVerificationCode.Text = TranslationManager.Translate("Login Password");
            labelVerificationCode.SetTextColor(AppConfig.Current.GetContentFgColorRGB());
            var labelVerificationCodeHelp = FindViewById<TextView>(Resource.Id.verificationCodeHelp);
            labelVerificationCodeHelp.Text = TranslationManager.Translate("Login Help About Password");
            labelVerificationCodeHelp.SetTextColor(AppConfig.Current.GetContentFgColorRGB());
            FindViewById<EditText>(Resource.Id.verificationCode).Hint = TranslationManager.Translate("Login Enter Code Error");
            var labelNoPasswordCall = FindViewById<TextView>(Resource.Id.btn_call);
            labelNoPasswordCall.Text = TranslationManager.Translate("Login No Password Button");
            labelNoPasswordCall.SetTextColor(AppConfig.Current.GetAccentColorRGB());
            var labelTermsAndConditions = FindViewById<TextView>(Resource.Id.btn_disclaimer);
            var labelTermsAndConditionsText = TranslationManager.Translate("Login Terms1");
            // The translated Login Terms1 string is used as a format string, and its {0}
            // placeholder is filled with the app name from GetAppNameEndingWithApp.
            labelTermsAndConditions.Text = String.Format(labelTermsAndConditionsText, AppConfig.Current.AppTitle.GetAppNameEndingWithApp());
            labelTermsAndConditions.SetTextColor(AccentColor);
            var labelTermsCheckbox = FindViewById<CheckBox>(Resource.Id.view_login_lblterms);
            labelTermsCheckbox.SetHighlightColor(AccentColor);

            // Shows the package version name; any exception leaves the label unchanged.
            try
            {
                var txt = FindViewById<TextView>(Resource.Id.view_login_version);
                var pi = PackageManager.GetPackageInfo(PackageName, 0);
                txt.Text = pi.VersionName;
            }
            catch (Exception)
            {
            }
            next = FindViewById<Button>(Resource.Id.btnLogin);
            next.Text = TranslationManager.Translate("Login Login");
            StyleButton(this, next);
            next.Click += this.DoLogin;

            dateDisplay = FindViewById<TextView>(Resource.Id.birthday);
			if (dateDisplay != null)
			{
                // Opens the picker when the birthday field gains focus as well as when it is
                // tapped, by forwarding the focus gain to the click handler; losing focus does
                // nothing.
                dateDisplay.FocusChange += (sender, e) =>
                {
                    if (!e.HasFocus)
                    {
                        return;
                    }

                    dateDisplay.CallOnClick();
                };
                dateDisplay.Click += (sender, e) =>
                {
					Dialog dlg = null;
					// The dialog depends on the OS level: exactly N uses AlternativeDateDialog,
					// later than Honeycomb uses the styled DatePickerDialog, and anything else
					// uses the plain one. Months are passed minus one because the Android picker
					// counts months from zero.
					if (Build.VERSION.SdkInt == BuildVersionCodes.N)
					{
						dlg = new AlternativeDateDialog(this, date, this.OnDateSet);
                        dlg.SetCancelable(true);
                    }
					else if (Build.VERSION.SdkInt > BuildVersionCodes.Honeycomb)
                    {
						dlg = new DatePickerDialog(this, Resource.Style.DateDialog, this.OnDateSet, date.Year,
                            date.Month - 1, date.Day);
                    }
                    else
                    {
						dlg = new DatePickerDialog(this, this.OnDateSet, date.Year,
                            date.Month - 1, date.Day);
                    }

					// From Honeycomb up to just below N the picker shows spinners with no calendar
					// view; any failure while setting them is ignored.
					if (Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb && Build.VERSION.SdkInt < BuildVersionCodes.N)
                    {
                        try
                        {
							((DatePickerDialog)dlg).DatePicker.SpinnersShown = true;
							((DatePickerDialog)dlg).DatePicker.CalendarViewShown = false;
                        }
                        catch (Exception)
                        {
                        }
                    }

					// The minimum date applies only to DatePickerDialog instances, so the
					// AlternativeDateDialog used on N does not get it.
					if (dlg is DatePickerDialog)
					{
						((DatePickerDialog)dlg).DatePicker.MinDate = -2207520000000L;
					}
                    dlg.Show();
                };
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

			// This runs every time the activity starts, so the terms are read again on each return
			// to the screen.
			terms = AppTextManager.Get("terms");
            if (terms == null)
            {
                // Fallback when no stored terms exist: the bundled HTML is read whole, and
                // terms_ts keeps whatever value it already had.
                using (StreamReader sr = new StreamReader(Assets.Open("DefaultTerms.html")))
                {
                    terms_text = sr.ReadToEnd();
                }
            }
            else
            {
				this.terms_text = terms.Text;
                this.terms_ts = terms.Timestamp;
            }
        }

        protected override void OnSaveInstanceState(Bundle savedInstanceState)
        {
            base.OnSaveInstanceState(savedInstanceState);
            // Saves the raw code and birthday text under the keys "key" and "birthday", which
            // OnRestoreInstanceState reads back.
            savedInstanceState.PutString("key", this.FindViewById<EditText>(Resource.Id.verificationCode).Text);
            savedInstanceState.PutString("birthday", this.dateDisplay.Text);
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);

            var savedCode = savedInstanceState.GetString("key");
            var savedBirthday = savedInstanceState.GetString("birthday");

            // Blank or missing saved values are skipped, so the fields keep the text the layout
            // restored.
            if (!string.IsNullOrWhiteSpace(savedCode))
            {
                this.FindViewById<EditText>(Resource.Id.verificationCode).Text = savedCode;
            }

            if (!string.IsNullOrWhiteSpace(savedBirthday))
            {
                this.dateDisplay.Text = savedBirthday;
            }
        }

        private void DoLogin(object sender, EventArgs e)
		{
            // The progress dialog shows before validation, and every early return below hides it
            // again.
            this.ShowProgress(TranslationManager.Translate("Login Title"), TranslationManager.Translate("Loading"), false);
			ExtensionMethods.HideSoftKeyboard(this);

            // The checks run in this order: network, birth date, code, terms. The first one that
            // fails shows its toast and stops, so only one message appears per tap.
            Task.Factory.StartNew(() =>
            {
                // Is there network available?
                if (!Connection.HasWifiOrMobile(false))
                {
                    this.HideProgress();
                    GaltatoToast.ShowToast(this, TranslationManager.Translate("No network connection"), ToastType.Error);
                    return;
                }

                // Birthdate filled?
                else if (String.IsNullOrEmpty(dateDisplay.Text))
                {
                    this.HideProgress();
                    GaltatoToast.ShowToast(this, TranslationManager.Translate("Unlock Error Birthdate"), ToastType.Warning);
                    return;
                }

                // Code filled?
                if (String.IsNullOrEmpty(verificationCode.Text))
                {
                    this.HideProgress();
                    GaltatoToast.ShowToast(this, TranslationManager.Translate("Login Enter Code Error"), ToastType.Warning);
                    return;
                }

                // Terms accepted?
                if (!termsAgree.Checked)
                {
                    this.HideProgress();
                    GaltatoToast.ShowToast(this, TranslationManager.Translate("Login Accept Terms Error"), ToastType.Warning);
                    return;
                }

                // Do the actual verification request, prevent repeated clicks.
                this.RunOnMyUIThread(() =>
                {
                    next.Enabled = false;
                });
                // The birth date goes out as the displayed text, formatted by ToMyDate in
                // UpdateDisplay, together with the code and the terms timestamp.
                auth.Verify(this.dateDisplay.Text, verificationCode.Text, this.terms_ts);

            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Called through auth.RequestFailed. It logs an analytics event with the device id, turns
        /// the button back on, hides the progress dialog and shows the BirthDateError string
        /// resource.
        /// </summary>
        private void AccountVerifyError(object s, EventArgs e2)
        {
            var properties = new Dictionary<string, string>
            {
                { "dev_id", DeviceInfo.GetDeviceID() },
            };
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("login_birthday_error", properties);

            // Invalid credentials...
            this.RunOnMyUIThread(() =>
            {
                next.Enabled = true;
            });
            this.HideProgress();
            GaltatoToast.ShowToast(this, Resource.String.BirthDateError, ToastType.Error);
        }
        
        /// <summary>
        /// Called through auth.VerificationCompleted. When valid is false, the redirect value
        /// decides which message is shown. When valid is true, the returned account is updated and
        /// saved, and navigation waits until a data sync completes.
        /// </summary>
        private void AccountVerifyCompleted(object s, bool valid, Account a, Practice p, string redirect)
        {
            if (!valid) // Invalid credentials.
            {
                this.RunOnMyUIThread(() =>
                {
                    this.next.Enabled = true;
                });
                this.HideProgress();
				
                // A non-blank redirect is appended to the translated Login Data Wrong App prefix;
                // otherwise a generic unknown-error message is shown.
                if (!String.IsNullOrWhiteSpace(redirect))
                {
                    GaltatoToast.ShowToast(this, TranslationManager.Translate("Login Data Wrong App") + redirect, ToastType.Error);
                }
                else
                {
                    GaltatoToast.ShowToast(this, TranslationManager.Translate("Login Data Unknown Error"), ToastType.Error);
                }
                var props = new Dictionary<string, string>
                {
                    { "dev_id", DeviceInfo.GetDeviceID() },
                };
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("login_birthday_failed", props);
            }
            else
            {
                var properties = new Dictionary<string, string>
                {
                    { "dev_id", DeviceInfo.GetDeviceID() },
                };
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("login_birthday_success", properties);

                // Set terms and conditions as accepted...
                a.TermsAccepted = true;
                // The accepted-terms timestamp is the same terms_ts sent in the verify request,
                // and the push opt-in flags are both set to true.
                a.TermsAcceptedTimestamp = this.terms_ts;
                a.PushOptInAsked = true;
                a.PushOptInAllowed = true;

                // The account is saved before it is set as active.
                AccountManager.Save(a);
                AccountManager.SetActiveAccount(a);

                Login.menu = null;

                Intent intent = new Intent();
                // ClearTop is set, and the "activity" extra carries AccountHome's full type name
                // on both paths below.
                intent.SetFlags(ActivityFlags.ClearTop);
                intent.PutExtra("activity", typeof(AccountHome).FullName);

                // With a pincode already set the user goes straight to AccountHome; otherwise
                // PincodeSet opens first.
                if (Pincode.IsSet())
                {
                    intent.SetClass(this, typeof(AccountHome));
                }
                else
                {
                    intent.SetClass(this, typeof(PincodeSet));
                }

                // The progress dialog stays up with a Loading message until the sync's Completed
                // event hides it and starts the chosen activity.
                this.UpdateProgress(TranslationManager.Translate("Loading"));
                SyncDataManager sdm = new SyncDataManager(a);
                sdm.Completed += (_, __) =>
                {
                    this.RunOnMyUIThread(() =>
                    {
                        this.HideProgress();
                        StartActivity(intent);
                        System.Threading.Thread.Sleep(5);
                        Finish();
                    });
                };
                sdm.Sync(SyncFlags.SYNC_BACKGROUND |
                        SyncFlags.SYNC_REQUIRED_TAB_BAR_INFO |
                        SyncFlags.SYNC_REQUIRED);
            }
        }
        
        private void UpdateDisplay()
		{
			// Writes the chosen date into the birthday field using ToMyDate; DoLogin later sends
			// this same text.
			this.dateDisplay.Text = date.ToMyDate();
		}

        public override Button GetSecondaryButton()
        {
            // Turns the header's secondary button into an icon-only help button that opens the
            // public FAQ.
            Button b = GetSecundaryButtonFromHeader(this);

            // Lollipop and later load the icon through Context.GetDrawable; older versions use the
            // obsolete Resources.GetDrawable.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                using (var drawable = this.BaseContext.GetDrawable(Resource.Drawable.icon_help))
                {
                    b.SetCompoundDrawablesWithIntrinsicBounds(drawable, null, null, null);
                }
            }
            else
            {
#pragma warning disable CS0618 // GetDrawable(int) is obsolete but we need to support older versions of Android
                using (var drawable = this.Resources.GetDrawable(Resource.Drawable.icon_help))
                {
                    b.SetCompoundDrawablesWithIntrinsicBounds(drawable, null, null, null);
                }
#pragma warning restore CS0618
            }

            // Example: a button 148 wide gives (148 - 48) / 2 = 50, which is converted by
            // DpToPixels and made negative as the left padding.
            var widthc = (b.Width - 48) / 2;
            b.SetPadding(0 - ScreenUtils.DpToPixels(widthc), 0, 10, 0);
            b.Text = string.Empty;
            // With the text cleared, the content description, set from JellyBean on, gives the
            // button a readable label.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean)
            {
                b.ContentDescription = TranslationManager.Translate("Menu FAQ");
            }

            b.Click += SecondaryButtonClick;

            return b;
        }

        private void SecondaryButtonClick(object sender, EventArgs e)
        {
            // A progress dialog is shown, then FAQ opens with the fromHome and public extras set
            // to true.
            this.ShowProgress(TranslationManager.Translate("Menu FAQ"), TranslationManager.Translate("Loading"), false);
            Intent intent = new Intent();
            intent.PutExtra("fromHome", true);
            intent.PutExtra("public", true);
            intent.SetClass(this, typeof(FAQ));
            StartActivity(intent);
        }
        private void OnDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            int day = e.DayOfMonth;
            // The picker reports months from zero, so one is added before building the DateTime.
            int month = e.Month + 1;
            int year = e.Year;

            // Example: a year of 1905, or any year after the current one, is replaced with the
            // current year minus 10; the current year itself is kept.
            if (year < 1910 || year > DateTime.Now.Year)
            {
                year = DateTime.Now.Year - 10;
            }

            // The day is lowered until DateTime accepts the date. Example: 31 with month 4 fails
            // once and becomes 30; 29 February in a year that is not a leap year becomes 28.
            while (true)
            {
                try
                {
                    this.date = new DateTime(year, month, day);
                }
                catch (ArgumentOutOfRangeException)
                {
                    day--;
                    continue;
                }
            break;
            }
            this.UpdateDisplay();
            // After the date is shown, focus moves to the code field so entry can continue.
            this.FindViewById<EditText>(Resource.Id.verificationCode).RequestFocus();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Each field is checked for null before disposal because the views were looked up with
            // FindViewById.
            if (dateDisplay != null)
            {
                dateDisplay.Dispose();
            }
            if (requestVerificationCode != null)
            {
                requestVerificationCode.Dispose();
            }
            if (agreeTerms != null)
            {
                agreeTerms.Dispose();
            }
            if (verificationCode != null)
            {
                verificationCode.Dispose();
            }
            if (next != null)
            {
                next.Dispose();
            }
            if (termsAgree != null)
            {
                termsAgree.Dispose();
            }
        }
    }
}
