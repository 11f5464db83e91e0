/*
 * Shows frequently asked questions in one of two ways. Practitioners get a hosted help site in a
 * web view; everyone else gets FAQ items loaded from JSON and bound to the list view. The JSON
 * comes from the public or private FAQ URL, with the UI language inserted before ".json". If that
 * localized request fails, Error retries once with the plain URL before showing an alert. Once the
 * list arrives, any item matching Label or ID is published with the "load" message, and the same
 * message is sent for each tapped item.
 */
using MelleDor.BL.Managers;
using MelleDor.Core.Utils.Web;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace MelleDor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FAQPage : ContentPage
    {     
        public ObservableCollection<Model.FAQItem> Items { get; set; } = new ObservableCollection<Model.FAQItem>();
        public string ID { get; set; }
        public string Label { get; set; }
        /// <summary>
        /// True while the pending request is the language-specific one, so its failure triggers
        /// exactly one fallback request.
        /// </summary>
        bool requestedLanguage = false;
        public bool IsPublic { get; set; }

        public FAQPage(bool isPublic = false)
        {
            InitializeComponent();

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.ListView.SetSeparatorStyle(listview.On<iOS>(), SeparatorStyle.FullWidth);

            IsPublic = isPublic;

            var account = AccountManager.GetActiveAccount();

            if (account != null && account.IsPractitioner)
            {
                listview.IsVisible = false;
                webview.Source = new UrlWebViewSource { Url = "https://help.galtato.example/" };
                webview.IsVisible = true;
                // Schedules a script that repaints the page's header element with the app's header
                // color every second.
                webview.EvaluateJavaScriptAsync($"setInterval(function(){{ $('.header').css('background-color','{AppConfig.Current.GetHeaderBgColorHex()}'); }}, 1000);");
                // Practitioners never get a binding context or an FAQ request.
                return;
            }
            else
            {
                listview.IsVisible = true;
                webview.IsVisible = false;
            }

            BindingContext = this;

            var url = AppConfig.Current.FAQPublicUrl;

            // The private URL is used only when someone is signed in and the page was not opened
            // as public.
            if (account != null && !IsPublic)
            {
                url = AppConfig.Current.FAQPrivateUrl;
            }

            if (LorroTiaLocalization.TranslationManager.GetCulture().TwoLetterISOLanguageName != "nl")
            {
                requestedLanguage = true;

                // With a German culture, for example, "faq.json" becomes "faq.de.json". Dutch
                // keeps the unsuffixed file.
                url = url.Replace(".json", "." + LorroTiaLocalization.TranslationManager.GetCulture().TwoLetterISOLanguageName + ".json");
            }

            AdvanchedWebClient.GetJson<List<Model.FAQItem>>(url, Success, Error);
        }

        void Error(object sender, AdvanchedWebClient.WebResponseEventArgs args)
        {
            if (requestedLanguage)
            {
                requestedLanguage = false;

                var url = AppConfig.Current.FAQPublicUrl;

                // The active account is read again here instead of reusing the one from the
                // constructor.
                if (AccountManager.GetActiveAccount() != null && !IsPublic)
                {
                    url = AppConfig.Current.FAQPrivateUrl;
                }

                AdvanchedWebClient.GetJson<List<Model.FAQItem>>(url, Success, Error);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert(LorroTiaLocalization.TranslationManager.Translate("Error"), LorroTiaLocalization.TranslationManager.Translate("Unknown error description"), "OK");
                });
            }
        }

        void Success(object sender, AdvanchedWebClient.WebResponseEventArgs args)
        {
            var list = args.Object as List<Model.FAQItem>;

            if (list != null)
            {
                // The bound list is filled on the main thread since this callback may run off it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var faqItem in list) Items.Add(faqItem);
                });
            }

            Model.FAQItem item = null;

            // Label takes precedence, and ID is tried only when no label matches. Both are read
            // when the response arrives, so a caller must set them before then.
            if (!string.IsNullOrWhiteSpace(Label))
            {
                item = list?.Find(o => (o.Label == Label));
            }

            if (!string.IsNullOrWhiteSpace(ID) && item == null)
            {
                item = list?.Find(o => (o.Id == ID));
            }

            if (item != null)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send(item, "load");
                });
            }
        }

        void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again.
            MessagingCenter.Send((Model.FAQItem)e.Item, "load");

            ((Xamarin.Forms.ListView)sender).SelectedItem = null;
        }
    }
}
