/*
 * Shows an EExercise about page: a header image with rounded corners above a WebView that displays
 * the bundled asset AboutEExercise.html. OnCreate builds the views and sets up the WebView once.
 * OnStart loads the account and practice data and then fills the WebView, so the page is reloaded
 * each time the activity becomes visible. The webview field carries the view between those two
 * steps, and Dispose releases it.
 */
using System;
using System.IO;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Content;
using Android.Widget;
using Android.Content.PM;
using Android.Graphics;
using MelleDor.Core;
using XWebView = Xamarin.Forms.WebView;
using AWebView = Android.Webkit.WebView;
using Android.Webkit;
using Android.Util;
using LorroTiaLocalization;
namespace MelleDor
{
	[Activity(Label = "Menu EExercise About", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.ScreenLayout | ConfigChanges.KeyboardHidden, Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme")]
	[Security(Level = AccessLevel.LoggedIn | AccessLevel.Active)]
	[Menu(MenuVisible = true)]
	public class EExerciseAbout : BasePracticeActivity
	{
		Core.Model.Account account;
		Core.Model.Practice practice;
        AWebView webview;
		

        protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			
			SetContentView(Resource.Layout.eexercise_about);

			var contentView = GetContentView ();
			InitializeHeaderTitle ();
            var imageview = FindViewById<ImageView>(Resource.Id.myImage);

            if (imageview != null)
            {
                // The image gets a fixed size of 400 by 200 pixels on its existing layout params
                // before the drawable is assigned.
                imageview.LayoutParameters.Height = 200;
                imageview.LayoutParameters.Width = 400;

                
                // The using block disposes the managed bitmap wrapper once the rounded drawable
                // has been built from it.
                using (Bitmap body_map_bitmap = BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.velredor))
                {
                    try
                    {
                        // An ArgumentException here skips only the image; the WebView setup below
                        // still runs.
                        var rounded = AndroidX.Core.Graphics.Drawable.RoundedBitmapDrawableFactory.Create(this.Resources, body_map_bitmap);
                        rounded.CornerRadius = 15f;
                        imageview.SetImageDrawable(rounded);
                        imageview.Visibility = ViewStates.Visible;
                    }
                    catch (ArgumentException)
                    {
                        //ignore for this image because there was a faulty color profile in this image.
                    }
                }

                

            }


            webview = contentView.FindViewById<AWebView>(Resource.Id.webView1);
            // The cache is disabled and the scrollbars are hidden. The background is set to
            // ContentBackgroundColor so the WebView matches the surrounding content area.
            webview.Settings.SetRenderPriority(WebSettings.RenderPriority.High);
            webview.Settings.CacheMode = CacheModes.NoCache;
            webview.HorizontalScrollBarEnabled = false;
            webview.VerticalScrollBarEnabled = false;
            webview.SetBackgroundColor(ContentBackgroundColor);
           
        }

		protected override void OnResume ()
		{
			base.OnResume ();

			if (BaseActivity.lockscreenOpen == true) {
				return;
			}
		}

		protected override void OnStart()
		{
			base.OnStart ();
			account = GetAccount ();
			practice = account.GetPractice();

            InitializePracticeData(account, practice);
            // Starting text wrapped in html tags; the asset read below replaces it once the file
            // opens.
            string html = "<html>" + TranslationManager.Translate("Therapy No Information") + "</html>";

            using (StreamReader reader = new StreamReader(Assets.Open("AboutEExercise.html")))
            {
                html = reader.ReadToEnd();
            }

            // LoadData receives the asset text after ToSafeWebViewString, as UTF-8 HTML. The null
            // check covers OnStart running when no WebView was assigned.
            if (webview != null)
            {
                  webview.LoadData(html.ToSafeWebViewString(), "text/html", "utf-8");
            }
        }

		protected override void Dispose (bool disposing)
		{
            
            // The WebView wrapper is disposed before the base class disposes the activity.
            if (webview != null)

            {
                  webview.Dispose();
            }
            
            base.Dispose (disposing);
		}


    }
}
