/*
 * Drives the updater's user-facing flows over a native update helper. It queries available
 * updates, then either walks the user through notification, download, ready-to-install, install
 * and result dialogs, or downloads silently and installs later. The deferred install runs when a
 * monitoring service reports the Galrizo process inactive or its timer fires. The array of
 * available updates filled by VerifyAndCheckForUpdates is the shared state that later steps read;
 * each entry's iUpdaterId is a bit that is ORed into masks for download and install calls and
 * tested against the returned success masks. After installing, it sends per-update analytics,
 * launches a separate notification process with encoded toast data and writes a JSON status file.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RaldaRia.Helpers;
using UpdaterServiceUtility;
using UpdaterServiceUtility.Models;
using UpdaterServiceUtility.ProcessLaunch;
using Win32;
using System.IO;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Linq;
using System.Text;
using System.Diagnostics;
using RaldaRia.SilentAutoUpdate;
using Dazzle.AppMonitor.PluginInstall;
using Newtonsoft.Json;
using System.Collections.Generic;
using Analytics.Helpers;
using RaldaRia.CtxAnalytics;

namespace RaldaRia
{
    /// <summary>
    /// This class implements the IMainPage interface.
    /// </summary>
    public class MainPage : IMainPage
    {

        /// <summary>
        /// Win32 WM_SETICON message; ICON_SMALL and ICON_BIG are its wParam values selecting the
        /// title-bar icon and the Alt+Tab/taskbar icon, used by ApplyBranding_UpdaterDialog.
        /// </summary>
        const uint WM_SETICON = 0x0080;
        const int ICON_SMALL = 0;
        const int ICON_BIG = 1;

        /// <summary>
        /// Wizard dialogs created together in RunUpdaterWizard; the install progress and download
        /// progress dialogs are also recreated or lazily created by the manual wizard paths.
        /// </summary>
        private UpdateAvailableNotification m_UpdateAvaialbeNotificationDialog = null;
        private DownloadingUpdatesProgress m_DownloadingUpdateProgressDialog = null;
        private ReadyToInstall m_ReadyToInstallDialog = null;
        private ReadyToInstall_Withoutapplist m_ReadyToInstall_WithoutapplistDialog = null;
        private InstallProgress m_InstallProgressDialog = null;
        private InstallationResult installationResult = null;
        private CheckingForUpdates m_CheckingForUpdatesDialg = null;
        /// <summary>
        /// Poll service started only after a silent, non-FTU download; it calls back
        /// OnGALRIZOInactive or OnTimerElapsed, and both systray install-now and the inactive
        /// callback stop it before installing.
        /// </summary>
        private SilentAutoUpdateService monitoringService;
        private ErrorDialog errordiag = null;
        /// <summary>
        /// Set by RunManualUpdateWizard and read later by ShowUpdaterWizard, so the dialog's OK
        /// handler knows whether the payload is already downloaded.
        /// </summary>
        private bool isDownloadReady = false;
        private bool installNowFromSystray = false;
        private bool isSourceSystray = false;
        /// <summary>
        /// Copied from isCallFromSsp in VerifyAndCheckForUpdates; it switches silent mode to
        /// install immediately and changes the toast and the JSON install status.
        /// </summary>
        private bool isFTUPluginInstall = false;
        /// <summary>
        /// Upper-case markers matched against upper-cased installer names, so "ztna" or "Ztna" in a
        /// catalog name also matches.
        /// </summary>
        private string ZtnaInstallerName = "ZTNA";
        private string EpaInstallerName = "EPA";
        public MainPage()
        {
            // -1 marks "not yet checked"; the auto path only assigns the count when the native
            // helper reports at least one update.
            NativeUpdaterHelper.WriteUILog("MainPage():constructor to initialize mainpage");
            m_AvailableUpdates = null;
            m_iUpdaterCount = -1;
            analytics = new AutoUpdateAnalytics(NativeUpdaterHelper.IsPreviousAdminInstall(), Analytics.CtxAnalytics.GetAnalytics(), new UtilityDotNet.RegistryServices());
        }

        public bool IsZtnaUpdateAvailable()
        {
            // True when any update marked install-required has an installer name containing ZTNA
            // in any letter case; reads m_AvailableUpdates, so a check must have filled it first.
            var isZtnaRequired = m_AvailableUpdates.Any((AVAILABLE_UPDATES up) => (up.bIsInstallRequired) && up.strInstallerName.ToUpper().Contains(ZtnaInstallerName));
            NativeUpdaterHelper.WriteUILog(string.Format("is Ztna Update Available based on Catalog {0}", isZtnaRequired));
            return isZtnaRequired;
        }

        public bool IsEpaUpdateAvailable()
        {
            // Same test as the ZTNA check, for installer names containing EPA.
            var isEpaRequired = m_AvailableUpdates.Any((AVAILABLE_UPDATES up) => (up.bIsInstallRequired) && up.strInstallerName.ToUpper().Contains(EpaInstallerName));
            NativeUpdaterHelper.WriteUILog(string.Format("is Epa Update Available based on Catalog {0}", isEpaRequired));
            return isEpaRequired;
        }

        /// <summary>
        ///  This function verifies a digital signature of the update check message and makes a update check request.
        /// </summary>
        /// <param name="bIsManualUpdate">Flag if is manual o r auoto update.</param>
        /// <param name="isCallFromSsp">Flag if the check is made for a plugin install.</param>
        public bool VerifyAndCheckForUpdates(bool bIsManualUpdate, bool isCallFromSsp)
        {
            // Stored for later use by RunSilentUpdate,
            // ShowToastNotificationAfterAutoUpdateCompletion and WriteInstallStatusJson.
            isFTUPluginInstall = isCallFromSsp;
            // Starts as OK so the auto path, which shows no dialog, never triggers the manual
            // error branches below.
            DialogResult result = DialogResult.OK;
            m_bIsManualUpdate = bIsManualUpdate;
            bool updateAvailable = false;
            try
            {
                if (true == bIsManualUpdate)
                {
                    NativeUpdaterHelper.WriteUILog("VerifyAndCheckForUpdates::Manual Update is true. Start checking for updates. ");
                    // Manual mode delegates the network check to a modal dialog whose result (OK,
                    // Abort, Cancel or other) picks the message shown when no update is found.
                    m_CheckingForUpdatesDialg = new CheckingForUpdates();
                    m_CheckingForUpdatesDialg.TopMost = true;
                    result = m_CheckingForUpdatesDialg.StartCheckingForUpdates();
                    // The dialog returns the update count and hands back the update array through
                    // the out parameter.
                    m_iUpdaterCount = m_CheckingForUpdatesDialg.IsUpdateAvailable(out m_AvailableUpdates);
                }
                else
                {
                    NativeUpdaterHelper.WriteUILog("Auto update is enabled, calling the BootstrapUpdaterValidationImpl method.");
                    // A zero return from the bootstrap validation means success; any other value
                    // skips the query and leaves the count and array unchanged.
                    if (0 == NativeUpdaterHelper.BootstrapUpdaterValidationImpl())
                    {

                        int count = 0;
                        IntPtr updates = new IntPtr();
                        // First native call only reports how many updates exist, so the unmanaged
                        // buffer can be sized before the second call fills it.
                        NativeUpdaterHelper.IsUpdateAvailable(ref count, isCallFromSsp);
                        if (count > 0)
                        {
                            // Buffer size is count times one marshalled record; for example 3
                            // updates of 200 bytes each need 600 bytes.
                            updates = Marshal.AllocHGlobal(count * Marshal.SizeOf(typeof(AVAILABLE_UPDATES)));
                            NativeUpdaterHelper.GetAvailableUpdates(ref updates);
                            m_AvailableUpdates = new AVAILABLE_UPDATES[count];

                            //Parse contents of the pointer returned 
                            IntPtr Ptr = updates;
                            GC.KeepAlive(Ptr);
                            for (int iState = 0; iState < count; iState++)
                            {

                                AVAILABLE_UPDATES udtAvailableUpdate = new AVAILABLE_UPDATES();
                                int size = Marshal.SizeOf(typeof(AVAILABLE_UPDATES));
                                // Each record starts at base pointer plus size times index; with
                                // 200-byte records the third one (index 2) is read at offset 400.
                                // The overload used fills the freshly created instance.
                                Marshal.PtrToStructure((System.IntPtr)(Ptr + (size * iState)), udtAvailableUpdate);
                                m_AvailableUpdates[iState] = udtAvailableUpdate;

                            }
                            // The unmanaged buffer is released only after every record has been
                            // copied into managed objects.
                            Marshal.FreeHGlobal(updates);
                            m_iUpdaterCount = count;
                        }
                    }
                    else
                    {
                        NativeUpdaterHelper.WriteUILog("BootStrap validation failed.");
                    }

                }

                // A positive count is the only case reported to the caller as an available update;
                // zero or the -1 default leads to messages or logs instead.
                if (m_iUpdaterCount > 0)
                {
                    NativeUpdaterHelper.WriteUILog("MainPage.cs::VerifyAndCheckForUpdates( bool bIsManualUpdate, bool isCallFromSsp )::m_iUpdaterType > 0");
                    updateAvailable = true;
                }
                else
                {
                    NativeUpdaterHelper.WriteUILog("MainPage.cs::VerifyAndCheckForUpdates( bool bIsManualUpdate, bool isCallFromSsp )::m_iUpdaterType <= 0");
                    if (bIsManualUpdate)
                    {
                        NativeUpdaterHelper.WriteUILog("MainPage.cs::VerifyAndCheckForUpdates( bool bIsManualUpdate, bool isCallFromSsp )::m_iUpdaterType <= 0 && bIsManualUpdate==true ");
                        // OK with zero updates means the check succeeded and nothing is newer, so
                        // the up-to-date message is shown.
                        if ((0 == m_iUpdaterCount) && (DialogResult.OK == result))
                        {
                            NativeUpdaterHelper.WriteUILog("MainPage.cs::VerifyAndCheckForUpdates( bool bIsManualUpdate, bool isCallFromSsp )::m_iUpdaterType <= 0 && bIsManualUpdate==true && (0 == m_iUpdaterType && result == DialogResult.OK)");
                            errordiag = new ErrorDialog(ERROR_TYPE.GALRETIA_UPDATER_SOFTWARE_UPTODATE, ERROR_DIAG_BUTTON_TYPE.NONE, ERROR_DIAG_BUTTON_TYPE.OK);
                        }
                        else if ((0 == m_iUpdaterCount) && (DialogResult.Abort == result))
                        {
                            NativeUpdaterHelper.WriteUILog("MainPage.cs::VerifyAndCheckForUpdates: Could not establish secure connection to server to get info about available updates.");
                            errordiag = new ErrorDialog(ERROR_TYPE.GALRETIA_SERVER_NOT_REACHABLE, ERROR_DIAG_BUTTON_TYPE.NONE, ERROR_DIAG_BUTTON_TYPE.OK);
                        }
                        else if (DialogResult.Cancel == result)
                        {
                            NativeUpdaterHelper.WriteUILog("MainPage.cs::VerifyAndCheckForUpdates( bool bIsManualUpdate, bool isCallFromSsp )::m_iUpdaterType <= 0 && bIsManualUpdate==true && result == DialogResult.Cancel");
                        }
                        else
                        {
                            NativeUpdaterHelper.WriteUILog("MainPage.cs::VerifyAndCheckForUpdates( bool bIsManualUpdate, bool isCallFromSsp )::m_iUpdaterType <= 0 && bIsManualUpdate==true && !(result == DialogResult.Cancel)&& !(0 == m_iUpdaterType && result == DialogResult.OK)");
                            errordiag = new ErrorDialog(ERROR_TYPE.GALRETIA_ERROR_CHECKING_UPDATES, ERROR_DIAG_BUTTON_TYPE.NONE, ERROR_DIAG_BUTTON_TYPE.OK);
                        }
                        // The catch-all message is shown here; errordiag stays null only after
                        // Cancel.
                        if (errordiag != null)
                        {
                            errordiag.ShowDialog();
                        }
                    }
                    else if (0 == m_iUpdaterCount)
                    {
                        NativeUpdaterHelper.WriteUILog("Software is up-to date.");
                    }
                    else
                    {
                        NativeUpdaterHelper.WriteUILog("Problem Checking in update.");
                    }
                }
            }
            catch (Exception exc)
            {
                NativeUpdaterHelper.WriteUILog("Exception received in VerifyAndCheckForUpdates with message : " + exc.Message);
                throw exc;
            }

            return updateAvailable;
        }

        /// <summary>
        /// Builds a semicolon-separated list of short names for required ZTNA or EPA updates whose
        /// plugin is currently busy, so the ready-to-install dialogs can list them as apps to
        /// close. Returns an empty string on any exception.
        /// </summary>
        private string GetActivePluginNames()
        {
            try
            {
                var pluginNames = new Dictionary<string, string>();
                var updaterModules = m_AvailableUpdates.Where(up => up.bIsInstallRequired).Select(p => p).ToList();
                foreach (var updater in updaterModules)
                {
                    // A plugin counts only when its update is required and the native idle check
                    // says it is neither idle nor uninstalled.
                    if ((
                            updater.strInstallerName.ToUpper().Contains(ZtnaInstallerName) &&
                            !NativeMethods.IsZtnaIdleOrNotInstalled())
                        ||
                        (
                            updater.strInstallerName.ToUpper().Contains(EpaInstallerName) &&
                            !NativeMethods.IsEpaIdleOrNotInstalled()
                        ))
                    {
                        // Keyed by installer GUID, so duplicate catalog entries for one installer
                        // appear once; the name is the text before the first hyphen, e.g. "Agent -
                        // Plugin" becomes "Agent".
                        pluginNames[updater.strInstallerGuid] =  updater.strShortDescription.Split('-').First().Trim();
                    }
                }
                // Values are joined with ';', e.g. two busy plugins give "Agent;Access".
                string activePluginNames = string.Join(';'.ToString(), pluginNames.Values);
                NativeUpdaterHelper.WriteUILog("FTU plugin names to be shown in UI dialog: " + activePluginNames);
                return activePluginNames;
            }
            catch (Exception exc)
            {
                NativeUpdaterHelper.WriteUILog($"Error occurred while checking active plugins: {exc}");
                return string.Empty;
            }
        }

        /// <summary>
        /// This method start the Updater wizard process. Present the user choice to Update.
        /// </summary>
        public void RunUpdaterWizard()
        {
            // Runs the interactive chain notification, download, ready-to-install, install and
            // result, stopping at the first dialog that does not return OK.
            try
            {
                NativeUpdaterHelper.WriteUILog("Starting the updater wizard");
                // Locks the auto-update temp files before any dialog downloads into them.
                NativeUpdaterHelper.LockAutoUpdateTempFiles();
                m_UpdateAvaialbeNotificationDialog = new UpdateAvailableNotification(this, m_AvailableUpdates, m_bIsManualUpdate);
                m_DownloadingUpdateProgressDialog = new DownloadingUpdatesProgress(this, m_AvailableUpdates);
                m_InstallProgressDialog = new InstallProgress(this);
                // Default success dialog; it is replaced below if the up-to-date case is hit.
                errordiag = new ErrorDialog(ERROR_TYPE.GALRETIA_AUTOUPDATE_SUCCESS, ERROR_DIAG_BUTTON_TYPE.OK, ERROR_DIAG_BUTTON_TYPE.NONE);
                installationResult = new InstallationResult(this, m_AvailableUpdates, 0, 0, true);
                m_ReadyToInstallDialog = new ReadyToInstall(this, 0, 0, "");
                m_ReadyToInstall_WithoutapplistDialog = new ReadyToInstall_Withoutapplist(this, 0, 0);
                // The notification dialog computes the bit mask of update IDs the user is offered;
                // zero means nothing is required.
                int iUpdaterToBeDownloaded = m_UpdateAvaialbeNotificationDialog.GetUpdaterIdsToBeInstalled();
                NativeUpdaterHelper.WriteUILog("MainPage.cs::RunUpdaterWizard iUpdaterToBeDownloaded = " + iUpdaterToBeDownloaded.ToString());

                if (0 == iUpdaterToBeDownloaded)
                {
                    // Only a manual check tells the user they are up to date; an automatic check
                    // returns silently. This early return also skips recording the check time.
                    if (true == m_bIsManualUpdate)
                    {
                        NativeUpdaterHelper.WriteUILog("MainPage.cs::VerifyAndCheckForUpdates( bool bIsManualUpdate, bool isCallFromSsp )::m_iUpdaterType <= 0 && bIsManualUpdate==true && (0 == m_iUpdaterType && result == DialogResult.OK)");
                        errordiag = new ErrorDialog(ERROR_TYPE.GALRETIA_UPDATER_SOFTWARE_UPTODATE, ERROR_DIAG_BUTTON_TYPE.NONE, ERROR_DIAG_BUTTON_TYPE.OK);
                        errordiag.ShowDialog();
                    }
                    return;
                }
                DialogResult dlgResultUpdateAvailable = m_UpdateAvaialbeNotificationDialog.ShowDialog();

                if (DialogResult.OK == dlgResultUpdateAvailable)
                {
                    NativeUpdaterHelper.WriteUILog("Started download progress.");
                    // Download takes the same ID mask; its result replaces the notification
                    // result, so the chain continues only on OK.
                    dlgResultUpdateAvailable = m_DownloadingUpdateProgressDialog.StartDownload(iUpdaterToBeDownloaded);

                    if (DialogResult.OK == dlgResultUpdateAvailable)
                    {
                        NativeUpdaterHelper.WriteUILog("Download progress returns with result S_OK.");
                        // Bit mask of updates that downloaded successfully, passed later to the
                        // installer and the result dialog.
                        int uiDownloadStatus = m_DownloadingUpdateProgressDialog.GetSuccessfulDownloadInfo();
                        string activeAppList = m_DownloadingUpdateProgressDialog.GetActiveAppList();
                        string activePluginNames = GetActivePluginNames();
                        if (!string.IsNullOrWhiteSpace(activePluginNames))
                        {
                            // Plugin names are appended to the app list; Trim(';') below removes a
                            // leading or trailing separator, so an empty app list plus "Agent"
                            // becomes "Agent" rather than ";Agent".
                            activeAppList = activeAppList + ';' + activePluginNames;
                        }

                        activeAppList = activeAppList.Trim(';');
                        // With no apps or plugins to close, the simpler dialog showing download
                        // counts is used; otherwise the app list is shown.
                        if (string.IsNullOrWhiteSpace(activeAppList))
                        {
                            m_ReadyToInstall_WithoutapplistDialog.Set(uiDownloadStatus, iUpdaterToBeDownloaded);
                            dlgResultUpdateAvailable = m_ReadyToInstall_WithoutapplistDialog.ShowDialog();
                        }
                        else
                        {
                            m_ReadyToInstallDialog.Set(activeAppList);
                            dlgResultUpdateAvailable = m_ReadyToInstallDialog.ShowDialog();
                        }

                        if (DialogResult.OK == dlgResultUpdateAvailable)
                        {
                            NativeUpdaterHelper.WriteUILog("Starting the install progress dialog.");
                            InitializeUpdateInstall(uiDownloadStatus);
                            NativeUpdaterHelper.WriteUILog("Update installation task completed.");
                        }
                    }
                }
                // Reached whether the user accepted or declined, so any completed wizard run
                // updates the last-check time.
                NativeUpdaterHelper.SetUpdaterCheckTimeAsCurrentTime();
            }
            catch (Exception exc)
            {
                NativeUpdaterHelper.WriteUILog("Exception received in RunUpdaterWizard with message : " + exc.Message);
                throw exc;
            }
        }

        /// <summary>
        /// Runs the silent download on a thread-pool task and returns to the caller at once.
        /// Non-FTU downloads defer installation to the poll service callbacks.
        /// </summary>
        public void RunSilentUpdate(System.Action closeWindow, IntPtr silentUpdateStatusWindowHandle, ISilentUpdateStatus silentUpdateStatus)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // These fields are reused later by OnGALRIZOInactive and OnTimerElapsed, which
                    // run outside this task.
                    _silentUpdateStatus = silentUpdateStatus;
                    _silentUpdateStatusWindowHandle = silentUpdateStatusWindowHandle;
                    closeUpdater = closeWindow;
                    NativeUpdaterHelper.WriteUILog("Running silent Install");
                    m_iInstallerTobeUpdatedSilently = 0;
                    for (int i = 0; i < m_AvailableUpdates.Length; i++)
                    {
                        if (true == m_AvailableUpdates[i].bIsInstallRequired)
                        {
                            // ORs each required update's ID into one mask, e.g. required IDs 2 and
                            // 8 give 10; _numberOfUpdates counts them for the status object.
                            m_iInstallerTobeUpdatedSilently |= m_AvailableUpdates[i].iUpdaterId;
                            _numberOfUpdates++;
                        }
                    }
                    _silentUpdateStatus.SetNoOfUpdates(_numberOfUpdates);
                    // A zero mask means no update is required, so the updater window is closed
                    // without downloading.
                    if (m_iInstallerTobeUpdatedSilently == 0)
                    {
                        NativeUpdaterHelper.WriteUILog("Nothing new to download and install.");
                        closeUpdater();
                        return;
                    }
                    // The native download reports progress to the status window handle; the
                    // following wait blocks this task until the download event finishes.
                    NativeUpdaterHelper.DownloadUpdate(m_iInstallerTobeUpdatedSilently, _silentUpdateStatusWindowHandle);
                    silentUpdateStatus.WaitForDownloadEventToFinish();

                    if (!_silentUpdateStatus.IsSilentDownloadSuccessful())
                    {
                        NativeUpdaterHelper.WriteUILog("Failed to silently download");
                        closeUpdater();
                        return;
                    }
                    // FTU plugin installs are installed immediately, with toast and close, instead
                    // of waiting for the monitored process to go idle.
                    if (isFTUPluginInstall)
                    {
                        _silentUpdateStatus.SetNoOfUpdates(_numberOfUpdates);
                        NativeUpdaterHelper.InstallUpdates(m_iInstallerTobeUpdatedSilently,
                            _silentUpdateStatusWindowHandle);
                        _silentUpdateStatus.WaitForInstallEventToFinish();
                        var installSuccessStatus = _silentUpdateStatus.GetComponentsSuccessfullyInstalled();
                        ShowToastNotificationAfterAutoUpdateCompletion(installSuccessStatus, _silentUpdateStatus.IsRebootRequiredAfterInstallation());
                        closeUpdater();
                    }
                    else
                    {
                        // Records when the download completed, then starts polling; installation
                        // happens in OnGALRIZOInactive or via OnTimerElapsed.
                        SetLastDownloadTime();
                        monitoringService = SilentAutoUpdateService.GetInstance(OnGALRIZOInactive,
                            OnTimerElapsed, this);
                        monitoringService.StartPeriodicPollService();
                    }
                }
                catch (Exception exc)
                {
                    // Stops the process monitor so it is not left running after a failure.
                    ProcMonToNotifyAUInProgress.StopProcessMonitor();
                    NativeUpdaterHelper.WriteUILog("Exception while silently downloading with message :" + exc.Message);
                    throw exc;
                }
            });
        }

        /// <summary>
        /// This method start the install progress dialog to update the product.
        /// </summary>
        /// <param name="downloadStatus">Updaters downdload status.</param>
        private void InitializeUpdateInstall(int downloadStatus)
        {

            m_InstallProgressDialog.StartInstall(downloadStatus);
            int installStatus = m_InstallProgressDialog.GetSucessFulInstallInfo();
            bool isRebootRequired = m_InstallProgressDialog.IsRebootRequired();
            installationResult.Set(m_AvailableUpdates, downloadStatus, installStatus, isRebootRequired);
            installationResult.ShowDialog();
        }

        /// <summary>
        /// This method will exit the Application.
        /// </summary>
        public void Exit()
        {
            NativeUpdaterHelper.WriteUILog("MainPage.cs::Exit()");
            Application.Exit();
        }

        /// <summary>
        /// Applies branded icons to a dialog. Non-progress dialogs get 16px and 128px window icons
        /// via WM_SETICON plus a taskbar pin property; progress dialogs get the 32px icon as
        /// Form.Icon only when a picture box is supplied. Any exception is swallowed, leaving
        /// default icons.
        /// </summary>
        public static void ApplyBranding_UpdaterDialog(System.Windows.Forms.Form DialogObj, PictureBox picBox = null, bool bIsProgressDialog = false)
        {
            try
            {
                if (DialogObj != null)
                {
                    BrandingHelperUI.BrandingHelperUI BrandingHelperObj = BrandingHelperUI.BrandingHelperUI.GetBrandingHelperUI();
                    // The helper is initialised before images are requested.
                    BrandingHelperObj.Init("");
                    uint uiIconIndex = (uint)BrandingHelperUI.ImageIndex.BRANDED_ICON;
                    System.Drawing.Icon iThumbnailIcon = BrandingHelperObj.GetImage((int)uiIconIndex, 16, 16);
                    System.Drawing.Icon iNormalIcon = BrandingHelperObj.GetImage((int)uiIconIndex, 128, 128);

                    // Both sizes must load, or neither window icon is set.
                    if (iThumbnailIcon != null && iNormalIcon != null && !bIsProgressDialog)
                    {
                        NativeUpdaterHelper.SendMessage(DialogObj.Handle, WM_SETICON, ICON_SMALL, iThumbnailIcon.Handle);
                        NativeUpdaterHelper.SendMessage(DialogObj.Handle, WM_SETICON, ICON_BIG, iNormalIcon.Handle);
                    }

                    System.Drawing.Icon iDialogIcon = BrandingHelperObj.GetImage((int)uiIconIndex, 32, 32);

                    // The 32px icon fills the dialog's picture box when one is passed.
                    if (null != picBox && iDialogIcon != null)
                    {
                        picBox.Image = iDialogIcon.ToBitmap();
                        if(bIsProgressDialog)
                        {
                            DialogObj.Icon = iDialogIcon;
                        }
                    }
                    if (!bIsProgressDialog)
                    {
                        BrandingHelperObj.UpdatePinProperty(DialogObj.Handle, System.Diagnostics.Process.GetCurrentProcess().ProcessName);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Timer callback from the poll service; it opens the manual wizard with the download
        /// marked ready and not sourced from the systray, using the close callback saved by
        /// RunSilentUpdate.
        /// </summary>
        public void OnTimerElapsed()
        {
            NativeUpdaterHelper.WriteUILog("MainPage.cs::OnTimerElapsed called");
            RunManualUpdateWizard(true, closeUpdater, false);
        }

        /// <summary>
        /// Install callback for when the monitored Galrizo process is inactive. It uses the mask,
        /// window handle and status object stored by RunSilentUpdate, so it depends on that method
        /// having run first. Exceptions are only logged, and closeUpdater is then not invoked.
        /// </summary>
        public void OnGALRIZOInactive()
        {
            try
            {
                // Monitoring stops first so a further inactive or timer event cannot start a
                // second install.
                monitoringService?.StopMonitoring();
                NativeUpdaterHelper.WriteUILog("galrizo is inactive");
                // The process monitor runs only around the install and is stopped once the install
                // event finishes.
                ProcMonToNotifyAUInProgress.StartProcessMonitor();
                _silentUpdateStatus.SetNoOfUpdates(_numberOfUpdates);
                NativeUpdaterHelper.InstallUpdates(m_iInstallerTobeUpdatedSilently, _silentUpdateStatusWindowHandle);
                analytics.SetTimeElapsedAfterDownload();
                _silentUpdateStatus.WaitForInstallEventToFinish();
                ProcMonToNotifyAUInProgress.StopProcessMonitor();
                int installSuccessStatus = _silentUpdateStatus.GetComponentsSuccessfullyInstalled();
                // Analytics are flagged as silent, unlike the interactive path through
                // GetInstallStatusAndShowToast.
                SendAnalyticsEvent(installSuccessStatus, true);
                ShowToastNotificationAfterAutoUpdateCompletion(installSuccessStatus, _silentUpdateStatus.IsRebootRequiredAfterInstallation());
                closeUpdater();
            }
            catch (Exception exc)
            {
                NativeUpdaterHelper.WriteUILog("Exception while installing when Galrizo is inactive :" + exc.Message);
            }
        }

        /// <summary>
        /// Filled by VerifyAndCheckForUpdates and null until then; methods that read it assume a
        /// check has run.
        /// </summary>
        private AVAILABLE_UPDATES[] m_AvailableUpdates = null;
        internal AVAILABLE_UPDATES[] AvailableUpdates => m_AvailableUpdates;
        /// <summary>
        /// Update count from the last check: positive means updates, 0 means none, and -1 is the
        /// unchecked default set in the constructor.
        /// </summary>
        int m_iUpdaterCount = 0;
        bool m_bIsManualUpdate = false;
        /// <summary>
        /// Bit mask of update IDs downloaded in silent mode, kept for the deferred install.
        /// </summary>
        int m_iInstallerTobeUpdatedSilently = 0;
        ISilentUpdateStatus _silentUpdateStatus = null;
        private AutoUpdateAnalytics analytics;
        private IntPtr _silentUpdateStatusWindowHandle;
        int _numberOfUpdates = 0;
        public System.Action closeUpdater;
        /// <summary>
        /// Set by SetDelegateToGetListofApps; RunManualUpdateWizard shows its dialog only when this
        /// is set and returns false.
        /// </summary>
        private Func<bool> sendActiveAppsList;

        /// <summary>
        /// Entry point for the newer notification wizard. With the download ready and install-now
        /// from the systray, it installs without asking. Otherwise it checks for required updates
        /// when nothing is downloaded, then asks the delegate whether the wizard may be shown.
        /// </summary>
        public void RunManualUpdateWizard(bool isDownloadReady, System.Action closeWindow, bool fromSystray, bool installNowFromSystray = false)
        {
            try
            {
                this.isDownloadReady = isDownloadReady;
                isSourceSystray = fromSystray;
                NativeUpdaterHelper.WriteUILog("Starting the manual updater wizard");
                closeUpdater = closeWindow;
                this.installNowFromSystray = installNowFromSystray;
                if (isDownloadReady && this.installNowFromSystray)
                {
                    // Install-now stops the poll service so its callbacks cannot start another
                    // install in parallel.
                    monitoringService?.StopMonitoring();
                    // The progress dialog is created before UpdateWorkspace, which drives the
                    // install through it.
                    m_InstallProgressDialog = new InstallProgress(this, true);
                    NativeUpdaterHelper.WriteUILog("Updating the workspace when user has clicked install now from systray");
                    UpdateWorkspace(isDownloadReady);
                    GetInstallStatusAndShowToast();
                }
                else
                {
                    if (!isDownloadReady)
                    {
                        // check is any Update Available
                        int iUpdaterToBeDownloaded = GetUpdaterIdsToBeInstalled();
                        // A zero mask means nothing is required: the up-to-date dialog is shown
                        // and the window is closed.
                        if (iUpdaterToBeDownloaded == 0)
                        {
                            NativeUpdaterHelper.WriteUILog("Software is Up-to Date");
                            errordiag = new ErrorDialog(ERROR_TYPE.GALRETIA_UPDATER_SOFTWARE_UPTODATE, ERROR_DIAG_BUTTON_TYPE.NONE, ERROR_DIAG_BUTTON_TYPE.OK);
                            errordiag.ShowDialog();
                            closeUpdater?.Invoke();
                            return;
                        }
                    }

                    // If no delegate is set, or it returns true, the wizard is skipped and
                    // closeUpdater is not called here.
                    bool fCanShowUpdaterWizard = (sendActiveAppsList != null) && (sendActiveAppsList() == false);

                    if (fCanShowUpdaterWizard)
                    {
                        // Created lazily because this path can run without RunUpdaterWizard having
                        // built the dialogs.
                        if (null == m_DownloadingUpdateProgressDialog)
                        {
                            m_DownloadingUpdateProgressDialog = new DownloadingUpdatesProgress(this, m_AvailableUpdates);
                        }
                        string activeAppList = m_DownloadingUpdateProgressDialog.GetActiveAppList();
                        string activePluginNames = GetActivePluginNames();
                        if(!string.IsNullOrWhiteSpace(activePluginNames))
                        {
                            activeAppList = activeAppList + ';' + activePluginNames;
                        }

                        // Trim removes a stray separator when one of the two lists is empty.
                        activeAppList = activeAppList.Trim(';');
                        NativeUpdaterHelper.WriteUILog("ActiveApps: " + activeAppList);
                        ShowUpdaterWizard(activeAppList);
                    }
                }
            }
            catch (Exception exc)
            {
                NativeUpdaterHelper.WriteUILog("Exception received in RunUpdaterWizard with message : " + exc.Message);
                throw exc;
            }
        }

        /// <summary>
        /// Shows the notification with the app list. OK downloads if needed, installs and then
        /// shows the toast; any other result just closes the updater. The analytics event records
        /// whether the request came from the systray.
        /// </summary>
        public void ShowUpdaterWizard(string activeAppList = "")
        {
            NativeUpdaterHelper.WriteUILog("Showing the new AutoUpdate Notification activeAppList = " + activeAppList);
            analytics.SendAutoUpdateNotificatonSourceEvent(isSourceSystray);
            AutoUpdateNotification dialog = new AutoUpdateNotification(this);
            // Replaces the progress dialog before showing, so UpdateWorkspace uses a fresh
            // instance.
            m_InstallProgressDialog = new InstallProgress(this, true);
            dialog.UpdateAppsList(activeAppList);
            // Show Diag Box
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                NativeUpdaterHelper.WriteUILog("User has accepted to Update the workspace, updating the workspace");
                UpdateWorkspace(isDownloadReady);
                GetInstallStatusAndShowToast();
            }
            else
            {
                closeUpdater?.Invoke();
            }
        }

        /// <summary>
        /// Passes the required-update mask to the progress dialog. isDownloadReady tells it whether
        /// the payload is already downloaded; when it is, the analytics time since download is
        /// recorded first.
        /// </summary>
        private void UpdateWorkspace(bool isDownloadReady)
        {
            NativeUpdaterHelper.WriteUILog("Download and Update workspace");
            int updatersToBeInstalled = GetUpdaterIdsToBeInstalled();
            if (isDownloadReady)
            {
                analytics.SetTimeElapsedAfterDownload();
            }
            m_InstallProgressDialog.UpdateWorkspace(updatersToBeInstalled, isDownloadReady);
        }

        private void GetInstallStatusAndShowToast()
        {
            // Only completed-success and completed-failed states produce analytics and a toast;
            // any other state skips them. The window is closed in every case.
            INSTALL_STATUS installStatus = m_InstallProgressDialog.GetInstallStatus();
            if (installStatus.Equals(INSTALL_STATUS.INSTALL_COMPLETED_FAILED) ||
                installStatus == INSTALL_STATUS.INSTALL_COMPLETED_SUCCESS)
            {
                int successfulInstall = m_InstallProgressDialog.GetSucessFulInstallInfo();
                SendAnalyticsEvent(successfulInstall, false);
                ShowToastNotificationAfterAutoUpdateCompletion(successfulInstall, m_InstallProgressDialog.IsRebootRequired());
            }
            closeUpdater?.Invoke();
        }

        public void SetDelegateToGetListofApps(Func<bool> sendActiveAppList)
        {
            sendActiveAppsList = sendActiveAppList;
        }

        /// <summary>
        /// ORs the iUpdaterId of each required update, e.g. required IDs 1 and 4 with optional ID 2
        /// give 5; an empty array returns 0.
        /// </summary>
        private int GetUpdaterIdsToBeInstalled()
        {
            int iUpdaterToBeDownloaded = 0;
            //Create the Updater ids which needs to updated in a silent mode. 
            if (m_AvailableUpdates.Length > 0)
            {
                foreach (AVAILABLE_UPDATES updaterObj in m_AvailableUpdates)
                {
                    if (updaterObj.bIsInstallRequired)
                    {
                        iUpdaterToBeDownloaded |= updaterObj.iUpdaterId;
                    }
                }
            }
            return iUpdaterToBeDownloaded;
        }

        /// <summary>
        /// Builds toast data and launches DradaDor.exe from the receiver folder in the logged-in
        /// user's context, then writes the JSON status. If the executable is missing it returns
        /// before writing JSON; errors are logged only.
        /// </summary>
        private void ShowToastNotificationAfterAutoUpdateCompletion(int successfulInstall, bool isRebootRequired)
        {
            NativeUpdaterHelper.WriteUILog (string.Format("Updates install successful: {0}, is reboot required: {1}", successfulInstall, isRebootRequired));
            try
            {
                var updaterModules = m_AvailableUpdates.Where((AVAILABLE_UPDATES update) => update.bIsInstallRequired).ToList();
                // An update failed when its ID bit is absent from the success mask, e.g. required
                // IDs 1 and 2 with success mask 1 gives 2 & 1 = 0, so the failure text is used.
                var text = updaterModules.Any((AVAILABLE_UPDATES update) => (update.iUpdaterId & successfulInstall) == 0)
                    ? UpdaterResources.UpdaterResource.AdditionalSoftwareInstallFailure
                    : UpdaterResources.UpdaterResource.AdditionalSoftwareInstallSuccess;
                // A reboot-required install offers a Reboot button; otherwise the button opens the
                // workspace, with the brand name inserted into the text.
                var buttonAction = isRebootRequired ? ButtonAction.OkOpenGalrizoReboot : ButtonAction.OkSSP;
                var buttonText = isRebootRequired ? UpdaterResources.UpdaterResource.Reboot : string.Format(UpdaterResources.UpdaterResource.OpenWorkspace, BrandingHelper.BrandingHelper.BrandName);
                var anyUpdateFailed = updaterModules.Any((AVAILABLE_UPDATES update) => (update.iUpdaterId & successfulInstall) == 0);

                // For handling FTU UserLogin scenario, we have moved showing popup after install
                // to WsaAppInstaller. Therefore, we will skip failure popup if there are no errors.
                bool fCanShowNotification = anyUpdateFailed || (isFTUPluginInstall && !isRebootRequired);
                var notificationData = NotificationDataProcessing.EncodeNotificationData(UpdaterResources.UpdaterResource.AdditionalSoftwareInstallComplete, text, buttonText, buttonAction, false, fCanShowNotification, UpdaterResources.UpdaterResource.KnowMore, ButtonAction.KnowMorePluginInfo);
                string notificationProcessPath = Path.Combine(new RegistryValues().GetReceiverFolderPath(), "DradaDor.exe");
                if (!File.Exists(notificationProcessPath))
                {
                    NativeUpdaterHelper.WriteUILog("NotificationProcessPath does not exist: " + notificationProcessPath);
                    return;
                }
                var processLaunched = LaunchProcess.LaunchProcessInLoggedInUserContext(notificationProcessPath, notificationData);
                NativeUpdaterHelper.WriteUILog($"NotificationProcess with text: {text}, buttonText: {buttonText}, anyUpdateFailed: {anyUpdateFailed} launched successfully: {processLaunched}.");
                WriteInstallStatusJson(successfulInstall, isRebootRequired);
            }
            catch (Exception exc)
            {
                NativeUpdaterHelper.WriteUILog("Error occurred while launching NotificationProcess: " + exc.ToString());
            }
        }

        /// <summary>
        /// Sends one status event per required update, using the short name, its old version and
        /// whether its bit is set in installStatus; the flag tells silent from interactive
        /// installs. Exceptions are logged only.
        /// </summary>
        private void SendAnalyticsEvent(int installStatus, bool isAUSilent)
        {
            try
            {
                var updaterModules = m_AvailableUpdates.Where((AVAILABLE_UPDATES update) => update.bIsInstallRequired).ToList();
                updaterModules.ForEach(update =>
                {
                    analytics.SendAutoUpdateStatusEvent(update.strShortDescription.Split('-').First().Trim(), update.strOldVersion, (update.iUpdaterId & installStatus) != 0, isAUSilent);
                });
            }
            catch (Exception exc)
            {
                NativeUpdaterHelper.WriteUILog("Exception in sending the event to GA " + exc.Message);
            }
        }

        /// <summary>
        /// Stores a minute count measured from DateTime.MinValue as a DWORD named
        /// LastDownloadTimeInMin. It uses HKLM for a previous admin install and HKCU otherwise;
        /// failures are logged only.
        /// </summary>
        private void SetLastDownloadTime()
        {
            NativeUpdaterHelper.WriteUILog("Setting the Last Download time");
            double filetime = (DateTime.Now - DateTime.MinValue).TotalMinutes;
            bool isPreviousAdminInstall = NativeUpdaterHelper.IsPreviousAdminInstall();
            try
            {
                using (RegistryKey key = isPreviousAdminInstall ? Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Obrotro") : Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Obrotro"))
                {
                    if (key != null)
                    {
                        key.SetValue("LastDownloadTimeInMin", filetime, RegistryValueKind.DWord);
                    }
                }
            }
            catch (Exception exc)
            {
                NativeUpdaterHelper.WriteUILog("Exception in setting the Last Download time " + exc.Message);
            }
        }

        /// <summary>
        /// Writes ObrotroPluginInstallInfo.json listing each required update with GUID, version,
        /// UTC time, catalog short name, status and, when configured, its app-config plugin name,
        /// plus the reboot flag. Admin installs write to the Program Files Obrotro location and
        /// others to the temp folder.
        /// </summary>
        internal void WriteInstallStatusJson(int successfulInstall, bool isRebootRequired)
        {
            try
            {
                List<Installer> installers = new List<Installer>();
                UtilityDotNet.GALRIZOHelper receiverHelper = new UtilityDotNet.GALRIZOHelper();
                var updaterModules = m_AvailableUpdates.Where((AVAILABLE_UPDATES update) => update.bIsInstallRequired).ToList();
                // App-config plugin entries are matched to updates by GUID, ignoring case.
                List<AutoUpdatePluginSettings> autoUpdatePlugins = GetAutoUpdatePluginListFromAppConfig();
                foreach (var update in updaterModules)
                {
                    // A set bit means installed: FTU installs record INSTALLED_IN_USER_CONTEXT and
                    // other installs record UNKNOWN; a clear bit records FAILED.
                    var pluginInstallStatus = (update.iUpdaterId & successfulInstall) != 0;
                    var autoUpdatePluginSettings = autoUpdatePlugins.FirstOrDefault(au => au.PluginId.Equals(update.strInstallerGuid, StringComparison.OrdinalIgnoreCase));
                    var installerInfo = new Installer()
                    {
                        Id = update.strInstallerGuid,
                        InstallerVersion = update.strVersion,
                        InstallTime = DateTime.UtcNow,
                        NameInCatalog = update.strShortDescription.Split('-').First().Trim(),
                        InstallStatus = pluginInstallStatus ?
                        (isFTUPluginInstall ? InstallStatus.INSTALLED_IN_USER_CONTEXT : InstallStatus.UNKNOWN) :
                        InstallStatus.FAILED,
                        NameInAppConfig = !string.IsNullOrWhiteSpace(autoUpdatePluginSettings?.PluginName) ? autoUpdatePluginSettings.PluginName : string.Empty,
                    };
                    installers.Add(installerInfo);
                }
                var autoUpdateStatusInfo = new PluginInstallInfo
                {
                    Installers = installers,
                    RebootRequired = isRebootRequired
                };
                var autoUpdateStatusInfoJson = Newtonsoft.Json.JsonConvert.SerializeObject(autoUpdateStatusInfo);
                bool isPreviousAdminInstall = NativeUpdaterHelper.IsPreviousAdminInstall();
                string pluginInfoPath = Path.Combine(isPreviousAdminInstall ? receiverHelper.GetProgramFilesObrotroLocation() : Path.GetTempPath(), "ObrotroPluginInstallInfo.json");
                // WriteAllText replaces any existing file, so only the latest install is recorded.
                File.WriteAllText(pluginInfoPath, autoUpdateStatusInfoJson);
                NativeUpdaterHelper.WriteUILog("Plugin info successfully written to " +
                        pluginInfoPath + ".");
            }
            catch (Exception exc)
            {
                NativeUpdaterHelper.WriteUILog($"Error occurred while writing plugin install status info: {exc}");
            }
        }

        /// <summary>
        /// Reads the AutoUpdatePluginsSettings JSON from the AutoUpdate section of the local-hive
        /// settings, initialised from the running executable's folder. A non-zero error code or any
        /// exception yields an empty list.
        /// </summary>
        private List<AutoUpdatePluginSettings> GetAutoUpdatePluginListFromAppConfig()
        {
            List<AutoUpdatePluginSettings> autoUpdatePlugins = new List<AutoUpdatePluginSettings>();
            Settings.CtxSettings.GetSettings().Init(Directory.GetParent(Process.GetCurrentProcess().MainModule.FileName).FullName, (uint)Settings.CtxSettings.Hive.Local);
            var customizationSettings = new Settings.CtxSettingsStub();

            try
            {
                var (errorCode, strAutoUpdatePluginSettings) = customizationSettings.GetString((uint)Settings.CtxSettings.Hive.Local, "AutoUpdate", "AutoUpdatePluginsSettings");
                if (errorCode != 0)
                {
                    NativeUpdaterHelper.WriteUILog($"Auto update plugin settings not found in app config settings, error code: {errorCode}.");
                    return autoUpdatePlugins;
                }

                return JsonConvert.DeserializeObject<List<AutoUpdatePluginSettings>>(strAutoUpdatePluginSettings);
            }
            catch (Exception exc)
            {
                NativeUpdaterHelper.WriteUILog($"Error occured while fetching auto-update app config settings: {exc}");
                return autoUpdatePlugins;
            }
        }
    }
}
