/*
 * Fetches open time slots for an appointment and reschedules it through the practice's web
 * service. Results come back only through the two events, so callers subscribe before calling
 * either method. The account given at construction supplies the practice id for each URL and goes
 * with every request. A practitioner with no client selected gets a failed event at once and no
 * request is sent.
 */
using MelleDor.Core.Model;
using MelleDor.Core.Utils.Web;
using System;
using System.Collections.Generic;

namespace MelleDor.Core
{
    public class AppointmentService
    {
        public delegate void AvailableTimesResponseEventHandler(object sender, bool valid, List<DateTime> response);

        public event AvailableTimesResponseEventHandler AvailableTimesLoaded;

        private Account account;

        public AppointmentService(Account account)
        {
            this.account = account;
        }

        public void LoadAvailableTimes(Appointment3 appointment)
        {
            // A SelectedClientId of -1 means no client is chosen. The failure is raised
            // synchronously, before the method returns.
            if (account.IsPractitioner && account.SelectedClientId == -1)
            {
                AvailableTimesLoaded?.Invoke(this, false, null);
                return;
            }

            // The window normally starts one day before the start date. On a Monday it starts
            // three days before, so it reaches back to the preceding Friday. It always ends 14
            // days after the start date.
            int days = -1;

            if (appointment.StartDate.DayOfWeek == DayOfWeek.Monday)
                days = -3;

            string url = String.Format("{0}/external/{1}/appointment/available-time-slots?from={2}&till={3}&appointment_id={4}", Webservice.BaseUrlV1LaravelApp, account.PracticeId, 
                appointment.StartDate.AddDays(days).ToString("yyyy-MM-dd"), appointment.StartDate.AddDays(14).ToString("yyyy-MM-dd"), appointment.Id);

             AdvanchedWebClient.GetJson<List<DateTime>>(account, url, (sender, args) =>
             {
                 List<DateTime> list = args.Object as List<DateTime>;

                 // The event reports valid even if the body did not deserialize to a list; in that
                 // case list is null.
                 AvailableTimesLoaded?.Invoke(this, true, list);

             }, (sender, args) =>
             {
                 AvailableTimesLoaded?.Invoke(this, false, null);
             });
        }

        public delegate void MoveAppointmentResponseEventHandler(object sender, bool valid, RescheduleResult result);

        public event MoveAppointmentResponseEventHandler MoveAppointmentResult;

        public void MoveAppointment(Appointment3 appointment, DateTime date)
        {
            if (account.IsPractitioner && account.SelectedClientId == -1)
            {
                MoveAppointmentResult?.Invoke(this, false, null);
                return;
            }

            Dictionary<string, object> parms = new Dictionary<string, object>();

            parms.Add("appointment_id", appointment.Id);
            // The escaped colon is written literally instead of the culture's time separator, so
            // times always look like "14:30".
            parms.Add("datetime", date.ToString("yyyy-MM-dd HH\\:mm"));

            string url = String.Format("{0}/external/{1}/appointment/reschedule", Webservice.BaseUrlV1LaravelApp, account.PracticeId);

            AdvanchedWebClient.WebResponseEventHandler error = (sender, args) => {
                MoveAppointmentResult?.Invoke(this, false, null);
            };

            AdvanchedWebClient.GetJson<RescheduleResult>(account, url, (sender, args) =>
            {
                RescheduleResult result = args.Object as RescheduleResult;

                // A missing result counts as "error", and any status other than "success" is
                // reported as invalid. The result is still passed along so its Code and Message
                // can be read.
                MoveAppointmentResult?.Invoke(this, (result?.Status ?? "error") == "success", result);

            }, error, AdvanchedWebClient.HttpMethod.POST, parms);
        }
    }

    public class RescheduleResult
    {
        public string Status { get; set; }

        public string Code { get; set; }

        public string Message { get; set; }

        public string RescheduledTreatmentDate { get; set; }

        public string RescheduledTreatmentTime { get; set; }
    }
}
