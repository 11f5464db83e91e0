/*
 * Lets the user move an appointment to one of the alternative times that the view model loads. The
 * constructor fills the view model with translated texts, binds it, and makes both empty-state
 * layouts open the contact callback. Init stores the callbacks and appointment, builds a title
 * from the date and duration, and resizes the list as alternatives arrive. Tapping an alternative
 * asks for confirmation and calls AppointmentService.MoveAppointment. Its result event saves the
 * new start date on success, then either runs the back callback or shows a warning. Init must set
 * the appointment before any tap, because the tap handler uses it.
 */
using System;
using System.Linq;
using LorroTiaLocalization;
using MelleDor.BL.Managers;
using MelleDor.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleDor.XForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MoveAppointmentPage : ContentPage
	{
        /// <summary>
        /// Read once, when the type is first used; later changes to AppConfig.Current do not reach
        /// these values.
        /// </summary>
        public static readonly Color HeaderColor = Color.FromHex(AppConfig.Current.HeaderBgColor.ToHex());
        public static readonly Color ListViewHeaderColor = Color.FromHex(AppConfig.Current.ListDetailFgColor.ToHex());
        public static readonly Color ContrastFgColor = Color.FromHex(AppConfig.Current.ContrastFgColor.ToHex());
        public static readonly Color ButtonFgColor = Color.FromHex(AppConfig.Current.ButtonFgColor.ToHex());
        public static readonly Color ButtonBgColor = Color.FromHex(AppConfig.Current.ButtonBgColor.ToHex());
        /// <summary>
        /// Row count used for list sizing at 45 units per row: the list starts at 3 rows (135) and
        /// grows to at most 6 rows (270).
        /// </summary>
        public const int perRound = 3;
        MelleDor.Core.Model.Appointment3 appointment;
        System.Action goToContactAction;
        System.Action backAction;
        /// <summary>
        /// Starts busy; the tap handler sets IsBusy true before a move and false again only when
        /// the move fails.
        /// </summary>
        MoveAppointmentPageViewModel viewModel = new MoveAppointmentPageViewModel() { IsBusy = true };

        public MoveAppointmentPage()
        {
            InitializeComponent();

            Title = TranslationManager.Translate("Move Appointment Title");

            viewModel.MoreAlternativesText = TranslationManager.Translate("Move Appointment More Alternatives");
            viewModel.ListviewTitle = TranslationManager.Translate("Move Appointment Alternatives").ToUpper();
            viewModel.Loading = TranslationManager.Translate("Loading");
            viewModel.TextNoOptions = TranslationManager.Translate("Move Appointment No options");
            viewModel.TextNoOptionsAvailable = TranslationManager.Translate("Move Appointment No options available");
            viewModel.TextContactUs = TranslationManager.Translate("Move Appointment Description");
            viewModel.TextChooseDateAndTime = TranslationManager.Translate("Move Appointment SelfService");
            viewModel.TextMoveTo = TranslationManager.Translate("Move Appointment move to");
            viewModel.TextConfirm = TranslationManager.Translate("Move Appointment Confirm");
            viewModel.TextConfirmed = TranslationManager.Translate("Move Appointment Confirmed");
            viewModel.TextMoveAppointment = TranslationManager.Translate("Move Appointment Title").ToUpper();

            BindingContext = viewModel;

            // One recognizer is shared by both layouts, so tapping either empty-state area has the
            // same effect.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                OnNoItemsClicked();
            };

            noItemsLayout.GestureRecognizers.Add(tapGestureRecognizer);
            noOptionsLayout.GestureRecognizers.Add(tapGestureRecognizer);
        }

        private void OnNoItemsClicked()
        {
            // Does nothing until Init has stored a contact callback.
            goToContactAction?.Invoke();
        }

        public MoveAppointmentPage(MelleDor.Core.Model.Appointment3 appointment,
                                   System.Action contactAction,
                                   System.Action backAction)
            :this()
        {
            // The this() call runs first, so the view model and gestures exist before Init uses
            // them.
            Init(appointment, contactAction, backAction);
        }

        public void Init(MelleDor.Core.Model.Appointment3 appointment, System.Action contactAction, System.Action backAction)
        {
            // A null argument keeps the callback already stored instead of clearing it.
            if (contactAction != null)
                this.goToContactAction = contactAction;

            if (backAction != null)
                this.backAction = backAction;

            // A null appointment returns after the callbacks are stored, leaving the title and
            // list untouched.
            if (appointment == null) return;
            this.appointment = appointment;
            var title = $"{appointment.StartDate.ToMyLongDate().ToUpperFirstChar()} {TranslationManager.Translate("DateLib at")} {appointment.StartDate.ToMyShortTime()}";
            // A duration of zero or less leaves the title on one line.
            if (appointment.Duration > 0)
                title += $"\n{TranslationManager.Translate("Duration")}: {appointment.Duration.MinutesToTime()}";

            viewModel.Load(appointment);
            viewModel.Title = title;
            listView.HeightRequest = 45 * perRound;
            // Each call to Init adds another handler to the same collection.
            viewModel.Alternatives.CollectionChanged += (sender, e) =>
            {
                // The height follows the count while it is 6 or fewer; for example, 4 items give
                // 180. From the seventh item on, the height stays at its last value and the list
                // scrolls.
                if (viewModel.Alternatives.Count <= perRound * 2)
                    listView.HeightRequest = 45 * viewModel.Alternatives.Count;

                // Brings the newest alternative into view with animation.
                listView.ScrollTo(viewModel.Alternatives.Last(), ScrollToPosition.MakeVisible, true);
            };
        }

        public void SetHeaderColor(Color color)
        {
            if (header == null) return;

            header.BackgroundColor = color;
        }

        async void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            // Tapped items of any other type are ignored.
            var alt = e.Item as AppointmentAlternative;

            if (alt != null)
            {
                ((ListView)sender).SelectedItem = null;
                var success = await DisplayAlert(TranslationManager.Translate("Move Appointment Confirm"),
                                     $"{TranslationManager.Translate("Move Appointment move to")}:\n{alt.Date.ToMyLongDateWithoutYear()} {alt.Date.ToMyShortTime()}",
                                     TranslationManager.Translate("Move Appointment Yes Confirm"),
                                     TranslationManager.Translate("Move Appointment No Cancel"));
                if (success)
                {
                    viewModel.IsBusy = true;
                    // A new service is created for each confirmed move, bound to the active
                    // account.
                    var appointmentService = new AppointmentService(AccountManager.GetActiveAccount());
                    // The handler must be subscribed before MoveAppointment is called. UI work
                    // inside it is sent to the main thread below, while the save runs on whatever
                    // thread raises the event.
                    appointmentService.MoveAppointmentResult += (object s, bool valid, RescheduleResult result) =>
                    { 
                        if (valid)
                        {
                            // The local appointment changes and is persisted only when the service
                            // reports a valid move.
                            appointment.StartDate = alt.Date;
                            AppointmentManager.Save(AccountManager.GetActiveAccount(), appointment);
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (valid)
                            {
                                // Only iOS shows a confirmation. It is not awaited, so the back
                                // callback runs straight after.
                                if (Device.RuntimePlatform == Device.iOS)
                                {
                                    DisplayAlert(TranslationManager.Translate("Move Appointment Title"), TranslationManager.Translate("Move Appointment Confirmed"), TranslationManager.Translate("Ok confirm"));
                                }
                                backAction?.Invoke();
                            }
                            else
                            {
                                // When result or its Message is null, the literal fallback text
                                // fills the placeholder of the translated failure message.
                                DisplayAlert(TranslationManager.Translate("Warning"), string.Format(TranslationManager.Translate("Move Appointment Failed"), result?.Message ?? "Onbekend"), TranslationManager.Translate("Ok confirm"));
                                viewModel.IsBusy = false;
                            }
                        });
                    };
                    appointmentService.MoveAppointment(appointment, alt.Date);
                }
            }
        }
    }
}
