using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Dazzle;
using Dazzle.Logger;
using Microsoft.Win32;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// This helper class is used to start the RenreRel.exe process which is used
    /// to get the updated feature flag attributes from LaunchDarkly.
    /// </summary>
    internal class FeatureFlagUpdaterHelper
    {
        /// <summary>
        /// This is the path in which the exe process is placed
        /// </summary>
        private const string FeatureFlagUpdaterProcess = @"\FeatureFlag\RenreRel.exe";

        /// <summary>
        /// Returns at once and runs the updater on a background thread, so a slow start never
        /// blocks the caller and never keeps the process alive.
        /// </summary>
        public static void RunFeatureFlagUpdaterProcess()
        {
            try
            {
                if(!IsLDFeatureEnabled())
                {
                    return;
                }

                // Exceptions thrown inside the thread are not caught by this try; only the ones
                // raised while setting up the thread are.
                new Thread(() =>
                        {
                          try
                          {
                          // Concatenation always gives a non-empty string, even if the install
                          // path is null, so the File.Exists check below is the real guard.
                          var installPath = ConfigUtils.GetIcaClientInstallPath() + @"Receiver"; 

                          if (!string.IsNullOrEmpty(installPath))
                          {

                            var updaterPath = installPath + FeatureFlagUpdaterProcess;
                            if (File.Exists(updaterPath))
                            {
                              // Disposing releases only the handle; the child process keeps
                              // running.
                              using (System.Diagnostics.Process p = new System.Diagnostics.Process())
                              {
                                p.StartInfo.UseShellExecute = false;
                                p.StartInfo.FileName = updaterPath;
                                p.StartInfo.CreateNoWindow = true;
                                p.Start();
                                Tracer.Misc.Trace("RenreRel.exe started successfully from path {0}", updaterPath);
                              }
                            }
                          }
                          }
                          catch (Exception ex)
                          {
                            Tracer.Misc.Error(ex, "Error running RenreRel process");
                          }
                        })
                { IsBackground = true }
                .Start();
            }
            catch (Exception e)
            {
                Tracer.Misc.Error(e, "Error running RenreRel process");
            }
        }

        /// <summary>
        /// Check if the LD feature is enabled to gather data or not by checking
        /// the disabledSend registry entry value
        /// </summary>
        /// <returns>bool: true to enable featurue and false otherwise</returns>
        private static bool IsLDFeatureEnabled()
        {
            bool isLDFeatureEnabled = true;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\Obrotro\ICA Client\Compliance\Disable3rdPartyData"))
                {
                    if (key != null)
                    {
                        object isDisabledObj = key.GetValue("DisableSend");
                        // The value may be stored either as a number or as a string.
                        int isDisabled;
                        if (isDisabledObj != null && int.TryParse(isDisabledObj.ToString().Trim(), out isDisabled) && isDisabled == 1)
                        {
                            isLDFeatureEnabled = false;
                        }
                        key.Close();
                    }
                }
            }
            catch (Exception)
            {
                //Doing nothing
            }
            return isLDFeatureEnabled;
        }
    }
}
