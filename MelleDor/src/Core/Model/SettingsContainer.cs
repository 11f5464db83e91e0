/*
 * Holds one account's reminder and display-name settings as a SQLite row, and moves them to and
 * from the server format. The JSON constructor reads the keys that GetAsParameters writes back,
 * plus practice_sms_on. The parameterless constructor and the JSON constructor each set their own
 * fallbacks. Missing or null values in the JSON get the same defaults the parameterless
 * constructor uses.
 */
using System;
using System.Collections.Generic;
using System.Json;
using MelleDor.BL.Contracts;
using SQLite;

namespace MelleDor.Core.Model
{
    /// <summary>
    /// Mapped to a SQLite table through the attributes below. AccountId is indexed so rows can be
    /// looked up per account.
    /// </summary>
    public class SettingsContainer : IBusinessEntity, IBusinessEntityAccount
    {
        [PrimaryKey, AutoIncrement, Indexed]
        public int Id { get; set; }

        public DateTime DateUpdated { get; set; }

        public DateTime DateAdded { get; set; }

        [Indexed]
        public int AccountId { get; set; }

        /// <summary>
        /// Compares only Id, so two unsaved instances that both have Id 0 count as equal.
        /// </summary>
        public bool Equals(SettingsContainer other)
        {
            if (other == null)
                return false;

            return Id.Equals(other.Id);
        }

        public override int GetHashCode()
        {
            // Derived only from Id, matching Equals. For example, Id 0 gives 0 and Id 1 gives
            // -1521134295; larger Ids wrap around under default unchecked arithmetic.
            return -1521134295 * Id;
        }

        public bool AppointmentReminderApp
        {
            get;
            set;
        }

        public bool AppointmentReminderSMS
        {
            get;
            set;
        }

        public bool AppointmentReminderEmail
        {
            get;
            set;
        }

        public bool ExerciseReminderApp
        {
            get;
            set;
        }

        public bool ActivityReminderApp
        {
            get;
            set;
        }

        public bool PracticeNewsReminderApp
        {
            get;
            set;
        }

        public bool DepartureReminderApp
        {
            get;
            set;
        }

        public bool PracticeHasSMS
        {
            get;
            set;
        }

        public bool EConsultReminder
        {
            get;
            set;
        }

        public int DepartureTime
        {
            get;
            set;
        }

        public int QuestionnaireReminder
        {
            get;
            set;
        }

        public bool DisplayInformalName
        {
            get;
            set;
        }

        public string FormalName
        {
            get;
            set;
        }

        public string InformalName
        {
            get;
            set;
        }

        public bool IsDirty
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults: SMS and email appointment reminders are on, all app reminders are off,
        /// DepartureTime is 60 and QuestionnaireReminder is 2. DisplayInformalName stays false and
        /// both names stay null.
        /// </summary>
        public SettingsContainer()
        {
            AppointmentReminderApp = false;
            AppointmentReminderSMS = true;
            AppointmentReminderEmail = true;
            ExerciseReminderApp = false;
            ActivityReminderApp = false;
            PracticeNewsReminderApp = false;
            DepartureReminderApp = false;
            DepartureTime = 60;
            PracticeHasSMS = true;
            EConsultReminder = true;
            QuestionnaireReminder = 2;
        }

        public SettingsContainer(JsonObject obj)
        {
            // This constructor does not chain to the parameterless one. If a read throws, the rest
            // of the block is skipped, so that property and every later one keep the type defaults
            // (false, 0, null) rather than the defaults set above.
            try
            {
                // `?? false` supplies the fallback when the stored value is null. The result is
                // then converted implicitly to bool.
                AppointmentReminderApp = obj["appointment_app"] ?? false;
                AppointmentReminderSMS = obj["appointment_sms"] ?? true;
                AppointmentReminderEmail = obj["appointment_mail"] ?? true;
                ExerciseReminderApp = obj["exercise_app"] ?? false;

                // Read only when the key is present; otherwise ActivityReminderApp keeps its type
                // default of false.
                if (obj.ContainsKey("activity_app"))
                    ActivityReminderApp = obj["activity_app"] ?? false;

                PracticeNewsReminderApp = obj["practice_app"] ?? false;
                DepartureReminderApp = obj["departure_app"] ?? false;
                DisplayInformalName = obj["display_informal_name"] ?? false;
                EConsultReminder = obj["econsult_reminder"] ?? true;

                // Both a missing key and a null value fall back to 2.
                if (obj.ContainsKey("questionnaire_reminder"))
                    QuestionnaireReminder = obj["questionnaire_reminder"] ?? 2;
                else
                    QuestionnaireReminder = 2;

                // Absent names stay null. GetAsParameters later sends them as empty strings.
                if (obj.ContainsKey("formal_name"))
                    FormalName = obj["formal_name"];

                if (obj.ContainsKey("informal_name"))
                    InformalName = obj["informal_name"];

                // Checks for the key and for null before the explicit cast, so both cases give 60.
                // For example, {"departure_time": 30} gives 30, and {} gives 60.
                DepartureTime = obj.ContainsKey("departure_time") && obj["departure_time"] != null ? (int)obj["departure_time"] : 60;

                // A present value is converted directly, with no null fallback. Only an absent key
                // yields true.
                if (obj.ContainsKey("practice_sms_on"))
                    PracticeHasSMS = obj["practice_sms_on"];
                else
                    PracticeHasSMS = true;
                
            }
            catch (Exception ex)
            {
                // Only logs. The caller still gets the partly filled instance, with no sign that
                // parsing failed.
                Console.WriteLine("[EXCEPTION] Creating SettingsContainer from JSON: " + ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds request parameters with the same keys the JSON constructor reads. Every value but
        /// the names is a lowercase string, e.g. true becomes "true" and DepartureTime 60 becomes "60".
        /// PracticeHasSMS is never sent.
        /// </summary>
        public Dictionary<string, object> GetAsParameters()
        {
            
            // Dictionary.Add throws on a repeated key, so each key must appear only once below.
            var result = new Dictionary<string, object>();
            result.Add("appointment_app", AppointmentReminderApp.ToString().ToLower());
            result.Add("appointment_sms", AppointmentReminderSMS.ToString().ToLower());
            result.Add("appointment_mail", AppointmentReminderEmail.ToString().ToLower());
            result.Add("exercise_app", ExerciseReminderApp.ToString().ToLower());
            result.Add("activity_app", ActivityReminderApp.ToString().ToLower());
            result.Add("practice_app", PracticeNewsReminderApp.ToString().ToLower());
            result.Add("departure_app", DepartureReminderApp.ToString().ToLower());
            result.Add("departure_time", DepartureTime.ToString().ToLower());
            result.Add("questionnaire_reminder", QuestionnaireReminder.ToString().ToLower());
            result.Add("econsult_reminder", EConsultReminder.ToString().ToLower());
            result.Add("display_informal_name", DisplayInformalName.ToString().ToLower());
            // Null names become empty strings. Set names are passed through unchanged, not
            // lowercased.
            result.Add("formal_name", FormalName == null ? string.Empty : FormalName.ToString());
            result.Add("informal_name", InformalName == null ? string.Empty : InformalName.ToString());
            
            return result;
        }
    }
}
