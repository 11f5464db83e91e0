using System.Collections.Generic;
using System.Linq;
using MelleDor.Core.Model;
using MelleDor.DAL;

namespace MelleDor.BL.Managers
{
    /// <summary>
    /// Keeps all practices in memory for every account; any save or delete clears the whole cache.
    /// </summary>
    public static class PracticeManager
    {
		static readonly object locker = new object();
        static readonly List<Practice> cache = new List<Practice>();

        /// <param name="id">The id of the property to retrieve.</param>
        /// <returns>Returns the Practice object corresponding to the id.</returns>
        public static Practice Get(int id)
        {
            lock (locker) {
                // An empty cache always goes to the repository, so a cache that loaded nothing is
                // queried again every time.
                if (cache.Count > 0) {
                    var practice = cache.Where (o => o.Id == id).FirstOrDefault();
                    if (practice != null) {
                        return practice;
                    }
                }
            }
            // The fallback reads the repository only; the cache is filled whole by GetAll.
            return PracticeRepository.Get(id);

        }

        public static Practice Get(string code)
        {
			// Finds a practice by code, filling the cache with every practice first; returns null
			// when no code matches.
			return GetAll ().Where (o => o.Code == code).FirstOrDefault ();
        }

        /// <returns>Returns all Practice objects.</returns>
        public static IList<Practice> GetAll()
        {
			lock (locker) {
				if (cache.Count > 0) {
					// A copy is returned, so a later save or delete does not empty the caller's list.
					return new List<Practice>(cache);
				}
				var v = PracticeRepository.GetAll();
				if (v != null) {
					cache.AddRange(v);
				}

				
				return new List<Practice>(cache);
            }
        }

        /// <param name="item">The Practice object to save.</param>
        /// <returns>The number of rows the saved object took up.</returns>
        public static int Save(Practice item)
        {
			// The cache is cleared after the write so the next read loads the saved data.
			int retVal = PracticeRepository.Save (item);
			InvalidateCache ();
			return retVal;
        }

        static void StoreLocation(Location location)
        {
            if (location == null) {
                return;
            }

            LocationManager.Save(location);
        }

        /// <param name="id">The id of the object to delete.</param>
        /// <returns>The number of rows the deleted object took up.</returns>
        public static int Delete(int id)
        {
			int retVal = PracticeRepository.Delete (id);
			InvalidateCache ();
			return retVal;
        }

        public static void InvalidateCache()
        {
			lock (locker) {
				cache.Clear();
			}
        }
    }
}
