/*
 * Runs a lock screen that asks for a four-digit pin on a custom keypad. InitializePin wires four
 * dot images and the keypad keys. OnKeypadPress fills the next empty dot by storing the digit in
 * its Tag and, when the fourth dot is filled, passes the joined digits to AllPincodeFilled. A
 * matching pin resets the failure count and calls CloseScreen, which either opens the activity
 * named in the "activity" extra or just finishes. While the screen is open the static
 * BaseActivity.lockscreenOpen flag is true; OnDestroy and CloseScreen set it back to false.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.Linq;
using System.Threading.Tasks;
using Android.Runtime;
using MelleDor.Core;
using System.Collections.Generic;
using Android.Util;
using Android.App;
using Android.Content;
using Android.Graphics;
using MelleDor;
using LorroTiaLocalization;

namespace MelleDor
{
    [Activity(Label = "", MainLauncher = false, NoHistory = true, Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme", LaunchMode = global::Android.Content.PM.LaunchMode.SingleInstance)]
    [GoogleAnalytics(Ignore = true)]
    [Security(Level = AccessLevel.ANONYMOUS)]
    [Menu(MenuVisible = false)]
    public class PincodeEnter : BaseActivity
    {
        /// <summary>
        /// Type name taken from the "activity" intent extra; CloseScreen resolves it with
        /// Type.GetType to decide where to go after a correct pin.
        /// </summary>
        private string redirectClassName = string.Empty;
		/// <summary>
		/// Set to false as soon as four digits are submitted and back to true only after a wrong
		/// pin, so after a correct pin further key presses are ignored.
		/// </summary>
		private bool keyPressEnabled = true; //is used to prevent double clicks

        protected override void OnCreate(Bundle bundle)
        {
            // Set before base.OnCreate runs.
            BaseActivity.lockscreenOpen = true;

            base.OnCreate(bundle);
            SetContentView(Resource.Layout.pincode_enter);

            var color = AppConfig.Current.GetPincodeBgColorRGB();
            FindViewById<ImageView>(Resource.Id.logo).SetBackgroundColor(color);
            FindViewById(Resource.Id.mainview).SetBackgroundColor(color);

            InitializeHeaderTitle(false);

            InitializePin(FindViewById<View>(Resource.Id.pincode_enter_form1), TranslationManager.Translate("Enter pin"));
            // GetStringExtra gives null when the extra is absent; CloseScreen treats null and
            // empty the same way.
            redirectClassName = Intent.GetStringExtra("activity");
			
            EnableFAQButton();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            BaseActivity.lockscreenOpen = false;
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        private void CloseScreen()
        {
            // Returns early if the activity is already finishing, so a second call changes no
            // state.
            if (IsFinishing)
            {
                return;
            }

            BaseActivity.lockscreenOpen = false;
            StateReminder.EnteredPincode = true;
            ResetPincodePauseTime();

            if (!String.IsNullOrEmpty(redirectClassName))
            {
                // Type.GetType with a name that has no assembly qualifier searches only the
                // calling assembly and the core library. If the type is not found, an error toast
                // is shown and the screen just finishes.
                Type type = Type.GetType(redirectClassName);
                if (type != null)
                {
                    Intent intent = new Intent();
                    intent.SetFlags(ActivityFlags.ClearTop);
                    intent.SetClass(this, type);
                    // An Ok result with the intent is set, the screen finishes, and then the
                    // target activity is started with ClearTop.
                    SetResult(Result.Ok, intent);
                    Finish();
                    StartActivity(intent);
                }
                else
                {
                    Toast.MakeText(this, TranslationManager.Translate("Unknown error description"), ToastLength.Short).Show();
                    Finish();
                }
            }
            else
            {
                Finish();
                // Without a redirect the screen finishes with no transition animation.
                this.OverridePendingTransition(0, 0);
            }
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Back, Escape and Menu are consumed by returning true, so these keys cannot leave the
            // lock screen.
            if (keyCode == Keycode.Back
                || keyCode == Keycode.Escape
                || keyCode == Keycode.Menu)
            {
                return true;
            }

            return base.OnKeyDown(keyCode, e);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // All dots are cleared on each resume, so entry always starts empty.
            passwordInputs.ForEach(ClearInput);
        }

        private void AllPincodeFilled(string pincode)
        {
            keyPressEnabled = false;

            // Each dot holds one digit, so four filled dots make a string of length 4.
            if (pincode.Length == 4)
            {
                if (Pincode.IsEqual(pincode))
                {
                    ExtensionMethods.HideSoftKeyboard(this);
					
                    // On a match the failure count is reset on a background task, and CloseScreen
                    // then runs on the UI thread.
                    Task.Factory.StartNew(() =>
                    {
                        MelleDor.Core.Pincode.ResetFailures();
                        this.RunOnUiThread(this.CloseScreen);
                    }, TaskCreationOptions.LongRunning);
                }
                else
                {
					// On a mismatch, keys are enabled again, the dots are cleared, a failure is
					// recorded and the lost-pin link appears.
					keyPressEnabled = true;
					
					passwordInputs.ForEach(ClearInput);
                    MelleDor.Core.Pincode.AddFailure();
                    lostPin.Visibility = ViewStates.Visible;

                    GaltatoToast.ShowToast(this, TranslationManager.Translate("Pincode incorrect error"), ToastType.Error);
                }
            }
        }

		/// <summary>
		/// The four dots in order; a null Tag means empty, otherwise the Tag holds the digit
		/// string.
		/// </summary>
		List<ImageView> passwordInputs;
        TextView lostPin;
        TextView enterPinCaption;
        protected void InitializePin(View enterPinView, string caption)
        {
            var color = AppConfig.Current.GetPincodeFgColorRGB();
            lostPin = enterPinView.FindViewById<TextView>(Resource.Id.pincode_enter_pinform_lostpin);
            lostPin.Text = TranslationManager.Translate("Pincode lost button");
            lostPin.SetTextColor(color);

            enterPinCaption = enterPinView.FindViewById<TextView>(Resource.Id.pincode_enter_pinform_caption);
            enterPinCaption.Text = caption;
            enterPinCaption.SetTextColor(color);

            var activity = this;

            passwordInputs = new List<ImageView>()
                    {
                        enterPinView.FindViewById<ImageView>(Resource.Id.pincode_enter_pinform_password1),
                        enterPinView.FindViewById<ImageView>(Resource.Id.pincode_enter_pinform_password2),
                        enterPinView.FindViewById<ImageView>(Resource.Id.pincode_enter_pinform_password3),
                        enterPinView.FindViewById<ImageView>(Resource.Id.pincode_enter_pinform_password4)
                    };
            // Keypad view ids. Digit keys are told apart in OnKeypadPress by their Tag, and the
            // delete key by its Id.
            var numbers = new List<int>()
                        { 
                            Resource.Id.pincode_keypad_1,
                            Resource.Id.pincode_keypad_2,
                            Resource.Id.pincode_keypad_3,
                            Resource.Id.pincode_keypad_4,
                            Resource.Id.pincode_keypad_5,
                            Resource.Id.pincode_keypad_6,
                            Resource.Id.pincode_keypad_7,
                            Resource.Id.pincode_keypad_8,
                            Resource.Id.pincode_keypad_9,
                            Resource.Id.pincode_keypad_0,
                            Resource.Id.pincode_keypad_delete
                        };

            try
            {
                numbers.ForEach(id =>
                    {
                        enterPinView.FindViewById(id).Click += OnKeypadPress;
                    });
            }
            catch (ArgumentNullException)
            {
                Log.WriteLine(LogPriority.Debug, "[LorroTia]", "Argument Null exception (1) in EnterPinActivity");
            }
			
			// The lost-pin link stays hidden until the first wrong pin. When tapped, it opens one
			// of the two recovery screens.
			lostPin.Visibility = ViewStates.Invisible;
			lostPin.Click += (object sender, EventArgs e) => {
			
				// Whether GetMelteNia is set decides which recovery screen opens: the
				// mobile-and-email flow or the mobile-and-birth-date flow.
				if(AppConfig.Current.GetMelteNia())
				{
				   activity.StartActivity(typeof(PincodeLostMobileEmail));
				   return;
				}
				
				activity.StartActivity(typeof(PincodeLostMobileBirthdate));
			};
        }

        private void OnKeypadPress(object sender, EventArgs e)
        {
			//Don't listen to double clicks.
			if (!keyPressEnabled)
			{
				return;
			}
			
            var view = sender as View;

            if (view == null)
            {
                return;
            }

            if (view.Id == Resource.Id.pincode_keypad_delete)
            {
                // Delete clears the last filled dot. Example: with tags "1", "2", null, null, the
                // second dot is cleared.
                var imageView = passwordInputs.LastOrDefault(pi => pi.Tag != null);
                if (imageView != null)
                {
                    ClearInput(imageView);
                }
                return;
            }

            int x;
            // A key whose Tag does not parse as an integer is ignored.
            if (!int.TryParse((string)view.Tag, out x))
            {
                return;
            }

            try
            {
                // The digit goes into the first empty dot. Example: after "1" and "2", pressing 7
                // fills the third dot with "7".
                var image = passwordInputs.FirstOrDefault(pi => pi.Tag == null);

                if (image != null)
                {
                    SetInput(image, x.ToString());

                    // Completion is detected by which image was just filled (the fourth dot), not
                    // by counting tags.
                    if (image.Id == Resource.Id.pincode_enter_pinform_password4)
                    {
                        // The tags are joined in dot order. Example: "1", "2", "7", "4" gives
                        // "1274".
                        var pincode = string.Join("", passwordInputs.Select(pi => ((pi.Tag == null ? "" : pi.Tag))));
                        AllPincodeFilled(pincode);
                    }
                }
            }
            catch (ArgumentException)
            {
            }
        }

        private void ClearInput(ImageView img)
        {
            img.Tag = null;
            img.SetImageResource(Resource.Drawable.dot_empty);
        }

        private void SetInput(ImageView img, string value)
        {
            img.Tag = value;
            img.SetImageResource(Resource.Drawable.dot_full);
        }

        /// <summary>
        /// Resources are cleaned up when the activity is finishing
        /// </summary>
        public override void Finish()
        {
            // Disposes the dots, caption and lost-pin link before base.Finish; CloseScreen also
            // goes through this override.
            foreach (var imageView in passwordInputs)
            {
                if (imageView != null)
                {
                    imageView.Dispose();
                }
            }

            List<IDisposable> disposableResources = new List<IDisposable>()
            {
                enterPinCaption,
                lostPin
            };

            foreach (var disposable in disposableResources)
            {
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }

            base.Finish();
        }
    }
}
