/*
 * Lets one thread block until a silent download or install ends, while the window that receives
 * the native helper's WM_COPYDATA results calls ProcessMessage to record the outcome and release
 * it. Each phase pairs a Wait method with a Set method. The Wait method raises a busy flag and
 * blocks on a ManualResetEvent. The Set method clears the flag and signals. The Is and Get
 * accessors read the recorded outcome afterwards.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using UpdaterServiceUtility;

namespace RaldaRia.SilentAutoUpdate
{
    /// <summary>
    /// Follows a silent download and install from the results the native helper sends to the updater's window.
    /// </summary>
    public class SilentUpdateStatus : ISilentUpdateStatus
    {
        /// <summary>
        /// The events start unsignalled, so the first wait blocks until the matching Set call. The
        /// class never calls Reset, so once an event is set, later waits return at once.
        /// </summary>
        private readonly ManualResetEvent downloadFinished = new ManualResetEvent(false);
        private readonly ManualResetEvent installFinished = new ManualResetEvent(false);
        private bool downloading;
        private bool installing;
        private bool downloadSuccessful;
        private bool installSuccessful;
        private bool rebootRequired;
        private int componentsInstalled;
        private int numberOfUpdates;

        public bool IsSilentlyDownloading() => downloading;

        public bool IsSilentlyInstalling() => installing;

        public bool IsSilentDownloadSuccessful() => downloadSuccessful;

        public bool IsSilentInstallationSuccessful() => installSuccessful;

        public bool IsRebootRequiredAfterInstallation() => rebootRequired;

        public int GetComponentsSuccessfullyInstalled() => componentsInstalled;

        public void SetNoOfUpdates(int numberOfUpdates)
        {
            this.numberOfUpdates = numberOfUpdates;
        }

        public void WaitForDownloadEventToFinish()
        {
            // The flag is raised before blocking, so IsSilentlyDownloading reads true for the
            // whole wait.
            downloading = true;
            downloadFinished.WaitOne();
        }

        public void SetEventForDownloadFinished()
        {
            downloading = false;
            downloadFinished.Set();
        }

        public void WaitForInstallEventToFinish()
        {
            installing = true;
            installFinished.WaitOne();
        }

        public void SetEventForInstallFinished()
        {
            installing = false;
            installFinished.Set();
        }

        /// <summary>
        /// Takes a download or install result (WM_COPYDATA lParam); false for any other message.
        /// </summary>
        public bool ProcessMessage(IntPtr lParam)
        {
            // lParam must point to a COPYDATASTRUCT, that is, come from a WM_COPYDATA message,
            // since the message id is not checked here.
            var copyData = (WinApi.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(WinApi.COPYDATASTRUCT));
            int kind = copyData.dwData.ToInt32();
            // A payload whose byte count differs from UpdateProgress's marshalled size is refused,
            // so a message of another shape is never unmarshalled.
            if ((kind != NativeUpdaterHelper.DownloadProgressData && kind != NativeUpdaterHelper.InstallProgressData) ||
                copyData.cbData != Marshal.SizeOf(typeof(NativeUpdaterHelper.UpdateProgress)))
            {
                return false;
            }
            var progress = (NativeUpdaterHelper.UpdateProgress)Marshal.PtrToStructure(copyData.lpData, typeof(NativeUpdaterHelper.UpdateProgress));
            if (kind == NativeUpdaterHelper.DownloadProgressData)
            {
                // The outcome fields are written before the event is set, so the woken waiter
                // reads the final values.
                downloadSuccessful = progress.status == (int)DOWNLOAD_STATUS.DOWNLOAD_COMPLETED;
                SetEventForDownloadFinished();
            }
            else
            {
                installSuccessful = progress.status == (int)INSTALL_STATUS.INSTALL_COMPLETED_SUCCESS;
                // successMask is a bit mask of the updater ids that installed.
                componentsInstalled = progress.successMask;
                rebootRequired = progress.rebootRequired != 0;
                SetEventForInstallFinished();
            }
            return true;
        }
    }
}
