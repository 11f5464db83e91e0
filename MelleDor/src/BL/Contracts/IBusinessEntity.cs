using System;

namespace MelleDor.BL.Contracts
{
    /// <summary>
    /// An entity stored in the local database under its (server) id.
    /// </summary>
    public interface IBusinessEntity
    {
        int Id { get; set; }
    }

    /// <summary>
    /// An entity that belongs to one account on this device.
    /// </summary>
    public interface IBusinessEntityAccount
    {
        int AccountId { get; set; }

        DateTime DateUpdated { get; set; }

        DateTime DateAdded { get; set; }
    }

    /// <summary>
    /// A person the app can show and contact: a client or a practitioner.
    /// </summary>
    public interface IUser
    {
        string GetFormattedName();

        string GetCellPhone();

        string GetEmail();
    }
}
