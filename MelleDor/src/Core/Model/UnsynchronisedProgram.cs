using System;
using System.Collections.Generic;
using SQLite;
using MelleDor.BL.Contracts;

namespace MelleDor.Core.Model
{
    /// <summary>
    /// A program made on the device that the server does not have yet (ServerId 0) or not in this form.
    /// </summary>
    public class UnsynchronisedProgram : IBusinessEntity, IBusinessEntityAccount
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public int AccountId { get; set; }

        public DateTime DateUpdated { get; set; }

        public DateTime DateAdded { get; set; }

        public int ServerId { get; set; }

        public bool IsSynchronised { get; set; }

        public string Name { get; set; }

        public string Status { get; set; }

        public int StartWeek { get; set; }

        public int EndWeek { get; set; }

        /// <summary>
        /// The fields the server takes to create the program, or to update it under its server id.
        /// </summary>
        public Dictionary<string, object> GetAsParameters()
        {
            var parameters = new Dictionary<string, object>
            {
                { "title", Name },
                { "status", Status },
                { "start_week", StartWeek },
                { "end_week", EndWeek }
            };
            if (ServerId != 0)
            {
                parameters.Add("id", ServerId);
            }
            return parameters;
        }
    }
}
