/*
 * Sends auto-update events under the "autoupdate" category through the injected analytics object.
 * SetTimeElapsedAfterDownload reads a registry value and caches the minutes since the download.
 * SendAutoUpdateStatusEvent then attaches that number as the event's value, so
 * SetTimeElapsedAfterDownload should run first.
 */
using System;
using Analytics;
using Microsoft.Win32;
using UtilityDotNet;

namespace RaldaRia.CtxAnalytics
{
    /// <summary>
    /// Auto-update events for the analytics service.
    /// </summary>
    public class AutoUpdateAnalytics
    {
        public const string CATEGORY_AUTOUPDATE = "autoupdate";
        private readonly bool isAdminInstall;
        private readonly IGalretiaAnalytics analytics;
        private readonly RegistryServices registryServices;
        /// <summary>
        /// This stays -1 if SetTimeElapsedAfterDownload was never called, the key is missing or the
        /// value is not an int, and that -1 is then sent as is.
        /// </summary>
        private int minutesSinceDownload = -1;

        public AutoUpdateAnalytics(bool isAdminInstall, IGalretiaAnalytics analytics, RegistryServices registryServices)
        {
            this.isAdminInstall = isAdminInstall;
            this.analytics = analytics;
            this.registryServices = registryServices;
        }

        public void SendAutoUpdateNotificatonSourceEvent(bool isSourceSystray)
        {
            analytics.LogEvent(CATEGORY_AUTOUPDATE, "notification_source", isSourceSystray ? "systray" : "auto", 0);
        }

        public void SendAutoUpdateStatusEvent(string component, string oldVersion, bool isSuccessful, bool isSilent)
        {
            // The label packs three fields joined by ';'. For example, component "X", old version
            // "1.0" and a silent install give "X;1.0;silent".
            analytics.LogEvent(CATEGORY_AUTOUPDATE, isSuccessful ? "install_success" : "install_failure",
                component + ";" + oldVersion + ";" + (isSilent ? "silent" : "attended"), minutesSinceDownload);
        }

        /// <summary>
        /// Minutes since the silent download, from LastDownloadTimeInMin (HKLM for an admin install, else HKCU).
        /// </summary>
        public void SetTimeElapsedAfterDownload()
        {
            using (RegistryKey key = (isAdminInstall ? Registry.LocalMachine : Registry.CurrentUser).OpenSubKey(@"SOFTWARE\Obrotro"))
            {
                object downloadTime = key?.GetValue("LastDownloadTimeInMin");
                if (downloadTime is int)
                {
                    // The stored value counts minutes from DateTime.MinValue, so subtracting it
                    // from the same count for now gives the gap. For example, a stored value 30
                    // below now's count yields 30.
                    minutesSinceDownload = (int)((DateTime.Now - DateTime.MinValue).TotalMinutes - (int)downloadTime);
                }
            }
        }
    }
}
