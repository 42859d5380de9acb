/*
 * Runs the updater's check, download, install and silent-update paths in-process against a
 * Catalogue of entries, each given a number, GUID, version and file name. Installs are recorded as
 * GUID-named values under NativeUpdaterHelper.InstalledKey, and later checks consult those
 * records, so every test that installs removes its record through ForgetInstalled. The silent test
 * creates a message-only window on its own thread to receive the updater's WM_COPYDATA status. It
 * also links the notifier's folder into the catalogue so a toast can appear. Dialog tests click
 * buttons with PerformClick and read DialogResult.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using RaldaRia;
using RaldaRia.Helpers;
using RaldaRia.SilentAutoUpdate;
using Tests.UpdaterService;
using UpdaterServiceUtility;
using Xunit;

namespace Tests.RaldaRia
{
    /// <summary>
    /// Shares the updater collection, so it never overlaps the notifier or panel tests.
    /// </summary>
    [Collection("Updaters")]
    public class RaldaRiaTests
    {
        /// <summary>
        /// Deletes this GUID's install record; false avoids an exception when there is none, and a
        /// fresh GUID per test keeps runs apart.
        /// </summary>
        private static void ForgetInstalled(string guid)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(NativeUpdaterHelper.InstalledKey))
            {
                key.DeleteValue(guid, false);
            }
        }

        /// <summary>
        /// J022-02: the automatic check finds an update while the catalogue has a version not installed.
        /// </summary>
        [Fact]
        public void AutomaticCheckFindsTheCataloguesUpdate()
        {
            string guid = Guid.NewGuid().ToString();
            using (new Catalogue(Catalogue.Entry(1, guid, "2.0", "plugin.msi")))
            {
                // A version 2.0 entry whose GUID has no install record counts as an update.
                Assert.True(new MainPage().VerifyAndCheckForUpdates(false, false));
            }
            using (new Catalogue())
            {
                // An empty catalogue yields no update.
                Assert.False(new MainPage().VerifyAndCheckForUpdates(false, false));
            }
        }

        /// <summary>
        /// J022-03: the wizard's install step downloads and installs the chosen updates; a later check finds none.
        /// </summary>
        [Fact]
        public void InstallStepDownloadsAndInstallsSignedUpdates()
        {
            string guid = Guid.NewGuid().ToString();
            using (var catalogue = new Catalogue(Catalogue.Entry(1, guid, "2.0", "plugin.msi"), Catalogue.Entry(2, Guid.NewGuid().ToString(), "1.0", "unsigned.msi")))
            {
                // plugin.msi is added through AddFile, whereas unsigned.msi is a one-character
                // text file, so only the first can pass.
                catalogue.AddFile("plugin.msi");
                System.IO.File.WriteAllText(System.IO.Path.Combine(catalogue.Folder, "unsigned.msi"), "x");
                var page = new MainPage();
                page.VerifyAndCheckForUpdates(false, false);
                var install = new InstallProgress(page);

                // The install completes with GetSucessFulInstallInfo giving 1, though unsigned.msi
                // was listed too.
                install.UpdateWorkspace(3, false);

                Assert.Equal(INSTALL_STATUS.INSTALL_COMPLETED_SUCCESS, install.GetInstallStatus());
                Assert.Equal(1, install.GetSucessFulInstallInfo());
                // A catalogue holding only the installed entry now reports nothing to update,
                // because its GUID is recorded as installed.
                using (var only = new Catalogue(Catalogue.Entry(1, guid, "2.0", "plugin.msi")))
                {
                    Assert.False(new MainPage().VerifyAndCheckForUpdates(false, false));
                }
                // The record is removed so later tests see the plugin as not installed.
                ForgetInstalled(guid);
            }
        }

        /// <summary>
        /// J022-03: when one chosen download fails (unsigned), the wizard goes on with the one that downloaded and marks
        /// the failure; the updater's clean-up deletes the downloads.
        /// </summary>
        [Fact]
        public void WizardGoesOnWithWhatDownloaded()
        {
            using (var catalogue = new Catalogue(Catalogue.Entry(1, Guid.NewGuid().ToString(), "2.0", "plugin.msi"), Catalogue.Entry(2, Guid.NewGuid().ToString(), "1.0", "unsigned.msi")))
            {
                catalogue.AddFile("plugin.msi");
                System.IO.File.WriteAllText(System.IO.Path.Combine(catalogue.Folder, "unsigned.msi"), "x");
                var page = new MainPage();
                page.VerifyAndCheckForUpdates(false, false);
                // The download step and the ready-to-install page are driven directly, without the
                // wizard window around them.
                var download = new DownloadingUpdatesProgress(page, null);
                var ready = new ReadyToInstall_Withoutapplist(page, 0, 0);

                // StartDownload still returns OK even though one of the downloads fails.
                Assert.Equal(DialogResult.OK, download.StartDownload(3));
                ready.Set(download.GetSuccessfulDownloadInfo(), 3);

                // The page's single text box lists one line per chosen entry in catalogue order,
                // each ending in ✓ or ✗.
                string[] lines = ready.Controls.OfType<TextBox>().Single().Lines;
                Assert.Equal(1, download.GetSuccessfulDownloadInfo());
                Assert.EndsWith("✓", lines[0]);
                Assert.EndsWith("✗", lines[1]);
                // Clean-up removes the whole download folder.
                new UpdaterHelper().UpdaterCleanUp();
                Assert.False(System.IO.Directory.Exists(NativeUpdaterHelper.DownloadFolder));
            }
        }

        /// <summary>
        /// J022-04 (and J011-05), J022-07: a silent update for SelfService downloads and installs at once, shows the
        /// notifier's toast and closes the updater; the status reports what was installed.
        /// </summary>
        [Fact]
        public void SilentUpdateInstallsAndClosesTheUpdater()
        {
            string guid = Guid.NewGuid().ToString();
            // The toast is expected under the system temp folder. It is deleted first, so only
            // this run's toast can satisfy the check.
            string toast = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Toasts", "DradaDor.toast");
            using (var catalogue = new Catalogue(Catalogue.Entry(4, guid, "3.0", "silent.msi")))
            using (RegistryKey install = Registry.LocalMachine.CreateSubKey(RegistryValues.InstallKey))
            {
                catalogue.AddFile("silent.msi");
                // The updater runs in this process, so signing the test host's executable is what
                // lets the notifier's toast be shown.
                catalogue.Sign(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                // A symbolic link named Receiver in the catalogue folder points at the notifier's
                // build folder, so the notifier is found under the install folder set below.
                System.Diagnostics.Process.Start("ln", "-s \"" + System.IO.Path.GetDirectoryName(Catalogue.Program("001_DradaDor", "DradaDor.exe")) + "\" \"" + catalogue.Folder + "/Receiver\"").WaitForExit();
                install.SetValue("InstallFolder", catalogue.Folder);
                System.IO.File.Delete(toast);
                var status = new SilentUpdateStatus();
                // Set by the close callback that RunSilentUpdate receives.
                var closed = new ManualResetEvent(false);
                IntPtr window = IntPtr.Zero;
                // The window and its message loop live on one background thread, because a
                // window's messages are delivered to the thread that created it; IsBackground
                // keeps this thread from holding the process open.
                var loop = new Thread(() =>
                {
                    // Message 2 is WM_DESTROY, which posts WM_QUIT and so ends the GetMessage
                    // loop. For WM_COPYDATA the lParam, pointing to the sender's COPYDATASTRUCT,
                    // is handed to SilentUpdateStatus.ProcessMessage.
                    var windowClass = new WinApi.WNDCLASSEX { lpszClassName = "SilentTest" + guid, lpfnWndProc = (h, m, w, l) =>
                    {
                        if (m == 2)
                        {
                            WinApi.PostQuitMessage(0);
                        }
                        else if (m == NativeUpdaterHelper.WM_COPYDATA)
                        {
                            status.ProcessMessage(l);
                        }
                        return IntPtr.Zero;
                    } };
                    WinApi.RegisterClassEx(ref windowClass);
                    // HWND_MESSAGE as parent makes a message-only window, which receives sent
                    // messages but is never shown.
                    window = WinApi.CreateWindowEx(0, windowClass.lpszClassName, "", 0, 0, 0, 0, 0, WinApi.HWND_MESSAGE, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                    var msg = new WinApi.MSG();
                    // GetMessage returns 0 on WM_QUIT and -1 on error, so the loop ends in either
                    // case.
                    while (WinApi.GetMessage(ref msg, IntPtr.Zero, 0, 0) > 0)
                    {
                        WinApi.DispatchMessage(ref msg);
                    }
                }) { IsBackground = true };
                loop.Start();
                // Polls until the other thread has created the window, so that a real handle is
                // passed to the updater.
                while (window == IntPtr.Zero)
                {
                    Thread.Sleep(10);
                }
                var page = new MainPage();
                page.VerifyAndCheckForUpdates(false, true);

                // The updater gets the close callback, the window that receives its status, and
                // the status object that parses it.
                page.RunSilentUpdate(() => closed.Set(), window, status);

                // Waits up to 30 s for the updater to call its close callback.
                Assert.True(closed.WaitOne(30000));
                Assert.True(status.IsSilentInstallationSuccessful());
                // The count reported is 4, the same number the only catalogue entry carries.
                Assert.Equal(4, status.GetComponentsSuccessfullyInstalled());
                Assert.True(System.IO.File.Exists(toast));
                // Sending message 2 makes the window procedure post the quit message, which ends
                // the loop thread.
                WinApi.SendMessage(window, 2, 0, IntPtr.Zero);
                install.DeleteValue("InstallFolder");
                ForgetInstalled(guid);
            }
        }

        /// <summary>
        /// J022-06: the store-policy prompt answers Yes through its "follow the store" button, the result dialogs OK.
        /// </summary>
        [Fact]
        public void ErrorDialogButtonsGiveTheirResults()
        {
            // The store-policy dialog's second button is YES_FOLLOW_SF, and clicking it gives
            // DialogResult.Yes.
            using (var policy = new ErrorDialog(ERROR_TYPE.GALRETIA_SHOW_USING_STORE_FRONT_POLICY, ERROR_DIAG_BUTTON_TYPE.NO, ERROR_DIAG_BUTTON_TYPE.YES_FOLLOW_SF))
            using (var upToDate = new ErrorDialog(ERROR_TYPE.GALRETIA_UPDATER_SOFTWARE_UPTODATE, ERROR_DIAG_BUTTON_TYPE.NONE, ERROR_DIAG_BUTTON_TYPE.OK))
            {
                policy.Show();
                upToDate.Show();
                // Each click sets its form's DialogResult, read below while the forms are still
                // open.
                policy.SecondButton.PerformClick();
                upToDate.SecondButton.PerformClick();

                Assert.Equal(DialogResult.Yes, policy.DialogResult);
                Assert.Equal(DialogResult.OK, upToDate.DialogResult);
                // NONE as the first button type leaves that button hidden.
                Assert.False(upToDate.FirstButton.Visible);
            }
        }
    }
}
