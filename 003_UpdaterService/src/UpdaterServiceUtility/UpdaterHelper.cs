using System;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;

namespace UpdaterServiceUtility
{
    public interface IUpdaterHelper
    {
        void WriteUILog(string log);
        void SetIsCallFromSsp(bool isCallFromSsp);
        void UpdaterCleanUp();
        bool IsShowSFPolicyPopUp();
        bool IsUserAdmin();
        bool IsPreviousAdminInstall();
    }

    /// <summary>
    /// The updater's calls into the native updater helper.
    /// </summary>
    public class UpdaterHelper : IUpdaterHelper
    {
        public void WriteUILog(string log)
        {
            NativeUpdaterHelper.WriteUILog(log);
        }

        public void SetIsCallFromSsp(bool isCallFromSsp)
        {
            NativeUpdaterHelper.isCallFromSsp = isCallFromSsp;
        }

        /// <summary>
        /// Deletes the updates downloaded in this run.
        /// </summary>
        public void UpdaterCleanUp()
        {
            if (Directory.Exists(NativeUpdaterHelper.DownloadFolder))
            {
                Directory.Delete(NativeUpdaterHelper.DownloadFolder, true);
            }
            NativeUpdaterHelper.WriteUILog("Updater clean-up done.");
        }

        /// <summary>
        /// Asks when the primary store publishes an auto-update policy (through the native helper) and the user has not
        /// handed the choice to the admin yet.
        /// </summary>
        public bool IsShowSFPolicyPopUp()
        {
            return NativeUpdaterHelper.IsStorefrontPolicyPublished() && !IsUserPolicy("UseAdmin", "True");
        }

        /// <summary>
        /// Whether the user's auto-update policy (PrefPanel's auto-update dialog, HKCU User Policy) holds that value.
        /// </summary>
        internal static bool IsUserPolicy(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\ICA Client\AutoUpdate\User Policy"))
            {
                return string.Equals(key?.GetValue(name) as string, value, StringComparison.OrdinalIgnoreCase);
            }
        }

        public bool IsUserAdmin()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        public bool IsPreviousAdminInstall()
        {
            return NativeUpdaterHelper.IsPreviousAdminInstall();
        }
    }
}
