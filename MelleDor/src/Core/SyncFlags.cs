using System;

namespace MelleDor.Core
{
    /// <summary>
    /// What a SyncDataManager run downloads (and uploads first where the device holds changes).
    /// </summary>
    [Flags]
    public enum SyncFlags
    {
        None = 0,
        AppTexts = 1 << 2,
        Settings = 1 << 3,
        Clients = 1 << 4,
        Employees = 1 << 5,
        Programs = 1 << 6,
        ProgramResults = 1 << 7,
        NewsItems = 1 << 8,
        SingleAppointment = 1 << 9,
        Appointments = 1 << 10,
        GetSettingsFromServer = 1 << 11,
        GetPractitionerForAccount = 1 << 12,
        Recommendations = 1 << 13,
        FirstAppointmentAndInformation = 1 << 15,
        Exercises = 1 << 16,

        /// <summary>What a screen needs to start: the practice, the texts and the settings.</summary>
        SYNC_REQUIRED = FirstAppointmentAndInformation | AppTexts | Settings,
        SYNC_REQUIRED_TAB_BAR_INFO = Appointments | NewsItems,
        SYNC_BACKGROUND = Programs | ProgramResults | Exercises | Clients | Employees,
        SyncOnStart = SYNC_REQUIRED,
        SyncOnDashboard = Appointments | Programs | Exercises,
        SyncOnMessages = NewsItems
    }
}
