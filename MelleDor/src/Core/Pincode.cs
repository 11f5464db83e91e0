using System;
using System.Security.Cryptography;
using System.Text;
using MelleDor.BL.Managers;
using MelleDor.Core.Model;

namespace MelleDor.Core
{
    /// <summary>
    /// The app's PIN (kept as a hash in global state), its failed attempts, and whether it was lost.
    /// </summary>
    public static class Pincode
    {
        public static bool IsSet()
        {
            return !string.IsNullOrEmpty(GlobalStateStorageManager.Get(GlobalStateStorageManager.PincodeValue)?.Value);
        }

        public static void Set(string pincode)
        {
            GlobalStateStorageManager.Save(new GlobalStateStorage(GlobalStateStorageManager.PincodeValue, Hash(pincode)));
            ResetFailures();
        }

        public static bool IsEqual(string pincode)
        {
            return IsSet() && GlobalStateStorageManager.Get(GlobalStateStorageManager.PincodeValue).Value == Hash(pincode);
        }

        /// <summary>The number of wrong PINs entered since the last right one.</summary>
        public static int Failures()
        {
            int.TryParse(GlobalStateStorageManager.Get(GlobalStateStorageManager.PincodeFailedCounts)?.Value, out int failures);
            return failures;
        }

        public static void AddFailure()
        {
            GlobalStateStorageManager.Save(new GlobalStateStorage(GlobalStateStorageManager.PincodeFailedCounts, (Failures() + 1).ToString()));
        }

        public static void ResetFailures()
        {
            GlobalStateStorageManager.Save(new GlobalStateStorage(GlobalStateStorageManager.PincodeFailedCounts, "0"));
        }

        /// <summary>Marks the PIN as lost: the app then asks to unlock with the birth date before a new PIN is set.</summary>
        public static void SetLost(bool lost)
        {
            GlobalStateStorageManager.Save(new GlobalStateStorage(GlobalStateStorageManager.LostPincodeAccountLocked, lost ? "1" : "0"));
        }

        public static bool IsLost()
        {
            return GlobalStateStorageManager.Get(GlobalStateStorageManager.LostPincodeAccountLocked)?.Value == "1";
        }

        /// <summary>Removes the PIN and its failures.</summary>
        public static void Clear()
        {
            foreach (var id in new[] { GlobalStateStorageManager.PincodeValue, GlobalStateStorageManager.PincodeFailedCounts })
            {
                var item = GlobalStateStorageManager.Get(id);
                if (item != null)
                {
                    GlobalStateStorageManager.Remove(item);
                }
            }
        }

        static string Hash(string pincode)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(pincode ?? "")));
        }
    }
}
