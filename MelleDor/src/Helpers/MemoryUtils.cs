/*
 * Reports whether the Java heap limit is at most 24 MB (25,165,824 bytes); the first call measures
 * it, and later calls return the flag cached in static fields.
 */
using Android.Content;
using Java.Lang;

namespace MelleDor.Helpers
{
    public static class MemoryUtils
    {
        static bool lowMem;
        static bool memChecked;

        public static bool IsLowMemoryMenu()
        {
            if (!memChecked)
            {
                using (Runtime runtime = Runtime.GetRuntime())
                {
                    if (runtime.MaxMemory() <= 24 * 1024 * 1024)
                        lowMem = true;
                }
                memChecked = true;
            }

            return lowMem;
        }
    }
}
