/*
 * Keeps one static list of locations shared by every Appointment3: AddLocation appends to it, and
 * GetLocations returns that same list for any non-null appointment; a null appointment or location
 * is ignored.
 */
using System.Collections.Generic;

namespace MelleDor.Core.Model
{
    public static class ModelExtensions
    {
        static List<Location> locations = new List<Location>();

        public static List<Location> GetLocations(this Appointment3 value)
        {
            if (value == null)
                return null;

            return locations;
        }

        public static void AddLocation(this Appointment3 value, Location location)
        {
            if (value == null)
                return;

            if (location == null)
                return;

            locations.Add(location);
        }
    }
}
