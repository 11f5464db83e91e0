using System.Collections.Generic;
using MelleDor.Core;
using MelleDor.Core.Model;

namespace MelleDor
{
    public partial class Contact
    {
        /// <summary>
        /// Shows the practice's stored locations, then syncs the practice (with its locations) and shows
        /// them again when that is done.
        /// </summary>
        private void SyncLocations()
        {
            account = GetAccount();
            UpdateScreenData();
            sync = new SyncDataManager(account);
            sync.Completed += SyncCompleted;
            sync.Completed += (s, e) => UpdateScreenData();
            sync.Sync(SyncFlags.FirstAppointmentAndInformation);
        }

        /// <summary>
        /// Fills the list with the locations of the account's practice.
        /// </summary>
        private void UpdateScreenData()
        {
            var found = account?.GetPractice()?.GetLocations() ?? new List<Location>();
            RunOnMyUIThread(() =>
            {
                locations.Clear();
                locations.AddRange(found);
                adapter.NotifyDataSetChanged();
            });
        }
    }
}
