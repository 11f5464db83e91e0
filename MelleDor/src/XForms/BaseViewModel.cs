using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MelleDor.XForms
{
    /// <summary>
    /// Base of the Xamarin.Forms view models: property change notification and the busy state that
    /// the pages and the BusyIndicatorView bind to.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        bool isBusy;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True while the view model loads or sends. Setting it also notifies IsDone.
        /// </summary>
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if (isBusy == value)
                    return;

                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
                OnPropertyChanged(nameof(IsDone));
            }
        }

        /// <summary>
        /// The opposite of IsBusy, for views that show only when nothing is pending.
        /// </summary>
        public bool IsDone => !IsBusy;

        /// <summary>
        /// Tells the bindings that the named property changed; without a name, the calling
        /// property's name is used.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
