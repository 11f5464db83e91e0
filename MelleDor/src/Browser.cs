using Android.App;
using Android.OS;
using Android.Webkit;
using MelleDor.Core;

namespace MelleDor
{
    /// <summary>
    /// Shows the web page of the "url" extra (a link in a news item).
    /// </summary>
    [Activity(Label = "Practice news", Theme = "@style/Theme.MyTheme", Icon = "@drawable/icon")]
    [Security(Level = AccessLevel.PracticeNews)]
    [Menu(MenuVisible = true, MenuIsBack = true)]
    public class Browser : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.program_web_layout);
            InitializeHeaderTitle(false);
            var webview = FindViewById<WebView>(Resource.Id.webView);
            webview.Settings.JavaScriptEnabled = true;
            webview.LoadUrl(Intent.GetStringExtra("url"));
        }
    }
}
