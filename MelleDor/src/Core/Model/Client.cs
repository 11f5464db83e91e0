/*
 * Represents a client as a SQLite row filled from JSON, with value equality over its contact
 * fields and name; the IUser getters hand back raw fields unchanged.
 */
using System;
using System.Linq;
using System.Json;
using SQLite;

using MelleDor.BL.Contracts;

namespace MelleDor.Core.Model {
	/// <summary>
	/// The client
	/// </summary>
	public class Client: IBusinessEntity, IUser {

		/// <summary>
		/// The Account for which this client was retrieved.
		/// </summary>
		[Indexed]
		public int AccountId { get; set; }

		public DateTime DateUpdated { get; set; }
		public DateTime DateAdded { get; set; }

		[PrimaryKey, AutoIncrement, Indexed]
		public int Id { get; set; }
		public string Name { get; set; }
		public DateTime Birthday { get; set; }
		public string PostalCode { get; set;}
		public string Email { get; set; }
		public string MobileNumber { get; set; }

		public Client() {
		}

		public Client(JsonObject obj) {
			try {
				// Id is read first without a key check; a failure here or at any later key is
				// caught and logged, leaving the rest at their defaults.
				Id = (int)obj["id"];

				if (obj.ContainsKey("name")) {
					Name = (string)obj["name"];
				}

				if (obj.ContainsKey("postalcode")) {
					PostalCode = (string)obj["postalcode"];
				}

				if (obj.ContainsKey("email")) {
					Email = (string)obj["email"];
				}

				if (obj.ContainsKey("mobilenumber")) {
					MobileNumber = (string)obj["mobilenumber"];
				}

				DateTime date;
				if (obj.ContainsKey("birthday") && DateTime.TryParse((string)obj["birthday"], out date)) {
					Birthday = date;
				}

                DateTime birthdate;
                // "birthdate" is applied after "birthday", so when both parse the "birthdate"
                // value wins; an unparseable value is skipped without an exception, and with
                // neither Birthday keeps DateTime.MinValue.
                if (obj.ContainsKey("birthdate") && DateTime.TryParse((string)obj["birthdate"], out birthdate))
                {
                    Birthday = birthdate;
                }

            } catch (Exception e) {
				Console.WriteLine ("[EXCEPTION] Creating Client from JSON: " + e.Message);
				Console.WriteLine (e.StackTrace);
			}
		}

		public string GetFormattedName() {
			return Name;
		}

		public string GetCellPhone() {
			return MobileNumber;
		}

		public string GetEmail() {
			return Email;
		}

		/// <summary>
		/// Name, AccountId and the date fields are not hashed; Equals compares the name too.
		/// </summary>
		public override int GetHashCode()
		{
			return unchecked(((((((17 * 23) ^ Id.GetHashCode()) * 23 ^ Birthday.GetHashCode()) * 23 ^ (PostalCode ?? "").GetHashCode()) * 23 ^ (Email ?? "").GetHashCode()) * 23 ^ (MobileNumber ?? "").GetHashCode()));
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (!(obj is Client))
			{
				return false;
			}

			var other = (Client)obj;
			// Nulls count as empty strings except for Name, which is compared with ==. Since the
			// hash uses a subset of these fields, clients equal here always share a hash code.
			return other.Id == Id && other.Birthday == Birthday && (other.PostalCode ?? "") == (PostalCode ?? "")
				&& (other.Email ?? "") == (Email ?? "") && (other.MobileNumber ?? "") == (MobileNumber ?? "") && other.Name == Name;
		}
	}
}
