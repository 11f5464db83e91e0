using System;
using System.Collections.Generic;
using MelleDor.Core.Model;
using MelleDor.DAL;

namespace MelleDor.BL.Managers
{
    /// <summary>
    /// Remembers only the settings last read, for one account at a time.
    /// </summary>
    public static class SettingsManager
    {
		static readonly object mylock = new object();
		static SettingsContainer lastRetrieved;

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <returns>Returns the Settings object corresponding for the given account.</returns>
        public static SettingsContainer Get(Account account)
        {
            SettingsContainer v = null;

            lock (mylock)
            {

            	// A different account id misses and replaces what was remembered; a null result
            	// keeps the old entry.
            	if (lastRetrieved != null && lastRetrieved.AccountId == account.Id)
            		return lastRetrieved;

            	// Settings are stored under the account id as their row id.
            	v = SettingsRepository.Get(account, account.Id);

            	if (v != null)
            		lastRetrieved = v;
            }

            return v;
        }

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
		/// <returns>Returns all Settings objects for the given Account object.</returns>
        public static IList<SettingsContainer> GetAll(Account account)
        {
			return new List<SettingsContainer> (SettingsRepository.GetAll (account));
        }

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="item">The Settings object to save.</param>
        /// <returns>The number of rows the saved object took up.</returns>
        public static int Save(Account account, SettingsContainer item)
        {
			if (account == null) {
                throw new ArgumentNullException ("account", "Account cannot be null");
			}
			lock (mylock) {
                // What was remembered is cleared before the write, so the next Get reads the
                // stored data again.
                lastRetrieved = null;
            }
			// The item id is forced to the account id, giving one settings row per account.
			item.Id = account.Id;
			return SettingsRepository.Save (account, item);
        }

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="id">The id of the object to delete.</param>
        /// <returns>The number of rows the deleted object took up.</returns>
        public static int Delete(Account account, int id)
        {
			lock (mylock) {
                lastRetrieved = null;
            }
            return SettingsRepository.Delete(account, id);
        }
    }
}
