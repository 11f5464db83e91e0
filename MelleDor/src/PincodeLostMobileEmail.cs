/*
 * Lets a user who lost their pincode ask for a verification key by entering an email address and a
 * mobile number. A ViewFlipper steps through the screens, and the screen counter records how far
 * the user has gone, so the Back key can step back through them before leaving. The request button
 * checks both inputs. ClickRequest then subscribes to the AuthenticationManager events and calls
 * Request, which sends the details. A valid reply marks the pincode as lost and flips on to the
 * next screen. When an account is stored, a masked user name and the practice icon, downloaded,
 * padded and rounded, are shown at the top.
 */
using System;
using LorroTiaLocalization;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using MelleDor.Core;
using MelleDor.Core.Model;
using MelleDor.Core.Utils.Web;

namespace MelleDor
{
    [Activity(Label = "Pincode lost title",
        MainLauncher = false,
        Icon = "@drawable/icon",
        Theme = "@style/Theme.MyTheme")]
    [Security(Level = AccessLevel.SL2)]
    [Menu(MenuVisible = true, MenuIsBack = true)]
    public class PincodeLostMobileEmail : BaseActivity
    {
	       ViewFlipper flipper;
	       TextView profileName;
	       /// <summary>
	       /// Protected, so a subclass that overrides Request can read the entered values.
	       /// </summary>
	       protected EditText email;
        protected EditText mobileNumber;
	       /// <summary>
	       /// Counts the screens advanced past the current base screen. Next adds one, the Back key
	       /// subtracts one while it is above zero, and a successful verification resets it to 0.
	       /// </summary>
	       int screen = 0;

        protected override void OnCreate(Bundle savedInstanceState)
        {            
	           base.OnCreate(savedInstanceState);
	           SetContentView(Resource.Layout.pincode_lost_mobile_email);

            Title = TranslationManager.Translate("Pincode lost title");
	           InitializeHeaderTitle();
            var activity = this;

	           FindViewById<TextView>(Resource.Id.textView1).Text = TranslationManager.Translate("Enter email and phone");
            FindViewById<TextView>(Resource.Id.textView4).Text = TranslationManager.Translate("");

            FindViewById<TextView>(Resource.Id.textView6).Text = TranslationManager.Translate("Pincode lost email");
	           email = FindViewById<EditText>(Resource.Id.email);
	           email.Hint = TranslationManager.Translate("Pincode lost email description");

	           FindViewById<TextView>(Resource.Id.mobileNumber).Text = TranslationManager.Translate("Pincode lost mobile");
            mobileNumber = FindViewById<EditText>(Resource.Id.mobileNumber_input);
            mobileNumber.Hint = TranslationManager.Translate("Pincode lost mobile");

	           FindViewById<TextView>(Resource.Id.textView1_top).Text = TranslationManager.Translate("Pincode lost text 4");
            profileName = FindViewById<TextView>(Resource.Id.profile_name_top);
            flipper = FindViewById<ViewFlipper>(Resource.Id.flipper);
            // Both animations are set once, so ShowPrevious on the Back key also uses the
            // push-left animations.
            flipper.SetInAnimation(this, Resource.Animation.push_left_in);
            flipper.SetOutAnimation(this, Resource.Animation.push_left_out);

            FindViewById<TextView>(Resource.Id.textView2_top).Text = string.Format("{0}\n\n{1}",
                TranslationManager.Translate("Pincode lost text 1"),
                TranslationManager.Translate("Pincode lost text 2"));

            Button button_next = FindViewById<Button>(Resource.Id.next);
            StyleButton(this, button_next);
            button_next.Text = TranslationManager.Translate("Next button");
	           // Next moves on without checking any input and counts the step, so the Back key can
	           // undo it.
	           button_next.Click += delegate
		          {
			          flipper.ShowNext();
			          screen += 1;
		          };

            Button button_request = FindViewById<Button>(Resource.Id.button_request);
            button_request.Text = TranslationManager.Translate("Request Password Title");
            StyleButton(this, button_request);
            button_request.Click += delegate
                {
                    activity.HideSoftKeyboard();
                    // The email must contain a non-whitespace character, but the mobile number
                    // only needs to be non-empty. A mobile number made only of spaces therefore
                    // passes this check.
                    if (!String.IsNullOrWhiteSpace(email.Text) &&
                        !String.IsNullOrEmpty(mobileNumber.Text))
                    {
                        ClickRequest();
                    }
                    else
                    {
                        GaltatoToast.ShowToast(activity, TranslationManager.Translate("Enter email and phone"));
                    }
                };

            Button button_back = FindViewById<Button>(Resource.Id.button_back);
            button_back.Text = TranslationManager.Translate("Next button");
            StyleButton(this, button_back);
            button_back.Click += delegate
            {
                Finish();
            };

            // Without a stored account the rest of the setup is skipped, so neither the masked
            // name nor the image is shown.
            var account = GetAccount();
            if (account == null)
                return;
            // Shows only the first two characters of the user name followed by asterisks. For
            // example, "janedoe" is shown as "ja***".
            profileName.SetText(account.UserName.SafeSubString(0, 2) + "***", TextView.BufferType.Normal);

            // An account with no practice still gets its masked name, but no icon is requested.
            var practice = account.GetPractice();
            if (practice == null)
                return;

            var accountImage = FindViewById<ImageView>(Resource.Id.profile_image);

            // The icon is requested at 100 dp, converted to pixels and sent as width and height in
            // the query string, while the view itself is capped at 50 by 50.
            int height = ScreenUtils.DpToPixels(100);
            int width = ScreenUtils.DpToPixels(100);

            accountImage.SetMaxWidth(50);
            accountImage.SetMaxHeight(50);
            // The first callback handles a received response and the second handles a failed
            // download. Each one updates the view only through RunOnUiThread.
            AdvanchedWebClient.GetImage(account,
            Webservice.ServerUrl + practice.Icon + "?width=" + width + "&height=" + height,
                (sender, WebResponseEventArgs) =>
                {
                    try
                    {
                        RunOnUiThread(() =>
                        {
                            // Finish disposes the fields' views, so a response that arrives after
                            // the screen has started closing is ignored.
                            if (IsFinishing) return;
                            // A response with no data or zero bytes leaves the image view as it
                            // was.
                            if (WebResponseEventArgs.Data != null && WebResponseEventArgs.Data.Length > 0)
                            {
                                using (var bitmap = Graphics.ReadBitmap(WebResponseEventArgs.Data))
                                {
                                    // Image data that cannot be decoded gives no bitmap; the
                                    // image is then left unchanged.
                                    if (bitmap == null) return;
                                    try
                                    {
                                        // The decoded bitmap is padded to 50 by 50 before
                                        // rounding. An ArgumentException from this step is caught,
                                        // so the image simply stays unchanged.
                                        using (Bitmap bm = BaseActivity.padBitmap(bitmap, 50, 50))
                                        {
                                            var roundedDrawable = AndroidX.Core.Graphics.Drawable.RoundedBitmapDrawableFactory.Create(Resources, bm);
                                            roundedDrawable.CornerRadius = 200;
                                            accountImage.SetImageDrawable(roundedDrawable);
                                        }
                                        accountImage.Visibility = ViewStates.Visible;
                                    }
                                    catch (ArgumentException)
                                    {
                                    }
                                }
                            }
                        });
                    }
                    catch (Exception)
                    {
                        // An exception thrown while posting the update to the UI thread hides the
                        // image instead.
                        accountImage.Visibility = ViewStates.Invisible;
                    }
                },
                (sender, WebResponseEventArgs) =>
                {
                    // A failed download also hides the image, on the UI thread as the failure can
                    // come from another.
                    RunOnUiThread(() => accountImage.Visibility = ViewStates.Invisible);
                }, false, true, practice.Icon);
        }

        protected void ClickRequest()
        {
            var activity = this;

            var service = new AuthenticationManager();
            // A valid reply sets the lost flag first and then flips to the next screen on the UI
            // thread. Because screen is reset to 0, the Back key afterwards leaves the activity
            // rather than stepping back.
            service.VerificationCompleted += (sender1, valid, account, practice, redirect) =>
            {
                if (valid)
                {
                    Pincode.SetLost(true);
                    RunOnMyUIThread (() =>
                    {
                        flipper.ShowNext();
                        screen = 0;
                    });
                }
                else
                {
                    // An invalid reply shows a toast and leaves the screen and the counter
                    // unchanged.
                    GaltatoToast.ShowToast(activity, TranslationManager.Translate("Enter mobile and phone"));
                }
            };

            // Any failed request shows the same no-network toast, whatever the cause.
            service.RequestFailed += (sender, e) =>
            {
                GaltatoToast.ShowToast(activity, TranslationManager.Translate("No network connection"));
            };
            // Both handlers are attached before the request is sent, so a reply raised during
            // Request still reaches them.
            Request(service);
        }

        /// <summary>Asks for the verification key with the details entered.</summary>
        protected virtual void Request(AuthenticationManager service)
        {
            service.RequestVerificationKeyEmailMobile(email.Text, mobileNumber.Text);
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Only the Back key at a screen above zero is handled here. Every other key, and Back
            // at zero, goes to the base handler.
            if (keyCode == Keycode.Back && screen > 0)
            {
                screen = screen - 1;
                flipper.ShowPrevious();
                return true;
            }
            return base.OnKeyDown(keyCode, e);
        }

        public override void Finish()
        {
            // Disposes the three views held in fields before the activity closes. The null check
            // skips any field that was never assigned.
            var list = new System.Collections.Generic.List<IDisposable>();
            list.Add(profileName);
            list.Add(email);
            list.Add(mobileNumber);
            foreach (var item in list)
            {
                if (item != null)
                    item.Dispose();
            }
            base.Finish();
        }
    }
}
