using Android.App;
using MelleDor.Core;

namespace MelleDor
{
    /// <summary>
    /// Login for one more account on this device (Accounts' "Add account"); it works as Login does.
    /// </summary>
    [Activity(Label = "Login Title", MainLauncher = false, Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme")]
    public class LoginWithCode : Login
    {
    }

    /// <summary>Introduction screens that BaseActivity lets through without an account; nothing opens them.</summary>
    [Activity(Label = "LorroTia", Theme = "@style/Theme.MyTheme")]
    public class Intro : BaseActivity
    {
    }

    [Activity(Label = "LorroTia", Theme = "@style/Theme.MyTheme")]
    public class Introduction : BaseActivity
    {
    }

    [Activity(Label = "Login Title", Theme = "@style/Theme.MyTheme")]
    public class RegisterWithEmail : BaseActivity
    {
    }
}
