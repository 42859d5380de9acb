using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.DeliveryServicesClient;
using Dazzle.Model;
using Microsoft.Win32;
using Moq;
using Obrotro.DeliveryServices.Clients.AuthManager;
using Xunit;

namespace Tests.DeliveryServicesClient
{
    /// <summary>
    /// The store jobs of 015, driven through ProviderFactory and Provider against the store server stand-in
    /// (stubs/StoreServer), started on a free port on 127.0.0.1 for each test.
    /// </summary>
    [Collection("DeliveryServicesClient")]
    public class StoreJobsTests : IDisposable
    {
        readonly StoreServer.Server _server;
        readonly string _keyPath = "Software\\Obrotro\\Tests\\Stores" + Guid.NewGuid().ToString("N");
        readonly RegistryKey _parent;
        readonly ProviderFactory _factory = new ProviderFactory(AuthManager.CreateConnection());
        readonly Mock<IGlobalState> _state = new Mock<IGlobalState>();

        public StoreJobsTests()
        {
            // The user agent is built from the entry assembly, which the test host does not have.
            typeof(Dazzle.Utils).GetField("UserAgentString", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "Tests/1.0");
            _server = new StoreServer.Server(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "store.xml"));
            _server.Start(0);
            _parent = Registry.CurrentUser.CreateSubKey(_keyPath);
            _state.Setup(s => s.Resources).Returns(new ObservableCollection<IResource>());
            _state.Setup(s => s.Providers).Returns(new ObservableCollection<IProvider>());
            _state.Setup(s => s.PassthroughHelper).Returns(Mock.Of<IPassthroughClientHelper>());
        }

        public void Dispose()
        {
            _server.Stop();
            _parent.Dispose();
            Registry.CurrentUser.DeleteSubKeyTree(_keyPath, false);
        }

        Provider AddStore()
        {
            return (Provider)_factory.Create(_state.Object, _parent, "Local Store", _server.BaseUrl + "/discovery", null);
        }

        /// <summary>
        /// A store added and discovered, with its resources read into the state, as the picker does after adding it.
        /// </summary>
        Provider Refreshed(out List<Resource> resources)
        {
            Provider provider = AddStore();
            string doc = null;
            provider.CheckForUpdatedDiscoveryDocument(ref doc, false);
            provider.RefreshResources(new List<IResource>(), RefreshMode.Network, false, null, UserIntent.ResourceRefreshAfterProviderAdd);
            resources = _state.Object.Resources.Cast<Resource>().ToList();
            return provider;
        }

        static Resource Get(List<Resource> resources, string id)
        {
            return resources.Single(r => r.IdWithinFarm == id);
        }

        // J015-03, J015-02, J015-01
        [Fact]
        public void AddStore_ValidatesItsUrl_WritesItAndLoadsItBack()
        {
            string typed = _server.BaseUrl.Replace("/Obrotro/Store", "/Obrotro/Store/resources/v2");
            Assert.Equal(ValidateURLStatus.VerificationSuccessful, _factory.ValidateURLEnteredByUser(typed, out string actual, true));
            Assert.Equal(_server.BaseUrl + "/discovery", actual);

            Provider added = (Provider)_factory.Create(_state.Object, _parent, "Local Store", actual, null);
            IProvider loaded = _factory.Load(_state.Object, _parent.OpenSubKey(added.ID));

            Assert.Equal("DS", _parent.OpenSubKey(added.ID).GetValue("type"));
            Assert.Equal(actual, loaded.ConfigURL);
            Assert.Equal("Local Store", loaded.FriendlyName);
        }

        // J015-02: when the policy asks for https stores only, an http store is not added.
        [Fact]
        public void AddStore_OverHttp_IsRefusedWhenPolicyAsksHttpsOnly()
        {
            Dazzle.AllowAddStore saved = Dazzle.Config.AllowAddStore;
            Dazzle.Config.AllowAddStore = Dazzle.AllowAddStore.HttpsOnly;
            try
            {
                Assert.Null(AddStore());
                Assert.Empty(_parent.GetSubKeyNames());
            }
            finally
            {
                Dazzle.Config.AllowAddStore = saved;
            }
        }

        // J015-03: an address where no store answers cannot be verified, and is not a crash.
        [Fact]
        public void ValidateUrl_WhereNoStoreAnswers_CantVerify()
        {
            string notAStore = _server.BaseUrl.Replace("/Obrotro/Store", "/Other");
            Assert.Equal(ValidateURLStatus.CantVerifyURL, _factory.ValidateURLEnteredByUser(notAStore, out _, true));
        }

        // J015-05, J015-09
        [Fact]
        public void Discovery_FindsTheStoreEndpoints_AndTheSignedInUser()
        {
            Provider provider = AddStore();
            string doc = null;

            Assert.True(provider.CheckForUpdatedDiscoveryDocument(ref doc, false));
            Assert.Contains("7d3f1a52-4c1e-4b8a-9a55-2f6d0c9e1b10", doc);
            Assert.Equal(_server.BaseUrl + "/auth/validate/", provider.GetTokenValidationUrl(false));

            UserInfo user = provider.GetUserInfo(false);
            Assert.Equal("Test User", user.DisplayName);
            Assert.Equal("testuser@example.com", user.UserUPN);
        }

        // J015-08: the enabled resources reach the state with their subscription state; the disabled one is dropped.
        [Fact]
        public void Refresh_PutsTheEnabledResourcesIntoTheState()
        {
            Refreshed(out List<Resource> resources);

            Assert.Equal(new[] { "Calculator", "Editor", "OfficeDesktop", "Spreadsheet" }, resources.Select(r => r.IdWithinFarm).OrderBy(x => x));
            Assert.Equal("Text Editor", Get(resources, "Editor").FriendlyName);
            Assert.Equal(ServerSubscriptionState.Unsubscribed, Get(resources, "Spreadsheet").ServerState);
            Assert.Equal(ServerSubscriptionState.Subscribed, Get(resources, "Editor").ServerState);
        }

        // J015-10
        [Fact]
        public void IconAndImage_AreFetchedAsPng_TheImageAtTheAskedSize()
        {
            Provider provider = Refreshed(out List<Resource> resources);

            byte[] icon = provider.GetIcon(Get(resources, "Editor"), false);
            byte[] image = provider.GetImage(Get(resources, "Editor"), 32);

            Assert.Equal(0x89, icon[0]);
            using (var bitmap = new System.Drawing.Bitmap(new MemoryStream(image)))
            {
                Assert.Equal(32, bitmap.Width);
            }
        }

        // J015-11: the store keeps the change; removing what is not subscribed is the store's conflict, an error.
        [Fact]
        public void Unsubscribe_ThenSubscribe_TheStoreKeepsIt_ASecondUnsubscribeFails()
        {
            Provider provider = Refreshed(out List<Resource> resources);
            Resource editor = Get(resources, "Editor");

            provider.Unsubscribe(editor, false);
            Assert.Equal(ServerSubscriptionState.Unsubscribed, editor.ServerState);
            Assert.Throws<CommsError>(() => provider.Unsubscribe(editor, false));
            provider.Subscribe(editor, null, false);

            Assert.Equal(ServerSubscriptionState.Subscribed, editor.ServerState);
        }

        // J015-12: an app gets its launch file; a desktop that is still powering on gives a retry.
        [Fact]
        public void LaunchFile_ForAnApp_AndARetryForADesktopPoweringOn()
        {
            Provider provider = Refreshed(out List<Resource> resources);

            string ica = provider.GetICAFile(Get(resources, "Editor").IcaLaunchUrl.ToString(), null, false, out string url, false, Guid.NewGuid().ToString());
            var retry = Assert.Throws<RetryException>(() => provider.GetICAFile(Get(resources, "OfficeDesktop").IcaLaunchUrl.ToString(), null, false, out _, false, ""));

            Assert.Contains("InitialProgram=#Text Editor", ica);
            Assert.Contains("ClientName=" + Environment.MachineName, ica);
            Assert.Equal("powering-on", retry.retryReason);
            Assert.True(retry.retrySpan > TimeSpan.Zero);
        }

        // J015-12: the store's failure answer for a resource it no longer offers becomes the matching error.
        [Fact]
        public void LaunchFile_OfADisabledResource_IsAppRemoved()
        {
            Provider provider = Refreshed(out _);

            var error = Assert.Throws<CommsError>(() => provider.GetICAFile(_server.BaseUrl + "/resources/v2/Reports/launch/ica", null, false, out _, false, ""));

            Assert.Equal(ErrorType.AppRemoved, error.FailureType);
        }

        // J015-13: the session of the app just launched is found; that app is left to the launch itself.
        [Fact]
        public void Sessions_TheLaunchedAppsSessionIsFound()
        {
            Provider provider = Refreshed(out List<Resource> resources);
            provider.GetICAFile(Get(resources, "Editor").IcaLaunchUrl.ToString(), null, false, out _, false, "");

            Assert.Equal(ReconnectStatus.RequestedAppReconnected, provider.ReconnectUserSessions(false, "Editor"));
        }

        // J015-18
        [Fact]
        public void RecordLaunch_IsCountedByTheStore()
        {
            Provider provider = Refreshed(out List<Resource> resources);
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                provider.SendRecordLaunchUrlToServer(Get(resources, "Editor"), Guid.NewGuid().ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("Launch of Editor recorded (1 so far)", output.ToString());
        }

        // J015-17: with leasing on for the store, its lease properties are read and cached, and call home grants leases.
        [Fact]
        public void Leasing_PropertiesAreReadAndCached_CallHomeGrantsTheLeases()
        {
            const string srid = "7d3f1a52-4c1e-4b8a-9a55-2f6d0c9e1b10";
            string settingsPath = "Software\\Obrotro\\Receiver\\SR\\Store\\" + srid + "\\Properties";
            using (RegistryKey settings = Registry.CurrentUser.CreateSubKey(settingsPath))
            {
                settings.SetValue("ConnectionLeasingEnabled", "true");
            }
            try
            {
                Provider provider = Refreshed(out _);
                provider.ServiceRecordId = srid;
                provider.RefreshLeaseEndpoints(false);

                LeasePropertiesResponseModel properties = provider.GetLeasePropertiesResponse(false, 24);
                LeasePropertiesResponseModel cached = provider.GetLeasePropertiesResponse(false, 24, true);
                CallHomeResponseState callHome = provider.GetCallHomeResponse(false, "{\"endpointDeviceId\":\"dev-1\",\"connectionLeaseTypes\":[{\"leaseType\":\"XD\"}]}", 0);

                Assert.True(properties.properties.resourceLeasingEnabled);
                Assert.Equal(7, cached.properties.resourceLeaseValidityPeriodInDays);
                Assert.True(callHome.IsSuccessfulResponse());
                Assert.Contains("editor-0001", System.Text.Encoding.UTF8.GetString(callHome.ResponseBytes));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree("Software\\Obrotro\\Receiver\\SR\\Store\\" + srid, false);
            }
        }
    }
}
