/*
 * Operations that launch the updater or an RTME installer, or start app protection, each returning
 * a uint status code.
 */
using System;

namespace UpdaterService.InstallHandlers
{
    public interface IUpdateInstallHandler
    {
        uint CheckForUpdates(IntPtr clientHandle);
        uint LaunchUpdaterForCheckingUpdates();
        uint DownloadAndInstallRTME(IntPtr clientHandle, string rtmeMsiPath);
        uint StartAppProtection();
    }
}
