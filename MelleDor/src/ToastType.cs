using System.Diagnostics.CodeAnalysis;

namespace MelleDor
{
    /// <summary>
    /// Used to indicate how bad the message is.
    /// Each type will get its own alert-style (according to iOS HIG).
    /// </summary>
    [SuppressMessage("Naming", "CA1720:Identifiers should not contain type names", Justification = "Type name available in UWP too, think")]
    public enum ToastType
    {
        /// <summary>
        /// A standard notification.
        /// </summary>
        Notify,

        /// <summary>
        /// A message that indicates something went wrong due to user error.
        /// Example: Invalid credentials.
        /// </summary>
        Warning,

        /// <summary>
        /// A message that indicates something has gone wrong.
        /// Example: Unable to connect to API, no internet connection.
        /// </summary>
        Error
    }
}
