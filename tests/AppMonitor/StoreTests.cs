using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using AccountConfig;
using Dazzle;
using Dazzle.AppMonitor;
using Dazzle.AppMonitor.Control;
using Dazzle.AppMonitor.Helper;
using Dazzle.AppMonitor.WpfUi;
using Dazzle.DeliveryServicesClient;
using Dazzle.Install;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using Microsoft.Win32;
using Moq;
using Obrotro.DeliveryServices.Clients.AuthManager;
using Xunit;

namespace Tests.AppMonitor
{
    /// <summary>
    /// The controller as Load leaves it, with the store client's connection, and the store server stand-in
    /// (stubs/StoreServer, on a free port of 127.0.0.1) with no store configured yet.
    /// </summary>
    public abstract class ControllerWithStoreServer : IDisposable
    {
        protected readonly StoreServer.Server _server;

        protected ControllerWithStoreServer()
        {
            // The user agent is built from the entry assembly, which the test host does not have.
            typeof(Utils).GetField("UserAgentString", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "Tests/1.0");
            _server = new StoreServer.Server(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "store.xml"));
            _server.Start(0);
            Registry.CurrentUser.DeleteSubKeyTree(Config.RegistrySitesKey, false);
            if (ProviderFactory.Static == null)
            {
                ProviderFactory.InitStaticReference(AuthManager.CreateConnection());
                ResourceUtils.ProviderFactories.Add(ProviderFactory.Static);
            }
            // Work the dispatcher would run on the UI thread runs at once here.
            var dispatcher = new Mock<IDispatcher>();
            dispatcher.Setup(d => d.Thread).Returns(new Thread(() => { }));
            dispatcher.Setup(d => d.Invoke(It.IsAny<Action>())).Callback<Action>(a => a());
            Controller.PopulateController(new MainState(), dispatcher.Object, PackageDownloaderStatic.New_PackageDownloader(), BackgroundJobList.Instance);
            // Load's part the tests need: the store client's connection, and the loaded state callers wait for.
            typeof(Controller).GetField("authManagerConnection", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Connection);
            Controller.LoadedEvent.Set();
        }

        protected IAuthManagerConnection Connection { get; } = AuthManager.CreateConnection();

        public virtual void Dispose()
        {
            _server.Stop();
            // The store keys go once the controller's jobs (refresh, install) no longer write them.
            WaitForJobs();
            Registry.CurrentUser.DeleteSubKeyTree(Config.RegistrySitesKey, false);
        }

        protected static void WaitForJobs()
        {
            for (int i = 0; i < 100 && BackgroundJobList.AnyListHasActiveOrPendingJobs; i++)
            {
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>
    /// The controller's stores: added to and loaded from the registry, refreshed from the store server stand-in,
    /// and configured from a receiver's service record.
    /// </summary>
    [Collection("AppMonitor")]
    public class StoreTests : ControllerWithStoreServer
    {
        string StoreUrl
        {
            get { return _server.BaseUrl + "/discovery"; }
        }

        // J006-37, J006-33, J006-34: an added store is kept in the registry, read back from it, and its
        // resources come from the store.
        [Fact]
        public void AddedStore_IsLoadedFromTheRegistry_AndItsResourcesComeFromTheStore()
        {
            Assert.NotNull(Controller.AddNewProvider("Local Store", StoreUrl, null, true, "False", "", "", false, false));
            Controller.State.Providers.Clear();

            Controller.RefreshProviderList();
            IProvider store = Assert.Single(Controller.State.Providers);
            Controller.RefreshInCurrentThread(RefreshMode.OneNetworkLoad, false, null, null, UserIntent.Manual);

            Assert.Equal(StoreUrl, store.ConfigURL);
            Assert.Contains(Controller.State.Resources, r => r.Provider == store);
        }

        // J006-23: the store-browse switch -e (given before any refresh) writes the store's resources, as loaded from
        // the store, as JSON into the folder it names.
        [Fact]
        public void StoreBrowseEnumerate_WritesTheStoresResourcesToTheFile()
        {
            Controller.AddNewProvider("Local Store", StoreUrl, null, true, "False", "", "", false, false);
            string folder = Path.Combine(Path.GetTempPath(), "resources-" + Guid.NewGuid().ToString("N"));
            try
            {
                Assert.Null(Program.ProcessCommandLine(new[] { "-e", StoreUrl, folder }));

                string json = File.ReadAllText(Path.Combine(folder, Config.JsonResourceFile));
                StoreResourceDetails written = Newtonsoft.Json.JsonConvert.DeserializeObject<StoreResourceDetails>(json);
                Assert.Equal(StoreUrl, written.StoreUrl);
                Assert.Equal(Controller.State.Resources.Count, written.resourceList.Count);
                Assert.NotEmpty(written.resourceList);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        // J006-24: -q <name> <url> finds the app among the store's resources as loaded from the store, and the
        // launch it adds launches the app by name (not the store-browse save of its launch file).
        [Fact]
        public void StoreBrowseQuickLaunch_LaunchesTheAppByName()
        {
            Controller.AddNewProvider("Local Store", StoreUrl, null, true, "False", "", "", false, false);

            CommandLine command = Program.ProcessCommandLine(new[] { "-q", "Calculator", StoreUrl });

            Assert.Equal(CommandLineAction.Launch, command.Action);
            Assert.Equal(new[] { "-launch", "-name", "Calculator" }, command.moreArgs);
        }

        // J006-15: -preLaunch launches each pre-launch resource once, though the refresh it starts checks for
        // pre-launch resources too.
        [Fact]
        public void PreLaunch_LaunchesEachPreLaunchResourceOnce()
        {
            Controller.AddNewProvider("Local Store", StoreUrl, null, true, "False", "", "", false, false);
            Controller.RefreshInCurrentThread(RefreshMode.OneNetworkLoad, false, null, null, UserIntent.Manual);
            FieldInfo enabled = typeof(Config).GetField("EnablePrelaunch", BindingFlags.NonPublic | BindingFlags.Static);
            string dir = Path.Combine(Path.GetTempPath(), "trace-" + Guid.NewGuid());
            enabled.SetValue(null, true);
            Dazzle.Logger.TraceModule.Init(dir, "none.conf", "PreLaunchTest", new string[0], "Launch all");
            try
            {
                Controller.RefreshHandler.Reset();
                Controller.ServePreLaunchRequest();
                Assert.True(Controller.RefreshHandler.WaitOne(30000));
                Thread.Sleep(3000);
            }
            finally
            {
                Dazzle.Logger.TraceModule.Exit();
                enabled.SetValue(null, null);
            }

            string[] launches = File.ReadAllLines(Path.Combine(dir, "PreLaunchTest.txt")).Where(l => l.Contains("Launch request is for a prelaunch resource")).ToArray();
            Assert.Equal(Controller.State.Resources.Count(r => r.IsPreLaunchResource), launches.Length);
            Assert.NotEmpty(launches);
        }

        // J006-16: a launch of a resource the store does not have tells the user, in the launcher's error dialog.
        [Fact]
        public void LaunchOfAnUnknownResource_ShowsTheLaunchError()
        {
            Task launch = Task.Run(() => Controller.Launch(new[] { "-launch", "-name", "No Such App" }));
            System.Windows.Forms.Form dialog = null;
            for (int i = 0; i < 100 && dialog == null; i++)
            {
                Thread.Sleep(100);
                dialog = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().FirstOrDefault(f => f.Modal);
            }

            Assert.NotNull(dialog);
            dialog.Invoke((Action)dialog.Close);
            Assert.True(launch.Wait(10000));
        }

        // J006-33: the auth-domain check of a refreshed store that has no auth domain property sees no change.
        [Fact]
        public void AuthDomainCheck_OfAStoreWithoutAnAuthDomain_SeesNoChange()
        {
            var store = (Provider)Controller.AddNewProvider("Local Store", StoreUrl, null, true, "False", "", "", false, false);
            Controller.RefreshInCurrentThread(RefreshMode.OneNetworkLoad, false, null, null, UserIntent.Manual);

            Controller.CheckAuthDomainChange(store, store.GetAuthEndpointUrl(), store.GetProperty(Config.propertyAuthDomain));

            Assert.False(store.ChangeInAuthDomainObserved);
        }

        // J006-36: a resource the user subscribes to is subscribed with the store, then installed here.
        [Fact]
        public void Subscribe_SubscribesWithTheStore()
        {
            Controller.AddNewProvider("Local Store", StoreUrl, null, true, "False", "", "", false, false);
            Controller.RefreshInCurrentThread(RefreshMode.OneNetworkLoad, false, null, null, UserIntent.Manual);
            IResource resource = Controller.State.Resources.First(r => !r.State.IsLogicallySubscribed());

            Controller.Subscribe(resource);

            for (int i = 0; i < 100 && resource.State.HasAnyFlag(SubscriptionState.IsSelected); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(resource.State.IsLogicallySubscribed());
            Assert.Equal(ServerSubscriptionState.Subscribed, resource.ServerState);
            Assert.NotNull(Dazzle.Install.InstallAPI.LoadAppFromRegKey(resource.LocalRegistryKey));
            SubscriptionsController.UnsubscribeLocally(resource);
        }

        /// <summary>
        /// Adds the local store and a second store, on a second store server stand-in, and installs what they have
        /// subscribed, as a refresh does.
        /// </summary>
        StoreServer.Server AddTwoStoresAndInstall()
        {
            var second = new StoreServer.Server(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "store.xml"));
            second.Start(0);
            Controller.AddNewProvider("Local Store", StoreUrl, null, true, "False", "", "", false, false);
            Controller.AddNewProvider("Second Store", second.BaseUrl + "/discovery", null, true, "False", "", "", false, false);
            Controller.RefreshInCurrentThread(RefreshMode.OneNetworkLoad, false, null, null, UserIntent.Manual);
            Controller.QueueLocalSync(null);
            WaitForJobs();
            return second;
        }

        // J009-02: a refresh installs the subscribed resources of two stores that publish apps of the same titles,
        // and an update reinstalls them.
        [Fact]
        public void Refresh_InstallsTheSubscribedResourcesOfEachStore()
        {
            StoreServer.Server second = AddTwoStoresAndInstall();
            second.Stop();

            var subscribed = Controller.State.Resources.Where(r => r.ServerState.IsSubscribed()).ToList();
            int installed = subscribed.Count(r => r.LocalRegistryKey != null);
            Func<IResource, IList<string>> files = r => InstallAPI.LoadAppFromRegKey(r.LocalRegistryKey)?.InstalledFiles ?? new string[0];
            // The store installed second names its shortcuts with its name.
            IProvider named = subscribed.First(r => files(r).Any(f => f.EndsWith(" (" + r.Provider.FriendlyName + ").lnk"))).Provider;
            var first = subscribed.Where(r => r.Provider != named).ToList();
            var others = subscribed.Except(first).ToList();
            var othersFiles = others.SelectMany(files).ToList();
            first.ForEach(SubscriptionsController.UnsubscribeLocally);
            bool othersKept = othersFiles.All(File.Exists);
            // An update reinstalls when no configuration manager is asked whether the app is installed.
            Config.ConfigMgrSupportEnabled = false;
            others.ForEach(Controller.MarkForUpdate);
            WaitForJobs();
            var reinstalledFiles = others.SelectMany(files).ToList();
            // A reinstall after the store's name changed makes new shortcuts and removes the old.
            named.FriendlyName = "Other";
            others.ForEach(Controller.MarkForUpdate);
            WaitForJobs();
            Config.ConfigMgrSupportEnabled = true;
            var renamedFiles = others.SelectMany(files).ToList();
            bool oldLeft = othersFiles.Except(renamedFiles).Any(File.Exists);
            others.ForEach(SubscriptionsController.UnsubscribeLocally);
            Assert.Equal(subscribed.Count, installed);
            Assert.Equal(2, subscribed.Select(r => r.Provider).Distinct().Count());
            // Same-titled apps of the two stores each have their own shortcuts, which removing the other leaves, and
            // which a reinstall keeps, or replaces when the names change, and uninstall removes.
            Assert.NotEmpty(othersFiles);
            Assert.True(othersKept);
            Assert.Equal(othersFiles, reinstalledFiles);
            Assert.NotEqual(othersFiles, renamedFiles);
            Assert.False(oldLeft);
            Assert.DoesNotContain(othersFiles.Concat(renamedFiles), File.Exists);
        }

        // J006-36, J006-64: a resource whose subscription asks is subscribed with the user's answer, which the store
        // requires before it adds the subscription.
        [Fact]
        public void Subscribe_AskingResource_GivesTheStoreTheAnswer()
        {
            SubscriptionsController.Populate(Controller.State, Controller.State.Dispatcher, null, BackgroundJobList.Instance, new WorkflowProcessor(new Answering()));
            Controller.AddNewProvider("Local Store", StoreUrl, null, true, "False", "", "", false, false);
            Controller.RefreshInCurrentThread(RefreshMode.OneNetworkLoad, false, null, null, UserIntent.Manual);
            IResource resource = Controller.State.Resources.First(r => r.FriendlyName == "Timesheet");

            Controller.Subscribe(resource);

            for (int i = 0; i < 100 && resource.State.HasAnyFlag(SubscriptionState.IsSelected); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(ServerSubscriptionState.Subscribed, resource.ServerState);
        }

        // J006-21: -installConfigMgrApps installs the ConfigMgr app the ConfigMgr client asks for, and the client's record
        // then has it installed; -uninstallConfigMgrApps removes it again and the record has it available.
        [Fact]
        public void ConfigMgrInstallAndUninstall_ActOnTheAppsTheClientAsksFor()
        {
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\CCM").Dispose();
            string record = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotro", "ConfigMgr", "applications");
            string app = Controller.AddNewProvider("Local Store", StoreUrl, null, true, "False", "", "", false, false).ID + "@@Spreadsheet";
            Directory.CreateDirectory(Path.GetDirectoryName(record));
            try
            {
                foreach (var (action, job, result) in new[] { ("install", "RefreshAndInstallConfigMgrApplications", "installed"),
                    ("uninstall", "RefreshAndUninstallConfigMgrApplications", "available") })
                {
                    File.WriteAllText(record, action + "\t" + app);
                    typeof(Controller).GetMethod(job, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                    Assert.Equal(result + "\t" + app + "\tSpreadsheet", File.ReadAllText(record).Trim());
                }
            }
            finally
            {
                File.Delete(record);
                Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\Microsoft\CCM");
            }
        }

        private class Answering : WorkflowUserInterface
        {
            public Answering() : base(null)
            {
            }

            public override string Ask(IResource resource)
            {
                return "monthly report";
            }
        }

        // J010-02: the picker's web-module set-up gives the account module the app's store list and the receiver.
        [Fact]
        public void WebModuleSetUp_GivesTheAccountModuleTheStoresAndTheReceiver()
        {
            Controller.AddNewProvider("Local Store", StoreUrl, null, true, "False", "", "", false, false);
            object picker = FormatterServices.GetUninitializedObject(typeof(WpfAppPicker));
            typeof(WpfAppPicker).GetMethod("InitializeWebModule", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(picker, null);

            var payload = (GetAccountsCallbackPayload)AccountConfigController.GetAccountDetails().payload;
            Assert.Equal(StoreUrl, Assert.Single(payload.accounts).storeURL);
            Assert.True(AccountConfigController.ConfigureNewAccountWithoutUI(StoreUrl, false, "test"));
        }

        // J006-53, J006-54: after a sync the native picker's view model shows the state: the stores, the store's
        // categories and apps, and My Apps.
        [Fact]
        public void PickerRefresh_ShowsTheStoresTheirAppsAndMyApps()
        {
            Controller.AddNewProvider("Local Store", StoreUrl, null, true, "False", "", "", false, false);
            Controller.RefreshInCurrentThread(RefreshMode.OneNetworkLoad, false, null, null, UserIntent.Manual);
            IResource subscribed = Controller.State.Resources.First(r => r.FriendlyName == "Calculator");
            subscribed.State = SubscriptionState.Subscribed;
            IResource offered = Controller.State.Resources.First(r => r.FriendlyName == "Timesheet");
            offered.State = SubscriptionState.None;
            offered.ServerState = ServerSubscriptionState.Unsubscribed;

            var viewModel = new RuntimeViewModel(Controller.State, Dispatcher.CurrentDispatcher, null);
            RunPickerThread();

            Assert.Equal("Local Store", Assert.Single(viewModel.Stores).Provider.FriendlyName);
            Assert.Equal(new[] { "Accessories", "Office" }, viewModel.CategoriesTreeItems2.Cast<StoreTreeCategory>().Select(c => c.Name));
            Assert.Contains(offered, viewModel.StoreResources);
            Assert.Contains(subscribed, viewModel.MyResources);
            Assert.DoesNotContain(offered, viewModel.MyResources);
        }

        // J006-53, J006-54: the picker follows a subscribe without a refresh, and a drop in My Apps gives the resources
        // their orders in the new places and saves them in the uninstall entries.
        [Fact]
        public void Picker_ShowsASubscribeAndSavesADropsOrder()
        {
            Controller.AddNewProvider("Local Store", StoreUrl, null, true, "False", "", "", false, false);
            Controller.RefreshInCurrentThread(RefreshMode.OneNetworkLoad, false, null, null, UserIntent.Manual);
            Controller.QueueLocalSync(null);
            WaitForJobs();
            var viewModel = new RuntimeViewModel(Controller.State, Dispatcher.CurrentDispatcher, null);
            IResource offered = Controller.State.Resources.First(r => r.FriendlyName == "Spreadsheet");
            RunPickerThread();
            var synced = Controller.State.Resources.Where(r => r.LocalRegistryKey != null).ToList();
            bool syncedShown = synced.All(viewModel.MyResources.Contains);

            Controller.Subscribe(offered);
            WaitForJobs();
            RunPickerThread();
            bool shown = viewModel.MyResources.Contains(offered);
            IResource last = viewModel.MyResources.Last(r => r.LocalRegistryKey != null);
            typeof(RuntimeViewModel).GetMethod("MoveResourceInView", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(viewModel, new object[] { last, viewModel.MyResources[0], false });
            RunPickerThread();
            var saved = viewModel.MyResources.Select(r => (string)Registry.CurrentUser.OpenSubKey(r.LocalRegistryKey).GetValue("DisplayOrder")).ToList();
            Controller.State.Resources.Where(r => r.LocalRegistryKey != null).ToList().ForEach(SubscriptionsController.UnsubscribeLocally);

            Assert.NotEmpty(synced);
            Assert.True(syncedShown);
            Assert.True(shown);
            Assert.Same(last, viewModel.MyResources[0]);
            Assert.Equal(viewModel.MyResources.Select(r => r.DisplayOrder.ToString()), saved);
            Assert.Equal(viewModel.MyResources.Select(r => r.DisplayOrder).OrderBy(o => o), viewModel.MyResources.Select(r => r.DisplayOrder));
        }

        /// <summary>
        /// Runs the work queued for the picker's thread.
        /// </summary>
        static void RunPickerThread()
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
        }

        // J006-22: the store-browse switch -d deletes the store configured with the URL, from the state and the registry;
        // the next refresh uninstalls the deleted store's apps and keeps the other store's.
        [Fact]
        public void StoreBrowseDelete_RemovesTheStore_AndTheNextRefreshItsApps()
        {
            StoreServer.Server second = AddTwoStoresAndInstall();
            var installed = Controller.State.Resources.Where(r => r.LocalRegistryKey != null).ToList();
            var deletedKeys = installed.Where(r => r.Provider.FriendlyName == "Second Store").Select(r => r.LocalRegistryKey).ToList();
            var deletedFiles = deletedKeys.SelectMany(k => InstallAPI.LoadAppFromRegKey(k).InstalledFiles).ToList();
            var keptKeys = installed.Select(r => r.LocalRegistryKey).Except(deletedKeys).ToList();
            var keptFiles = keptKeys.SelectMany(k => InstallAPI.LoadAppFromRegKey(k).InstalledFiles).ToList();
            Controller.deleteProviderTaskCompletionSource = new TaskCompletionSource<bool>();

            Assert.Null(Program.ProcessCommandLine(new[] { "-d", second.BaseUrl + "/discovery" }));

            Assert.True(Controller.deleteProviderTaskCompletionSource.Task.Wait(30000));
            second.Stop();
            Controller.RefreshInCurrentThread(RefreshMode.OneNetworkLoad, false, null, null, UserIntent.Manual);
            using (var form = new MainForm(new CommandLine(CommandLineAction.None)))
            {
                form.DeleteOrUpdateLocalResources();
            }
            WaitForJobs();
            bool deletedGone = deletedKeys.All(k => InstallAPI.LoadAppFromRegKey(k) == null) && !deletedFiles.Any(File.Exists);
            bool othersKept = keptKeys.All(k => InstallAPI.LoadAppFromRegKey(k) != null) && keptFiles.All(File.Exists);
            Controller.State.Resources.Where(r => r.LocalRegistryKey != null).ToList().ForEach(SubscriptionsController.UnsubscribeLocally);

            Assert.Equal("Local Store", ResourceUtils.GetProviders(Controller.State, true, true).Single().FriendlyName);
            Assert.NotEmpty(deletedFiles);
            Assert.True(deletedGone);
            Assert.NotEmpty(keptFiles);
            Assert.True(othersKept);
        }

        // J006-42: the receiver's service record adds the store it names, with the record's id. (The
        // first-use loading window that follows is WPF and is not shown here.)
        [Fact]
        public void ServiceRecord_AddsTheStoreItNames()
        {
            string record = "<Services xmlns=\"http://www.obrotro.com/ServiceRecord\"><Service type=\"store\"><SRID>sr-1</SRID>"
                + "<Name>Record Store</Name><Address>" + StoreUrl + "</Address></Service></Services>";

            StoreConfig.ProcessConfigUpdate(record, null);

            for (int i = 0; i < 100 && !Controller.State.Providers.Any(p => p.ServiceRecordId == "sr-1"); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Contains(Controller.State.Providers, p => p.ServiceRecordId == "sr-1" && p.ConfigURL == StoreUrl);
        }

        // J006-42: a custom portal the client refuses (http), or one without an address, is left out of the service
        // record's stores; the record's other stores are still refreshed and the update completes.
        [Fact]
        public void ServiceRecord_WithARefusedCustomPortal_StillCompletes()
        {
            string record = "<Services xmlns=\"http://www.obrotro.com/ServiceRecord\"><Service type=\"store\"><SRID>sr-2</SRID>"
                + "<Name>Record Store</Name><Address>" + StoreUrl + "</Address></Service><Service type=\"store\"><SRID>sr-4</SRID>"
                + "<Name>Other Store</Name><Address>" + StoreUrl.Replace("127.0.0.1", "localhost") + "</Address></Service><Service type=\"CustomPortalUrl\">"
                + "<SRID>sr-3</SRID><Name>Portal</Name><Address>http://portal.example.test/</Address></Service><Service type=\"CustomPortalUrl\">"
                + "<SRID>sr-5</SRID><Name>No Address</Name></Service></Services>";
            var updated = new ManualResetEventSlim();

            StoreConfig.ProcessConfigUpdate(record, () => updated.Set());

            Assert.True(updated.Wait(30000));
            Assert.Contains(Controller.State.Providers, p => p.ServiceRecordId == "sr-2");
        }

        // J006-42: entries without an id are matched by their address, so the user's store (which has no id either)
        // keeps its own; an address the store is given while self-service configures the account is not written.
        [Fact]
        public void ServiceRecord_MatchesByAddressWithoutAnId_AndKeepsTheAddressWhileProvisioning()
        {
            string otherUrl = StoreUrl.Replace("127.0.0.1", "localhost");
            IProvider own = Controller.AddNewProvider("Local Store", StoreUrl, null, true, "False", "", "", false, false);
            string record = "<Services xmlns=\"http://www.obrotro.com/ServiceRecord\"><Service type=\"store\"><Name>Other Store</Name><Address>"
                + otherUrl + "</Address></Service><Service type=\"store\"><Name>Local Store</Name><Address>" + StoreUrl + "</Address></Service></Services>";
            var updated = new ManualResetEventSlim();

            StoreConfig.ProcessConfigUpdate(record, () => updated.Set());

            Assert.True(updated.Wait(30000));
            Assert.Same(own, Assert.Single(Controller.State.Providers, p => p.ConfigURL == StoreUrl));
            Assert.Single(Controller.State.Providers, p => p.ConfigURL == otherUrl);
            WaitForJobs();

            bool provisioning = Config.ConfigAccountFromSelfService;
            Config.ConfigAccountFromSelfService = true;
            try
            {
                own.ServiceRecordId = "sr-6";
                updated.Reset();
                StoreConfig.ProcessConfigUpdate(record.Replace("<Name>Local Store</Name><Address>" + StoreUrl, "<SRID>sr-6</SRID><Name>Local Store</Name><Address>" + StoreUrl + "/x"), () => updated.Set());

                Assert.True(updated.Wait(30000));
                Assert.DoesNotContain(Controller.State.Providers, p => p.ConfigURL == StoreUrl + "/x");
                Assert.Equal(StoreUrl, Registry.CurrentUser.OpenSubKey(Config.RegistrySitesKey + "\\" + own.ID).GetValue("configUrl"));
            }
            finally
            {
                Config.ConfigAccountFromSelfService = provisioning;
            }
        }

        // J015-06: a cloud store configured from the account configuration's answer takes the endpoints of its
        // discovery document.
        [Fact]
        public void AccountConfiguration_ConfiguresTheStoreFromItsDiscoveryDocument()
        {
            IProvider store = Controller.AddNewProvider("Local Store", StoreUrl, null, true, "False", "", "", true, false);

            Controller.GetEndpointsFromAccountConfig(store);

            Assert.Equal(StoreConfigurationStatus.Success, store.StoreConfigurationStatus);
            Assert.Equal(_server.BaseUrl + "/auth/validate/", ((Provider)store).GetTokenValidationUrl(false));
        }
    }
}
