/*
 * Records a refresh entry for an account and section, stored as a SQLite row; the constructor
 * copies the account's Id and the section, leaving Id and both dates to be set separately.
 */
using System;
using System.Xml.Serialization;
using SQLite;
using MelleDor.BL.Contracts;

namespace MelleDor.Core.Model
{
    public class LastRefresh : IBusinessEntity, IBusinessEntityAccount
    {
        [Indexed]
        public int AccountId { get; set; }

        public DateTime DateUpdated { get; set; }

        public DateTime DateAdded { get; set; }

        [PrimaryKey, Indexed]
        public int Id { get; set; }

        /// <summary>
        /// Two entries match only when both Id and AccountId agree; a null argument never matches.
        /// </summary>
        public bool Equals(LastRefresh other)
        {
            if (other == null) return false;
            else
            {
                if (this.Id.Equals(other.Id))
                {
                    return this.AccountId.Equals(other.AccountId);
                }
                return false;
            }
        }

        /// <summary>
        /// Hashes Id alone, which stays consistent with Equals because equal entries always share
        /// an Id.
        /// </summary>
        public override int GetHashCode()
        {
            return -1521134295 * this.Id;
        }

        public Refresh Section { get; set; }

        public LastRefresh() { }

        public LastRefresh(Account account, Refresh section)
        {
            this.AccountId = account.Id;
            this.Section = section;
        }
    }
}
