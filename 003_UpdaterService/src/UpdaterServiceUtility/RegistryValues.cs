using System;
using System.IO;
using Microsoft.Win32;

namespace UpdaterServiceUtility
{
    public interface IRegistryValues
    {
        string GetUpdateBinariesFolderPath();
        string GetReceiverFolderPath();
        string GetIcaClientInstallationPath();
        string GetIcaClientInstallationPathForAdmin();
        double GetPeriodicUpdateCheckIntervalInMS(string channelName);
        bool IsUpdateInProgress();
        bool SetUpdateInstallCompleteStatus(bool updateInProgress);
        bool DeleteUpdateInstallCompleteStatus();
    }

    /// <summary>
    /// Registry values of the updater family: the client's install folder (HKLM, else HKCU, Software\Obrotro\Install\ICA
    /// Client InstallFolder; the updater binaries sit in its Receiver folder) and the service's own values under HKLM
    /// Software\Obrotro\AutoUpdate and Software\Obrotro\AppProtection.
    /// </summary>
    public class RegistryValues : IRegistryValues
    {
        public const string InstallKey = @"Software\Obrotro\Install\ICA Client";
        public const string AutoUpdateKey = @"Software\Obrotro\AutoUpdate";
        public const string AppProtectionKey = @"Software\Obrotro\AppProtection";
        private const string UpdateInstallStatus = "UpdateInstallStatus";

        /// <summary>
        /// The folder the updater binaries are copied to (value UpdateBinariesFolder); its parent holds only updater
        /// folders, since clean-up deletes the parent's subfolders.
        /// </summary>
        public string GetUpdateBinariesFolderPath()
        {
            return Read(Registry.LocalMachine, AutoUpdateKey, "UpdateBinariesFolder") ??
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obrotro", "AutoUpdate", "UpdaterBinaries");
        }

        public string GetReceiverFolderPath()
        {
            string installPath = GetIcaClientInstallationPath();
            return string.IsNullOrEmpty(installPath) ? string.Empty : Path.Combine(installPath, "Receiver");
        }

        public string GetIcaClientInstallationPath()
        {
            return Read(Registry.LocalMachine, InstallKey, "InstallFolder") ?? Read(Registry.CurrentUser, InstallKey, "InstallFolder") ?? string.Empty;
        }

        public string GetIcaClientInstallationPathForAdmin()
        {
            return Read(Registry.LocalMachine, InstallKey, "InstallFolder") ?? string.Empty;
        }

        /// <summary>
        /// Value PeriodicUpdateCheckIntervalInMinutes; else a day, or a week on the LTSR channel.
        /// </summary>
        public double GetPeriodicUpdateCheckIntervalInMS(string channelName)
        {
            double minutes;
            if (!double.TryParse(Read(Registry.LocalMachine, AutoUpdateKey, "PeriodicUpdateCheckIntervalInMinutes"), out minutes) || minutes <= 0)
            {
                minutes = string.Equals(channelName, "LTSR", StringComparison.OrdinalIgnoreCase) ? 7 * 24 * 60 : 24 * 60;
            }
            return TimeSpan.FromMinutes(minutes).TotalMilliseconds;
        }

        /// <summary>
        /// A client's session is being served while the install status value exists: the pipe writes it when it takes a
        /// client and deletes it when the session ends (the handlers and the clean-up delete it too).
        /// </summary>
        public bool IsUpdateInProgress()
        {
            return Read(Registry.LocalMachine, AutoUpdateKey, UpdateInstallStatus) != null;
        }

        public bool SetUpdateInstallCompleteStatus(bool updateInProgress)
        {
            return Write(AutoUpdateKey, UpdateInstallStatus, updateInProgress ? "InProgress" : "Accepted");
        }

        public bool DeleteUpdateInstallCompleteStatus()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(AutoUpdateKey, true))
                {
                    key?.DeleteValue(UpdateInstallStatus, false);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool isAppProtectionDormant()
        {
            return string.Equals(Read(Registry.LocalMachine, AppProtectionKey, "Dormant"), "true", StringComparison.OrdinalIgnoreCase);
        }

        public string GetAppProtectionServiceExePath()
        {
            return Read(Registry.LocalMachine, AppProtectionKey, "ServiceExePath") ?? string.Empty;
        }

        public bool SetAppProtectionDriverStartType()
        {
            return Write(AppProtectionKey, "DriverStartType", "Automatic");
        }

        public bool SetEpUsbFilterRegValue()
        {
            return Write(AppProtectionKey, "EpUsbFilter", "true");
        }

        public bool SetAppProtectionActivated()
        {
            return Write(AppProtectionKey, "Dormant", "false");
        }

        private static string Read(RegistryKey root, string path, string name)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(path))
                {
                    return key?.GetValue(name)?.ToString();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool Write(string path, string name, string value)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
                {
                    key.SetValue(name, value);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
