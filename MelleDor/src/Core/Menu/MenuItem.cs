namespace MelleDor.Core.Menu
{
    /// <summary>
    /// The screens the side menu opens; each name is the activity's class name, or a part of a screen
    /// (ProgramInfo, WeekProgram) that BaseActivity maps to one.
    /// </summary>
    public enum Screen
    {
        AccountHome,
        Appointments,
        News,
        WeekProgram,
        ProgramInfo,
        EExerciseAbout,
        ProgramResults,
        BriteraForms,
        DocumentScan,
        FAQ,
        Contact,
        AboutPractice,
        AboutApp,
        Accounts,
        PractitionerSettings,
        Settings
    }

    /// <summary>A row of the side menu.</summary>
    public abstract class MenuItem
    {
    }

    /// <summary>A row that opens a screen.</summary>
    public class MenuNavigationItem : MenuItem
    {
        public MenuNavigationItem(Screen screen, string title, string icon)
        {
            Screen = screen;
            Title = title;
            Icon = icon;
        }

        public Screen Screen { get; }

        public string Title { get; }

        /// <summary>The drawable's file name, e.g. "ic_menu_home.png".</summary>
        public string Icon { get; }
    }

    /// <summary>A line between rows.</summary>
    public class MenuDivider : MenuItem
    {
    }

    /// <summary>A gap between groups of rows.</summary>
    public class MenuSeperator : MenuItem
    {
    }
}
