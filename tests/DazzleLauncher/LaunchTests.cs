using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dazzle;
using Dazzle.BaseClassLibrary.ConnectionLease;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.DeliveryServicesClient;
using Dazzle.Launcher;
using Dazzle.Model;
using Microsoft.Win32;
using Moq;
using Obrotro.DeliveryServices.Clients.AuthManager;
using Xunit;

namespace Tests.DazzleLauncher
{
    /// <summary>
    /// Launches of the store stand-in's resources by the launch switches, handed to the session-engine stand-in, which
    /// the client finds as it finds the engine: beside the COM server registered for launch files.
    /// </summary>
    [Collection("Launch")]
    public class LaunchTests : IDisposable
    {
        const string EngineClsid = @"CLSID\{238F6F83-B8B4-11CF-8771-00A024541EE3}";
        readonly string engineDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly string storesKey = @"Software\ObrotroTests\" + Guid.NewGuid().ToString("N");
        readonly Mock<IGlobalState> state = new Mock<IGlobalState> { DefaultValue = DefaultValue.Mock };
        readonly StoreServer.Server server;
        readonly Provider store;

        public LaunchTests()
        {
            // The user agent is built from the entry assembly, which the test host does not have.
            typeof(Utils).GetField("UserAgentString", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "Tests/1.0 (Release)");
            using (var key = Registry.ClassesRoot.CreateSubKey(EngineClsid + @"\InprocServer32"))
                key.SetValue("", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "engine.dll"));
            Environment.SetEnvironmentVariable("DAZZLE_SESSION_ENGINE_DIR", engineDir);
            server = new StoreServer.Server(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "store.xml"));
            server.Start(0);
            store = (Provider)new ProviderFactory(AuthManager.CreateConnection()).Create(state.Object, LiveRegistry.Static,
                LiveRegistry.Static.CurrentUser.CreateSubKey(storesKey), "Local Store", server.BaseUrl + "/discovery", null);
            state.Setup(s => s.GetProviderById(store.ID)).Returns(store);
            string discovery = null;
            store.CheckForUpdatedDiscoveryDocument(ref discovery, false);
        }

        public void Dispose()
        {
            server.Stop();
            Registry.ClassesRoot.DeleteSubKeyTree(EngineClsid, false);
            Registry.CurrentUser.DeleteSubKeyTree(storesKey, false);
            if (Directory.Exists(engineDir))
                Directory.Delete(engineDir, true);
        }

        IResource Resource(string id)
        {
            return store.EnumRemoteResources(false).First(r => r.RID.EndsWith(id));
        }

        /// <summary>
        /// The launch switches of the resource's shortcut: its launch command line after "-launch".
        /// </summary>
        static List<string> Switches(string launchCommandLine)
        {
            return Utils.Tokenize(launchCommandLine).Skip(1).ToList();
        }

        string Session(string name)
        {
            string file = Path.Combine(engineDir, name + ".session");
            for (int i = 0; i < 100 && !File.Exists(file); i++)
                Thread.Sleep(100);
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        // J021-01, J021-02, J021-03: the launch switches of a store resource get its launch file from the store;
        // the session engine is started with it.
        [Fact]
        public void LaunchBySwitchesHandsTheStoresLaunchFileToTheSessionEngine()
        {
            IResource calculator = Resource("Calculator");

            var status = Program.Launch(state.Object, Switches(calculator.LaunchCommandLine), true, calculator, null, null, null, Guid.NewGuid().ToString());

            Assert.Equal(Program.LaunchStatus.Succeeded, status);
            string session = Session("Calculator");
            Assert.NotNull(session);
            Assert.Contains("InitialProgram=#Calculator", session);
            Assert.Contains("EndIFDCD=", session);
        }

        // J021-03: while the store powers the desktop on it answers "retry"; the launch waits as asked and then gets the
        // desktop's launch file.
        [Fact]
        public void DesktopLaunchWaitsWhileTheStorePowersItOn()
        {
            IResource desktop = Resource("OfficeDesktop");

            var status = Program.Launch(state.Object, Switches(desktop.LaunchCommandLine), true, desktop, null, null, null, Guid.NewGuid().ToString());

            Assert.Equal(Program.LaunchStatus.Succeeded, status);
            Assert.Contains("DesktopViewer-ForceFullScreenStartup=", Session("OfficeDesktop"));
        }

        // J021-01: "-isIcaFileTobeSaved" only saves the launch file, in the folder given after "-cmdline"; nothing is started.
        [Fact]
        public void LaunchFileToBeSavedIsWrittenToTheFolderAndNotStarted()
        {
            IResource calculator = Resource("Calculator");
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var switches = Switches(calculator.LaunchCommandLine);
            switches.Add(folder);
            switches.Add("-isIcaFileTobeSaved");
            // As on Windows 8 and later: no file-type check of the command line (its registry calls are Windows-only).
            bool ftaCheck = Config.EnableFTACheckOnFirstUse;
            Config.EnableFTACheckOnFirstUse = false;

            var status = Program.Launch(state.Object, switches, true, calculator, null, null, null, Guid.NewGuid().ToString());
            Config.EnableFTACheckOnFirstUse = ftaCheck;

            Assert.Equal(Program.LaunchStatus.Succeeded, status);
            Assert.Contains("InitialProgram=#Calculator", File.ReadAllText(Directory.GetFiles(folder, "*.ica").Single()));
            Assert.False(Directory.Exists(engineDir));
            Directory.Delete(folder, true);
        }

        // J021-04: the open sessions are offered for reconnect before the new launch; a reconnect that cancels the new
        // launch stops it before the engine is started.
        [Fact]
        public void ReconnectThatCancelsTheNewLaunchStopsIt()
        {
            IResource calculator = Resource("Calculator");
            string offered = null;
            Program.ReconnectAction reconnect = (s, name, show, update) => { offered = name; return ReconnectStatus.NewLaunchCanceled; };

            var status = Program.Launch(state.Object, Switches(calculator.LaunchCommandLine), true, calculator, reconnect, null, null, Guid.NewGuid().ToString());

            Assert.Equal("Calculator", offered);
            Assert.Equal(Program.LaunchStatus.Failed, status);
            Assert.False(Directory.Exists(engineDir));
        }

        // J021-02: a resource that prefers its launch file and falls back to its lease is launched from the lease when the
        // store refuses the file: the session engine gets the lease launch arguments.
        [Fact]
        public void FailedFileLaunchFallsBackToTheLease()
        {
            IResource editor = Resource("Editor");
            store.StoreGuid = Guid.NewGuid().ToString();
            store.GetUserInfo(false);
            string leases = Path.Combine(ConfigUtils.GetConnectionLeaseRootFolder(), store.StoreGuid, store.UserGuid);
            Directory.CreateDirectory(leases);
            File.WriteAllText(Path.Combine(leases, "editor-0001"), "");

            var status = Program.Launch(state.Object, Switches(editor.LaunchCommandLine.Replace("/Editor/", "/Unknown/")), true, editor, null, null, null, Guid.NewGuid().ToString());

            Assert.Equal(Program.LaunchStatus.Succeeded, status);
            for (int i = 0; i < 100 && !(Directory.Exists(engineDir) && Directory.GetFiles(engineDir, "*.session").Any()); i++)
                Thread.Sleep(100);
            string session = File.ReadAllText(Directory.GetFiles(engineDir, "*.session").Single());
            Assert.StartsWith("-lease ", session);
            Assert.Contains("\"CL_RESOURCEKEY\":\"editor-0001\"", session);
            Directory.Delete(leases, true);
        }

        // J021-09: a telemetry lease launch the session engine fails (no lease of the resource) is reported as
        // failed to the callbacks registered for the resource (ICARunner's write the store's failure time).
        [Fact]
        public void FailedTelemetryLeaseLaunchIsReportedToTheResourcesCallbacks()
        {
            string leases = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(leases);
            var failed = new ManualResetEventSlim();
            var handler = new LaunchHandler();
            handler.OnFailedTelemetryLaunch += (s, e) => failed.Set();
            string resourceId = "Editor-" + Guid.NewGuid().ToString("N");
            LaunchHandler.Add(resourceId, handler);
            var mode = (ILaunchMode)Activator.CreateInstance(typeof(Program).Assembly.GetType("Dazzle.Launcher.LaunchMode"), true);
            var args = new Dictionary<string, string> { ["CL_CORRELATIONID"] = "c1", ["CL_CLSYNCFOLDER"] = leases, ["CL_RESOURCEKEY"] = "editor-0001", ["CL_RESOURCEID"] = resourceId, ["CL_TELEMETRY_LAUNCH"] = "" };

            // As ICARunner does before a launch: the session engine is looked up first.
            Assert.Equal(Dazzle.BaseClassLibrary.SessionLaunchEvent.LaunchResult.SUCCEEDED, mode.CheckForMissingSoftware());
            Assert.Equal(Dazzle.BaseClassLibrary.SessionLaunchEvent.LaunchResult.SUCCEEDED, mode.LaunchViaConnectionLease(store, "Editor", args, null, null, 0, null));

            Assert.True(failed.Wait(10000));
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Obrotro\Dazzle\Sites\" + store.ID, false);
            Directory.Delete(leases);
        }

        // J021-07: a launch with a local file runs with the default settings: the file-type and client-drive
        // checks (advapi32 and the other native calls) let it through to the session engine.
        [Fact]
        public void LaunchWithALocalFileRunsWithTheDefaultSettings()
        {
            IResource calculator = Resource("Calculator");
            var switches = Switches(calculator.LaunchCommandLine);
            switches.Add(Path.Combine(Path.GetTempPath(), "notes.txt"));

            var status = Program.Launch(state.Object, switches, true, calculator, null, null, null, Guid.NewGuid().ToString());

            Assert.Equal(Program.LaunchStatus.Succeeded, status);
            Assert.NotNull(Session("Calculator"));
        }

        // J021-02: the lease-capable app is launched with the store's GUID as the receiver gives it for the store's
        // service record (no GUID set by hand), the store loaded again as at the next start.
        [Fact]
        public void LeaseCapableAppLaunchesWithTheStoreGuidTheReceiverGave()
        {
            string discovery = null;
            store.CheckForUpdatedDiscoveryDocument(ref discovery, false);
            store.ServiceRecordId = "7d3f1a52-4c1e-4b8a-9a55-2f6d0c9e1b10";
            store.GetUserInfo(false);
            Dazzle.BaseClassLibrary.Shims.AppReceiver.ServiceRecordUpdate(discovery);
            var loaded = (Provider)new ProviderFactory(AuthManager.CreateConnection()).Load(state.Object, Registry.CurrentUser.OpenSubKey(storesKey + "\\" + store.ID));
            state.Setup(s => s.GetProviderById(loaded.ID)).Returns(loaded);
            IResource editor = loaded.EnumRemoteResources(false).First(r => r.RID.EndsWith("Editor"));

            var status = Program.Launch(state.Object, Switches(editor.LaunchCommandLine), true, editor, null, null, null, Guid.NewGuid().ToString());
            Registry.CurrentUser.DeleteSubKeyTree(Config.RegistryReceiverStoreKey + store.ServiceRecordId, false);

            Assert.Equal(store.ServiceRecordId, loaded.StoreGuid);
            Assert.Equal(Program.LaunchStatus.Succeeded, status);
            Assert.NotNull(Session("Editor"));
        }

        // J002-05: logging off the store's sessions ends the sessions the engine runs.
        [Fact]
        public void LogoffEndsTheRunningSessions()
        {
            IResource calculator = Resource("Calculator");
            Program.Launch(state.Object, Switches(calculator.LaunchCommandLine), true, calculator, null, null, null, Guid.NewGuid().ToString());
            Assert.NotNull(Session("Calculator"));

            store.LogoffUserSessions();

            Assert.Equal(0, Dazzle.LaunchUtils.CCM.GetNumberOfActiveSessions(Config.ObrotroICAPath));
            Assert.Empty(Directory.GetFiles(engineDir));
        }

        // A resource the store does not know fails with the store's launch error, and nothing reaches the engine.
        [Fact]
        public void LaunchOfAResourceTheStoreDoesNotKnowFails()
        {
            IResource calculator = Resource("Calculator");
            var switches = Switches(calculator.LaunchCommandLine.Replace("/Calculator/", "/Unknown/"));
            Assert.Contains("/Unknown/", string.Join(" ", switches));

            var status = Program.Launch(state.Object, switches, true, calculator, null, null, null, Guid.NewGuid().ToString());

            Assert.Equal(Program.LaunchStatus.Failed, status);
            Assert.False(Directory.Exists(engineDir) && Directory.GetFiles(engineDir).Any());
        }
    }
}
