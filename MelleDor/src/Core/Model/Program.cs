using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;
using MelleDor.BL.Contracts;

namespace MelleDor.Core.Model
{
    /// <summary>
    /// An exercise program of the practice for a client, running from one week to another.
    /// </summary>
    public class Program : IBusinessEntity, IBusinessEntityAccount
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

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("start_week")]
        public int StartWeek { get; set; }

        [JsonProperty("end_week")]
        public int EndWeek { get; set; }

        [JsonProperty("result_version")]
        public int ResultVersion { get; set; }

        /// <summary>
        /// Whether the program runs in the given week.
        /// </summary>
        public bool InWeek(int week)
        {
            return StartWeek <= week && week <= EndWeek;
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
                { "start_week", StartWeek },
                { "end_week", EndWeek }
            };
        }
    }
}
