using System;

namespace RaldaRia.SilentAutoUpdate
{
    public interface ISilentUpdateStatus
    {
        /// <summary>
        /// Progress and result queries for a silent download and install run.
        /// </summary>
        bool IsSilentlyDownloading();

        bool IsSilentlyInstalling();

        bool IsSilentDownloadSuccessful();

        bool IsSilentInstallationSuccessful();

        /// <summary>
        /// Returns true if any product required a reboot after installation
        /// </summary>
        /// <returns></returns>
        bool IsRebootRequiredAfterInstallation();

        /// <summary>
        /// No of components which were successfully installed
        /// </summary>
        /// <returns></returns>
        int GetComponentsSuccessfullyInstalled();

        /// <summary>
        /// Sets the number of components which need to be installed
        /// </summary>
        /// <param name="numberOfUpdates"></param>
        void SetNoOfUpdates(int numberOfUpdates);

        /// <summary>
        /// Each Wait method blocks until the matching SetEvent method is called; calling Wait
        /// without a later Set from another thread will block indefinitely.
        /// </summary>
        void WaitForDownloadEventToFinish();

        void SetEventForDownloadFinished();

        void WaitForInstallEventToFinish();

        void SetEventForInstallFinished();

        /// <summary>
        /// Return true if process should continue with timer
        /// </summary>
        /// <returns></returns>
        bool ProcessMessage(IntPtr lParam);
    }

}
