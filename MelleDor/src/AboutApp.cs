using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Provider;
using AndroidX.Core.Graphics;
using AndroidX.Core.Graphics.Drawable;
using MelleDor.Net;
using MelleDor.Adapters;
using MelleDor.BL.Managers;
using MelleDor.Core;
using MelleDor.Core.Model;
using MelleDor.Core.Utils;
using LorroTiaLocalization;

namespace MelleDor
{
	/// <summary>
	/// Activity for showing the page with info about the App.
	/// </summary>
    [Activity(Label = "Menu About App", Theme = "@style/Theme.MyTheme", Icon = "@drawable/icon", ConfigurationChanges = Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.ScreenLayout)]
    [Security(Level = AccessLevel.NOINTERNETNECCESERY)]
    [MenuAttribute(MenuVisible = true)]
    public class AboutApp : BaseActivity
    {
        private WebView webview;
        private bool appTextsSynced;

		/// <summary>
		/// The on create event. Is raised when the activity is created.
		/// </summary>
		/// <param name="bundle">The saved instance state.</param>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.LayoutAboutApp);
            View contentView = GetContentView();
            InitializeHeaderTitle(false);

			ImageView appImage = FindViewById<ImageView>(Resource.Id.ImageViewApp);
			if (appImage != null)
			{
				// The source bitmap is disposed after the drawable has been built from it.
				using (Bitmap src = BitmapFactory.DecodeResource(Resources, Resource.Drawable.AppLogo))
				{
					try
					{
						RoundedBitmapDrawable dr = RoundedBitmapDrawableFactory.Create(Resources, src);
						// The corner radius is in pixels, so the rounding looks smaller on
						// high-density screens.
						dr.CornerRadius = 15.0f;
						appImage.SetImageDrawable(dr);
						appImage.Visibility = ViewStates.Visible;
					}
					catch (ArgumentException ex)
					{

					}
				}
			}

			webview = contentView.FindViewById<WebView>(Resource.Id.WebViewHtmlContent);
            webview.Settings.SetRenderPriority(WebSettings.RenderPriority.High);
            webview.Settings.CacheMode = CacheModes.NoCache;
            webview.HorizontalScrollBarEnabled = false;
            webview.VerticalScrollBarEnabled = false;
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
		/// The ondestroy event.
		/// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (webview != null)
                webview.Dispose();
        }

		/// <summary>
		/// The on start event. Is raised before the on resume event when the activity becomes visible.
		/// </summary>
        protected override void OnStart()
        {
            base.OnStart();

			// load data
            LoadData();
		}

		/// <summary>
		/// Loads the data.
		/// </summary>
        protected void LoadData()
		{
			// Loads the stored "about" text, filling in the practice name and app version when an
			// account and practice exist. The placeholders stay as they are without a practice.
			AppText appText = AppTextManager.Get("about");

            string htmlAbout = "";
			if (appText != null)
				htmlAbout = appText.Text;

			Account account = GetAccount();
			if (account != null)
			{
				Practice practice = account.GetPractice();
				if (practice != null)
				{
					htmlAbout = htmlAbout.Replace("[praktijknaam]", practice.Name);

					try
					{
						Android.Content.PM.PackageInfo info = PackageManager.GetPackageInfo(PackageName, 0);
						htmlAbout = htmlAbout.Replace("[versie]", info.VersionName);
					}
					catch (Exception)
					{
					}
				}
			}

			string content;
			// When the text is missing or blank, a fallback message is shown and, once per screen, a
			// sync of the app texts is started. Completion calls LoadData again, which keeps the
			// fallback if the texts are still absent after that sync.
			if (appText != null && !string.IsNullOrWhiteSpace(htmlAbout))
            {
                content = htmlAbout;
            }
            else
            {
				content = string.Format(@"<html><body style=""background:{0}; font-family: Roboto, arial, helvetica, sans-serif; line-height: 17pt; font-size: 12pt; margin: 5pt;"" >{1}</body></html>", AppConfig.Current.GetContentBgColorHex(), "De gevraagde informatie is momenteel niet beschikbaar. Probeer het later nog eens.");

				if (!appTextsSynced && Connection.HasWifiOrMobile())
				{
					appTextsSynced = true;
					SyncDataManager syncManager = new SyncDataManager(account);
					syncManager.Completed += delegate 
					{
						LoadData();
					};
					syncManager.Sync(SyncDataManager.SYNC_APPTEXTS);
				}
			}

			if (webview != null)
			{
				// LoadData can be re-entered from the sync completion callback, so the WebView is
				// touched only on the UI thread.
				RunOnMyUIThread(() => 
				{
					webview.LoadData(content.ToSafeWebViewString(), "text/html", "utf-8");
				});
			}
        }
    }
}
