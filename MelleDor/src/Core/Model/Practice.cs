/*
 * Describes a practice: its branding, contact options, theme, license, and the ids of its
 * locations and apps. Newtonsoft fills it through the JsonProperty names, or the System.Json
 * constructor does. That constructor runs the default constructor first and copies the keys that
 * are present. It saves parsed locations through LocationManager, keeping only their ids in
 * LocationIDs, and rebuilds the app list and its id string under a lock that all practices share.
 * GetLocations later turns LocationIDs back into Location objects through LocationManager.
 * PracticeWithDistance adds address, contact and distance fields.
 */
using System;
using Newtonsoft.Json;
using System.Json;
using System.Collections.Generic;
using System.Xml.Serialization;
using SQLite;
using MelleDor.BL.Managers;
using MelleDor.BL.Contracts;

namespace MelleDor.Core.Model
{
    public class Practice : IBusinessEntity
    {
        [PrimaryKey]
        public int Id { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("slogan")]
        public string Slogan { get; set; }

        [JsonProperty("logo")]
        public string Logo { get; set; }

        [JsonProperty("icon")]
        public string Icon { get; set; }

        /// <summary>
        /// Falls back to Logo while no practice-specific logo is set, so it returns null only when
        /// Logo is null too.
        /// </summary>
        [JsonProperty("logo_practice")]
        public string LogoPractice 
        { 
            get 
            {
                if (logoPractice == null)
                {
                    return Logo;
                }

                return logoPractice;
            }
            set
            {
                logoPractice = value;
            }
        }

        /// <summary>
        /// Same fallback as LogoPractice, using Icon.
        /// </summary>
        [JsonProperty("icon_practice")]
        public string IconPractice 
        { 
            get 
            {
                if (iconPractice == null)
                {
                    return Icon;
                }

                return iconPractice;
            }
            set
            {
                iconPractice = value;
            }
        }

        [JsonProperty("info")]
        public string Info { get; set; }

        /// <summary>
        /// Comma-separated ids that GetLocations resolves; the empty string set by the constructor
        /// means no locations.
        /// </summary>
        public string LocationIDs { get; set; }

        [JsonProperty("website")]
        public string WebsiteUrl { get; set; }

        [JsonProperty("theme")]
        public string Theme { get; set; }

        [JsonProperty("has_q")]
        public bool HasQuestionaire { get; set; }

        [JsonProperty("whatsapp_mobile")]
        public string WhatsappMobile { get; set; }

        [JsonProperty("contact_whatsapp")]
        public int ContactWhatsapp { get; set; }

        private string twitter = "LorroTia";
        public string Twitter { get { return this.twitter; } set { this.twitter = value; } }

        /// <summary>
        /// Sets the defaults the JSON constructor relies on: no locations, the default theme, an
        /// empty app list so AppIDs can iterate it, and the Basic license.
        /// </summary>
        public Practice()
        {
            this.LocationIDs = string.Empty;
            this.Theme = "lorrotia";
            if (_apps == null)
            {
                this._apps = new List<App>();
            }

            this.LicenseType = LicenseType.Basic;
        }

        /// <summary>
        /// Errors are logged and swallowed, leaving the fields set before the failing key plus the
        /// defaults from the chained constructor.
        /// </summary>
        public Practice(JsonObject obj) : this()
        {
            try
            {
                // Code is the first key read and has no ContainsKey check.
                Code = (string)obj["code"];

                if (obj.ContainsKey("id"))
                {
                    Id = (int)obj["id"];
                }

                if (obj.ContainsKey("slogan"))
                {
                    Slogan = (string)obj["slogan"];
                }

                if (obj.ContainsKey("name"))
                {
                    Name = (string)obj["name"];
                }

                if (obj.ContainsKey("logo"))
                {
                    Logo = (string)obj["logo"];
                }

                if (obj.ContainsKey("icon"))
                {
                    Icon = (string)obj["icon"];
                }

                if (obj.ContainsKey("logo_practice"))
                {
                    LogoPractice = (string)obj["logo_practice"];
                }

                if (obj.ContainsKey("icon_practice"))
                {
                    IconPractice = (string)obj["icon_practice"];
                }

                if (obj.ContainsKey("twitter"))
                {
                    Twitter = (string)obj["twitter"];
                }

                if (obj.ContainsKey("website"))
                {
                    WebsiteUrl = (string)obj["website"];
                }

                if (obj.ContainsKey("has_q"))
                {
                    HasQuestionaire = (bool)obj["has_q"];
                }

                if (obj.ContainsKey("whatsapp_mobile"))
                {
                    WhatsappMobile = (string)obj["whatsapp_mobile"];
                    // contact_whatsapp is read only together with whatsapp_mobile; a null value
                    // becomes 0.
                    ContactWhatsapp = obj["contact_whatsapp"] ?? 0;
                }

                // A missing theme resets to the same default the constructor sets.
                if (obj.ContainsKey("theme"))
                {
                    Theme = (string)obj["theme"];
                }
                else
                {
                    Theme = "lorrotia";
                }

                // Each array element becomes a Location, whose own constructor logs and swallows a
                // bad entry.
                if (obj.ContainsKey("locations") && obj["locations"].JsonType == JsonType.Array)
                {
                    List<Location> locs = new List<Location>();
                    lock (mylock)
                    {
                        List<int> locationIDs = new List<int>();

                        foreach (JsonValue val in obj["locations"])
                        {
                            Location loc = new Location((JsonObject)val);
                            locs.Add(loc);
                            locationIDs.Add(loc.Id);
                        }

                        LocationIDs = string.Join(",", locationIDs.ToArray());
                    }
                    // Locations are saved as a side effect of parsing; LocationIDs keeps only
                    // their Ids, e.g. "3,7,12". The save is outside the lock: the database holds
                    // its own lock while it stores a practice, which reads AppIDs under this one.
                    LocationManager.SaveAll(locs);
                }

                // Replaces the app list, appends each id to appIDs and trims the commas, e.g. apps
                // 4 and 9 give ",4,9" and then "4,9"; this runs under mylock, as the AppIDs getter
                // does.
                if (obj.ContainsKey("apps") && obj["apps"].JsonType == JsonType.Array)
                {
                    lock (mylock)
                    {
                        _apps = new List<App>();

                        foreach (JsonObject value in obj["apps"])
                        {
                            this._apps.Add(new App(value));
                        }

                        this._apps.ForEach(i => appIDs += "," + i.Id.ToString());
                        this.appIDs = this.appIDs.Trim(',');
                    }
                }

                if (obj.ContainsKey("info"))
                {
                    Info = (string)obj["info"];
                }

                // Parsed by name, ignoring case; an unknown name throws, the catch logs it, and
                // LicenseType keeps the Basic default.
                if (obj.Keys.Contains("license_type") && !string.IsNullOrEmpty((string)obj["license_type"]))
                {
                    this.LicenseType = (LicenseType)Enum.Parse(typeof(LicenseType), (string)obj["license_type"], true);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("[EXCEPTION] Creating Practice from JSON: " + e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }

        /// <summary>
        /// Resolves each id through LocationManager and skips empty entries, ids with no stored
        /// location, and locations already in the result; e.g. ",3,,7" is trimmed and split into 3,
        /// an empty entry and 7. A non-numeric entry makes Convert.ToInt32 throw, and nothing here
        /// catches it.
        /// </summary>
        public List<Location> GetLocations()
        {
            List<Location> locations = new List<Location>();
            if (!String.IsNullOrWhiteSpace(LocationIDs))
            {
                string[] locationIDs = LocationIDs.Trim(',').Split(',');

                if (locationIDs != null && locationIDs.Length > 0)
                {
                    foreach (var v in locationIDs)
                    {
                        if (string.IsNullOrEmpty(v))
                            continue;

                        var l = LocationManager.Get(System.Convert.ToInt32(v));
                        if (l != null && !locations.Contains(l))
                        {
                            locations.Add(l);
                        }
                    }
                }
            }

            return locations;
        }

        /// <summary>
        /// Returns the practice's own list, not a copy, so changes the caller makes apply to this
        /// practice.
        /// </summary>
        public List<App> GetApps()
        {
            return this._apps;
        }

        /// <summary>
        /// On a read while the id string is still empty, the getter builds it from the app list
        /// under mylock, joining ids with commas; with no apps it stays empty and is rebuilt on
        /// every read.
        /// </summary>
        public string AppIDs
        {
            get
            {
                if (this.appIDs == string.Empty)
                {
                    lock (mylock)
                    {
                        this._apps.ForEach(i => this.appIDs += "," + i.Id.ToString());
                    }
                    this.appIDs = this.appIDs.Trim(',');
                }

                return this.appIDs;
            }

            // Null or empty values are ignored, so the setter cannot clear an id string once it is
            // set.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    this.appIDs = value;
                }
            }
        }

        /// <summary>
        /// Checks only that LocationIDs is not blank; it resolves no id through LocationManager.
        /// </summary>
        public bool HasLocations()
        {
            return !String.IsNullOrWhiteSpace(LocationIDs);
        }

        private LicenseType licenseType;

        /// <summary>
        /// Static, so one lock serialises location parsing, app parsing and AppIDs builds across
        /// every Practice instance.
        /// </summary>
        private static readonly object mylock = new object();

        private List<App> _apps;
        private string logoPractice;
        private string iconPractice;
        /// <summary>
        /// The empty string marks the id string as not yet built; the AppIDs getter tests for it.
        /// </summary>
        private string appIDs = string.Empty;

        /// <summary>
        /// A stored Standard is reported as Basic, so the getter never returns Standard although
        /// the field can hold it.
        /// </summary>
        public LicenseType LicenseType
        {
            get
            {
                if (this.licenseType == LicenseType.Standard)
                {
                    return LicenseType.Basic;
                }

                return this.licenseType;
            }

            set { this.licenseType = value; }
        }
    }

    /// <summary>
    /// Shape for results that carry distance and contact settings, filled by Newtonsoft through the
    /// JsonProperty names.
    /// </summary>
    public class PracticeWithDistance : Practice
    {
        [JsonProperty("logo_id")]
        public String LogoId { get; set; }

        [JsonProperty("icon_id")]
        public String IconId { get; set; }

        public string Shortname { get; set; }

        public string Address { get; set; }

        public string Place { get; set; }

        [JsonProperty("postalcode")]
        public string PostalCode { get; set; }

        [JsonProperty("housenr")]
        public string HouseNr { get; set; }

        public string Telephone { get; set; }

        public string Email { get; set; }

        [JsonProperty("forwardemail")]
        public string ForwardEmail { get; set; }

        [JsonProperty("contact_phone")]
        public int ContactPhone { get; set; }

        [JsonProperty("contact_email")]
        public int ContactEmail { get; set; }

        [JsonProperty("needs_gdpr_approval")]
        public int NeedsGDPRApproval { get; set; }

        [JsonProperty("gdpr_url")]
        public string GDPRUrl { get; set; }

        [JsonProperty("appointment_booking")] 
        public int AppointmentBooking { get; set; }

        [JsonProperty("distance_meters")] 
        public double DistanceMeters { get; set; }

        public List<LocationWithDistance> Locations { get; set; }

        /// <summary>
        /// Logo and Icon here hide the base properties, so the base LogoPractice and IconPractice
        /// fallbacks read the base values, not these.
        /// </summary>
        public string Logo { get; set; }

        public string Icon { get; set; }
    }
}
