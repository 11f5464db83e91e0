/*
 * Holds a user's profile, API key, push settings and, for practitioners, a selected practitioner
 * and client, stored as a SQLite row keyed by Id. An instance is built empty, from explicit
 * values, or from a JSON object. The Get methods turn the stored ids into Practice, Practitioner
 * and Client objects through the manager classes. The selection ids are gated on IsPractitioner,
 * so that flag must be set before a selection is stored.
 */
using System;
using System.Json;
using SQLite;
using System.Linq;
using MelleDor.BL.Managers;
using MelleDor.BL.Contracts;


namespace MelleDor.Core.Model {
    public class Account : IBusinessEntity, IBusinessEntityAccount {
        [PrimaryKey]
        public int Id { get; set; }
        public int AccountId { get; set; }
        public string Birthday { get; set; }
        public string UserName { get; set; }

        string language = "nl";
        public string Language {
            get {
                return language;
            }
            set {
                // Only "nl", "en" and "de" are accepted; any other value, null included, is
                // silently ignored and the previous language (initially "nl") stays.
                if (value == "nl" || value == "en" || value == "de") {
                    language = value;
                }
            }
        }

        public string GetShortUserName() {
            // UserName must not be null. Longer phrases are removed before the shorter ones they
            // contain, so "Geachte heer/mevrouw X" becomes "X" rather than "Geachte  X". Matching
            // is case-sensitive, which is why "Heer/mevrouw" is listed separately.
            return UserName.Replace("Geachte heer/mevrouw", "").Replace("de heer/mevrouw", "").Replace("heer/mevrouw", "").Replace("Geachte heer", "").Replace("Heer/mevrouw", "").Replace("Geachte mevrouw", "").Trim();
        }

        public bool PushOptInAsked { get; set; }
        public bool PushOptInAllowed { get; set; }
        public bool PushTokenSent { get; set; }
        public DateTime PushTokenSentDate { get; set; }
        public DateTime DateUpdated { get; set; }
        public DateTime DateAdded { get; set; }

        string apiKey;
        public string APIKey {
            get {
                return apiKey;
            }

            set {
                apiKey = value;
            }
        }

        public DateTime CreateDate { get; set; }
        public bool TermsAccepted { get; set; }
        public int TermsAcceptedTimestamp { get; set; }

        public bool IsPractitioner { get; set; }
        public int PracticeId { get; set; }

        int selectedPractitionerId = -1;
        public int SelectedPractitionerId {
            get {
                // Non-practitioners always read -1 and their writes are dropped, so a value set
                // before IsPractitioner becomes true is lost. A value stored earlier stays in the
                // field while the flag is false and is returned again once it is true.
                if (IsPractitioner)
                {
                    return selectedPractitionerId;
                }

                return -1;
            }
            set {
                if (IsPractitioner) {
                    selectedPractitionerId = value;
                }
            }
        }

        int selectedClientId = -1;
        public int SelectedClientId {
            get {
                // Same gating as SelectedPractitionerId: -1 for non-practitioners, and writes are
                // kept only while IsPractitioner is true.
                if (IsPractitioner)
                {
                    return selectedClientId;
                }

                return -1;
            }
            set {
                if (IsPractitioner) {
                    selectedClientId = value;
                }
            }
        }

        public Account() {
        }

        public Account(int id, string userName, string apiKey, string userRole="client") {
            Id = id;
            UserName = userName;
            // Any role other than exactly "practitioner" gives a non-practitioner account.
            IsPractitioner = userRole == "practitioner" ? true : false;
            APIKey = apiKey;
        }

        public Account(JsonObject obj) {
            // A failure on any key stops the mapping and is only logged: fields read before it
            // keep their values, later ones keep their defaults.
            try {
                UserName = (string)obj["userName"];
                APIKey = (string)obj["apiKey"];
                Id = (int)obj["userID"];

                if (obj.ContainsKey("userRole")) {
                    IsPractitioner = (string)obj["userRole"] == "practitioner" ? true : false;
                }

                if (obj.ContainsKey("create_date")) {
                    CreateDate = DateTime.Parse((string)obj["create_date"]);
                }

                if (obj.ContainsKey("userRole")) {
                    IsPractitioner = (string)obj["userRole"] == "practitioner" ? true : false;
                }
                // The lowercase key is checked last, so when both spellings are present it decides
                // IsPractitioner.
                if (obj.ContainsKey("userrole")) {
                    IsPractitioner = (string)obj["userrole"] == "practitioner" ? true : false;
                }
            } catch (Exception e) {
                Console.WriteLine("[EXCEPTION] In Create Account from JSON" + e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }

        public Practice GetPractice() {
            // A PracticeId of 0 or less means no practice, giving null without a lookup.
            if (PracticeId > 0) {
                return PracticeManager.Get(PracticeId);
            }

            return null;
        }


        /// <summary>
        /// This returns the selected practitioner
        /// </summary>
        public Practitioner GetSelectedPractitioner() {
            // Uses the gated property, so non-practitioners always get null.
            if (SelectedPractitionerId > 0) {
                return PractitionerManager.Get(this, SelectedPractitionerId);
            }

            return null;
        }

        public Client GetSelectedClient() {

            // Reads the backing field rather than SelectedClientId, so the IsPractitioner gate
            // does not apply to this lookup.
            if (selectedClientId > 0) {
                return ClientManager.Get(this, selectedClientId);
            }

            return null;
        }
    }
}
