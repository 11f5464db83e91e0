/*
 * Stops the WebView from loading any URL that starts with "app:" and lets it load every other URL
 * itself. Both overrides run the same check. The string overload is the older, deprecated Android
 * callback, and the request overload reads its URL from the request object.
 */
using System;
using Android.Webkit;
using Xamarin.Forms;

namespace MelleDor
{
    class HybridWebViewClient : WebViewClient
    {

        [Obsolete]
        public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, string url)
        {
            string sc = "app:";
            if (url.StartsWith(sc, StringComparison.InvariantCulture))
            {
                // The event data is the text between the scheme and the first '?', so
                // "app:save?id=3" gives "save".
                string eventData = url.Substring(sc.Length).Split('?')[0];
                return true;
            }
            else
            {
                // Let WebView load the page
                return false;
            }
        }

        public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, IWebResourceRequest request)
        {
            string url = request.Url.ToString();
            string sc = "app:";
            if (url.StartsWith(sc, StringComparison.InvariantCulture))
            {
                string eventData = url.Substring(sc.Length).Split('?')[0];
                return true;
            }
            else
            {
                // Let WebView load the page
                return false;
            }
        }
    }
}
