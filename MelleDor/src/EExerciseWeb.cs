/*
 * A ProgramWeb screen that needs EEXERCISE access, is shown in the menu, and only points its Url
 * at the configured e-exercise address.
 */
using Android.Content.PM;

namespace MelleDor
{
    [Android.App.ActivityAttribute(Label = "Exercises title", ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.ScreenSize, Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme", HardwareAccelerated = true)]
    [Core.SecurityAttribute(Level = Core.AccessLevel.EEXERCISE), Core.Menu(MenuVisible = true)]
    public class EExerciseWeb : ProgramWeb
    {
        public EExerciseWeb() : base()
        {
            this.Url = Core.AppConfig.Current.EExerciseUrl;
        }
    }
}
