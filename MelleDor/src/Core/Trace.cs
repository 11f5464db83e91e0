using System;

namespace MelleDor
{
    /// <summary>
    /// Reports an error the app caught and went on after.
    /// </summary>
    public static class Trace
    {
        public static void Error(Exception exception)
        {
            Console.Error.WriteLine("[ERROR] " + exception);
        }
    }
}
