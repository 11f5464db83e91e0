/*
 * Walks a user through recovering a lost pincode on a ViewFlipper: an introduction, a form for BSN
 * and mobile number, and a final screen. screen counts how far forward the user has flipped, and
 * the Back key uses it to step back one view at a time. The request button validates the form and
 * calls ClickRequest, which sends the verification request through AuthenticationManager. On
 * success it marks the pincode as lost, flips to the final screen and resets screen to 0. OnCreate
 * also masks the account name and loads the practice icon asynchronously into the round profile
 * image.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MelleDor.Core;
using MelleDor.Core.Model;
using LorroTiaLocalization;
using AndroidX.Core.Content;
using AndroidX.Core.Graphics.Drawable;
using MelleDor.Core.Utils.Web;

namespace MelleDor
{
	[Activity (Label = "Pincode lost title", MainLauncher = false, Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme")]
	[Security(Level = AccessLevel.Public)]
	[Menu(MenuVisible = true, MenuIsBack = true)]
	[Java.Lang.Deprecated]
	public class PincodeLost : BaseActivity
	{
		private ViewFlipper flipper;
		TextView profileName;
		EditText bsnNumber;
		EditText mobileNumber;
        /// <summary>
        /// Number of forward flips from the first view; Back only steps back while it is above 0.
        /// </summary>
        int screen = 0;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView(Resource.Layout.pincodelost);
			InitializeHeaderTitle(false);
			EnableFAQButton();
			// Captured for HideSoftKeyboard inside the click handler.
			PincodeLost me = this;

			FindViewById<TextView>(Resource.Id.pincode_lost_header).Text = TranslationManager.Translate("Enter BSN and phone");
			FindViewById<TextView>(Resource.Id.subtitle_main).Text = TranslationManager.Translate("");

			FindViewById<TextView>(Resource.Id.subtitle_bsn_title).Text = TranslationManager.Translate("Pincode lost BSN");
			FindViewById<TextView>(Resource.Id.subtitle_bsn_description).Text = TranslationManager.Translate("Pincode lost BSN description");
			FindViewById<EditText>(Resource.Id.subtitle_bsn_input).Hint = TranslationManager.Translate("Pincode lost BSN");

			FindViewById<TextView>(Resource.Id.subtitle_mobile_title).Text = TranslationManager.Translate("Pincode lost mobile");
			FindViewById<TextView>(Resource.Id.subtitle_mobile_description).Text = TranslationManager.Translate("Pincode lost enter number");
			FindViewById<EditText>(Resource.Id.subtitle_mobile_input).Hint = TranslationManager.Translate("Pincode lost mobile");

			FindViewById<TextView>(Resource.Id.introduction_filler).Text = TranslationManager.Translate("Pincode lost text 4");
			profileName = FindViewById<TextView>(Resource.Id.profile_name);
			flipper = FindViewById<ViewFlipper>(Resource.Id.pincode_flipper);

			flipper.SetInAnimation(this, Resource.Animation.slide_in_right);
			flipper.SetOutAnimation(this, Resource.Animation.slide_out_left);

			bsnNumber = FindViewById<EditText>(Resource.Id.subtitle_bsn_input);
			mobileNumber = FindViewById<EditText>(Resource.Id.subtitle_mobile_input);

			FindViewById<TextView>(Resource.Id.introduction_title).Text = string.Format("{0}\n\n{1}", TranslationManager.Translate("Pincode lost text 1"), TranslationManager.Translate("Pincode lost text 2"));

			var nextBtn = FindViewById<Button>(Resource.Id.pincodelost_btn_request);
            StyleButton(this, nextBtn);
			nextBtn.Text = TranslationManager.Translate("Next button");
			// Each click moves exactly one view forward and counts it, keeping screen in step with
			// the flipper.
			nextBtn.Click += (a, b) => 
			{
				flipper.ShowNext();
				screen++;
			};

			var endBtn = FindViewById<Button>(Resource.Id.pincode_end_btn_request);
			endBtn.Text = TranslationManager.Translate ("Request Password Title");
            StyleButton(this, endBtn);
			endBtn.Click += (a, b) => 
			{				
	            ExtensionMethods.HideSoftKeyboard(me);
	                       
				// The BSN must pass ElfProef.IsValid, while the mobile number only has to be
				// non-empty; otherwise the prompt is repeated as a toast.
				if (ElfProef.IsValid(bsnNumber.Text) && !string.IsNullOrEmpty(mobileNumber.Text)) ClickRequest();
                else GaltatoToast.ShowToast(this, TranslationManager.Translate("Enter BSN and phone"));
			};

			var leaveLostBtn = FindViewById<Button>(Resource.Id.pincode_end_btn_login);			
			leaveLostBtn.Text = TranslationManager.Translate("Next button");
            StyleButton(this, leaveLostBtn);
			leaveLostBtn.Click += (a, b) => 
			{		
				Finish();
			};

			// Returning early skips only the profile name and image; the buttons above are already
			// wired, so the flow still works without an account.
			Account account = GetAccount();
            if (account == null)
            {
                return;
            }
			// The name is masked: the SafeSubString(0, 2) part is shown followed by "***".
			profileName.SetText(account.UserName.SafeSubString(0, 2) + "***", TextView.BufferType.Normal);

            Practice practice = account.GetPractice();
            if (practice == null)
            {
                return;
            }

			ImageView accountImage =  FindViewById<ImageView>(Resource.Id.profile_image);
			// The server is asked for an image 100 dp square in pixels, while the view itself is
			// capped at 50 pixels.
			int width = ScreenUtils.DpToPixels(100F);
			int height = ScreenUtils.DpToPixels(100F);
            accountImage.SetMaxWidth(50);
            accountImage.SetMaxHeight(50);
			// The first callback handles downloaded data and the second, on failure, hides the
			// image.
			AdvanchedWebClient.GetImage(account, Webservice.ServerUrl + practice.Icon + "?width=" + width.ToString() + "&height=" + height.ToString(), (sender, args) =>
            {
				try
				{
                    RunOnUiThread(new Action(delegate
                    {
                        // The download can finish after the user has left this screen.
                        if (IsFinishing)
                        {
                            return;
                        }

						if (args.Data != null && args.Data.Length > 0)
						{
                            using (Bitmap bmp = Graphics.ReadBitmap(args.Data))
							{
								// Image data that cannot be decoded gives no bitmap; the image is then left unchanged.
								if (bmp == null) return;
								try
                                {
                                    // Failures from padding to 50x50 are caught below and leave
                                    // the image as it was.
                                    using (Bitmap bmpRounded = BaseActivity.padBitmap(bmp, 50, 50))
                                    {
										RoundedBitmapDrawable image = RoundedBitmapDrawableFactory.Create(Resources, bmpRounded);
                                        image.CornerRadius = 200.0f;
                                        accountImage.SetImageDrawable(image);
                                    }
                                    accountImage.Visibility = ViewStates.Visible;
                                }
                                catch (ArgumentException)
                                {
                                }
							}
						}
						else
						{
							System.Console.WriteLine("Something wrong with image data");
						}
					}));
				}
				catch (Exception ex)
				{
					System.Console.WriteLine("Error downloading image {0} ", ex.Message);
					accountImage.Visibility = ViewStates.Invisible;
				}
			}, (sender, args) =>
            {
                accountImage.Visibility = ViewStates.Invisible;
            }, false, true, practice.Icon);
		}

		protected void ClickRequest() {
			var ar = new AuthenticationManager ();
			// A valid result sets the lost flag and shows the final screen; resetting screen to 0
			// stops Back from stepping into the finished form.
			ar.VerificationCompleted += (sender1, valid, account, practice, redirect) => {
				if (valid) {
		            Pincode.SetLost(true);
                    // Flipper changes are routed to the UI thread, while the toasts below need no
                    // routing because GaltatoToast posts its own work there.
                    RunOnMyUIThread (delegate() {
                        flipper.ShowNext();
                        screen = 0;
					});
		        } else {
					GaltatoToast.ShowToast(this, TranslationManager.Translate("Enter BSN and phone"));
				}
			};
			ar.RequestFailed += (a, b) =>
			{
				GaltatoToast.ShowToast(this, TranslationManager.Translate("No network connection"));
			};
			// Both handlers are attached before the request is sent, so no result is lost.
			ar.RequestVerificationKey (bsnNumber.Text, mobileNumber.Text);
		}

		public override bool OnKeyDown (Keycode keyCode, KeyEvent e)
		{
			// On the first view, or after a successful request, Back falls through to the default
			// handling.
			if (keyCode == Keycode.Back) {
				if (screen > 0) {
					screen--;
					flipper.ShowPrevious ();
					return true;
				}
			}

			return base.OnKeyDown (keyCode, e);
		}

		public override void Finish() 
		{
			// The view wrappers are disposed before the activity finishes; null entries are
			// skipped.
			var toDispose = new List<IDisposable>{profileName, bsnNumber, mobileNumber};
			foreach (var d in toDispose)
			{
				if (d != null) d.Dispose();
			}			
			base.Finish();
		}
	}
}
