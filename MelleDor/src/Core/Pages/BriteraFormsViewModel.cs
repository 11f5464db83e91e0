using MelleDor.BL.Managers;
using MelleDor.XForms;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace MelleDor.Core.Pages
{
    /// <summary>
    /// The questionnaire list of the active account: its practice's active forms, grouped by
    /// header. With an ID above 0 only that form is listed.
    /// </summary>
    public class BriteraFormsViewModel : BaseViewModel
    {
        bool noItems;
        bool isLoaded;

        public BriteraFormsViewModel()
        {
            Items = new ObservableCollection<FormList>();
        }

        /// <summary>
        /// The one form to show; 0 shows them all.
        /// </summary>
        public int ID { get; set; }

        public ObservableCollection<FormList> Items { get; private set; }

        /// <summary>
        /// True once loading ended without a form to show (also after a failed load).
        /// </summary>
        public bool NoItems
        {
            get => noItems;
            set
            {
                noItems = value;
                OnPropertyChanged(nameof(NoItems));
            }
        }

        /// <summary>
        /// True once forms are loaded and there is at least one to show.
        /// </summary>
        public bool IsLoaded
        {
            get => isLoaded;
            set
            {
                isLoaded = value;
                OnPropertyChanged(nameof(IsLoaded));
            }
        }

        /// <summary>
        /// Loads the forms into Items. Without fromTap a list that is already loaded is kept; a
        /// load that is still running is never started twice.
        /// </summary>
        public async Task LoadData(bool fromTap)
        {
            if (IsBusy || (IsLoaded && !fromTap))
                return;

            var account = AccountManager.GetActiveAccount();
            if (account == null)
            {
                NoItems = true;
                IsLoaded = false;
                return;
            }

            IsBusy = true;
            NoItems = false;

            var forms = await new FormsService(account).LoadForms(true);

            Items.Clear();
            if (forms != null)
            {
                var shown = ID > 0 ? forms.Where(o => o.Id == ID) : forms;

                // GroupBy keeps the order in which each header first appears.
                foreach (var group in shown.GroupBy(o => o.Header ?? ""))
                {
                    Items.Add(new FormList(group.Key, group));
                }
            }

            IsLoaded = Items.Count > 0;
            NoItems = Items.Count == 0;
            IsBusy = false;
        }
    }
}
