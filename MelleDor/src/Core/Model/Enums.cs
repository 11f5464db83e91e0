namespace MelleDor.Core.Model
{
    /// <summary>The store an app of the practice is listed in.</summary>
    public enum AppType
    {
        Android,
        iOS
    }

    /// <summary>The state of an appointment as the server names it.</summary>
    public enum AppointmentStatus
    {
        Planned,
        Confirmed,
        Cancelled,
        Completed
    }

    /// <summary>Where an appointment takes place; the value is part of its icon name.</summary>
    public enum AppointmentLocationType
    {
        Practice = 0,
        Video = 2,
        eConsult = 3
    }

    /// <summary>The licence a practice has for the app.</summary>
    public enum LicenseType
    {
        Free,
        Basic,
        Standard,
        Premium,
        PremiumAutoRenew
    }

    /// <summary>The kind of a stored media file.</summary>
    public enum RawMediaType
    {
        Photo,
        Voice
    }

    /// <summary>The parts of the app whose last refresh is remembered.</summary>
    public enum Refresh
    {
        Appointments
    }
}
