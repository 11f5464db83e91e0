/*
 * Keys an entity by its Id together with its AccountId, so the same Id can be stored once per
 * account. ToBeKey is the table's primary key: a non-blank value is kept as given, and otherwise
 * the key is built as "Id-AccountId".
 */
using SQLite;
using System;

namespace MelleDor.BL.Contracts
{
    /// <summary>
    /// Base class for business entities that require a combination of primary keys.
    /// </summary>
    public abstract class BusinessEntityBaseAccountOwnPrimaryKey : IBusinessEntity
    {
        /// <summary>
        /// Holds the key while it is non-null; while it is null, the getter composes the key from
        /// the current Id and AccountId on every read.
        /// </summary>
        protected string pk;
        [PrimaryKey, Indexed]
        public string ToBeKey
        {
            get
            {
                if (pk != null)
                {
                    return pk;
                }

                return Id.ToString() + "-" + AccountId.ToString();
            }
            set
            {
                if (String.IsNullOrWhiteSpace(value))
                {
                    // A blank value is replaced by the key composed at the moment of setting. For
                    // example, Id 7 and AccountId 3 give "7-3", and later changes to Id or
                    // AccountId do not alter it.
                    pk = Id.ToString() + "-" + AccountId.ToString();
                }
                else
                {
                    pk = value;
                }
            }
        }
        [Indexed]
        public int AccountId { get; set; }

        public DateTime DateUpdated { get; set; }

        public DateTime DateAdded { get; set; }

        [Indexed]
        public int Id { get; set; }

        /// <summary>
        /// Needs both Id and AccountId to match, while GetHashCode uses Id only, so entries with
        /// equal Ids but different accounts share a hash.
        /// </summary>
        public bool Equals(BusinessEntityBaseAccountOwnPrimaryKey other)
        {
            if (other == null)
            {
                return false;
            }
            else
            {
                if (this.Id.Equals(other.Id))
                {
                    return this.AccountId.Equals(other.AccountId);
                }

                return false;
            }
        }

        public override int GetHashCode()
        {
            return -1521134295 * Id;
        }
    }
}
