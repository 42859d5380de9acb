/*
 * Saves and reads a device-id string in a named value under a fixed key of the current user's
 * registry.
 */
using Microsoft.Win32;

namespace Dazzle.BaseClassLibrary.Utility
{
    public interface IDeviceIdHelper
    {
        string FetchDeviceIdJson();

        void StoreDeviceIdJson(string deviceIdJson);
    }

    /// <summary>
    /// Keeps the device id the sign-in page hands over, under HKCU\Software\Obrotro\Dazzle.
    /// </summary>
    public class DeviceIdHelper : IDeviceIdHelper
    {
        public const string KeyPath = "Software\\Obrotro\\Dazzle";
        public const string ValueName = "DeviceId";

        public string FetchDeviceIdJson()
        {
            using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                // A missing key, a missing value or a non-string value all give an empty string,
                // the same as a stored empty string.
                return key?.GetValue(ValueName) as string ?? string.Empty;
            }
        }

        public void StoreDeviceIdJson(string deviceIdJson)
        {
            // CreateSubKey opens the key or creates it. A null argument is stored as an empty
            // string.
            using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue(ValueName, deviceIdJson ?? string.Empty);
            }
        }
    }
}
