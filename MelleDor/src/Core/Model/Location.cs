/*
 * Builds a place record with address, contact details, opening hours and coordinates. Newtonsoft
 * fills it through the JsonProperty names; the System.Json constructor instead copies each key
 * that is present, tidies the name and postal code, and derives Latitude and Longitude from the
 * maps link. GetAddress and GetOpeningHoursHtml turn the stored fields into display text, and
 * LocationWithDistance adds a distance and another id.
 */
using Newtonsoft.Json;
using System;
using System.Json;
using System.Linq;
using SQLite;
using System.Text.RegularExpressions;
using System.Globalization;
using MelleDor.BL.Contracts;

namespace MelleDor.Core.Model
{
    public class Location : IBusinessEntity
    {
        [PrimaryKey]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("address")]
        public string Street { get; set; }

        [JsonProperty("postalcode")]
        public string PostalCode { get; set; }

        [JsonProperty("place")]
        public string Place { get; set; }

        [JsonProperty("housenr")]
        public string HouseNumber { get; set; }

        [JsonProperty("housenr_addition")]
        public string HouseNumberAddition { get; set; }

        [JsonProperty("maps")]
        public string GoogleMapsUri { get; set; }

        [JsonProperty("telephone")]
        public string PhoneNumber { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("opening_hours")]
        public string OpeningHours { get; set; }

        [JsonProperty("website")]
        public string WebsiteUrl { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// Captures the value after an ll= parameter up to the next &amp;, e.g.
        /// "?ll=52.1,4.3&amp;z=10" gives "52.1,4.3".
        /// </summary>
        private readonly Regex extractLocation = new Regex(@"[&|\?]ll=([^&]+)", RegexOptions.Compiled);

        public Location()
        {
        }

        /// <summary>
        /// Any exception is logged and swallowed, so the object keeps the fields set before the
        /// failing key and defaults for the rest.
        /// </summary>
        public Location(JsonObject obj)
        {
            try
            {
                if (obj.ContainsKey("id"))
                {
                    Id = (int)obj["id"];
                }

                if (obj.ContainsKey("name"))
                {
                    Name = (string)obj["name"];

                    // Names starting with "locatie", in any letter case, lose that prefix:
                    // SafeSubString is called from index 8, the prefix's length.
                    if (Name.ToLower().StartsWith("locatie "))
                        Name = Name.SafeSubString(8, -1);
                }

                if (obj.ContainsKey("address"))
                {
                    Street = (string)obj["address"];
                }

                if (obj.ContainsKey("postalcode"))
                {
                    PostalCode = (string)obj["postalcode"];
                }

                if (obj.ContainsKey("place"))
                {
                    Place = (string)obj["place"];
                }

                if (obj.ContainsKey("housenr"))
                {
                    HouseNumber = (string)obj["housenr"];
                }

                if (obj.ContainsKey("maps"))
                {
                    GoogleMapsUri = (string)obj["maps"];
                }

                if (obj.ContainsKey("telephone"))
                {
                    PhoneNumber = (string)obj["telephone"];
                }

                if (obj.ContainsKey("email"))
                {
                    Email = (string)obj["email"];
                }

                if (obj.ContainsKey("openingHours"))
                {
                    OpeningHours = (string)obj["openingHours"];
                }

                // Checked after the camel-case key, so when both keys exist the lower-case value
                // wins.
                if (obj.ContainsKey("openinghours"))
                {
                    OpeningHours = (string)obj["openinghours"];
                }

                if (obj.ContainsKey("website"))
                {
                    WebsiteUrl = (string)obj["website"];
                }

                // Coordinates are derived only when a maps key exists; without one, Latitude and
                // Longitude stay 0.
                if (obj.ContainsKey("maps"))
                {
                    TryExtractLocation((string)obj["maps"]);
                }

                // Removes every space, e.g. "1234 AB" becomes "1234AB".
                if (PostalCode != null && !String.IsNullOrWhiteSpace(PostalCode))
                {
                    PostalCode = PostalCode.Replace(" ", "");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("[EXCEPTION] Creating Location from JSON: " + e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }

        /// <summary>
        /// Joins street and house number, then the separator and the place, and trims commas and
        /// spaces from both ends; with empty street and number and separator ", ", " , Town"
        /// becomes "Town".
        /// </summary>
        public string GetAddress(string seperator = "\n")
        {
            return (Street + " " + HouseNumber + seperator + Place).Trim( new Char[] {',', ' '} );
        }

        /// <summary>
        /// The color argument sets the text block's background and bgcolor sets the page
        /// background; line height is fontSize times 1.5 rounded down, e.g. 20 gives 30.
        /// </summary>
        public string GetOpeningHoursHtml(string color = "#ffffff", string bgcolor = "#ffffff", int paddingLeft = 56, int fontSize = 20)
        {
            String hours = OpeningHours ?? String.Empty;
            // Newlines become breaks only when the text has no <br yet, so hours that already
            // contain HTML breaks don't get doubled ones.
            if (!hours.Contains("<br"))
                hours = hours.Replace("\n", "<br />");

            return string.Format(@"<html><body style=""background-color: {2};font-family: System, helvetica, sans-serif;  margin: 0; padding: 0; ""><div style=""padding: 20px 30px 20px {3}px; line-height: {5}px; font-size: {4}px; background:{0};"">{1}</div></body></html>", 
                color, hours, bgcolor, paddingLeft, fontSize, Math.Floor(fontSize*1.5));
        }

        private void TryExtractLocation(string s)
        {
            Match match;

            // The captured text is split on commas and parsed with the invariant culture, so a dot
            // decimal works under any device locale; a value without a comma throws, and the
            // constructor's catch logs it.
            if ((match = extractLocation.Match(s)).Success)
            {
                string[] extractedLocation = match.Groups[1].Value.Split( new Char[] {','} );
                Latitude = Double.Parse(extractedLocation[0], CultureInfo.InvariantCulture);
                Longitude = Double.Parse(extractedLocation[1], CultureInfo.InvariantCulture);
            }
            else
            {
                // Start with default location -- Amsterdam
                Latitude = 52.37;
                Longitude = 4.89;
            }
        }
    }

    public class LocationWithDistance : Location
    {
        [JsonProperty("distance_meters")] 
        public double DistanceMeters { get; set; }

        [JsonProperty("magistroId")]
        public int MagistroId { get; set; }

        public LocationWithDistance() : base()
        {
        }
    }
}
