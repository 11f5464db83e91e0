// The host program: plays the phone for the app. It sets up the Android host stand-in (data, resources,
// assets, manifest), starts the app's launcher screen and passes each line typed to the phone.
using System;
using System.IO;
using Android.StandIn;

namespace AndroidHost
{
    public static class AppHost
    {
        /// <summary>Sets the phone up for the app with its data under <paramref name="dataFolder"/>.</summary>
        public static void Configure(string dataFolder)
        {
            Phone.Reset();
            Host.DataFolder = dataFolder;
            Host.ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
            Host.AssetsFolder = Path.Combine(AppContext.BaseDirectory, "Assets");
            Host.ResourceClass = typeof(MelleDor.Resource);
            Host.ReadManifest(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));
            Phone.Busy = () => MelleDor.Core.Utils.Web.AdvanchedWebClient.PendingRequests > 0;
            Phone.WebEvent = (webView, name, json) => cdeutsch.JsBridge.RaiseEvent(webView, name, json);
            // Pushes come from the cloud the stand-in server plays, to the app's push service.
            Firebase.Messaging.FirebaseMessagingService.Connect(typeof(MelleDor.Services.MyFirebaseMessagingService), Environment.GetEnvironmentVariable("MELLEDOR_SERVER_URL"));
        }

        /// <summary>Starts the app's launcher screen and gives the screen shown.</summary>
        public static string Start()
        {
            Phone.StartLauncher(typeof(MelleDor.Resource).Assembly);
            return Phone.Execute("show");
        }

        /// <summary>Runs `AndroidHost [--data FOLDER]` and reads commands (see README) until quit.</summary>
        public static void Main(string[] args)
        {
            var data = Environment.GetEnvironmentVariable("MELLEDOR_DATA") ?? Path.Combine(Path.GetTempPath(), "melledor-data");
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--data") data = args[i + 1];
            }
            Configure(data);
            Host.GalleryPicture = Environment.GetEnvironmentVariable("MELLEDOR_PICTURE");
            Host.PlayServices = true;
            Console.WriteLine(Start());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length > 0)
                {
                    Console.WriteLine(Phone.Execute(line.Trim()));
                }
            }
        }
    }
}
