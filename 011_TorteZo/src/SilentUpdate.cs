/*
 * Drives the silent auto-update flow for the IPC window, passing the real work to IMainPage and
 * reading progress from ISilentUpdateStatus. Proceed is called from the window's WM_CREATE. It
 * stores the window's close callback and handle, hands the app-list request callback to the main
 * page and starts the flow. Later WM_COPYDATA traffic comes back through ProcessMessage,
 * GetStatus, ProceedFromSystray and ShowUpdateDialog. Closing the window through the stored
 * callback ends the window's message loop and so the updater run.
 */
using RaldaRia;
using RaldaRia.SilentAutoUpdate;
using System;
using System.IO;
using UpdaterServiceUtility.Models;
using UpdaterServiceUtility;
using System.Diagnostics;

namespace TorteZo
{
    /// <summary>
    /// Program picks APPRECEIVER for app-receiver and fromssp launches and MANUAL for systray
    /// launches; RunSilentUpdate branches on it.
    /// </summary>
    public enum UPDATE_TYPE
    {        
        MANUAL = 0,
        APPRECEIVER =1
    };
    public class SilentUpdate : ISilentUpdate
    {
        #region private_members
        private IMainPage _mainPage;
        private bool _bCheckForUpdates;
        private UPDATE_TYPE _updateType;
        private IUpdaterHelper _updaterHelper;
        private IUtility _utility;
        private Action _closeIpcWindow;
        private ISilentUpdateStatus _silentUpdateStatus;
        private const string _trolleyExpressExe = "TrolleyExpress.exe";
        private IntPtr _auWindowHandle;
        #endregion

        # region constructor
        /// <summary>
        /// checkForUpdates is the result of the update check made before construction. Any null
        /// dependency throws ArgumentNullException.
        /// </summary>
        public SilentUpdate(IMainPage imainPage, IUpdaterHelper iupdaterHelper, IUtility iutility, ISilentUpdateStatus silentUpdateStatus, bool checkForUpdates, UPDATE_TYPE type)
        {
            if (imainPage == null || iupdaterHelper == null || iutility == null || silentUpdateStatus == null)
            {
                throw new ArgumentNullException();
            }
            _mainPage = imainPage;
            _bCheckForUpdates = checkForUpdates;
            _updateType = type;
            _updaterHelper = iupdaterHelper;
            _utility = iutility;
            _silentUpdateStatus = silentUpdateStatus;
        }
        #endregion

        #region private_function
        /// <summary>
        /// Closes the IPC window through the callback stored by Proceed; before Proceed runs it
        /// does nothing.
        /// </summary>
        private void DestroyWindow()
        {
            if (null != _closeIpcWindow)
            {
                _closeIpcWindow();
            }            
        }
        #endregion

        #region public_function

        /// <summary>
        /// With an update available, APPRECEIVER hands the silent install to the main page, and
        /// MANUAL opens the manual wizard with no download ready. With no update, a previous admin
        /// install triggers cleanup of downloaded binaries and closes the window. Otherwise the
        /// window stays open and keeps receiving messages.
        /// </summary>
        public void RunSilentUpdate(Action DestroyWindow)
        {
            if (_bCheckForUpdates)
            {
                if (_updateType == UPDATE_TYPE.APPRECEIVER)
                {
                    _mainPage.RunSilentUpdate(DestroyWindow, _auWindowHandle, _silentUpdateStatus);
                }
                else if (_updateType == UPDATE_TYPE.MANUAL)
                {
                    StartManualAutoUpdateFlow(false, DestroyWindow);
                }
            }
            else if (_updaterHelper.IsPreviousAdminInstall())
            {
                _utility.CleanCommonDownloadedBinariesFolder();
                DestroyWindow?.Invoke();
            }
        }
        public bool ProcessMessage(IntPtr lParam)
        {
            return _silentUpdateStatus.ProcessMessage(lParam);
        }
        public void ShowUpdateDialog(string appList)
        {
            _mainPage.ShowUpdaterWizard(appList);
        }

        /// <summary>
        /// Reports DOWNLOADING while a download runs. It reports DOWNLOADED only when a download
        /// succeeded and no install is running or finished and no TrolleyExpress process exists;
        /// everything else is IDLE. Example: a finished download with TrolleyExpress.exe running
        /// reports IDLE.
        /// </summary>
        public SilentAuStatus GetStatus()
        {
            SilentAuStatus status = SilentAuStatus.IDLE;
            if (_silentUpdateStatus.IsSilentlyDownloading())
            {
                status = SilentAuStatus.DOWNLOADING;
            }
            else if (_silentUpdateStatus.IsSilentDownloadSuccessful())
            {
                if (_silentUpdateStatus.IsSilentlyInstalling() || _silentUpdateStatus.IsSilentInstallationSuccessful() || IsTrolleyExpressProcessRunning())
                {
                    status = SilentAuStatus.IDLE;
                }
                else
                {
                    status = SilentAuStatus.DOWNLOADED;
                }
            }
            return status;
        }

        /// <summary>
        /// Installs only if a silent download already succeeded; otherwise the request is ignored.
        /// </summary>
        public void ProceedFromSystray()
        {
            bool isDownloadReady = _silentUpdateStatus.IsSilentDownloadSuccessful();
            if (isDownloadReady)
            {
                // request from systray to install the Binaries
                StartManualAutoUpdateFlow(isDownloadReady, new Action(DestroyWindow), fromSystray: true, installNowFromSystray: true);
            }
        }

        /// <summary>
        /// Must be the first call, as it stores the close callback and window handle that the other
        /// paths use.
        /// </summary>
        public void Proceed(Func<bool> sendActiveAppList, Action closeWindow, IntPtr windowHandle)
        {
            _closeIpcWindow = closeWindow;
            _auWindowHandle = windowHandle;
            _mainPage.SetDelegateToGetListofApps(sendActiveAppList);
            RunSilentUpdate(new Action(DestroyWindow));
        }

        public void StartManualAutoUpdateFlow(bool isDownloadReady, Action destroyWindow, bool fromSystray = true, bool installNowFromSystray = false)
        {
            _mainPage.RunManualUpdateWizard(isDownloadReady, destroyWindow, fromSystray, installNowFromSystray);
        }

        /// <summary>
        /// GetProcessesByName expects a name without extension, so ".exe" is stripped; any running
        /// instance counts.
        /// </summary>
        private bool IsTrolleyExpressProcessRunning()
        {
            Process[] pname = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(_trolleyExpressExe));
            if (0 == pname.Length)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
