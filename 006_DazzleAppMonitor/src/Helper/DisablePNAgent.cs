/*
 * Finds the agent's install folder in the machine-wide registry and, if pnagent.exe is there,
 * starts it with /clean. The plain path is tried first, and the Wow6432Node path only when that
 * key is missing. Any failure is logged and swallowed.
 */
using Dazzle.Logger;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;

namespace Dazzle.AppMonitor.Helper
{
    public static class DisablePNAgent
    {
        internal static void CleanupPNAgent()
        {
            try
            {
                String pnaDir = GetPNAInstallFolder();
                if (!String.IsNullOrEmpty(pnaDir))
                {
                    String pnaAgent = Path.Combine(pnaDir,"pnagent.exe");
                    if (File.Exists(pnaAgent))
                    {
                        // Process.Start returns without waiting for the started process to finish,
                        // so the clean run continues after this method returns.
                        Process.Start(pnaAgent, "/clean");
                    }
                }
                
            }
            catch (Exception e)
            {
                Tracer.Misc.Error(e, "Error cleaning up PNA on first run");
            }
        }

        /// <summary>
        /// Returns an empty string when neither key exists or when the key found has no
        /// InstallFolder value. The second key is not tried when the first key exists but lacks the
        /// value.
        /// </summary>
        private static String GetPNAInstallFolder()
        {
            String installFolder = "";
            using (var pnaInstallKey = Registry.LocalMachine.OpenSubKey("Software\\Obrotro\\Install\\PNAgent"))
            {
                if (pnaInstallKey != null)
                {
                    installFolder = GetPnaInstallFolderFromKey(pnaInstallKey);
                }
                else
                {
                    using (var pnaInstallKey32 = Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node\\Obrotro\\Install\\PNAgent"))
                    {
                        installFolder = GetPnaInstallFolderFromKey(pnaInstallKey32);
                    }
                }
            }
            return installFolder;
        }

        /// <summary>
        /// A null key yields an empty string, so the fallback branch can pass in a key that
        /// OpenSubKey did not find.
        /// </summary>
        private static String GetPnaInstallFolderFromKey(RegistryKey pnaInstallKey)
        {
            if (pnaInstallKey != null)
            {
                return (String)pnaInstallKey.GetValue("InstallFolder", "");
            }
            else return "";
        }
    }
}
