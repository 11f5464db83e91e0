/*
 * Gives entities identity by their integer Id alone: two entities are equal when their Ids match.
 */
using System;

using SQLite;

namespace MelleDor.BL.Contracts
{
    public abstract class BusinessEntityBase : IBusinessEntity
    {
        [PrimaryKey, AutoIncrement, Ignore]
        public int Id { get; set; }

        public bool Equals(IBusinessEntity other)
        {
            if (other == null)
            {
                return false;
            }

            return Id.Equals(other.Id);
        }

        public override int GetHashCode()
        {
            // Equal Ids always give equal hashes, matching Equals; Id 0 hashes to 0.
            return -1521134295 * Id;
        }
    }
}
