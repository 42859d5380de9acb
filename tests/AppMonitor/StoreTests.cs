using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Dazzle;
using Dazzle.AppMonitor;
using Dazzle.AppMonitor.Control;
using Dazzle.AppMonitor.Helper;
using Dazzle.DeliveryServicesClient;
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
            Registry.CurrentUser.DeleteSubKeyTree(Config.RegistrySitesKey, false);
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

        // J006-23: the store-browse switch -e writes the store's resources as JSON into the folder it names.
        [Fact]
        public void StoreBrowseEnumerate_WritesTheStoresResourcesToTheFile()
        {
            Controller.AddNewProvider("Local Store", StoreUrl, null, true, "False", "", "", false, false);
            Controller.RefreshInCurrentThread(RefreshMode.OneNetworkLoad, false, null, null, UserIntent.Manual);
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

        // J006-22: the store-browse switch -d deletes the store configured with the URL, from the state and the registry.
        [Fact]
        public void StoreBrowseDelete_RemovesTheStore()
        {
            Controller.AddNewProvider("Local Store", StoreUrl, null, true, "False", "", "", false, false);
            Controller.deleteProviderTaskCompletionSource = new TaskCompletionSource<bool>();

            Assert.Null(Program.ProcessCommandLine(new[] { "-d", StoreUrl }));

            Assert.True(Controller.deleteProviderTaskCompletionSource.Task.Wait(30000));
            Assert.Empty(ResourceUtils.GetProviders(Controller.State, true, true));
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
    }
}
