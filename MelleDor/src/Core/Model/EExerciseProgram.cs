using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using SQLite;
using MelleDor.BL.Contracts;

namespace MelleDor.Core.Model
{
    /// <summary>
    /// An e-exercise therapy program of a client.
    /// </summary>
    public class EExerciseProgram : IBusinessEntity, IBusinessEntityAccount
    {
        [PrimaryKey, JsonProperty("id")]
        public int Id { get; set; }

        [Indexed, JsonIgnore]
        public int AccountId { get; set; }

        [JsonIgnore]
        public DateTime DateUpdated { get; set; }

        [JsonIgnore]
        public DateTime DateAdded { get; set; }

        [JsonProperty("title")]
        public string Name { get; set; }

        /// <summary>"setup", "baseline", "active" or "ended".</summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>"reading" for a program of tips and advice.</summary>
        [JsonProperty("activity_type")]
        public string ActivityType { get; set; }

        [JsonProperty("start_date")]
        public DateTime StartDate { get; set; }

        /// <summary>The program's places in the client's list, comma separated (e.g. "1,3.5").</summary>
        [JsonProperty("sort_orders")]
        public string SortOrders { get; set; }

        public IEnumerable<double> GetSortOrders()
        {
            return (SortOrders ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(o => double.Parse(o, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The fields the server takes to update the program.
        /// </summary>
        public Dictionary<string, object> GetAsParameters()
        {
            return new Dictionary<string, object>
            {
                { "title", Name },
                { "status", Status },
                { "activity_type", ActivityType },
                { "start_date", StartDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) },
                { "sort_orders", SortOrders }
            };
        }
    }
}
