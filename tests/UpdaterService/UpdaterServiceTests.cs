/*
 * Tests the updater service in two ways. The whole service is run in-process through its protected
 * OnStart and OnStop and spoken to over its named pipe. PeriodicUpdateCheck, UpdateInstallHandler
 * and CleanUp are tested directly, wired to stubs for folders, client info, launcher and
 * validator. The stubs record what the code asked for, such as the launched path, the arguments
 * and the status deletion, so the tests assert on those records and no real process is started.
 * Each Folders instance uses fresh GUID-named temp folders, so cases never share files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using Microsoft.Win32;
using UpdaterService.Helpers;
using UpdaterService.InstallHandlers;
using UpdaterService.NamedPipe;
using UpdaterServiceUtility;
using UpdaterServiceUtility.Models;
using Xunit;

namespace Tests.UpdaterService
{
    [Collection("Updaters")]
    public class UpdaterServiceTests
    {
        /// <summary>
        /// Receiver and Binaries each sit under their own random temp parent, and Receiver's parent
        /// doubles as the install path. The update check interval is fixed at 1000 ms, and no
        /// update is ever in progress. Status deletion is recorded in StatusDeleted.
        /// </summary>
        private class Folders : IRegistryValues
        {
            public string Receiver = Path.Combine(Path.GetTempPath(), "receiver-" + Guid.NewGuid().ToString("N"), "Receiver");
            public string Binaries = Path.Combine(Path.GetTempPath(), "updater-" + Guid.NewGuid().ToString("N"), "UpdaterBinaries");
            public bool StatusDeleted;
            public string GetUpdateBinariesFolderPath() => Binaries;
            public string GetReceiverFolderPath() => Receiver;
            public string GetIcaClientInstallationPath() => Path.GetDirectoryName(Receiver);
            public string GetIcaClientInstallationPathForAdmin() => Path.GetDirectoryName(Receiver);
            public double GetPeriodicUpdateCheckIntervalInMS(string channelName) => 1000;
            public bool IsUpdateInProgress() => false;
            public bool SetUpdateInstallCompleteStatus(bool updateInProgress) => true;
            public bool DeleteUpdateInstallCompleteStatus() => StatusDeleted = true;
        }

        /// <summary>
        /// Every client reports process id 42 and a session equal to the current one. FilePath
        /// decides which caller FindUpdate sees.
        /// </summary>
        private class Client : IClientInfo
        {
            public string FilePath;
            public int Session = 1;
            public bool UpdaterRunning;
            public int GetClientProcessId(IntPtr clientHandle) => 42;
            public int? GetClientSessionId(int processId) => Session;
            public string GetProcessFilePath(int processId) => FilePath;
            public int? GetCurrentSessionId() => Session;
            public bool IsUpdaterProcessesRunning() => UpdaterRunning;
            public bool IsConnectedToInternet() => true;
        }

        /// <summary>
        /// The launcher records the path and arguments and returns 0 without starting anything.
        /// DownloadRTME goes to the real launcher, so the installer file really is fetched.
        /// </summary>
        private class Launcher : IUserModeProcessLauncher
        {
            public string Launched;
            public string Arguments;
            public uint LaunchAppWithAdminPrivilege(string path, int clientSessionId, string cmdLineArguments = "")
            {
                Launched = path;
                Arguments = cmdLineArguments;
                return 0;
            }

            public bool DownloadRTME(string folderPath, string rtmeMsiPath) => new UserModeProcessLauncher().DownloadRTME(folderPath, rtmeMsiPath);
        }

        /// <summary>
        /// Each connection carries one request line and one reply line, and Connect waits up to 10
        /// seconds. A null result, from either an IOException or end of stream, means the service
        /// sent nothing back.
        /// </summary>
        private static string Exchange(string request)
        {
            using (var client = new NamedPipeClientStream(".", "UpdaterServicePipe-800fad42-1d0f-4f66-8e18-8a0938cdc721", PipeDirection.InOut))
            {
                client.Connect(10000);
                var writer = new StreamWriter(client) { AutoFlush = true };
                try
                {
                    writer.WriteLine(request);
                    return new StreamReader(client).ReadLine();
                }
                catch (IOException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// J003-01, J003-04, J003-08: the service starts its pipe, answers a signed client's FindUpdate, says 1618 while
        /// busy, says nothing to an unsigned client, and is free again once a client's session ends with a disconnect.
        /// </summary>
        [Fact]
        public void ServiceAnswersSignedClientsOnItsPipe()
        {
            // Registry.SetValue takes a full path, which is why the hive prefix is written out
            // here.
            const string key = @"HKEY_LOCAL_MACHINE\" + RegistryValues.AutoUpdateKey;
            using (var catalogue = new Catalogue())
            {
                // This points the service's UpdateBinariesFolder into the catalogue folder.
                Registry.SetValue(key, "UpdateBinariesFolder", Path.Combine(catalogue.Folder, "updater", "UpdaterBinaries"));
                var service = new global::UpdaterService.UpdaterService();
                // OnStart and OnStop are not public, so reflection runs the service in this
                // process without a service manager.
                typeof(global::UpdaterService.UpdaterService).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, new object[] { new string[0] });
                try
                {
                    // At this point the test process is unsigned, so the service drops the request
                    // and Exchange returns null.
                    Assert.Null(Exchange("{\"MessageType\":1}"));

                    // This signs the test host executable, which is the pipe client the service
                    // checks.
                    catalogue.Sign(Process.GetCurrentProcess().MainModule.FileName);
                    // With the install status set to InProgress, FindUpdate is answered with
                    // ExitCode 1618 and MessageType 5. The status is cleared straight after.
                    Registry.SetValue(key, "UpdateInstallStatus", "InProgress");
                    Assert.Equal("{\"ExitCode\":1618,\"MessageType\":5}", Exchange("{\"MessageType\":1}"));
                    new RegistryValues().DeleteUpdateInstallCompleteStatus();

                    // MessageType 4 gets no reply. After it, FindUpdate is answered with
                    // int.MaxValue (2147483647), which is the value
                    // FindUpdateStartsTheUpdaterForKnownCallers expects for an unknown caller.
                    Assert.Null(Exchange("{\"MessageType\":4}"));
                    Assert.Equal("{\"ExitCode\":2147483647,\"MessageType\":3}", Exchange("{\"MessageType\":1}"));
                }
                finally
                {
                    // The finally block clears the status, stops the service and removes the
                    // folder value, even after a failed assertion.
                    new RegistryValues().DeleteUpdateInstallCompleteStatus();
                    typeof(global::UpdaterService.UpdaterService).GetMethod("OnStop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, null);
                    Registry.LocalMachine.OpenSubKey(RegistryValues.AutoUpdateKey, true).DeleteValue("UpdateBinariesFolder", false);
                }
            }
        }

        /// <summary>
        /// J003-02: the periodic check starts the updater only under the default policy and when none runs.
        /// </summary>
        [Theory]
        [InlineData(AUTOUPDATE_STATE.Platform_Default, false, true)]
        [InlineData(AUTOUPDATE_STATE.IEU_ENABLED, false, false)]
        [InlineData(AUTOUPDATE_STATE.Unset, true, false)]
        public void PeriodicCheckStartsTheUpdaterUnderTheDefaultPolicy(AUTOUPDATE_STATE state, bool updaterRunning, bool launched)
        {
            // The receiver folder gets one file per AutoUpdateBinaries key, each containing its
            // own name.
            var folders = new Folders();
            var client = new Client { UpdaterRunning = updaterRunning };
            var launcher = new Launcher();
            var fileSystem = new FileSystem(new Utility());
            Directory.CreateDirectory(folders.Receiver);
            foreach (var binary in Constants.AutoUpdateBinaries)
            {
                File.WriteAllText(Path.Combine(folders.Receiver, binary.Key), binary.Key);
            }
            var check = new PeriodicUpdateCheck(new UpdateInstallHandler(client, launcher, fileSystem, folders), folders, new Validator(state), client, new CleanUp(fileSystem, folders));

            // UpdateCheck is called directly, with a null sender and null event args, in place of
            // a timer tick.
            check.UpdateCheck(null, null);

            // Only Platform_Default with no updater running launches TorteZo.exe from Binaries. In
            // that case RaldaRia.dll has also been copied there. With IEU_ENABLED, or Unset with
            // an updater running, nothing is copied or launched.
            Assert.Equal(launched ? Path.Combine(folders.Binaries, "TorteZo.exe") : null, launcher.Launched);
            Assert.Equal(launched, File.Exists(Path.Combine(folders.Binaries, "RaldaRia.dll")));
        }

        /// <summary>
        /// This stub returns a fixed state, accepts every client and returns a null channel
        /// pointer.
        /// </summary>
        private class Validator : IUpdateValidator
        {
            private readonly AUTOUPDATE_STATE state;
            public Validator(AUTOUPDATE_STATE state) { this.state = state; }
            public bool ValidateClient(int clientProcessId) => true;
            public AUTOUPDATE_STATE GetAutoUpdateState(IntPtr policyInfo) => state;
            public IntPtr GetSelectedUpdaterChannel() => IntPtr.Zero;
        }

        /// <summary>
        /// J003-03: clean-up deletes the folders beside the updater binaries and the install status.
        /// </summary>
        [Fact]
        public void CleanUpDeletesTheUpdaterFoldersAndStatus()
        {
            var folders = new Folders();
            // The parent is a random temp folder holding only UpdaterBinaries and Other. After
            // CleanupUpdateBinariesAndRegistry(false), it must have no subfolders left.
            string parent = Path.GetDirectoryName(folders.Binaries);
            Directory.CreateDirectory(folders.Binaries);
            Directory.CreateDirectory(Path.Combine(parent, "Other"));

            new CleanUp(new FileSystem(new Utility()), folders).CleanupUpdateBinariesAndRegistry(false);

            Assert.Empty(Directory.GetDirectories(parent));
            Assert.True(folders.StatusDeleted);
        }

        /// <summary>
        /// J003-05: FindUpdate starts the copied updater with the caller's switch; an unknown caller is refused.
        /// </summary>
        [Theory]
        [InlineData("PrefPanel.exe", " fromsystray")]
        [InlineData("../SelfServicePlugin/SelfService.exe", " fromssp")]
        [InlineData("Other.exe", null)]
        public void FindUpdateStartsTheUpdaterForKnownCallers(string caller, string arguments)
        {
            var folders = new Folders();
            // The caller path is built next to Receiver, with any '/' turned into the platform
            // separator.
            var client = new Client { FilePath = Path.GetFullPath(Path.Combine(folders.Receiver, caller)).Replace('/', Path.DirectorySeparatorChar) };
            var launcher = new Launcher();
            Directory.CreateDirectory(folders.Receiver);
            foreach (var binary in Constants.AutoUpdateBinaries)
            {
                File.WriteAllText(Path.Combine(folders.Receiver, binary.Key), binary.Key);
            }
            // For the SelfService case, FilePath is replaced with a path inside a
            // SelfServicePlugin folder next to Receiver, under the install path.
            if (caller.StartsWith(".."))
            {
                client.FilePath = Path.Combine(Path.GetDirectoryName(folders.Receiver), "SelfServicePlugin\\SelfService.exe");
            }

            // The Client stub ignores the handle. Known callers give 0 and launch with their
            // switch, and the expected switch starts with a space. Other.exe gives int.MaxValue
            // and launches nothing, so Arguments stays null.
            uint result = new UpdateInstallHandler(client, launcher, new FileSystem(new Utility()), folders).CheckForUpdates(new IntPtr(7));

            Assert.Equal(arguments == null ? (uint)int.MaxValue : 0u, result);
            Assert.Equal(arguments, launcher.Arguments);
        }

        /// <summary>
        /// J003-06: UpdatesFound downloads the RTME installer from the catalogue and installs it only when it is signed;
        /// with silent updates on, the download goes beside the updater folder, where the service looks.
        /// </summary>
        [Theory]
        [InlineData(true, false)]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void UpdatesFoundInstallsOnlyASignedInstaller(bool signed, bool silent)
        {
            // The SilentAutoUpdate feature flag is set per case in this user key and removed after
            // the call.
            using (var catalogue = new Catalogue())
            using (RegistryKey feature = Registry.CurrentUser.CreateSubKey(FeatureFlagDotNetHelper.FeatureFlagDotNetHelper.REGKEY_FEATURE))
            {
                var folders = new Folders();
                var launcher = new Launcher();
                // The installer file is put in the catalogue folder and signed only in the signed
                // cases.
                File.WriteAllText(Path.Combine(catalogue.Folder, "ObrotroReceiver.msi"), "msi");
                if (signed)
                {
                    catalogue.Sign(Path.Combine(catalogue.Folder, "ObrotroReceiver.msi"));
                }
                feature.SetValue("SilentAutoUpdate", silent ? "true" : "false");
                // Flush writes the flag to the registry before the handler reads it.
                feature.Flush();

                uint result = new UpdateInstallHandler(new Client(), launcher, new FileSystem(new Utility()), folders).DownloadAndInstallRTME(new IntPtr(7), "https://updates/ObrotroReceiver.msi");

                feature.DeleteValue("SilentAutoUpdate");
                // The download lands in both cases: beside UpdaterBinaries when silent, inside it
                // otherwise. Only a signed installer is launched, and an unsigned one gives
                // int.MaxValue.
                string msi = Path.Combine(silent ? Path.GetDirectoryName(folders.Binaries) : folders.Binaries, "ObrotroReceiver", "ObrotroReceiver.msi");
                Assert.True(File.Exists(msi));
                Assert.Equal(signed ? msi : null, launcher.Launched);
                Assert.Equal(signed ? 0u : (uint)int.MaxValue, result);
            }
        }
    }
}
