/*
 * Maps the Xamarin.Forms CheckBox and RadioButton views to their Android renderers and registers a
 * Syncfusion license key.
 */
using Newtonsoft.Json;
using System.Net.Http;
using Xamarin.Forms;
using Syncfusion.Licensing;

namespace MelleDor.XForms
{
    public static class PagesLoader
    {
        /// <summary>
        /// Call this before any page using these controls is rendered.
        /// </summary>
        public static void Init()
        {
            var registrar = Xamarin.Forms.Internals.Registrar.Registered;

            registrar.Register(typeof(CheckBox), typeof(Xamarin.Forms.Platform.Android.CheckBoxRenderer));
            registrar.Register(typeof(RadioButton), typeof(Xamarin.Forms.Platform.Android.RadioButtonRenderer));

            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
        }
    }
}
