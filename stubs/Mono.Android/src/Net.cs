// Stand-in of the Android host: the connectivity service, reporting the network the host says the phone has.
namespace Android.Net
{
	public class ConnectivityManager : Java.Lang.Object
	{
		public NetworkInfo ActiveNetworkInfo => Android.StandIn.Host.Online ? new NetworkInfo() : null;
	}

	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsConnected => Android.StandIn.Host.Online;

		public bool IsConnectedOrConnecting => Android.StandIn.Host.Online;
	}
}
