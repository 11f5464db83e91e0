/*
 * Maps an appointment JSON object, with client contact details, a location and Twilio token
 * fields, onto a SQLite row indexed by AccountId. The nested location is deserialized, saved
 * through LocationManager and cached in a private property that GetLocation lazily fills when only
 * LocationId is known. The practitioner is looked up on each call through PractitionerManager.
 * Equality is decided entirely by GetHashCode, so the hashed fields are the ones compared.
 */
using System;
using System.Linq;
using System.Json;

using SQLite;
using MelleDor.BL.Managers;
using MelleDor.BL.Contracts;

namespace MelleDor.Core.Model {
	public class Appointment3: IBusinessEntity, IBusinessEntityAccount {

		[PrimaryKey, AutoIncrement, Indexed]
		public int Id { get; set; }

		public DateTime DateUpdated { get; set; }
		public DateTime DateAdded { get; set; }

		[Indexed]
		public int AccountId { get; set; }
		public int Number { get; set; }
		public int ClientId { get; set; }
		public string ClientName { get; set; }
		public int PractitionerId { get; set; }
		public string PractitionerName { get; set; }

		public string Room { get; set; }
		public string Notes { get; set; }
		public DateTime StartDate { get; set; }
		public int LocationId { get; set; }
		public int Duration { get; set; }
		public AppointmentStatus Status { get; set; }
		public bool Excluded { get; set; }
		public bool IsMovable { get; set; }
		public bool IsMoved { get; set; }
		public AppointmentLocationType LocationType { get; set; }

		public string ClientMobile { get; set; }
		public string ClientPhone { get; set; }
		public string ClientAddress { get; set; }
		public string ClientPostalCode { get; set; }
		public string ClientCity { get; set; }
		public string ClientHouseNumber { get; set;}

		/// <summary>
		/// Cache for the related Location, filled by SetLocation, the JSON constructor or
		/// GetLocation, and never cleared.
		/// </summary>
		Location location { get; set; }

        public bool ClientHasDevices { get; set; }
        public int ClientConnectionStatus { get; set; }
        public DateTime? ClientConnectionStatusDate { get; set; }

        public string TwilioAccessToken { get; set; }
		public string TwilioAccessTokenSecondScreen { get; set; }
		public string TwilioRoom { get; set; }

        public int TwilioAccessTokenNBF { get; set; }
        public int TwilioAccessTokenTTL { get; set; }

        public Appointment3() {
		}

		/// <summary>
		/// Returns null without a lookup when PractitionerId is 0 or less; the account is passed
		/// through to the manager.
		/// </summary>
		public Practitioner GetPractitioner(Account account) {

			if (PractitionerId > 0) {
				return PractitionerManager.Get(account, PractitionerId);
			}

			return null;
		}

		public Location GetLocation() {

			// The manager is asked only while the cache is null, so a null result is retried on
			// the next call, and a later change to LocationId does not refresh an already cached
			// location.
			if (LocationId> 0 && location == null) {
				location = LocationManager.Get( LocationId);
			}

			return location;
		}

		public void SetLocation(Location loc) {
			// save locatie
			if (loc == null) {
				// A null location is ignored, leaving any cached one in place.
				return;
			}

			// The location is saved before it is cached; LocationId is not changed here, so
			// callers set it themselves, as the JSON constructor does.
			LocationManager.Save (loc);
			location = loc;
		}

		public Appointment3(JsonObject obj) {
			try {
                // Id is read without a key check; any exception here or later ends the mapping in
                // the catch below, leaving the remaining fields at their defaults.
                Id = (int)obj["id"];

                if (obj.Keys.Contains("number"))
                {
                    Number = (int)obj["number"];
                }

                if (obj.Keys.Contains("duration"))
                {
                    Duration = (int)obj["duration"];
                }

                if (obj.Keys.Contains("practitionername"))
                {
                    PractitionerName = (string)obj["practitionername"];

                    // Names containing these phrases collapse to fixed labels, e.g.
                    // "Praktijkhouder X" becomes "Praktijkhouder". Because the first check
                    // replaces the whole name, a name holding both phrases ends as
                    // "Praktijkhouder".
                    if (PractitionerName != null && PractitionerName.Contains("Praktijkhouder"))
                    {
                        PractitionerName = "Praktijkhouder";
                    }

                    if (PractitionerName != null && PractitionerName.Contains("Account t.b.v."))
                    {
                        PractitionerName = "Account t.b.v. app";
                    }
                }

                // A JSON null is skipped, leaving PractitionerId at 0, which GetPractitioner
                // treats as no practitioner.
                if (obj.Keys.Contains("practitionerid") && obj["practitionerid"] != null)
                {
                    PractitionerId = (int)obj["practitionerid"];
                }

                if (obj.Keys.Contains("clientname"))
                {
                    ClientName = (string)obj["clientname"];
                }

                // Same null handling as practitionerid; ClientId stays 0.
                if (obj.Keys.Contains("clientid") && obj["clientid"] != null)
                {
                    ClientId = (int)obj["clientid"];
                }

                if (obj.Keys.Contains("room"))
                {
                    Room = (string)obj["room"];
                }

                // A missing "excluded" key or a JSON null reads as false.
                if (obj.Keys.Contains("excluded"))
                {
                    Excluded = (bool)(obj["excluded"] ?? false);
                }

                if (obj.Keys.Contains("location"))
                {
                    // Building from JSON has a side effect: SetLocation saves the nested location
                    // through LocationManager before LocationId is taken from it.
                    Location loc = new Location((JsonObject)obj["location"]);
                    SetLocation(loc);
                    LocationId = loc.Id;
                    location = loc;
                }

                if (obj.Keys.Contains("date"))
                {
                    // DateTime.Parse throws on an unrecognised format; the catch then skips every
                    // key read after this one.
                    StartDate = DateTime.Parse((string)obj["date"]);
                }

                if (obj.Keys.Contains("status"))
                {
                    // Status is matched case-insensitively; location_type below is parsed from the
                    // value's ToString without ignoreCase.
                    Status = (AppointmentStatus)Enum.Parse(typeof(AppointmentStatus), (string)obj["status"], true);
                }

                if (obj.Keys.Contains("location_type"))
                {
                    LocationType = (AppointmentLocationType)Enum.Parse(typeof(AppointmentLocationType), obj["location_type"].ToString());
                }

                if (obj.Keys.Contains("clientmobile"))
                {
                    ClientMobile = (string)obj["clientmobile"];
                }

                if (obj.Keys.Contains("clientphone"))
                {
                    ClientPhone = (string)obj["clientphone"];
                }

                if (obj.Keys.Contains("clientaddress"))
                {
                    ClientAddress = (string)obj["clientaddress"];
                }

                if (obj.Keys.Contains("clientpostalcode"))
                {
                    ClientPostalCode = (string)obj["clientpostalcode"];
                }

                if (obj.Keys.Contains("clientcity"))
                {
                    ClientCity = (string)obj["clientcity"];
                }

                if (obj.Keys.Contains("clienthousenr"))
                {
                    ClientHouseNumber = (string)obj["clienthousenr"];
                }

                if (obj.Keys.Contains("notes"))
                {
                    Notes = (string)obj["notes"];
                }

                if (obj.Keys.Contains("is_movable"))
                {
                    IsMovable = (bool)obj["is_movable"];
                }

                if (obj.Keys.Contains("is_moved"))
                {
                    IsMoved = (bool)obj["is_moved"];
                }

                if (obj.Keys.Contains("has_devices"))
                {
                    ClientHasDevices = (bool)obj["has_devices"];
                }

                if (obj.Keys.Contains("connection_status"))
                {
                    ClientConnectionStatus = (int)obj["connection_status"];
                }

                // ClientConnectionStatusDate stays null when the key is absent or null.
                if (obj.Keys.Contains("connection_status_date") && obj["connection_status_date"] != null)
                {
                    ClientConnectionStatusDate = DateTime.Parse((string)obj["connection_status_date"]);
                }

                if (obj.Keys.Contains("access_token"))
                {
                    TwilioAccessToken = (string)obj["access_token"];
                }

                if (obj.Keys.Contains("access_token_second_screen"))
                {
                    TwilioAccessTokenSecondScreen = (string)obj["access_token_second_screen"];
                }

                if (obj.Keys.Contains("twilio_room"))
                {
                    TwilioRoom = (string)obj["twilio_room"];
                }

                // nbf and ttl are read as ints and stay 0 when absent or null.
                if (obj.Keys.Contains("nbf") && obj["nbf"] != null)
                {
                    TwilioAccessTokenNBF = (int)obj["nbf"];
                }
                if (obj.Keys.Contains("ttl") && obj["ttl"] != null)
                {
                    TwilioAccessTokenTTL = (int)obj["ttl"];
                }
            } catch (Exception e) {
				Console.WriteLine ("[EXCEPTION] Creating Appointment from JSON: " + e.Message);
				Console.WriteLine (e.StackTrace);
			}
		}

		public override int GetHashCode()
		{
			// Combines the fields by repeated multiply-by-23 and XOR, with null strings hashed as
			// empty; unchecked lets the products wrap on overflow. AccountId, DateAdded,
			// DateUpdated, the client connection fields and the Twilio fields are not included.
			return unchecked((((((((((((((((((((((((17 * 23) ^ Id.GetHashCode()) * 23 ^ ClientId.GetHashCode()) * 23 ^ Number.GetHashCode()) * 23 ^ (ClientName ?? "").GetHashCode()) * 23 ^ PractitionerId.GetHashCode()) * 23 ^ (PractitionerName ?? "").GetHashCode()) * 23 ^ (Room ?? "").GetHashCode()) * 23 ^ (Notes ?? "").GetHashCode()) * 23 ^ StartDate.GetHashCode()) * 23 ^ LocationId.GetHashCode()) * 23 ^ Duration.GetHashCode()) * 23 ^ Status.GetHashCode()) * 23 ^ Excluded.GetHashCode()) * 23 ^ LocationType.GetHashCode()) * 23 ^ (ClientMobile ?? "").GetHashCode() ) * 23 ^ (ClientPhone ?? "").GetHashCode() ) * 23 ^ (ClientAddress ?? "").GetHashCode() )* 23 ^ (ClientHouseNumber ?? "").GetHashCode() )* 23 ^ (ClientPostalCode ?? "").GetHashCode() )* 23 ^ (ClientCity ?? "").GetHashCode() )* 23 ^ (IsMoved).GetHashCode() )* 23 ^ IsMovable.GetHashCode() ));
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (!(obj is Appointment3))
			{
				return false;
			}

			// Two appointments count as equal exactly when their hash codes match, so only the
			// hashed fields take part and changes to Twilio or connection fields leave them equal.
			return obj.GetHashCode().Equals(GetHashCode());
		}

		public string GetClientAddress(bool enter=false) {
			var city = ClientCity;

			if (enter) {
				// With enter set, the city goes on its own line after the comma.
				city = Environment.NewLine + city;
			}

			var addr = string.Format("{0} {1}, {2}", ClientAddress, ClientHouseNumber, city);
			// Trimming commas and spaces removes separators left by missing parts: "Main St", "5"
			// and "Town" give "Main St 5, Town", only "Town" gives "Town", and all three null give
			// an empty string and so "Onbekend".
			addr = addr.Trim(new char[] {',', ' '});

			if (string.IsNullOrEmpty (addr)) {
				addr = "Onbekend";
			}

			return addr;
		}
	}
}
