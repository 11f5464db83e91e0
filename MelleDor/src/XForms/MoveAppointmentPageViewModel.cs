/*
 * Backs a page that offers new times for an appointment. Load fetches available dates from an
 * appointment service, keeps at most twelve, and reveals them three at a time through
 * ShowMoreAlternatives, which the load-more command also runs. While the request runs, a
 * background task rotates the Loading text through translated messages. HasAlternatives,
 * NoMoreAlternatives and their negated partners drive the page's visible states, and list changes
 * from the service result are applied on the main thread.
 */
using MelleDor.Core;
using MelleDor.Core.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using LorroTiaLocalization;
using MelleDor.BL.Managers;
using Xamarin.Forms;

namespace MelleDor.XForms
{
    /// <summary>
    /// Wraps one offered date; Id is the date's OLE Automation value turned into text with the
    /// current culture, so two alternatives for the same moment share an Id.
    /// </summary>
    public class AppointmentAlternative
    {
        public AppointmentAlternative(DateTime date)
        {
            Id = date.ToOADate().ToString();
            Date = date;
        }
        public string Id { get; set; }
        public DateTime Date { get; set; }
    }

    public class MoveAppointmentPageViewModel : BaseViewModel
    {
        string _title;
        string _moreAlternativesText;
        string _listviewTitle;

        bool _noMoreAlternatives;
        public bool HasAlternatives
        {
            get => _hasAlternatives;
            private set
            {
                _hasAlternatives = value;
                OnPropertyChanged("HasAlternatives");
                OnPropertyChanged("HasNoAlternatives");
            }
        }
        public bool HasNoAlternatives => !_hasAlternatives;

        public ICommand LoadMoreAlternativesCommand { get; private set; }
        public ObservableCollection<AppointmentAlternative> Alternatives { get; set; }
        public List<AppointmentAlternative> AvailableOptions { get => _availableOptions; set => _availableOptions = value; }

        /// <summary>
        /// Cap on how many offered dates are kept and shown; maxPerReload below is the batch size
        /// each ShowMoreAlternatives call adds.
        /// </summary>
        int MaxAlternatives = 12;
        bool _hasAlternatives;
        List<AppointmentAlternative> _availableOptions = new List<AppointmentAlternative>();
        int maxPerReload = 3;
        string _loading;

        public MoveAppointmentPageViewModel()
        {
            LoadMoreAlternativesCommand = new Command(ShowMoreAlternatives);
            Alternatives = new ObservableCollection<AppointmentAlternative>();
        }
        public async void Load(Appointment3 appointment)
        {
            // Runs on a pool thread and is not awaited, so the four messages change every two
            // seconds on the main thread whether or not the service has answered.
            Task.Factory.StartNew(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Loading = TranslationManager.Translate("Loading");
                });
                Thread.Sleep(2000);
                Device.BeginInvokeOnMainThread(() =>
                {
                    Loading = TranslationManager.Translate("Move Appointment Loading1");
                });
                Thread.Sleep(2000);
                Device.BeginInvokeOnMainThread(() =>
                {
                    Loading = TranslationManager.Translate("Move Appointment Loading2");
                });
                Thread.Sleep(2000);
                Device.BeginInvokeOnMainThread(() =>
                {
                    Loading = TranslationManager.Translate("Loading");
                });
            });
            AppointmentService service = new AppointmentService(AccountManager.GetActiveAccount());
            // The handler is attached before LoadAvailableTimes is called, so a result raised
            // during that call is still caught.
            service.AvailableTimesLoaded += (object sender, bool valid, List<DateTime> response) =>
            {
                if (response != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Appends rather than replaces, and takes only the first twelve results.
                        // The first batch is shown only when at least one option arrived;
                        // otherwise HasAlternatives keeps its current value.
                        AvailableOptions.AddRange(response.Select(o => new AppointmentAlternative(o)).ToList().Take(MaxAlternatives));
                        if (AvailableOptions.Count > 0)
                        {
                            ShowMoreAlternatives();
                            HasAlternatives = true;
                        }
                        IsBusy = false;
                    });
                }
                else
                {
                    // A null response clears HasAlternatives so the no-options state shows; IsBusy
                    // is cleared on both paths.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        HasAlternatives = false;
                        IsBusy = false;
                    });
                }

            };
            service.LoadAvailableTimes(appointment);
        }

        public string ListviewTitle
        {
            get => _listviewTitle;
            set
            {
                _listviewTitle = value;
                OnPropertyChanged("ListviewTitle");
            }
        }

        public string MoreAlternativesText
        {
            get => _moreAlternativesText;
            set
            {
                if (value != _moreAlternativesText)
                {
                    _moreAlternativesText = value;
                    this.OnPropertyChanged("MoreAlternativesText");
                }
            }
        }

        public void ShowMoreAlternatives()
        {
            if (AvailableOptions == null)
            {
                return;
            }
            var current = Alternatives.Count;
            // End index for this batch: with 0 shown it is 3, with 3 shown it is 6, and so on up
            // to 12. Beyond that, the else branch yields a bound at or below the current count, so
            // nothing is added.
            var iterations = Alternatives.Count + maxPerReload <= MaxAlternatives ? current + maxPerReload : (MaxAlternatives - Alternatives.Count);
            for (int i = Alternatives.Count; i < iterations; i++)
            {
                // Skips indices past the fetched list, so a short list simply ends the batch
                // early.
                if (AvailableOptions.Count > i)
                {
                    Alternatives.Add(AvailableOptions[i]);
                }
            }
            // Example: with 7 options, three calls show 3, 6 and then 7, and the third call sets
            // NoMoreAlternatives.
            if (Alternatives.Count == AvailableOptions.Count)
            {
                NoMoreAlternatives = true;
            }
        }

        public bool NoMoreAlternatives
        {
            get => _noMoreAlternatives;

            // Also announces MoreAlternatives, its computed inverse, so bindings to either one
            // refresh.
            set
            {
                this._noMoreAlternatives = value;
                this.OnPropertyChanged("NoMoreAlternatives");
                this.OnPropertyChanged("MoreAlternatives");
            }
        }

        public bool MoreAlternatives => !NoMoreAlternatives;

        public string Title
        {
            get => _title; set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public string Loading { get => _loading; internal set { _loading = value; OnPropertyChanged("Loading"); } }
        /// <summary>
        /// These texts raise no change notification, so values assigned after the page binds are
        /// not pushed to it.
        /// </summary>
        public string TextNoOptions { get; internal set; }
        public string TextContactUs { get; internal set; }
        public string TextChooseDateAndTime { get; internal set; }
        public string TextMoveTo { get; internal set; }
        public string TextConfirm { get; internal set; }
        public string TextConfirmed { get; internal set; }
        public string TextMoveAppointment { get; internal set; }
        public string TextNoOptionsAvailable { get; internal set; }
    }
}
