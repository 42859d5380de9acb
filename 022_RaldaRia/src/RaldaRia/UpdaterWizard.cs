/*
 * Builds the update wizard's modal dialogs on one shared layout, and drives the native helper from
 * the progress dialogs. A progress dialog starts a download or install in its Shown handler,
 * passing its own window handle. It then waits in WndProc for the helper's WM_COPYDATA result.
 * Reading that result sets DialogResult, which closes the modal dialog and returns to the
 * ShowDialog caller. Updates are chosen and reported as bit masks of updater ids: ids are OR-ed to
 * choose and AND-ed to test, and the other dialogs turn these masks into one text line per update.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using UpdaterServiceUtility;
using RaldaRia.Helpers;

namespace RaldaRia
{
    /// <summary>
    /// Common layout of the update wizard's dialogs: a heading, a read-only text, an optional progress bar and the
    /// accept and cancel buttons.
    /// </summary>
    public class UpdaterWizardDialog : Form
    {
        protected readonly MainPage parent;
        protected Label labelHeading = new Label();
        protected TextBox textBoxDetails = new TextBox();
        protected ProgressBar progressBar = new ProgressBar();
        public Button ButtonAccept = new Button();
        public Button ButtonCancel = new Button();

        /// <summary>
        /// Progress dialogs (showProgress true) hide both buttons, so they close only when code
        /// sets DialogResult. Other dialogs show Accept, and also Cancel unless showCancel is
        /// false.
        /// </summary>
        public UpdaterWizardDialog(MainPage parent, string heading, string acceptText, bool showProgress, bool showCancel = true)
        {
            this.parent = parent;
            this.Text = String.Format(UpdaterResources.UpdaterResource.DialogHeading, BrandingHelper.BrandingHelper.BrandName);
            this.ClientSize = new Size(480, 200);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            labelHeading.SetBounds(12, 10, 456, 24);
            labelHeading.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold);
            labelHeading.Text = heading;
            textBoxDetails.SetBounds(12, 40, 456, 80);
            textBoxDetails.Multiline = true;
            textBoxDetails.ReadOnly = true;
            textBoxDetails.ScrollBars = ScrollBars.Vertical;
            progressBar.SetBounds(12, 128, 456, 20);
            progressBar.Style = ProgressBarStyle.Marquee;
            progressBar.Visible = showProgress;
            ButtonAccept.SetBounds(252, 160, 104, 28);
            ButtonAccept.Text = acceptText;
            ButtonAccept.Visible = !showProgress;
            // Setting DialogResult on a form shown with ShowDialog closes it, and ShowDialog
            // returns that value.
            ButtonAccept.Click += (s, e) => DialogResult = DialogResult.OK;
            ButtonCancel.SetBounds(364, 160, 104, 28);
            ButtonCancel.Text = UpdaterResources.UpdaterResource.ButtonCancel;
            ButtonCancel.Visible = showCancel && !showProgress;
            ButtonCancel.Click += (s, e) => DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { labelHeading, textBoxDetails, progressBar, ButtonAccept, ButtonCancel });
            MainPage.ApplyBranding_UpdaterDialog(this, null, showProgress);
        }

        /// <summary>
        /// The native helper's download or install result, when the message is one.
        /// </summary>
        protected static bool ReadProgress(ref Message m, int kind, out NativeUpdaterHelper.UpdateProgress progress)
        {
            progress = default(NativeUpdaterHelper.UpdateProgress);
            // Any other message returns false, so the caller passes it on to base.WndProc.
            if (m.Msg != NativeUpdaterHelper.WM_COPYDATA)
            {
                return false;
            }
            var copyData = (WinApi.COPYDATASTRUCT)Marshal.PtrToStructure(m.LParam, typeof(WinApi.COPYDATASTRUCT));
            // dwData carries the result kind, download or install, so a dialog waiting for one
            // kind ignores the other.
            if (copyData.dwData.ToInt32() != kind)
            {
                return false;
            }
            progress = (NativeUpdaterHelper.UpdateProgress)Marshal.PtrToStructure(copyData.lpData, typeof(NativeUpdaterHelper.UpdateProgress));
            return true;
        }

        protected static string Describe(AVAILABLE_UPDATES update)
        {
            // For example, description "Agent" and version "2.1" give "Agent 2.1".
            return update.strShortDescription + " " + update.strVersion;
        }

        /// <summary>
        /// One line per update in the mask, marked by whether its id is in the done mask.
        /// </summary>
        protected static string[] Mark(AVAILABLE_UPDATES[] updates, int mask, int done)
        {
            // Null updates yield no lines. With ids 1, 2 and 4, mask 3 and done 1, the result is
            // two lines: the id-1 update with ✓ and the id-2 update with ✗, while id 4 is dropped
            // by the mask. A mask of -1 has every bit set and keeps every update.
            return (updates ?? new AVAILABLE_UPDATES[0]).Where(u => (u.iUpdaterId & mask) != 0).Select(u => Describe(u) + ((u.iUpdaterId & done) != 0 ? " ✓" : " ✗")).ToArray();
        }
    }

    /// <summary>
    /// Lists the updates that need installing and asks whether to get them.
    /// </summary>
    public class UpdateAvailableNotification : UpdaterWizardDialog
    {
        private readonly AVAILABLE_UPDATES[] updates;

        public UpdateAvailableNotification(MainPage parent, AVAILABLE_UPDATES[] updates, bool isManualUpdate)
            : base(parent, UpdaterResources.UpdaterResource.UpdatesAvailable, UpdaterResources.UpdaterResource.UpdateNow, false)
        {
            // A null array is replaced by an empty one, so the query below and
            // GetUpdaterIdsToBeInstalled never meet null.
            this.updates = updates ?? new AVAILABLE_UPDATES[0];
            textBoxDetails.Lines = this.updates.Where(u => u.bIsInstallRequired).Select(Describe).ToArray();
        }

        /// <summary>
        /// The OR of the ids of the updates that need installing.
        /// </summary>
        public int GetUpdaterIdsToBeInstalled()
        {
            // For example, required ids 1 and 4 give 5. With nothing required, the seed 0 is
            // returned, which selects no update.
            return updates.Where(u => u.bIsInstallRequired).Aggregate(0, (mask, u) => mask | u.iUpdaterId);
        }
    }

    /// <summary>
    /// Downloads the chosen updates through the native helper while showing progress.
    /// </summary>
    public class DownloadingUpdatesProgress : UpdaterWizardDialog
    {
        private int updaterMask;
        private int downloaded;

        public DownloadingUpdatesProgress(MainPage parent, AVAILABLE_UPDATES[] updates)
            : base(parent, UpdaterResources.UpdaterResource.DownloadingUpdates, string.Empty, true)
        {
            // The download starts only once the window is shown, so Handle exists to receive the
            // result message. updaterMask must already be set, which StartDownload does before
            // ShowDialog.
            Shown += (s, e) => NativeUpdaterHelper.DownloadUpdate(updaterMask, Handle);
        }

        /// <summary>
        /// OK once any chosen update is downloaded (the others are shown as failed later); otherwise Abort, after the
        /// error dialog.
        /// </summary>
        public DialogResult StartDownload(int updaterMask)
        {
            this.updaterMask = updaterMask;
            // This blocks until WndProc sets DialogResult. Closing the window instead returns
            // Cancel, which skips the error dialog.
            DialogResult result = ShowDialog();
            if (result == DialogResult.Abort)
            {
                new ErrorDialog(ERROR_TYPE.GALRETIA_ERROR_CHECKING_UPDATES, ERROR_DIAG_BUTTON_TYPE.NONE, ERROR_DIAG_BUTTON_TYPE.OK).ShowDialog();
            }
            return result;
        }

        public int GetSuccessfulDownloadInfo()
        {
            return downloaded;
        }

        /// <summary>
        /// The apps open in sessions, ';'-separated.
        /// </summary>
        public string GetActiveAppList()
        {
            return NativeUpdaterHelper.GetActiveAppList();
        }

        protected override void WndProc(ref Message m)
        {
            NativeUpdaterHelper.UpdateProgress progress;
            if (ReadProgress(ref m, NativeUpdaterHelper.DownloadProgressData, out progress))
            {
                // successMask holds the ids that downloaded. For example, chosen mask 5 with 1
                // back still gives OK, while 0 means nothing downloaded and gives Abort.
                downloaded = progress.successMask;
                DialogResult = downloaded != 0 ? DialogResult.OK : DialogResult.Abort;
                // Returning without calling base.WndProc consumes the message.
                return;
            }
            base.WndProc(ref m);
        }
    }

    /// <summary>
    /// Asks to close the listed apps and install.
    /// </summary>
    public class ReadyToInstall : UpdaterWizardDialog
    {
        public ReadyToInstall(MainPage parent, int downloadStatus, int updaterMask, string activeAppList)
            : base(parent, UpdaterResources.UpdaterResource.ReadyToInstall, UpdaterResources.UpdaterResource.CloseAndUpdate, false)
        {
            Set(activeAppList);
        }

        public void Set(string activeAppList)
        {
            // Null becomes empty and blank entries are dropped, so "App1;;App2;" gives two lines.
            textBoxDetails.Lines = (activeAppList ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    /// <summary>
    /// Asks to install the downloaded updates when no app is open.
    /// </summary>
    public class ReadyToInstall_Withoutapplist : UpdaterWizardDialog
    {
        /// <summary>
        /// The text stays empty until Set is called.
        /// </summary>
        public ReadyToInstall_Withoutapplist(MainPage parent, int downloadStatus, int updaterMask)
            : base(parent, UpdaterResources.UpdaterResource.ReadyToInstall, UpdaterResources.UpdaterResource.UpdateNow, false)
        {
        }

        /// <summary>
        /// Lists the chosen updates, marking those that failed to download.
        /// </summary>
        public void Set(int downloadStatus, int updaterMask)
        {
            // Uses the parent's AvailableUpdates filtered by updaterMask, with downloadStatus as
            // the done mask, so an id missing from downloadStatus is marked ✗.
            textBoxDetails.Lines = Mark(parent.AvailableUpdates, updaterMask, downloadStatus);
        }
    }

    /// <summary>
    /// Installs the downloaded updates through the native helper while showing progress.
    /// </summary>
    public class InstallProgress : UpdaterWizardDialog
    {
        private int updaterMask;
        private bool downloadFirst;
        /// <summary>
        /// This stays INSTALL_NONE unless an install result arrives. It becomes
        /// INSTALL_COMPLETED_FAILED when the download step returns nothing.
        /// </summary>
        private INSTALL_STATUS installStatus = INSTALL_STATUS.INSTALL_NONE;
        private int installed;
        private bool rebootRequired;

        public InstallProgress(MainPage parent, bool fromNotification = false)
            : base(parent, UpdaterResources.UpdaterResource.InstallingUpdates, string.Empty, true)
        {
            // Work starts only after the window has a handle. downloadFirst, read here, decides
            // whether the helper downloads first or installs straight away, so it must be set
            // before ShowDialog.
            Shown += (s, e) =>
            {
                if (downloadFirst)
                {
                    NativeUpdaterHelper.DownloadUpdate(updaterMask, Handle);
                }
                else
                {
                    NativeUpdaterHelper.InstallUpdates(updaterMask, Handle);
                }
            };
        }

        public void StartInstall(int updaterMask)
        {
            this.updaterMask = updaterMask;
            ShowDialog();
        }

        /// <summary>
        /// Installs the updates in the mask, downloading them first unless they are ready.
        /// </summary>
        public void UpdateWorkspace(int updaterMask, bool isDownloadReady)
        {
            // This is set before StartInstall because the Shown handler reads it once the dialog
            // opens.
            downloadFirst = !isDownloadReady;
            StartInstall(updaterMask);
        }

        public INSTALL_STATUS GetInstallStatus()
        {
            return installStatus;
        }

        public int GetSucessFulInstallInfo()
        {
            return installed;
        }

        public bool IsRebootRequired()
        {
            return rebootRequired;
        }

        protected override void WndProc(ref Message m)
        {
            NativeUpdaterHelper.UpdateProgress progress;
            if (ReadProgress(ref m, NativeUpdaterHelper.DownloadProgressData, out progress))
            {
                downloadFirst = false;
                if (progress.successMask == 0)
                {
                    installStatus = INSTALL_STATUS.INSTALL_COMPLETED_FAILED;
                    DialogResult = DialogResult.Abort;
                    return;
                }
                // Only the ids that downloaded are installed; for example, chosen 7 with 5 back
                // installs 5. The dialog stays open for the install result.
                NativeUpdaterHelper.InstallUpdates(progress.successMask, Handle);
                return;
            }
            if (ReadProgress(ref m, NativeUpdaterHelper.InstallProgressData, out progress))
            {
                // The helper's status integer is cast straight to INSTALL_STATUS. The dialog
                // closes with OK whatever the status, so callers check GetInstallStatus for
                // success.
                installStatus = (INSTALL_STATUS)progress.status;
                installed = progress.successMask;
                rebootRequired = progress.rebootRequired != 0;
                DialogResult = DialogResult.OK;
                return;
            }
            base.WndProc(ref m);
        }
    }

    /// <summary>
    /// Shows which updates were installed.
    /// </summary>
    public class InstallationResult : UpdaterWizardDialog
    {
        private bool rebootRequired;

        public InstallationResult(MainPage parent, AVAILABLE_UPDATES[] updates, int downloadStatus, int installStatus, bool isRebootRequired)
            : base(parent, string.Empty, UpdaterResources.UpdaterResource.ButtonOk, false, false)
        {
            // The Reboot button reboots as the toast's reboot action does.
            ButtonAccept.Click += (s, e) =>
            {
                // This handler is added after the base one, so DialogResult is already OK when the
                // reboot check runs. Without a pending reboot, the button just closes the dialog.
                if (rebootRequired)
                {
                    NativeUpdaterHelper.WriteUILog("Rebooting now.");
                    // shutdown with /r /t 0 restarts Windows at once.
                    System.Diagnostics.Process.Start("shutdown", "/r /t 0");
                }
            };
        }

        public void Set(AVAILABLE_UPDATES[] updates, int downloadStatus, int installStatus, bool isRebootRequired)
        {
            // Only the updates that needed installing are judged and listed.
            var required = (updates ?? new AVAILABLE_UPDATES[0]).Where(u => u.bIsInstallRequired).ToArray();
            // All is true on an empty list, so with no required updates the heading reads success.
            // For example, required ids 1 and 2 with installStatus 1 give false and the failure
            // heading, with ✓ for id 1 and ✗ for id 2.
            bool allInstalled = required.All(u => (u.iUpdaterId & installStatus) != 0);
            labelHeading.Text = allInstalled ? UpdaterResources.UpdaterResource.InstallationSucceeded : UpdaterResources.UpdaterResource.InstallationFailed;
            // Mask -1 keeps every required update.
            textBoxDetails.Lines = Mark(required, -1, installStatus);
            rebootRequired = isRebootRequired;
            // The same flag, stored above in rebootRequired, decides whether the click handler
            // reboots.
            ButtonAccept.Text = isRebootRequired ? UpdaterResources.UpdaterResource.Reboot : UpdaterResources.UpdaterResource.ButtonOk;
        }
    }
}
