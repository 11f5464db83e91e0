/*
 * Page that loads its XAML layout, then paints both itself and its webview with the content
 * background color read from the app configuration.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleDor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FAQPageDetail : ContentPage
    {    
        public FAQPageDetail()
        {
            // Must run first, because it assigns the webview field used below.
            InitializeComponent();
            
            Color bgColor = Color.FromHex(AppConfig.Current.GetContentBgColorHex());
            this.BackgroundColor = bgColor;
            this.webview.BackgroundColor = bgColor;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();    
        }
    }
}
