/*
 * Lets the user create a four-digit pincode on two keypad pages held in a ViewFlipper: the first
 * page takes the code and the second takes it again. InitializePin wires each page's digit and
 * backspace buttons to four dot images. Each dot's Tag holds its entered digit, and filling the
 * fourth dot hands the joined digits to AllPincodeFilled. The screenTwo flag and pincode1 carry
 * the first entry over to the check on the second page. Back on that page returns to the first
 * page and clears every dot. When both entries match, DoSave stores the code and starts the screen
 * named in the launching intent.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Net;
using Android.Runtime;
using Android.Views.InputMethods;
using Android.Provider;
using MelleDor.Core;
using LorroTiaLocalization;
using MelleDor.BL.Managers;
using System.Linq;

namespace MelleDor
{
    /// <summary>
    /// Activity for creating the pincode, with the menu hidden; both keypad pages share one handler
    /// setup, and each page's dots are kept apart by the page's view Id.
    /// </summary>
    [MelleDor.Core.Security(Level = AccessLevel.PINCODE)]
    [Menu(MenuVisible = false)]
    [Activity(Label = "Pincode Set Title", MainLauncher = false, Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme")]
    public class PincodeSet : BaseActivity
    {
        /// <summary>
        /// Maps each keypad page's view Id to its four dot images in display order. The order
        /// matters because a digit fills the first empty dot and backspace clears the last filled
        /// one.
        /// </summary>
        Dictionary<int, List<ImageView>> passwordInputs = new Dictionary<int, List<ImageView>>();
        private ViewFlipper flipper;
        /// <summary>
        /// Code from the first page, kept until the repeated entry is compared against it.
        /// </summary>
        private string pincode1;
        /// <summary>
        /// True while the repeat page is shown; it decides whether a full entry is stored as the
        /// first code or compared with it.
        /// </summary>
        private bool screenTwo;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.PincodeSet);

            EnableFAQButton();

            // Get the FrameLayout views
            var col = AppConfig.Current.GetPincodeBgColorRGB();
            // Both pages get the configured pincode background color and show their logo before
            // the keypads are wired.
            LinearLayout enterPinView1 = FindViewById<LinearLayout>(Resource.Id.enterPinView1);
            enterPinView1.SetBackgroundColor(col);
            ImageView logo = enterPinView1.FindViewById<ImageView>(Resource.Id.logo);
            logo.Visibility = ViewStates.Visible;

            LinearLayout enterPinView2 = FindViewById<LinearLayout>(Resource.Id.enterPinView2);
            enterPinView2.SetBackgroundColor(col);
            ImageView logo2 = enterPinView2.FindViewById<ImageView>(Resource.Id.logo);
            logo2.Visibility = ViewStates.Visible;

            // Each call registers that page's dots in passwordInputs, so both calls must run
            // before any button handler looks them up.
            this.InitializePin(enterPinView1, TranslationManager.Translate("Pincode Set Create code"));
            this.InitializePin(enterPinView2, TranslationManager.Translate("Pincode Set Repeat code"));

            flipper = FindViewById<ViewFlipper>(Resource.Id.flipper1);
            if (flipper != null)
            {
                // These animations apply to every flip, so both ShowNext and the ShowPrevious on
                // Back slide the same way.
                flipper.SetInAnimation(this, Resource.Animation.infromright);
                flipper.SetOutAnimation(this, Resource.Animation.outtoleft);
            }
        }

        /// <summary>
        /// Called by the button handler once the fourth dot is filled, e.g. with "1234". Only a
        /// four-character string is acted on; anything else is ignored.
        /// </summary>
        protected void AllPincodeFilled(string pincode)
        {
            if (pincode == null)
            {
                Android.Util.Log.WriteLine(Android.Util.LogPriority.Debug, "[LorroTia]", "Allpincode filled, pincode is null");
                return;
            }

            if (pincode.Length == 4)
            {
                if (!screenTwo)
                {
                    //User entered pincode 1 for first time, go to next view
                    pincode1 = pincode;
                    // Moving to the repeat page leaves the first page's dots filled; only Back or
                    // OnResume clears them.
                    this.flipper.ShowNext();
                    screenTwo = true;
                }
                else
                {
                    // On a match the code is saved. On a mismatch only a toast is shown: the
                    // repeat page stays open with its four dots still filled, and the user clears
                    // them with backspace.
                    if (pincode1.Equals(pincode))
                    {
                        DoSave(pincode);
                    }
                    else
                    {
                        GaltatoToast.ShowToast(this, TranslationManager.Translate("Pincode Set Pincodes are not equal"));
                    }
                }
            }
        }

        /// <summary>
        /// Stores the code and routes on by two extras from the launching intent: "activity", the
        /// full type name of the screen to open afterwards, and the flag "enterPinFirst".
        /// </summary>
        private void DoSave(string pincode)
        {
            string calledFromActivity = Intent.GetStringExtra("activity");
            bool enterPinFirst = Intent.GetBooleanExtra("enterPinFirst", false);

            this.HideSoftKeyboard();

            Pincode.Set(pincode);

            //Make sure we don't ask the pincode again
            StateReminder.EnteredPincode = true;

            if (!string.IsNullOrEmpty(calledFromActivity))
            {
                // With enterPinFirst the user is sent to PincodeEnter instead, which receives the
                // same "activity" name in its extras.
                if (enterPinFirst)
                {
                    // Type.GetType returns null for a name it can't resolve; then no screen is
                    // started, but the activity still finishes below.
                    if (Type.GetType(calledFromActivity) != null)
                    {
                        Intent intent = new Intent();

                        //Afterwards start Home or Skeleton screens
                        intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
                        intent.PutExtra("activity", calledFromActivity);
                        intent.SetClass(this, typeof(PincodeEnter));
                        StartActivity(intent);
                    }
                }
                else if (Type.GetType(calledFromActivity) != null)
                {
                    // Without enterPinFirst the named screen is opened directly. For example,
                    // UnlockApp passes AccountHome's full name, so AccountHome starts here.
                    Intent intent = new Intent();

                    //Afterwards start Home or Skeleton screens
                    intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
                    intent.SetClass(this, Type.GetType(calledFromActivity));
                    StartActivity(intent);
                }

                Finish();
            }
            else
            {
                // With no target screen, a warning is shown, Ok is returned to any caller that
                // started this screen for a result, and the screen closes without a transition
                // animation.
                GaltatoToast.ShowToast(this, TranslationManager.Translate("Unknown error description"), ToastType.Warning);

                Intent data = new Intent();
                SetResult(Result.Ok, data);
                Finish();
                OverridePendingTransition(0, 0);
            }
        }

        /// <summary>
        /// Back on the repeat page flips to the first page instead of leaving. It also resets
        /// screenTwo, so the next full entry is again taken as the first code, and clears the dots
        /// of both pages. On the first page Back behaves normally.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back && screenTwo)
            {
                this.flipper.ShowPrevious();
                screenTwo = false;
                // clear input fields
                passwordInputs?.ToList().ForEach(i => i.Value.ForEach(pi => ClearInput(pi)));
                return true;
            }
            else
            {
                return base.OnKeyDown(keyCode, e);
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Coming back to the screen empties every dot on both pages, but screenTwo and
            // pincode1 keep their values.
            passwordInputs?.ToList().ForEach(i => i.Value.ForEach(pi => ClearInput(pi)));  
        }

        /// <summary>
        /// Sets up one keypad page: hides its header, colors its caption, records its four dots
        /// under the page's Id, and attaches a click handler to the ten digit buttons and
        /// backspace.
        /// </summary>
        protected void InitializePin(View enterPinView, string caption)
        {
            if (enterPinView == null)
            {
                ExceptionOrToast("enterPinView");
                return;
            }

            var header = enterPinView.FindViewById(Resource.Id.header);
            header.Visibility = ViewStates.Gone;

            var color = AppConfig.Current.GetPincodeFgColorRGB();
            
            TextView captionView = (TextView)enterPinView.FindViewById(Resource.Id.caption);
            if (captionView != null)
            {
                captionView.Text = caption;
                captionView.SetTextColor(color);
            }

            if (passwordInputs != null)
            {
                passwordInputs.Add(enterPinView.Id, new List<ImageView>
                {
                    (ImageView)enterPinView.FindViewById(Resource.Id.pass_input1),
                    (ImageView)enterPinView.FindViewById(Resource.Id.pass_input2),
                    (ImageView)enterPinView.FindViewById(Resource.Id.pass_input3),
                    (ImageView)enterPinView.FindViewById(Resource.Id.pass_input4)
                });
            }

            List<Int32> buttonIds = new List<Int32>
                {
                    Resource.Id.button0,
                    Resource.Id.button1,
                    Resource.Id.button2,
                    Resource.Id.button3,
                    Resource.Id.button4,
                    Resource.Id.button5,
                    Resource.Id.button6,
                    Resource.Id.button7,
                    Resource.Id.button8,
                    Resource.Id.button9,
                    Resource.Id.buttonBackspace
                };

            try
            {
                // Each handler closes over enterPinView, so a button only ever edits the dots of
                // its own page.
                buttonIds.ForEach(id => enterPinView.FindViewById(id).Click += (sender, e) =>
                    {
                        View view = (View)sender;
                        if (view == null)
                        {
                            return;
                        }

                        if (view.Id == Resource.Id.buttonBackspace) // Answered is Backspace
                        {
                            // Backspace clears the last filled dot; with none filled it does
                            // nothing.
                            ImageView pass_input = passwordInputs[enterPinView.Id].LastOrDefault(pi => pi.Tag != null);
                            if (pass_input != null)
                            {
                                ClearInput(pass_input);
                            }
                        }
                        else // Answered uses a Tag for it's display value
                        {
                            // Digit buttons carry their digit as a string Tag; a button whose Tag
                            // doesn't parse as a number is ignored.
                            if (int.TryParse((string)view.Tag, out int number))
                            {
                                // The digit goes into the first empty dot; once all four are
                                // filled, further digits are dropped.
                                ImageView pass_input = passwordInputs[enterPinView.Id].FirstOrDefault(pi => pi.Tag == null);

                                if (pass_input != null)
                                {
                                    SetInput(pass_input, number.ToString());

                                    // Dots fill from the front and clear from the back, so a
                                    // filled fourth dot means all four are filled. For example,
                                    // taps 1, 2, 3, 4 join to "1234".
                                    if (pass_input.Id == Resource.Id.pass_input4)
                                    {
                                        var pincode = string.Join("", passwordInputs[enterPinView.Id]
                                                                        .Select(pi => ((pi.Tag) ?? (new Java.Lang.String("")) ).ToString()));
                                        AllPincodeFilled(pincode);
                                    }
                                }
                            }
                        }
                    }
                );
            }
            catch (ArgumentNullException ex)
            {
                Android.Util.Log.WriteLine(Android.Util.LogPriority.Debug, "[LorroTia]", "Argument Null exception (1) in EnterPinActivity");
            }
        }

        /// <summary>
        /// A null Tag marks an empty dot, and both the fill and backspace lookups test for it.
        /// </summary>
        private static void ClearInput(ImageView img)
        {
            img.Tag = null;

            img.SetImageResource(Resource.Mipmap.pic_dot_clear);
        }

        /// <summary>
        /// The Tag carries the digit itself, which is read back when the four dots are joined into
        /// the code.
        /// </summary>
        private static void SetInput(ImageView img, String value)
        {
            // set the value
            img.Tag = value;

            img.SetImageResource(Resource.Mipmap.pic_dot_dark);
        }

        /// <summary>
        /// Releases the dot image wrappers of both pages before the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            foreach (var inputs in passwordInputs)
            {
                if (inputs.Value != null)
                {
                    foreach (var input in inputs.Value)
                    {
                        if (input != null)
                        {
                            input.Dispose();
                        }
                    }
                }
            }

            base.Dispose(disposing);
        }
    }
}
