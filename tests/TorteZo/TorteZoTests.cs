/*
 * Tests for the TorteZo updater and its silent-update pieces, using three approaches. One test
 * starts the updater executable against a Catalogue and reads its log. Others write registry
 * values and then check either what the updater wrote or what the helpers decide. The last two
 * post WM_COPYDATA payloads to the IPC window and to SilentUpdate and compare the status replies.
 * The "Updaters" collection keeps these tests from running alongside the service tests, which use
 * the same machine keys and processes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using RaldaRia;
using RaldaRia.SilentAutoUpdate;
using TorteZo;
using Tests.UpdaterService;
using UpdaterServiceUtility;
using UpdaterServiceUtility.Models;
using Xunit;

namespace Tests.TorteZo
{
    [Collection("Updaters")]
    public class TorteZoTests
    {
        /// <summary>
        /// Admin switches land under this key. AdminSwitchesAreWrittenToThePolicyKey deletes it
        /// only after its assertions pass.
        /// </summary>
        private const string PolicyKey = @"Software\Obrotro\ICA Client\AutoUpdate\Commandline Policy";
        private const string UserPolicy = @"Software\Obrotro\ICA Client\AutoUpdate\User Policy";
        private static readonly string Updater = Catalogue.Program("011_TorteZo", "TorteZo.exe");

        /// <summary>
        /// J011-01, J011-04, J022-01: started from the tray, the updater checks with its progress dialog and reports
        /// "up to date" for an empty catalogue, or offers the catalogue's update.
        /// </summary>
        [Theory]
        [InlineData(false, "(0 == m_iUpdaterType && result == DialogResult.OK)")]
        [InlineData(true, "RunUpdaterWizard iUpdaterToBeDownloaded = 1")]
        public void TrayCheckReportsWhatTheCatalogueHolds(bool withUpdate, string logLine)
        {
            // With withUpdate, the catalogue holds one entry. The expected log line is then the
            // wizard being asked to download one updater. Without it, the check ends on an OK
            // result with updater type 0.
            using (var catalogue = withUpdate ? new Catalogue(Catalogue.Entry(1, Guid.NewGuid().ToString(), "9.0", "a.msi")) : new Catalogue())
            using (var updater = catalogue.Start(Updater, "fromsystray"))
            {
                // The log is read from the Logs folder inside the catalogue folder. The assertions
                // run on the text WaitFor returned, so killing the process afterwards cannot
                // change them.
                string log = Catalogue.WaitFor(Path.Combine(catalogue.Folder, "Logs", "UIObrotroAutoUpdate.log"), logLine);
                updater.Kill();
                Assert.Contains("Start checking for updates", log);
                Assert.Contains(logLine, log);
            }
        }

        /// <summary>
        /// J011-02, J003-02: an admin's switches go to the command-line policy key, and the updater stops; the service
        /// reads them as its auto-update state and channel.
        /// </summary>
        [Fact]
        public void AdminSwitchesAreWrittenToThePolicyKey()
        {
            using (var catalogue = new Catalogue())
            using (var updater = catalogue.Start(Updater, "/AutoUpdateCheck=disabled /aurolloutpriority=fast /deferupdatecount=3 /autoupdatestream=ltsr"))
            {
                // A switch-only start is expected to exit within 60 seconds. If it doesn't, the
                // test fails before it looks at the key.
                Assert.True(updater.WaitForExit(60000));
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PolicyKey))
                {
                    // The values are compared as strings, so the updater must store text: a DWORD
                    // would come back as an int and not match. For example,
                    // AutoUpdateCheck=disabled must yield Enable "false", and deferupdatecount=3
                    // must yield DeferUpdate-Count "3".
                    Assert.Equal("false", key.GetValue("Enable"));
                    Assert.Equal("true", key.GetValue("Banned"));
                    Assert.Equal("0", key.GetValue("BucketId"));
                    Assert.Equal("3", key.GetValue("DeferUpdate-Count"));
                }
                // The real UpdateValidator reads the key just written, with IntPtr.Zero as the
                // policy info. The channel comes back as an ANSI string pointer, so the lowercase
                // ltsr switch is expected to read back as "LTSR".
                var service = new global::UpdaterService.Helpers.UpdateValidator();
                Assert.Equal(AUTOUPDATE_STATE.AUTOUPDATE_DISABLED, service.GetAutoUpdateState(IntPtr.Zero));
                Assert.Equal("LTSR", Marshal.PtrToStringAnsi(service.GetSelectedUpdaterChannel()));
                Registry.LocalMachine.DeleteSubKeyTree(PolicyKey, false);
            }
        }

        /// <summary>
        /// J011-03: the store-policy prompt is asked while the primary store (the client's account) publishes a policy,
        /// whatever another store publishes, until the user hands the choice to the admin.
        /// </summary>
        [Fact]
        public void StorePolicyPromptFollowsThePublishedPolicy()
        {
            // The "N" format gives the id without dashes. A sibling site ending in "-other"
            // publishes "auto", but CurrentAccount names only the bare id. The first check being
            // false therefore shows that another store's policy is ignored.
            string id = Guid.NewGuid().ToString("N"), site = @"Software\Obrotro\Dazzle\Sites\" + id;
            Registry.CurrentUser.CreateSubKey(site + "-other").SetValue("AutoUpdatePolicy", "auto");
            Registry.CurrentUser.CreateSubKey(@"Software\Obrotro\Dazzle").SetValue("CurrentAccount", id);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(site))
            {
                // The primary store now has a configUrl but no AutoUpdatePolicy, so no prompt is
                // expected. Publishing "auto" on it turns the prompt on.
                key.SetValue("configUrl", "http://127.0.0.1:1/Obrotro/Store/discovery");
                Assert.False(new UpdaterHelper().IsShowSFPolicyPopUp());
                key.SetValue("AutoUpdatePolicy", "auto");
                Assert.True(new UpdaterHelper().IsShowSFPolicyPopUp());
                // UseAdmin "True" under the user policy key turns the prompt off again, even
                // though the primary store still publishes a policy.
                Registry.CurrentUser.CreateSubKey(UserPolicy).SetValue("UseAdmin", "True");
                Assert.False(new UpdaterHelper().IsShowSFPolicyPopUp());
            }
            // These removals run only if every assertion above passed.
            Registry.CurrentUser.DeleteSubKeyTree(site);
            Registry.CurrentUser.DeleteSubKeyTree(site + "-other");
            Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Dazzle", true).DeleteValue("CurrentAccount");
            Registry.CurrentUser.DeleteSubKeyTree(UserPolicy);
        }

        /// <summary>
        /// This stub records the handle and close callback that Proceed receives, so the test can
        /// message the window and end its loop. GetStatus always answers DOWNLOADED, giving the
        /// reply a known value.
        /// </summary>
        private class Status : ISilentUpdate
        {
            public IntPtr Window;
            public Action Close;
            public void Proceed(Func<bool> sendActiveAppList, Action closeWindow, IntPtr auHandle) { Window = auHandle; Close = closeWindow; }
            public void ShowUpdateDialog(string appList = "") { }
            public void StartManualAutoUpdateFlow(bool isDownloadReady, Action destroyWindow, bool fromSystray = true, bool installNowFromSystray = false) { }
            public SilentAuStatus GetStatus() => SilentAuStatus.DOWNLOADED;
            public void ProceedFromSystray() { }
            public bool ProcessMessage(IntPtr lParam) => false;
        }

        /// <summary>
        /// J011-06: the "TorteZo" message window answers a tray observer's registration with the silent update status
        /// and ends its loop when the update closes it.
        /// </summary>
        [Fact]
        public void MessageWindowAnswersTheTrayWithTheStatus()
        {
            var silentUpdate = new Status();
            // IpcWindow is not public, so it is built by reflection from the assembly that holds
            // SilentUpdate, passing two names and the stub.
            object window = Activator.CreateInstance(typeof(SilentUpdate).Assembly.GetType("TorteZo.IpcWindow"), "TorteZoTest", "TorteZoTest", silentUpdate);
            bool created = false;
            // The thread ends only when Create returns, which the test expects to happen after
            // Close. Create's result is kept in created.
            var loop = new System.Threading.Thread(() => created = (bool)window.GetType().GetMethod("Create").Invoke(window, null)) { IsBackground = true };
            loop.Start();
            // Proceed sets Window, so polling it waits until the window exists and has a handle to
            // target.
            while (silentUpdate.Window == IntPtr.Zero)
            {
                System.Threading.Thread.Sleep(10);
            }
            IntPtr copyData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinApi.COPYDATASTRUCT)));
            // The payload carries dwData 5, cbData 1 and no lpData. Only the reply is checked, not
            // any data read back.
            Marshal.StructureToPtr(new WinApi.COPYDATASTRUCT { dwData = new IntPtr(5), cbData = 1 }, copyData, false);

            // SendMessage waits for the window procedure, so status is that procedure's return
            // value, and copyData stays in use until the call returns.
            IntPtr status = WinApi.SendMessage(silentUpdate.Window, NativeUpdaterHelper.WM_COPYDATA, 100, copyData);
            // Close is the callback the window handed to Proceed, and it is what ends the loop on
            // the other thread.
            silentUpdate.Close();

            Marshal.FreeHGlobal(copyData);
            Assert.True(loop.Join(10000));
            Assert.True(created);
            // The reply must equal the stub's DOWNLOADED cast to int.
            Assert.Equal((int)SilentAuStatus.DOWNLOADED, status.ToInt32());
        }

        /// <summary>
        /// J011-05: the silent update reports DOWNLOADING, then DOWNLOADED once the helper's download result arrives.
        /// </summary>
        [Fact]
        public void SilentUpdateStatusFollowsTheDownload()
        {
            var status = new SilentUpdateStatus();
            // The status object is shared. The waiting thread blocks in
            // WaitForDownloadEventToFinish until ProcessMessage delivers the download result
            // below.
            var silentUpdate = new SilentUpdate(new MainPage(), new UpdaterHelper(), new Utility(), status, true, UPDATE_TYPE.APPRECEIVER);
            var waiting = new System.Threading.Thread(status.WaitForDownloadEventToFinish);
            waiting.Start();
            // Polling stops GetStatus from being read before the waiting thread has marked the
            // download as in progress.
            while (!status.IsSilentlyDownloading())
            {
                System.Threading.Thread.Sleep(10);
            }
            Assert.Equal(SilentAuStatus.DOWNLOADING, silentUpdate.GetStatus());

            int size = Marshal.SizeOf(typeof(NativeUpdaterHelper.UpdateProgress));
            IntPtr progress = Marshal.AllocHGlobal(size);
            IntPtr copyData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinApi.COPYDATASTRUCT)));
            // The progress record reports DOWNLOAD_COMPLETED with successMask 1. It is wrapped in
            // a COPYDATASTRUCT whose dwData is DownloadProgressData, whose cbData is the record's
            // size and whose lpData points to the record, as a window procedure's lParam would.
            Marshal.StructureToPtr(new NativeUpdaterHelper.UpdateProgress { status = (int)DOWNLOAD_STATUS.DOWNLOAD_COMPLETED, successMask = 1 }, progress, false);
            Marshal.StructureToPtr(new WinApi.COPYDATASTRUCT { dwData = new IntPtr(NativeUpdaterHelper.DownloadProgressData), cbData = size, lpData = progress }, copyData, false);
            Assert.True(silentUpdate.ProcessMessage(copyData));
            // Both blocks are freed only after ProcessMessage returns, because it reads them
            // during the call.
            Marshal.FreeHGlobal(copyData);
            Marshal.FreeHGlobal(progress);

            // Once the completed download is signalled, the waiting thread finishes and the status
            // reads DOWNLOADED.
            Assert.True(waiting.Join(10000));
            Assert.Equal(SilentAuStatus.DOWNLOADED, silentUpdate.GetStatus());
        }
    }
}
