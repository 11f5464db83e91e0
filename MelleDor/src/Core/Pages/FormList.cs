using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MelleDor.Core.Pages
{
    /// <summary>
    /// The forms that share one header: a group of the questionnaire list.
    /// </summary>
    public class FormList : ObservableCollection<Form>
    {
        public string Header { get; set; }

        public FormList()
        {
        }

        public FormList(string header, IEnumerable<Form> forms) : base(forms)
        {
            Header = header;
        }
    }
}
