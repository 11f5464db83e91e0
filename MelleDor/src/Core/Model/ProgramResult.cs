/*
 * One exercise session of a program, kept in SQLite per account and found by its indexed
 * ProgramId. The JSON fields carry the server's names, while the account and date-tracking fields
 * stay on the device.
 */
using System;
using Newtonsoft.Json;
using SQLite;
using MelleDor.BL.Contracts;

namespace MelleDor.Core.Model
{
    /// <summary>
    /// One exercise session of a program: when, how long, and the client's scores (-1 = not given).
    /// </summary>
    public class ProgramResult : IBusinessEntity, IBusinessEntityAccount
    {
        [PrimaryKey, JsonProperty("id")]
        public int Id { get; set; }

        [Indexed, JsonIgnore]
        public int AccountId { get; set; }

        [JsonIgnore]
        public DateTime DateUpdated { get; set; }

        [JsonIgnore]
        public DateTime DateAdded { get; set; }

        [Indexed, JsonProperty("program_id")]
        public int ProgramId { get; set; }

        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("sec")]
        public int Sec { get; set; }

        /// <summary>
        /// Json.NET leaves a property untouched when its key is absent, so a missing score stays
        /// -1.
        /// </summary>
        [JsonProperty("pain_score")]
        public int PainScore { get; set; } = -1;

        [JsonProperty("target_score")]
        public int TargetScore { get; set; } = -1;
    }
}
