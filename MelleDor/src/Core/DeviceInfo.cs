/*
 * Keeps this device's identity in global state storage: an id created on first request and reused
 * afterwards, the push token, and the model name.
 */
using System;
using MelleDor.BL.Managers;
using MelleDor.Core.Model;

namespace MelleDor.Core
{
    /// <summary>
    /// This device as the server knows it: its id (made once), its push token and its model.
    /// </summary>
    public static class DeviceInfo
    {
        public static string GetDeviceID()
        {
            var id = GlobalStateStorageManager.Get(GlobalStateStorageManager.DeviceID)?.Value;
            // A null or empty stored value counts as missing. The first call saves a new GUID as
            // 32 hex digits without hyphens, so login's device_id stays the same on later calls.
            if (string.IsNullOrEmpty(id))
            {
                id = Guid.NewGuid().ToString("N");
                GlobalStateStorageManager.Save(new GlobalStateStorage(GlobalStateStorageManager.DeviceID, id));
            }
            return id;
        }

        public static void SetPushToken(string token)
        {
            GlobalStateStorageManager.Save(new GlobalStateStorage(GlobalStateStorageManager.PushToken, token));
        }

        public static string GetPushToken()
        {
            return GlobalStateStorageManager.Get(GlobalStateStorageManager.PushToken)?.Value;
        }

        public static string DeviceModel()
        {
            return Android.OS.Build.Manufacturer + " " + Android.OS.Build.Model;
        }
    }
}
