using LorroTiaLocalization;
using MelleDor.Core.Interfaces;
using System;
using Xamarin.Forms;

namespace MelleDor.Core.Pages
{
    /// <summary>
    /// The common part of the scan pages: an explanation, a button that starts the document scanner
    /// of the hosting screen (DocumentScan, which implements IScanFlow) and the outcome, being the
    /// scanned document's address or the scanner's error.
    /// </summary>
    public abstract class ScanPageBase : ContentPage
    {
        /// <summary>
        /// The scanner SDK's licence key.
        /// </summary>
        public const string LicenseKey = "YOUR_MIRITIA_LICENSE_KEY";

        protected readonly Label explanationLabel;
        protected readonly Button scanButton;
        protected readonly ActivityIndicator busyIndicator;
        protected readonly Label resultLabel;

        protected ScanPageBase(string explanation)
        {
            Title = TranslationManager.Translate("Menu DocumentScan");

            explanationLabel = new Label { Text = explanation, TextColor = Color.Black, LineBreakMode = LineBreakMode.WordWrap };

            scanButton = new Button
            {
                Text = TranslationManager.Translate("Menu DocumentScan"),
                TextColor = Color.FromHex(AppConfig.Current.ButtonFgColor.ToHex()),
                BackgroundColor = Color.FromHex(AppConfig.Current.ButtonBgColor.ToHex()),
                CornerRadius = 5,
            };
            scanButton.Clicked += ScanClicked;

            busyIndicator = new ActivityIndicator { Color = Color.FromHex(AppConfig.Current.HeaderBgColor.ToHex()), IsVisible = false, HorizontalOptions = LayoutOptions.Center };
            resultLabel = new Label { IsVisible = false, LineBreakMode = LineBreakMode.CharacterWrap };

            Content = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10),
                Spacing = 10,
                Children = { explanationLabel, scanButton, busyIndicator, resultLabel },
            };
        }

        /// <summary>
        /// The scanner to use; when not set, the screen that hosts the page (the current activity)
        /// is asked.
        /// </summary>
        public IScanFlow Scanner { get; set; }

        /// <summary>
        /// The address of the last scanned document, or null.
        /// </summary>
        public string DocumentPath { get; private set; }

        private async void ScanClicked(object sender, EventArgs e)
        {
            var scanFlow = Scanner ?? Xamarin.Essentials.Platform.CurrentActivity as IScanFlow;
            if (scanFlow == null)
            {
                ShowError(TranslationManager.Translate("Unknown error description"));
                return;
            }

            SetBusy(true);
            try
            {
                // A refused licence faults Init, so the scanner is never opened then.
                await scanFlow.Init(LicenseKey);
                var path = await scanFlow.StartScanning();
                SetBusy(false);
                OnScanned(path);
            }
            catch (Exception exception)
            {
                SetBusy(false);
                ShowError(exception.Message);
                await DisplayAlert(TranslationManager.Translate("Error"), exception.Message, TranslationManager.Translate("Ok confirm"));
            }
        }

        /// <summary>
        /// Shows the scanned document's address.
        /// </summary>
        protected virtual void OnScanned(string path)
        {
            DocumentPath = path;
            resultLabel.TextColor = Color.Black;
            resultLabel.Text = path;
            resultLabel.IsVisible = true;
        }

        protected void ShowError(string message)
        {
            resultLabel.TextColor = Color.Red;
            resultLabel.Text = message;
            resultLabel.IsVisible = true;
        }

        private void SetBusy(bool busy)
        {
            busyIndicator.IsRunning = busy;
            busyIndicator.IsVisible = busy;
            scanButton.IsEnabled = !busy;
        }
    }
}
