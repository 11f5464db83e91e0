using System;
using System.Collections.Generic;
using System.Linq;
using MelleDor.Core.Model;
using MelleDor.DAL;

namespace MelleDor.BL.Managers
{
    /// <summary>
    /// The accounts signed in on this device; the active one is kept in global state.
    /// </summary>
    public static class AccountManager
    {
        /// <returns>Returns all accounts on the device, in the order they were added.</returns>
        public static IList<Account> GetAll()
        {
            return AccountRepository.GetAll().OrderBy(o => o.DateAdded).ThenBy(o => o.Id).ToList();
        }

        /// <returns>Returns the first account added, or null when there is none.</returns>
        public static Account GetFirst()
        {
            return GetAll().FirstOrDefault();
        }

        /// <returns>Returns the account the app works for, or null when none is set.</returns>
        public static Account GetActiveAccount()
        {
            var active = GlobalStateStorageManager.Get(GlobalStateStorageManager.ActiveAccount);
            if (active == null || !int.TryParse(active.Value, out int id))
            {
                return null;
            }
            return AccountRepository.Get(id);
        }

        /// <param name="account">The account the app works for from now on.</param>
        public static void SetActiveAccount(Account account)
        {
            GlobalStateStorageManager.Save(new GlobalStateStorage(GlobalStateStorageManager.ActiveAccount, account.Id.ToString()));
        }

        /// <param name="item">The Account object to save; it keeps the date it was first added on.</param>
        /// <returns>The number of rows the saved object took up.</returns>
        public static int Save(Account item)
        {
            if (item.DateAdded == DateTime.MinValue)
            {
                item.DateAdded = AccountRepository.Get(item.Id)?.DateAdded ?? DateTime.Now;
            }
            return AccountRepository.Save(item);
        }
    }
}
