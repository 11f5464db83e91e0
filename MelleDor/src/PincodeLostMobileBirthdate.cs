using Android.App;
using Android.OS;
using Android.Widget;
using LorroTiaLocalization;
using MelleDor.Core;

namespace MelleDor
{
    /// <summary>
    /// The lost-PIN screen that asks for the mobile number and the birth date (dd-mm-yyyy) instead of an
    /// e-mail address; otherwise it works as PincodeLostMobileEmail.
    /// </summary>
    [Activity(Label = "Pincode lost title", MainLauncher = false, Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme")]
    [Security(Level = AccessLevel.SL2)]
    [Menu(MenuVisible = true, MenuIsBack = true)]
    public class PincodeLostMobileBirthdate : PincodeLostMobileEmail
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            FindViewById<TextView>(Resource.Id.textView1).Text = TranslationManager.Translate("Enter mobile and phone");
            FindViewById<TextView>(Resource.Id.textView6).Text = TranslationManager.Translate("Pincode lost birthdate");
            email.Hint = TranslationManager.Translate("Pincode lost birthdate description");
        }

        protected override void Request(AuthenticationManager service)
        {
            service.RequestVerificationKey(email.Text, mobileNumber.Text);
        }
    }
}
