using System;
using System.Collections.Generic;
using System.Globalization;
using SQLite;
using MelleDor.BL.Contracts;

namespace MelleDor.Core.Model
{
    /// <summary>
    /// An exercise session recorded on the device, waiting to be sent to the server.
    /// </summary>
    public class UnsynchronisedProgramResult : IBusinessEntity, IBusinessEntityAccount
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public int AccountId { get; set; }

        public DateTime DateUpdated { get; set; }

        public DateTime DateAdded { get; set; }

        public bool IsSynchronised { get; set; }

        public int ProgramId { get; set; }

        public DateTime Date { get; set; }

        public int Sec { get; set; }

        public int PainScore { get; set; } = -1;

        public int TargetScore { get; set; } = -1;

        /// <summary>
        /// The fields the server takes to store the result.
        /// </summary>
        public Dictionary<string, object> GetAsParameters()
        {
            return new Dictionary<string, object>
            {
                { "program_id", ProgramId },
                { "date", Date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) },
                { "sec", Sec },
                { "pain_score", PainScore },
                { "target_score", TargetScore }
            };
        }
    }
}
