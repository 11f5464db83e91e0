/*
 * Holds one practitioner record with fields for local storage, a constructor that reads a
 * System.Json object, and three Dutch default texts that the server may replace. The JSON
 * constructor reads optional keys one by one and rewrites names containing certain markers. After
 * that it trims the three texts. Equality and hashing compare the same set of fields, treating
 * null strings as empty. Name, AccountId, DateAdded and DateUpdated are not among them. The Get
 * accessors return the name, phone and email.
 */
using Newtonsoft.Json;
using System;
using System.Json;
using System.Linq;
using SQLite;
using MelleDor.BL.Contracts;

namespace MelleDor.Core.Model
{
    /// <summary>
    /// Practitioner; equality is by several fields rather than by Id.
    /// </summary>
    public class Practitioner : IBusinessEntity, IBusinessEntityAccount, IUser
    {
        /// <summary>
        /// Field initializers run before either constructor body, so both constructors start with
        /// these texts; the public setters accept anything, including null.
        /// </summary>
        private string defaultMotivation = "Goed gedaan, [naam]. Door regelmatig te oefenen wordt het behandeldoel veel sneller bereikt.";
        private string defaultQuestion1 = "Geef aan hoeveel pijn u nu heeft.";
        private string defaultQuestion2 = "In hoeverre hebt u nu uw behandeldoel bereikt?";

        /// <summary>
        /// Id takes part in Equals and GetHashCode, so changing it while the instance sits in a
        /// hash-based collection makes it unfindable there.
        /// </summary>
        [PrimaryKey, AutoIncrement, Indexed]
        public int Id { get; set; }

        /// <summary>
        /// AccountId is not compared in Equals, so records differing only here count as equal.
        /// </summary>
        public int AccountId { get; set; }

        public DateTime DateUpdated { get; set; }

        public DateTime DateAdded { get; set; }

        public string Name
        {
            // Returns "Onbekend" when no name is set, so Name is never null.
            get { return name ?? "Onbekend"; }
            set { name = value; }
        }
        public DateTime Birthday { get; set; }

        public string Email { get; set; }

        public string MobileNumber { get; set; }

        public bool AllowEmail { get; set; }

        public string PictureUrl { get; set; }

        public string PicturePathOnDisk { get; set; }
        
        public string DefaultMotivation 
        {
            get
            {
                return defaultMotivation;
            }

            set
            {
                defaultMotivation = value;
            }
        }

        public string DefaultQuestion1
        {
            get
            {
                return defaultQuestion1;
            }

            set
            {
                defaultQuestion1 = value;
            }
        }

        public string DefaultQuestion2
        {
            get
            {
                return defaultQuestion2;
            }

            set
            {
                defaultQuestion2 = value;
            }
        }
            
        public int PracticeID { get; set; }

        /// <summary>
        /// Leaves all properties at their defaults except the three texts, which keep their initial
        /// values.
        /// </summary>
        public Practitioner()
        {
        }

        /// <summary>
        /// Parse failures are logged and swallowed, leaving later fields at their defaults.
        /// </summary>
        public Practitioner(JsonObject obj)
        {
            try
            {                
                // Keys are read in order; a bad value stops parsing at that key, e.g. an
                // unparsable birthday leaves Email, PictureUrl and PracticeID unset and skips the
                // trimming at the end.
                if (obj.ContainsKey("id"))
                {
                    Id = (int)obj["id"];
                }

                if (obj.ContainsKey("name"))
                {
                    Name = (string)obj["name"];
                }

                if (obj.ContainsKey("birthday"))
                {
                    // DateTime.Parse follows the current culture and throws on text it cannot
                    // read, which the catch below swallows.
                    Birthday = DateTime.Parse((string)obj["birthday"]);
                }

                if (obj.ContainsKey("email"))
                {
                    Email = (string)obj["email"];
                }

                if (obj.ContainsKey("mobilenumber"))
                {
                    MobileNumber = (string)obj["mobilenumber"];
                }

                if (obj.ContainsKey("allowemail"))
                {
                    AllowEmail = (bool)obj["allowemail"];
                }

                if (obj.ContainsKey("picture"))
                {
                    PictureUrl = (string)obj["picture"];
                }

                // Any name holding "Praktijkhouder" becomes just that word; the next rule can then
                // still replace it if it also holds "Account t.b.v.".
                if (!string.IsNullOrEmpty(Name) && Name.Contains("Praktijkhouder"))
                {
                    Name = "Praktijkhouder";
                }

                // A name with both markers stays "Praktijkhouder", since the first rule has
                // already replaced it with a word lacking "Account t.b.v."; an absent name reads
                // as "Onbekend" and matches neither rule.
                if (!string.IsNullOrEmpty(Name) && Name.Contains("Account t.b.v."))
                {
                    Name = "Account t.b.v. app";
                }

                // Blank server texts keep the built-in Dutch defaults rather than clearing them.
                if (obj.ContainsKey("default_motivation") && !string.IsNullOrWhiteSpace((string)obj["default_motivation"]))
                {
                    DefaultMotivation = (string)obj["default_motivation"];
                }

                if (obj.ContainsKey("default_question1") && !string.IsNullOrWhiteSpace((string)obj["default_question1"]))
                {
                    DefaultQuestion1 = (string)obj["default_question1"];
                }

                if (obj.ContainsKey("default_question2") && !string.IsNullOrWhiteSpace((string)obj["default_question2"]))
                {
                    DefaultQuestion2 = (string)obj["default_question2"];
                }

                if (obj.ContainsKey("practiceid"))
                {
                    PracticeID = (int)obj["practiceid"];
                }

                // Safe from null only because the setters above never accept blank values from
                // JSON and the fields start non-null.
                DefaultMotivation = DefaultMotivation.Trim();
                // The trimmed texts feed Equals and the hash, so a server text with trailing
                // spaces compares equal to the same text without them.
                DefaultQuestion1 = DefaultQuestion1.Trim();
                DefaultQuestion2 = DefaultQuestion2.Trim();
            }
            catch (Exception e)
            {
                Console.WriteLine("[EXCEPTION] Creating Practitioner from JSON: " + e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }

        /// <summary>
        /// Because Name never returns null, this gives "Onbekend" when no name was set.
        /// </summary>
        public string GetFormattedName()
        {
            return Name;
        }

        public string GetCellPhone()
        {
            return this.MobileNumber;
        }

        public string GetEmail()
        {
            return this.Email;
        }

        /// <summary>
        /// Each step is (previous * 23) ^ next hash, since * binds tighter than ^; unchecked lets
        /// the products wrap instead of throwing. With Id 5 the first step is 391 ^ 5 = 386.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                const int hashingBase = 17;
                const int hashingMultiplier = 23;

                // Name and DateAdded or DateUpdated are left out of the hash, so renaming does not
                // change equality.
                return ((((((((((hashingMultiplier * hashingBase)
                     ^ this.Id.GetHashCode())
                     * hashingMultiplier ^ this.Birthday.GetHashCode())
                     * hashingMultiplier ^ this.AllowEmail.GetHashCode())
                     * hashingMultiplier ^ this.PracticeID.GetHashCode())
                     * hashingMultiplier ^ (this.Email ?? "").GetHashCode())
                     * hashingMultiplier ^ (this.MobileNumber ?? "").GetHashCode())
                     * hashingMultiplier ^ (this.PictureUrl ?? "").GetHashCode())
                     * hashingMultiplier ^ (this.DefaultMotivation ?? "").GetHashCode())
                     * hashingMultiplier ^ (this.DefaultQuestion1 ?? "").GetHashCode())
                     * hashingMultiplier ^ (this.DefaultQuestion2 ?? "").GetHashCode();
            }
        }

        /// <summary>
        /// Null and empty strings compare equal here, matching the ?? "" in GetHashCode, so equal
        /// instances always hash alike.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null) return false;
            // Equal when the fields of the hash are equal.
            return obj is Practitioner other && other.Id == this.Id && other.Birthday == this.Birthday
                && other.AllowEmail == this.AllowEmail && other.PracticeID == this.PracticeID
                && (other.Email ?? "") == (this.Email ?? "") && (other.MobileNumber ?? "") == (this.MobileNumber ?? "")
                && (other.PictureUrl ?? "") == (this.PictureUrl ?? "") && (other.DefaultMotivation ?? "") == (this.DefaultMotivation ?? "")
                && (other.DefaultQuestion1 ?? "") == (this.DefaultQuestion1 ?? "") && (other.DefaultQuestion2 ?? "") == (this.DefaultQuestion2 ?? "");
        }

        /// <summary>
        /// Backing field for Name; null until a name is assigned, which the getter reports as
        /// "Onbekend".
        /// </summary>
        private string name;
    }
}
