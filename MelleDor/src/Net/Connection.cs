using Android.App;
using Android.Content;
using Android.Net;

namespace MelleDor.Net
{
    public static class Connection
    {
        /// <summary>
        /// Whether the device has a network, over wifi or mobile data; with <paramref name="connectedOnly"/>
        /// false a network that is still connecting counts too.
        /// </summary>
        public static bool HasWifiOrMobile(bool connectedOnly = true)
        {
            var manager = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
            var network = manager?.ActiveNetworkInfo;
            if (network == null)
            {
                return false;
            }
            return connectedOnly ? network.IsConnected : network.IsConnectedOrConnecting;
        }
    }
}
