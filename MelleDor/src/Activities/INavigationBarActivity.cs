using Android.Widget;

namespace MelleDor.Activities
{
    /// <summary>
    /// Activities that inherit from this class
    /// are capable of using the built in drawer and having
    /// a persistent navigation bar and menu button.
    /// </summary>
    internal interface INavigationBarActivity
    {
        /// <summary>
        /// Screens with the drawer expose their navigation bar buttons and a way to open the menu.
        /// </summary>
        Button GetMenuButton();
        Button GetSecondaryButton();
        /// <summary>
        /// Tells whether the menu button acts as a back button instead of opening the drawer.
        /// </summary>
        bool GetMenuButtonIsBack();
        void OpenMenu();
        void OnBackPressed();
    }
}
