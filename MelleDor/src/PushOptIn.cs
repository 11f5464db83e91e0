/*
 * Asks whether the user accepts push notifications and returns the answer to the caller as an Ok
 * result with the boolean extra "accepts_push". Both buttons finish the screen, and Back and
 * Escape are swallowed so that leaving requires a choice.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using MelleDor.BL.Managers;
using MelleDor.Core;
using MelleDor.Core.Model;

namespace MelleDor
{
    [Activity(Label = "@string/ActivityTerms", Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme")]
    [Security(Level = AccessLevel.Public)]
    [Menu(MenuVisible = false, HideTitleBar = true)]
    [GoogleAnalytics(Ignore = true)]
    public class PushOptIn : BaseActivity
    {
        /// <summary>
        /// Starts true, and OnKeyDown checks it before swallowing Back or Escape.
        /// </summary>
        bool locked = true;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.PushOptIn);

            var terms_accept = FindViewById<Button>(Resource.Id.acceptTermsBtn);
            var terms_decline = FindViewById<Button>(Resource.Id.declineTermsBtn);

            terms_accept.Click += (a, b) =>
            {
                Intent myIntent = new Intent();
                myIntent.PutExtra("accepts_push", true);
                // Both answers return Result.Ok, so the caller must read the extra rather than the
                // result code.
                SetResult(Result.Ok, myIntent);
                Finish();
            };

            terms_decline.Click += (a, b) =>
            {
                Intent myIntent = new Intent();
                myIntent.PutExtra("accepts_push", false);
                SetResult(Result.Ok, myIntent);
                Finish();
            };
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (locked)
            {
                if (keyCode == Keycode.Back || keyCode == Keycode.Escape)
                {
                    // Returning true consumes the key, so the activity stays open.
                    return true;
                }
            }

            return base.OnKeyDown(keyCode, e);
        }
    }
}
