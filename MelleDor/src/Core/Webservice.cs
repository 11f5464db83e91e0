namespace MelleDor.Core
{
    /// <summary>
    /// The addresses of the practice's web API, from the app's configuration.
    /// </summary>
    public static class Webservice
    {
        /// <summary>The server; images and files are served under it by path.</summary>
        public static string ServerUrl => AppConfig.Current.ServerUrl;

        public static string BaseUrlV1 => ServerUrl + AppConfig.Current.BaseUrlV1;

        public static string BaseUrlV1LaravelApp => ServerUrl + AppConfig.Current.BaseUrlV1LaravelApp;
    }
}
