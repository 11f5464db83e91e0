using System;
using System.Collections.Generic;
using System.Linq;
using MelleDor.Core.Model;
using MelleDor.DAL;

namespace MelleDor.BL.Managers
{
    /// <summary>
    /// The appointments stored for an account.
    /// </summary>
    public static class AppointmentManager
    {
        /// <returns>Returns the Appointment3 object corresponding to the id.</returns>
        public static Appointment3 Get(Account account, int id)
        {
            return AppointmentRepository.Get(account, id);
        }

        /// <returns>Returns all appointments of the account, earliest first.</returns>
        public static IList<Appointment3> GetAll(Account account)
        {
            return AppointmentRepository.GetAll(account).OrderBy(o => o.StartDate).ToList();
        }

        /// <summary>
        /// The appointments that have not ended yet, earliest first; a practitioner gets those of the
        /// selected practitioner.
        /// </summary>
        public static IList<Appointment3> GetRecent(Account account)
        {
            return GetAll(account)
                .Where(o => o.StartDate.AddMinutes(o.Duration) >= DateTime.Now)
                .Where(o => !account.IsPractitioner || o.PractitionerId == account.SelectedPractitionerId)
                .ToList();
        }

        /// <param name="item">The Appointment3 object to save.</param>
        /// <param name="fromServer">Whether the appointment is the server's version, which marks it as updated now.</param>
        /// <returns>The number of rows the saved object took up.</returns>
        public static int Save(Account account, Appointment3 item, bool fromServer = false)
        {
            if (fromServer)
            {
                item.DateUpdated = DateTime.Now;
            }
            return AppointmentRepository.Save(account, item);
        }
    }
}
