using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Java.Util;
using MelleDor.Core;
using MelleDor.Net;
using Newtonsoft.Json;
using MelleDor.Adapters;
using MelleDor.BL.Managers;
using MelleDor.Core.Utils;
using MelleDor.Core.Model;
using MelleDor.Core.Utils.Web;
using LorroTiaLocalization;

namespace MelleDor
{
    /// <summary>
    /// Activity for showing the info about the practice.
    /// </summary>
    [Activity(Label = "About the clinic", Theme = "@style/Theme.MyTheme", Icon = "@drawable/icon", ConfigurationChanges = Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.ScreenLayout)]
    [Security(Level = AccessLevel.NOINTERNETNECCESERY)]
    [MenuAttribute(MenuVisible = true)]
    public class AboutPractice : BasePracticeActivity
    {
        private Account account;
        private Practice practice;
        private WebView webview;

		/// <summary>
		/// The on create event. Is raised when the activity is created.
		/// </summary>
		/// <param name="bundle">The saved instance state.</param>
		protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.LayoutPracticeAbout);
            View contentView = GetContentView();            
            InitializeHeaderTitle(false);

            webview = contentView.FindViewById<WebView>(Resource.Id.WebViewHtmlContent);
            webview.Settings.SetRenderPriority(WebSettings.RenderPriority.High);
            webview.Settings.CacheMode = CacheModes.NoCache;
            webview.HorizontalScrollBarEnabled = false;
            webview.VerticalScrollBarEnabled = false;
            webview.SetBackgroundColor(ContentBackgroundColor);
        }

		/// <summary>
		/// The on resume event.
		/// </summary>
		protected override void OnResume()
        {
            base.OnResume();
            if( lockscreenOpen )
            {
                return;
            }
        }

		/// <summary>
		/// The on start event. Is raised before the on resume event when the activity becomes visible.
		/// </summary>
		protected override void OnStart()
        {
            base.OnStart();

            // Called on every start, so the header and text reflect the current account each time
            // the page is shown. GetAccount must not return null here, because GetPractice is
            // called on it directly.
            account = GetAccount();
            practice = account.GetPractice();

            InitializePracticeData(account, practice);

            string aboutString = TranslationManager.Translate("About No Information");
            // Used when the practice has no Info. A practice with empty but non-null Info shows a
            // blank page instead.
            string htmlAbout = "<html>" + aboutString + "</html>";

            if (practice != null && practice.Info != null)
            {
                htmlAbout = practice.Info;
				htmlAbout = htmlAbout.Replace("[praktijknaam]", practice.Name);
			}

			if (webview != null)
            {
                webview.LoadData(htmlAbout.ToSafeWebViewString(), "text/html", "utf-8");
            }
        }

		/// <summary>
		/// Releases all resources used by this <see cref="AboutPractice"/> object.
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
        {
            // The WebView is released before base disposal, while the field is still set.
            if (webview != null)
                webview.Dispose();

            base.Dispose(disposing);
        }
	}
}
