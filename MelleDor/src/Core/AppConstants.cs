using System;

namespace MelleDor.Core
{
    public static class AppConstants
    {
        /// <summary>When the user was last told there is no internet connection.</summary>
        public static DateTime LastNoInternetWarning { get; set; }

        /// <summary>The least number of minutes between two such warnings.</summary>
        public const int LastNoInternetWarningMinutes = 5;
    }
}
