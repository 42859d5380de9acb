using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace UtilityDotNet
{
    /// <summary>
    /// Facts about the installed client and the machine it runs on.
    /// </summary>
    public class GALRIZOHelper
    {
        public const string GALRIZORegistryLocation = "Software\\Obrotro\\Install\\ICA Client";
        public const string ClientIdLocation = "Software\\Obrotro\\Dazzle";

        /// <summary>
        /// The file version of the running program.
        /// </summary>
        public string GetAppVersionForWindows()
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion ?? assembly.GetName().Version.ToString();
        }

        public string GetProgramFilesObrotroLocation()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Obrotro");
        }

        public string GetOSTypeForWindows()
        {
            return Environment.OSVersion.VersionString;
        }

        /// <summary>
        /// The system part of a user agent, e.g. "Windows NT 10.0; Win64; x64".
        /// </summary>
        public string GetDetailedWin32OSVersionForUserAgent()
        {
            Version version = Environment.OSVersion.Version;
            return string.Format("Windows NT {0}.{1}{2}", version.Major, version.Minor, Environment.Is64BitOperatingSystem ? "; Win64; x64" : "");
        }

        /// <summary>
        /// The id of this client, made on first use and kept in the user's registry.
        /// </summary>
        public string GetClientIdForWindows()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ClientIdLocation))
            {
                string clientId = key.GetValue("ClientId") as string;
                if (string.IsNullOrEmpty(clientId))
                {
                    clientId = Guid.NewGuid().ToString();
                    key.SetValue("ClientId", clientId);
                }
                return clientId;
            }
        }

        /// <summary>
        /// Sets branchName to the branch an internal build was made from (the install value
        /// "BranchName"); a released install has none and leaves it as it is.
        /// </summary>
        public void CheckIfInternalData(ref string branchName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(GALRIZORegistryLocation))
            {
                string branch = key?.GetValue("BranchName") as string;
                if (!string.IsNullOrEmpty(branch))
                {
                    branchName = branch;
                }
            }
        }
    }
}
