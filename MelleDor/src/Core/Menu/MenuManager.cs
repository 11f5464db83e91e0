/*
 * Builds the side menu of one account as a flat list of rows: fixed rows, rows that depend on the
 * account's role, an active e-exercise program or the practice's questionnaire flag, and the
 * separator and divider items between groups. Every navigation row is made by Item, so the list
 * holds translated display text rather than translation keys.
 */
using System.Collections.Generic;
using LorroTiaLocalization;
using MelleDor.Core.Model;

namespace MelleDor.Core.Menu
{
    public static class MenuManager
    {
        /// <summary>
        /// The side menu for the account: the patient's or the practitioner's screens, the e-exercise rows when a
        /// program is active, the patient's questionnaires when the practice has them, the patient's
        /// scan and FAQ rows, then the practice and app rows.
        /// </summary>
        public static List<MenuItem> GetMenu(Account account, EExerciseProgram activeProgram)
        {
            // The practice is checked for null below, so an account without a practice simply gets
            // no questionnaire row.
            var practice = account.GetPractice();
            var menu = new List<MenuItem>
            {
                Item(Screen.AccountHome, "Menu Homescreen", "ic_menu_home.png"),
                Item(Screen.Appointments, "Menu Appointments", "ic_menu_appointments.png"),
                Item(Screen.News, "Practice news", "ic_menu_news.png")
            };
            // A practitioner never gets these three rows, even when an active program is passed
            // in; the rows are added together and in this order.
            if (activeProgram != null && !account.IsPractitioner)
            {
                menu.Add(Item(Screen.WeekProgram, "Next activity", "ic_menu_program.png"));
                menu.Add(Item(Screen.ProgramInfo, "Menu Information", "ic_menu_information.png"));
                menu.Add(Item(Screen.EExerciseAbout, "Menu EExercise About", "ic_menu_information.png"));
            }
            menu.Add(Item(Screen.ProgramResults, "Exercise results title", "ic_menu_results.png"));
            if (practice != null && practice.HasQuestionaire && !account.IsPractitioner)
            {
                menu.Add(Item(Screen.BriteraForms, "Menu BriteraForms", "ic_menu_forms.png"));
            }
            if (!account.IsPractitioner)
            {
                menu.Add(Item(Screen.DocumentScan, "Menu DocumentScan", "ic_menu_scan.png"));
                menu.Add(Item(Screen.FAQ, "Menu FAQ", "ic_menu_faq.png"));
            }
            menu.Add(new MenuSeperator());
            menu.Add(Item(Screen.Contact, "Contact title", "ic_menu_contact.png"));
            menu.Add(Item(Screen.AboutPractice, "About the clinic", "ic_menu_practice.png"));
            menu.Add(Item(Screen.AboutApp, "Menu About App", "ic_menu_about.png"));
            menu.Add(new MenuDivider());
            menu.Add(Item(Screen.Accounts, "Accounts title", "ic_menu_accounts.png"));
            // Only practitioners get the employee settings row, placed just before the general
            // settings row so Settings always stays last.
            if (account.IsPractitioner)
            {
                menu.Add(Item(Screen.PractitionerSettings, "Settings Manage Employee Settings", "ic_menu_settings.png"));
            }
            menu.Add(Item(Screen.Settings, "Settings Title", "ic_menu_settings.png"));
            return menu;
        }

        static MenuNavigationItem Item(Screen screen, string title, string icon)
        {
            // The title argument is a translation key, and the icon name is passed through
            // unchanged.
            return new MenuNavigationItem(screen, TranslationManager.Translate(title), icon);
        }
    }
}
