using System;
using System.Collections.Generic;
using System.Linq;
using MelleDor.BL.Managers;
using MelleDor.Core.Model;
using MelleDor.Core.Utils.Web;

namespace MelleDor.Core.SyncServices
{
    /// <summary>
    /// Fetches a practitioner's agenda of one day (the selected practitioner's, else the account's own)
    /// and keeps it on the device.
    /// </summary>
    public static class AppointmentSyncer
    {
        static readonly Dictionary<string, DateTime> fetched = new Dictionary<string, DateTime>();

        /// <summary>
        /// Hands the day's appointments to <paramref name="success"/> with the time they were fetched. With
        /// <paramref name="useCache"/> a day fetched in the last five minutes comes from the device.
        /// </summary>
        public static void FetchAppointments(Account account, DateTime day, Action<object, DateTime, IEnumerable<Appointment3>, DateTime> success,
            Action<Account, DateTime, JsonError> error, bool useCache, bool synchrone)
        {
            var practitionerId = account.SelectedPractitionerId > 0 ? account.SelectedPractitionerId : account.Id;
            var key = account.Id + "/" + practitionerId + "/" + day.Date.ToString("yyyy-MM-dd");
            DateTime last;
            lock (fetched)
            {
                fetched.TryGetValue(key, out last);
            }
            if (useCache && DateTime.Now - last < TimeSpan.FromMinutes(5))
            {
                success?.Invoke(null, day, OfDay(account, practitionerId, day), last);
                return;
            }

            var url = $"{Webservice.BaseUrlV1}/agenda?date={day:yyyy-MM-dd}&practitioner_id={practitionerId}";
            AdvanchedWebClient.GetJson<List<Appointment3>>(account, url, (sender, args) =>
            {
                var appointments = args.Object as List<Appointment3> ?? new List<Appointment3>();
                foreach (var stale in OfDay(account, practitionerId, day).Where(o => !appointments.Any(a => a.Id == o.Id)))
                {
                    DAL.AccountScopedRepository<Appointment3>.Delete(account, stale.Id);
                }
                appointments.ForEach(o => AppointmentManager.Save(account, o, true));
                var now = DateTime.Now;
                lock (fetched)
                {
                    fetched[key] = now;
                }
                success?.Invoke(sender, day, OfDay(account, practitionerId, day), now);
            }, (sender, args) => error?.Invoke(account, day, args.Object as JsonError), AdvanchedWebClient.HttpMethod.GET, null, synchrone);
        }

        static List<Appointment3> OfDay(Account account, int practitionerId, DateTime day)
        {
            return AppointmentManager.GetAll(account).Where(o => o.PractitionerId == practitionerId && o.StartDate.Date == day.Date).ToList();
        }
    }
}
