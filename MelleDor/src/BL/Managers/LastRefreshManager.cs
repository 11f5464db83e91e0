using System;
using System.Collections.Generic;
using MelleDor.Core.Model;
using MelleDor.DAL;

namespace MelleDor.BL.Managers
{
    /// <summary>
    /// Keeps LastRefresh entries only in memory, one list per account id; nothing here reads or
    /// writes the repository.
    /// </summary>
    public static class LastRefreshManager
    {
        static readonly object myLock = new object();

        static Dictionary<int, List<LastRefresh>> cache = new Dictionary<int, List<LastRefresh>>();

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="id">The id of the property to retrieve.</param>
        /// <returns>Returns the Refresh object corresponding to the id.</returns>
        public static LastRefresh Get(Account account, Refresh id)
        {
			lock (myLock) {
				if (!cache.ContainsKey (account.Id)) {
					cache.Add (account.Id, new List<LastRefresh> ());
				}
				var hit = cache [account.Id].Find (r => r.Section == id);
                if (hit == null) {
					// When a section has no entry, a new unsaved object is returned with
					// DateUpdated at MinValue, so any age check treats that section as never
					// refreshed.
					return new LastRefresh () { DateUpdated = DateTime.MinValue, DateAdded = DateTime.Now, Section = id, AccountId = account.Id };
                }
                return hit;
            }
        }

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="refresh">The Refresh object to save.</param>
        /// <returns>The number of rows the saved object took up.</returns>
        public static int Save(Account account, LastRefresh refresh)
        {
			lock (myLock) {
				if (!cache.ContainsKey (account.Id)) {
					cache.Add (account.Id, new List<LastRefresh> ());
				}
                // DateAdded is set only on the first save; DateUpdated is set to now on every
                // save.
                if (refresh.DateAdded == DateTime.MinValue) {
                    refresh.DateAdded = DateTime.Now;
                }
                refresh.DateUpdated = DateTime.Now;

				var list = cache [account.Id];
				var tmpRefresh = list.Find (r => r.Section == refresh.Section);
                if (tmpRefresh != null) {
                    // When an entry for the section exists, only its DateUpdated is copied, and
                    // the passed object is not stored.
                    tmpRefresh.DateUpdated = refresh.DateUpdated;
                } else {
                    list.Add(refresh);
                }
                // Always returns 1, because no database row is written.
                return 1;
            }
        }

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="id">The id of the object to delete.</param>
        /// <returns>The number of rows the deleted object took up.</returns>
        public static int Delete(Account account, Refresh id)
        {
			lock (myLock) {
				if (!cache.ContainsKey (account.Id)) {
					cache.Add (account.Id, new List<LastRefresh> ());
				}
				var list = cache [account.Id];
				var tmpRefresh = list.Find (r => r.Section == id);
                if (tmpRefresh != null) {
                    list.Remove(tmpRefresh);
                    return 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Removing the entry and then adding it again leaves the account with an empty list.
        /// </summary>
        public static void DeleteAllForAccount(Account account)
        {
            lock (myLock) {
                if (cache.ContainsKey(account.Id)) {
                    cache.Remove(account.Id);
                }
                if (!cache.ContainsKey(account.Id)) {
                    cache.Add(account.Id, new List<LastRefresh>());
                }
            }
        }
    }
}
