/*
 * Keeps GlobalStateStorage records, looked up by int id, in an in-memory dictionary in front of
 * GlobalStateStorageRepository. Get serves cached entries and loads and caches misses, Save writes
 * to the cache and then the repository, and Remove drops an entry from both. All three run under
 * one lock, so the cache and repository are updated together.
 */
using System.Collections.Generic;
using MelleDor.Core.Model;
using MelleDor.DAL;

namespace MelleDor.BL.Managers
{
    public static class GlobalStateStorageManager
    {
        public const int ActiveAccount = 1;
        public const int PincodeFailedCounts = 2;
        public const int PincodeValue = 3;
        public const int HasSeenIntroduction = 4;
        public const int DeviceID = 5;
        public const int LostPincodeAccountLocked = 6;
        public const int PushToken = 7;
        public const int TermsChanged = 8;

		static readonly object locker = new object();
		/// <summary>
		/// The capacity of 7 is only a starting size. The field is public, so code outside the lock
		/// can reach it.
		/// </summary>
		public static Dictionary<int, GlobalStateStorage> Cache = new Dictionary<int, GlobalStateStorage>(7);

        /// <returns>Returns the GlobalStateStorage object corresponding to the id.</returns>
        public static GlobalStateStorage Get(int id)
        {
			lock (locker) {
                // A null entry counts as a miss, so a repository read that returned null is
                // retried on the next call.
                if (Cache.ContainsKey(id) && Cache[id] != null) {
                    return Cache[id];
                } else {

                    Cache[id] = GlobalStateStorageRepository.Get(id);
                    return Cache[id];
                }
            }
        }

        /// <param name="item">The GlobalStateStorage object to save.</param>
        /// <returns>The number of rows the saved object took up.</returns>
        public static int Save(GlobalStateStorage item)
        {
            // A null item returns -1 and leaves both the cache and the repository untouched.
            if (item == null) {
                return -1;
            }

            lock (locker) {
                // The cache is written before the repository, so it still holds the new item if
                // the repository save throws.
                Cache[item.Id] = item;

                return GlobalStateStorageRepository.Save(item);
            }
        }

        /// <param name="item">The GlobalStateStorage object to remove.</param>
        public static void Remove(GlobalStateStorage item)
        {
            lock (locker) {
                Cache.Remove(item.Id);
                GlobalStateStorageRepository.Delete(item.Id);
            }
        }
    }
}
