/*
 * Shows terms text in a WebView and, when launched for re-acceptance, returns the user's choice to
 * the caller. The text comes from the "terms_text" extra, else from the stored "terms" app text,
 * else from a fixed message. The "reaccept" extra sets locked, which shows the accept and decline
 * bar, hides the header and keeps Back from closing the screen. Otherwise the bar is hidden and
 * the header is shown instead.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Webkit;
using Android.Widget;
using Android.OS;
using MelleDor.BL.Managers;
using MelleDor.Core;
using LorroTiaLocalization;
using MelleDor.Core.Model;
using MelleDor.Core.Utils;
using Android.Content;
using Android.Views;

namespace MelleDor
{
    [MelleDor.Core.Security(Level = AccessLevel.PINCODE)]
    [Menu(MenuVisible = true, MenuIsBack = true)]
    [Activity(Label = "Terms Title", Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme")]
    public class Terms : BaseActivity
    {
        private WebView termView;
        private Button declineButton;
        private Button acceptButton;
        private LinearLayout bar;

        /// <summary>
        /// Set from the "reaccept" extra; when true, the screen can only be left by accepting or
        /// declining.
        /// </summary>
        private bool locked = false;

        private View _content;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.Terms);
            _content = GetContentView();// reference content and place
            InitializeHeaderTitle(false);

            termView = _content.FindViewById<WebView>(Resource.Id.termView);

            string text = Intent.GetStringExtra("terms_text");
            // Timestamp of the shown terms, 0 when the extra is absent; it is passed back
            // unchanged on accept.
            int termsTimestamp = Intent.GetIntExtra("terms_timestamp", 0);
            locked = Intent.GetBooleanExtra("reaccept", false);

            if (!string.IsNullOrEmpty(text))
            {
                termView.LoadData(text.ToSafeWebViewString(), "text/html", "utf-8");
            }
            else
            {
                AppText app_text = AppTextManager.Get("terms");

                if (app_text != null)
                {
                    termView.LoadData(app_text.Text.ToSafeWebViewString(), "text/html", "utf-8");

                }
                else
                {
                    termView.LoadData("no terms found", "text/html", "utf-8");
                }

            }

            acceptButton = _content.FindViewById<Button>(Resource.Id.okMail);
            declineButton = _content.FindViewById<Button>(Resource.Id.cancelMail);
            bar = _content.FindViewById<LinearLayout>(Resource.Id.bar);

            acceptButton.SetBackgroundColor(Brand2Color);
            acceptButton.Text = TranslationManager.Translate("Ok confirm");
            acceptButton.SetTextColor(ContrastFgColor);

            declineButton.SetBackgroundColor(ContentBackgroundColor);
            declineButton.Text = TranslationManager.Translate("Button cancel");

            // Accept returns Ok with "accepted" set to true and the terms timestamp in
            // "accepted_ts". For example, a caller that passed terms_timestamp 1700 gets
            // accepted_ts 1700.
            acceptButton.Click += (a, b) =>
            {
                Intent data = new Intent();
                data.PutExtra("accepted", true);
                data.PutExtra("accepted_ts", termsTimestamp);
                SetResult(Result.Ok, data);
                Finish();
                OverridePendingTransition(0, 0);
            };

            // Decline returns Canceled with no result data.
            declineButton.Click += (a, b) =>
            {
                SetResult(Result.Canceled, null);
                Finish();
                OverridePendingTransition(0, 0);
            };

            // The buttons are reachable only in locked mode; otherwise the screen is read-only and
            // is left through Back.
            bar.Visibility = locked ? ViewStates.Visible : ViewStates.Gone;

            // Header and bar are mutually exclusive: exactly one of them is visible.
            headerStub.Visibility = !locked ? ViewStates.Visible : ViewStates.Gone;
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// In locked mode Back and Escape are consumed, so the result can only come from the
        /// buttons. All other keys, and every key when unlocked, go to the base handler.
        /// </summary>
        public override Boolean OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (locked)
            {
                if (keyCode == Keycode.Back || keyCode == Keycode.Escape)
                {
                    return true;
                }
            }

            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Releases the view wrappers held in fields, skipping any that are null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            var toDispose = new List<IDisposable> {
                termView,
                acceptButton,
                declineButton,
                bar
            };

            foreach (var c in toDispose)
            {
                if (c != null)
                {
                    c.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
