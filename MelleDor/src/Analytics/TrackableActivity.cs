using Android.OS;
using AndroidX.Fragment.App;
using MelleDor.Core;

namespace MelleDor.Analytics
{
    /// <summary>
    /// The base of every screen: it reports the screen, events and timings to the app's analytics
    /// (the log, under the tracker id of the config), and starts Xamarin.Forms once for screens that
    /// host Forms pages.
    /// </summary>
    public abstract class TrackableActivity : FragmentActivity
    {
        static bool formsStarted;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            var forms = (XamarinFormsAttribute[])GetType().GetCustomAttributes(typeof(XamarinFormsAttribute), true);
            if (!formsStarted && forms.Length > 0 && forms[0].Init)
            {
                Xamarin.Forms.Forms.Init(this, savedInstanceState);
                XForms.PagesLoader.Init();
                formsStarted = true;
            }
            base.OnCreate(savedInstanceState);
        }

        protected override void OnResume()
        {
            base.OnResume();
            var title = GetAnalyticsTitle();
            if (!string.IsNullOrEmpty(title))
            {
                TrackCustomView(title);
            }
        }

        /// <summary>The name the screen is reported under; empty leaves it out.</summary>
        protected virtual string GetAnalyticsTitle()
        {
            return Title;
        }

        protected void TrackCustomView(string screenName)
        {
            Report("view " + screenName);
        }

        protected void TrackEvent(string category, string action, string label, int value)
        {
            Report($"event {category}/{action}/{label}={value}");
        }

        protected void TrackTiming(string category, int interval, string name, string label)
        {
            Report($"timing {category}/{name}/{label}={interval}");
        }

        static void Report(string line)
        {
            Android.Util.Log.Info("Analytics " + AppConfig.Current?.GoogleAnalyticsTrackerID, line);
        }
    }
}
