using System.Collections.Generic;
using MelleDor.Core.Model;
using MelleDor.DAL;

namespace MelleDor.BL.Managers
{
    /// <summary>
    /// The cache is only ever cleared here; Get and GetAll never fill or read it.
    /// </summary>
    public static class LocationManager
    {
        static readonly object locker = new object();
        static readonly List<Location> cache = new List<Location>();

        /// <param name="id">The id of the property to retrieve.</param>
        /// <returns>Returns the Location object corresponding to the id.</returns>
        public static Location Get(int id)
        {
            // The first call's result is discarded, so every Get queries the repository twice.
            LocationRepository.Get(id);
            return LocationRepository.Get(id);
        }

        /// <returns>Returns all Location objects found for the given account.</returns>
        public static IList<Location> GetAll()
        {
			return new List<Location>(LocationRepository.GetAll());
        }

        /// <param name="item">The Location object to save.</param>
        /// <returns>The number of rows the saved object took up.</returns>
        public static int Save(Location item)
        {
            return LocationRepository.Save(item);
        }

        /// <param name="id">The id of the object to delete.</param>
        /// <returns>The number of rows the deleted object took up.</returns>
        public static int Delete(int id)
        {
            return LocationRepository.Delete(id);
        }

        /// <param name="locations">A list of Location object which will be saved, if they exist the old one will first be deleted.</param>
        /// <returns>The number of rows saved.</returns>
        public static int SaveAll(List<Location> locations)
        {
            return LocationRepository.SaveAll(locations);
        }

        /// <summary>
        /// Clears the cache list, which no other shown member reads.
        /// </summary>
        public static void InvalidateCache()
        {
            lock (locker) {
                cache.Clear();
            }
        }
    }
}
