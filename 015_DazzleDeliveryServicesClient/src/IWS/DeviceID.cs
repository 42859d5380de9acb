using System;
using System.IO;

namespace Dazzle.BaseClassLibrary.IWS
{
    /// <summary>
    /// The id the workspace service gave this device, kept in a file under the user's local
    /// application data (Obrotro\SelfService\DeviceID).
    /// </summary>
    public static class DeviceID
    {
        private static string FilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotro", "SelfService", "DeviceID"); }
        }

        /// <summary>
        /// Writes the id unless the file already holds it; returns the file written, or "" when
        /// nothing was written.
        /// </summary>
        public static string StoreDeviceId(string deviceId)
        {
            if (deviceId == FetchDeviceId())
            {
                return "";
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, deviceId);
            return FilePath;
        }

        public static string FetchDeviceId()
        {
            return File.Exists(FilePath) ? File.ReadAllText(FilePath).Trim() : "";
        }
    }
}
