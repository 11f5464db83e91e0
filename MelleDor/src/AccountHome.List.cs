/*
 * Builds the dashboard as a flat list of header rows and entry rows in a local list, then hands it
 * to the UI thread, where the shared list behind the adapter is cleared, refilled and the adapter
 * notified. Sections come in a fixed order: appointments, exercises, news, forms, nearby
 * practices, the practice block, then scan. The fields it reads must be set before the call; a
 * null field just drops its section.
 */
using System.Collections.Generic;
using System.Linq;
using LorroTiaLocalization;
using MelleDor.Adapters;
using MelleDor.Core;
using MelleDor.Core.Model;

namespace MelleDor
{
    public partial class AccountHome
    {
        /// <summary>
        /// Rebuilds the dashboard's tiles from what UpdateScreenData found: the next appointments, the
        /// e-exercise program (with this week's information) and the home-exercise program, the latest
        /// news, the questionnaires, nearby practices, and the practice, contact and scan rows. Each tile's
        /// Tag is what the list's click handler opens.
        /// </summary>
        private void ReloadList()
        {
            var items = new List<GenericItem> { new GenericItem { Header = TranslationManager.Translate("Appointments title") } };
            // The appointments header is always added; with no appointments a placeholder row
            // keeps the section from looking bare, and the AddRange below then adds nothing.
            if (firstAppointments.Count == 0)
            {
                items.Add(new GenericItem { Line1 = TranslationManager.Translate("No appointments"), Line2 = TranslationManager.Translate("No appointments description") });
            }
            // Line2 names the other party: a practitioner sees the client, anyone else sees the
            // practitioner.
            items.AddRange(firstAppointments.Select(a => new GenericItem
            {
                Line1 = a.StartDate.ReadableDate(),
                Line2 = account.IsPractitioner ? a.ClientName : a.PractitionerName,
                Time = a.StartDate.ToMyShortTime(),
                Date = a.StartDate,
                Excluded = a.Excluded,
                Tag = a
            }));

            // The header shows if any of the three is set; each row is checked on its own, so with
            // only programInformation set the section is the header plus one row.
            if (firstTherapyProgram != null || firstProgram != null || programInformation != null)
            {
                items.Add(new GenericItem { Header = TranslationManager.Translate("Exercises title") });
                if (firstTherapyProgram != null)
                {
                    items.Add(new GenericItem { Line1 = firstTherapyProgram.Name, Line2 = TranslationManager.Translate("Next activity"), Tag = firstTherapyProgram });
                }
                if (programInformation != null)
                {
                    items.Add(new GenericItem { Line1 = programInformation.Title, Line2 = TranslationManager.Translate("Menu Information"), Tag = programInformation });
                }
                if (firstProgram != null)
                {
                    items.Add(new GenericItem { Line1 = firstProgram.Name, Line2 = TranslationManager.Translate("HWO"), Tag = firstProgram });
                }
            }

            if (firstNewsItem != null)
            {
                items.Add(new GenericItem { Header = TranslationManager.Translate("Practice news") });
                items.Add(new GenericItem { Line1 = firstNewsItem.Title, Line2 = firstNewsItem.Text, Date = firstNewsItem.Date, Tag = firstNewsItem });
            }

            if (form != null)
            {
                items.Add(new GenericItem { Header = TranslationManager.Translate("Menu BriteraForms") });
                // Falls back to the menu label when the form's title is null or empty.
                items.Add(new GenericItem { Line1 = string.IsNullOrEmpty(form.Title) ? TranslationManager.Translate("Menu BriteraForms") : form.Title, Tag = form });
            }

            if (nearby != null)
            {
                // This row gets no header of its own, so it shows under whichever section came
                // before it.
                items.Add(new GenericItem { Line1 = nearby.Number + " " + TranslationManager.Translate("Locations section header"), Tag = nearby });
            }

            if (practice != null)
            {
                items.Add(new GenericItem { Header = practice.Name });
                items.Add(new GenericItem { Line1 = TranslationManager.Translate("About the clinic"), Line2 = practice.Slogan, Tag = practice });
                // Unlike the rows that carry their model object, this row and the scan row are
                // tagged with a plain string.
                items.Add(new GenericItem { Line1 = TranslationManager.Translate("Contact title"), Tag = "contact" });
            }
            if (!account.IsPractitioner)
            {
                items.Add(new GenericItem { Line1 = TranslationManager.Translate("Menu DocumentScan"), Tag = "scan" });
            }

            // The shared list and adapter are changed only inside this callback, so the clear,
            // refill and notify happen together on the UI thread.
            RunOnMyUIThread(() =>
            {
                // Prefers the active program's name, then the first home-exercise program;
                // otherwise empty, so old text does not linger.
                programName.Text = ActiveProgram?.Program?.Name ?? firstProgram?.Name ?? string.Empty;
                list.Clear();
                list.AddRange(items);
                adapter.NotifyDataSetChanged();
            });
        }
    }
}
