/*
 * Shows a list of forms bound to a view model, reloads it each time the page appears, and
 * broadcasts a tapped form through MessagingCenter under the "load" message.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace MelleDor.Core.Pages
{
    public partial class BriteraFormsPage : ContentPage
    {
        BriteraFormsViewModel vm = null;

        public BriteraFormsPage()
        {
            InitializeComponent();

            NoItemsLabel.TextColor = Color.FromHex(AppConfig.Current.HeaderBgColor.ToHex());

            BindingContext = vm = new BriteraFormsViewModel();
        }

        public void SetID(int id)
        {
            if (vm != null)
                vm.ID = id;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await vm.LoadData(fromTap: true);
        }

        protected void FormTapped(object sender, ItemTappedEventArgs args)
        {
            // Clearing the selection removes the row highlight, so the list shows no stale
            // selection later.
            listView.SelectedItem = null;

            Device.BeginInvokeOnMainThread(() =>
            {
                // The cast assumes every list item is a Form.
                MessagingCenter.Send<Form>((Form)args.Item, "load");
            });
        }
    }
}
