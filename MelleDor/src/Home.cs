using Android.App;
using Android.Content;
using Android.OS;
using MelleDor.BL.Managers;
using MelleDor.Core;
using MelleDor.Core.Model;

namespace MelleDor
{
    /// <summary>
    /// The app's start: it opens the first screen for the stored accounts and closes. Without an account
    /// that is the login screen (by e-mail in the MelteNia variant), without a PIN the PIN screen,
    /// otherwise the dashboard (the PIN lock follows), or the screen a reminder or push message names.
    /// </summary>
    [Activity(Label = "LorroTia", MainLauncher = true, NoHistory = true, Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme")]
    [Menu(MenuVisible = false)]
    public class Home : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var intent = new Intent();
            intent.SetFlags(ActivityFlags.ClearTop);
            var account = AccountManager.GetActiveAccount() ?? AccountManager.GetFirst();
            if (account == null)
            {
                intent.SetClass(this, AppConfig.Current.GetMelteNia() ? typeof(LoginWithEmail) : typeof(Login));
            }
            else if (!Pincode.IsSet())
            {
                intent.SetClass(this, typeof(PincodeSet));
                intent.PutExtra("activity", typeof(AccountHome).FullName);
            }
            else
            {
                AccountManager.SetActiveAccount(ForReminder(account));
                intent.SetClass(this, typeof(AccountHome));
                OpenFromPush(intent);
            }
            StartActivity(intent);
            Finish();
        }

        /// <summary>The account a reminder was set for (extra "uid"), if it is on this device.</summary>
        Account ForReminder(Account account)
        {
            int.TryParse(Intent.GetStringExtra("uid"), out int uid);
            foreach (var other in AccountManager.GetAll())
            {
                if (other.Id == uid)
                {
                    return other;
                }
            }
            return account;
        }

        /// <summary>Points the intent at the screen a reminder or push message (extra "type") opens.</summary>
        void OpenFromPush(Intent intent)
        {
            int.TryParse(Intent.GetStringExtra("iid"), out int id);
            switch (Intent.GetStringExtra("type"))
            {
                case "faq":
                    intent.SetClass(this, typeof(FAQ));
                    break;
                case "find_practice":
                    intent.SetClass(this, typeof(FindPractice));
                    break;
                case "program":
                    intent.SetClass(this, typeof(ProgramWeb));
                    intent.PutExtra("id", id);
                    intent.PutExtra("showInfo", (int)ReadMode.Program);
                    break;
                case "coach_message":
                    int.TryParse(Intent.GetStringExtra("program_id"), out int program);
                    intent.SetClass(this, typeof(ProgramResult));
                    intent.PutExtra("program", program);
                    intent.PutExtra("showMessage", true);
                    break;
                case "eexercise_timer":
                    intent.SetClass(this, typeof(EExerciseWeb));
                    intent.PutExtra("id", id);
                    intent.PutExtra("showInfo", (int)ReadMode.EExercise);
                    break;
                default:
                    return;
            }
            intent.PutExtra("fromPush", true);
        }
    }
}
