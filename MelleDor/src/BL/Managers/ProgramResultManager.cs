using System.Collections.Generic;
using System.Linq;
using MelleDor.Core.Model;
using MelleDor.DAL;

namespace MelleDor.BL.Managers
{
    using ProgramResult = MelleDor.Core.Model.ProgramResult;

    /// <summary>
    /// Caches every result of an account on the first GetAll(account); any change made through this
    /// class clears that account's cache.
    /// </summary>
    public static class ProgramResultManager
    {
        static readonly object locker = new object();
        static readonly Dictionary<int, List<ProgramResult>> cache = new Dictionary<int, List<ProgramResult>>();

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="id">The id of the property to retrieve.</param>
        /// <returns>Returns the ProgramResult object corresponding to the id.</returns>
        public static ProgramResult Get(Account account, int id)
        {
            lock (locker) {
                // When nothing is cached, the repository result is returned without being cached.
                if (cache.ContainsKey(account.Id) && cache[account.Id].Count > 0) {
                    var result = cache[account.Id].Where (o => o.Id == id).FirstOrDefault ();
                    if (result != null) {
                        return result;
                    }
                }
            }
			return ProgramResultRepository.Get (account, id);
        }

        public static IList<ProgramResult> GetAll(Account account, int programId)
        {
            lock (locker) {
                if (cache.ContainsKey(account.Id) && cache[account.Id].Count > 0) {
                    // Filtered from the full cached list, so results appear only once
                    // GetAll(account) has filled the cache.
                    return cache[account.Id].Where (o => o.ProgramId == programId).ToList();
                }
            }

            return new List<ProgramResult>(ProgramResultRepository.GetAll(account, programId));
        }

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <returns>Returns all ProgramResult objects found for the given account.</returns>
        public static IList<ProgramResult> GetAll(Account account)
        {
            lock (locker) {
                if (cache.ContainsKey(account.Id) && cache[account.Id].Count > 0) {
                    // The live cached list is returned, so changes to it are seen by later
                    // callers.
                    return cache[account.Id];
                } else {
                    cache[account.Id] = new List<ProgramResult> (ProgramResultRepository.GetAll (account));
				}
                return cache[account.Id];
            }
        }

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="item">The ProgramResult object to save.</param>
        /// <returns>The number of rows the saved object took up.</returns>
        public static int Save(Account account, ProgramResult item)
        {
			int retVal = ProgramResultRepository.Save (account, item);
			// The cache is cleared only after the repository write, so a later read loads the new
			// state.
			InvalidateCache (account);
			return retVal;
        }

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="id">The id of the object to delete.</param>
        /// <returns>The number of rows the deleted object took up.</returns>
        public static int Delete(Account account, int id, bool invalidateCache = true)
        {

			int retVal = ProgramResultRepository.Delete (account, id);
			// Passing false lets batch callers clear the cache once at the end; until then, reads
			// can return stale results.
			if (invalidateCache) {
				InvalidateCache (account);
			}
			return retVal;
        }

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="ProgramResults">A list of ProgramResult object which will be saved, if they exist the old one will first be deleted.</param>
        /// <returns>The number of rows saved.</returns>
        public static int SaveAll(Account account, List<ProgramResult> ProgramResults, bool invalidateCache = true)
        {
			int retVal = ProgramResultRepository.SaveAll (account, ProgramResults);
			if (invalidateCache) {
				InvalidateCache (account);
			}
			return retVal;
        }

        internal static void InvalidateCache(Account account)
        {
            lock (locker) {
                cache.Remove(account.Id);
            }
        }

		public static ProgramResult GetLast(Account account, int programId)
		{
			// Always skips the cache; the last item depends on the order the repository returns.
			return ProgramResultRepository.GetAll (account, programId).LastOrDefault ();
		}

        /// <param name="account">An Account object containing the account properties to use for authentication.</param>
        /// <param name="ProgramResultsToRemove">A list of ProgramResult objects which will be deleted, if they don't exist no error will be given and the 'deletion' will be ignored.</param>
        /// <returns>The number of ProgramResult objects deleted.</returns>
        public static int DeleteAll(Account account, List<ProgramResult> ProgramResultsToRemove, bool invalidateCache = true)
        {
			int retVal = ProgramResultRepository.DeleteAll (account, ProgramResultsToRemove);
			if (invalidateCache) {
				InvalidateCache (account);
			}
			return retVal;
        }
		public static void DeleteAll()
		{
            lock (locker) {
                // The table and the cache are cleared together under the lock, so no read finds
                // cached results for removed rows.
                ProgramResultRepository.DeleteAll();
				cache.Clear();
            }
		}
    }
}
