using System;

namespace MelleDor.Core
{
    /// <summary>
    /// Who may open a screen: Public needs no account; Patient admits client accounts, Practitioner
    /// admits practitioner accounts. The other names are the levels the screens are marked with.
    /// </summary>
    [Flags]
    public enum AccessLevel
    {
        Public = 1,
        Patient = 2,
        Practitioner = 4,

        ANONYMOUS = Public,
        Anonymous = Public,
        PINCODE = Public,
        SL2 = Public,

        patient = Patient,
        Client = Patient,
        User = Patient,
        Active = Patient,
        EEXERCISE = Patient,

        practitioner = Practitioner,
        Employee = Practitioner,
        Calendar = Practitioner,
        Subscribed = Practitioner,

        Account = Patient | Practitioner,
        Authenticated = Patient | Practitioner,
        AUTHENTICATED = Patient | Practitioner,
        LoggedIn = Patient | Practitioner,
        Basic = Patient | Practitioner,
        Level2 = Patient | Practitioner,
        Level12 = Patient | Practitioner,
        PR2 = Patient | Practitioner,
        PracticeNews = Patient | Practitioner,
        NotificationSettings = Patient | Practitioner,
        NOINTERNETNECCESERY = Patient | Practitioner
    }

    /// <summary>The access level of a screen.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class SecurityAttribute : Attribute
    {
        public AccessLevel Level { get; set; }
    }

    /// <summary>How a screen's header looks: the menu button (or a back button), the secondary button, the title bar.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class MenuAttribute : Attribute
    {
        public bool MenuVisible { get; set; }

        public bool SecondaryVisible { get; set; } = true;

        public bool MenuIsBack { get; set; }

        public bool HideTitleBar { get; set; }
    }

    /// <summary>How a screen is named in analytics, or that it is left out.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class GoogleAnalyticsAttribute : Attribute
    {
        public string Title { get; set; }

        public bool Ignore { get; set; }
    }

    /// <summary>Whether a screen hosts Xamarin.Forms pages, so Forms is started before it is created.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class XamarinFormsAttribute : Attribute
    {
        public bool Init { get; set; }
    }
}
