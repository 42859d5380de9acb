using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.BaseClassLibrary.IWS;
using Dazzle.BaseClassLibrary.Shims;
using Dazzle.DeliveryServicesClient;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Install;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using Microsoft.Win32;
using Moq;
using Newtonsoft.Json.Linq;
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
        const string Srid = "7d3f1a52-4c1e-4b8a-9a55-2f6d0c9e1b10";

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
            Assert.Equal(ValidateURLStatus.VerificationSuccessful, _factory.ValidateURLEnteredByUser(typed.Replace("/v2", "/v1"), out actual, true));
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

        // J015-04: a custom portal is an https page only; the store factory leaves its key alone.
        [Fact]
        public void CustomPortal_HttpsOnly_LoadedByItsOwnFactory()
        {
            var portals = new CustomPortalProviderFactory();

            Assert.Null(portals.Create(_state.Object, _parent, "Portal", "http://portal.example/", null));
            IProvider portal = portals.Create(_state.Object, _parent, "Portal", "https://portal.example/", null);
            RegistryKey key = _parent.OpenSubKey(portal.ID);

            Assert.Equal("https://portal.example/", portals.Load(_state.Object, key).ConfigURL);
            Assert.Null(_factory.Load(_state.Object, key));
        }

        // J015-06: a cloud store configured from the discovery and roaming JSON and the IDP client config; its endpoints
        // are read back from its key at the next start.
        [Fact]
        public void CloudStore_ConfiguredFromJson()
        {
            Provider provider = AddStore();
            var discovery = new Dictionary<string, string>
            {
                { Dazzle.Config.discoveryDocument, "https://cloud.example/discovery" },
                { Dazzle.Config.tokenValidationService, "https://cloud.example/validate/{tokenValidationServiceId}" },
                { Dazzle.Config.pushEvents, "https://cloud.example/push" },
            };
            var roaming = new Dictionary<string, string> { { "CUSTOMERID", "cust-1" } };

            provider.UpdateProviderConfiguration(discovery, roaming, JObject.Parse("{\"idp_domains\":[\"idp.example\"],\"windows\":{\"shareIDPsessions\":true}}"));

            Assert.True(provider.IsCloudAccount());
            Assert.Equal("https://cloud.example/discovery", provider.ConfigURL);
            Assert.Equal("https://cloud.example/validate/", provider.GetTokenValidationUrl(false));
            Assert.Equal("cust-1", provider.GetProperty("customerId"));
            Assert.Contains("IDP.EXAMPLE", provider.GetIdpDomains());
            var reloaded = new ProviderRegistryConfig(LiveRegistry.Static, LiveRegistryKey.Wrap(_parent.OpenSubKey(provider.ID)));
            Assert.Equal("https://cloud.example/push", reloaded.PushEventsEndpointsService);
        }

        // J015-17: once a store's key is deleted, its settings have no cached lease properties and a save writes nothing.
        [Fact]
        public void DeletedStoresSettings_HaveNoLeaseCache_AndSaveNothing()
        {
            Provider provider = AddStore();
            var config = new ProviderRegistryConfig(LiveRegistry.Static, LiveRegistryKey.Wrap(_parent.OpenSubKey(provider.ID)));
            config.Lease_CachedProperties = "cached";
            Assert.Equal("cached", config.Lease_CachedProperties);

            _parent.DeleteSubKeyTree(provider.ID);

            Assert.Null(config.Lease_CachedProperties);
            Assert.Equal(DateTime.MinValue, config.Lease_CachedPropertiesLastUpdated);
            config.SaveAll();
            Assert.Null(_parent.OpenSubKey(provider.ID));
        }

        // J015-07: the store's properties the receiver keeps in the registry are copied into the store's own settings.
        [Fact]
        public void StoreProperties_CopiedFromTheReceiverRegistry()
        {
            Provider provider = AddStore();
            provider.ServiceRecordId = Srid;
            using (RegistryKey properties = Registry.CurrentUser.CreateSubKey(Dazzle.Config.RegistryReceiverStoreKey + Srid + "\\Properties"))
            {
                properties.SetValue("customerId", "cust-7");
                properties.SetValue("inactivityTimeoutInMinutes", "30");
            }

            provider.GetPropertiesFromReceiverRegistry();
            Registry.CurrentUser.DeleteSubKeyTree(Dazzle.Config.RegistryReceiverStoreKey + Srid);

            Assert.Equal("cust-7", provider.GetProperty("customerId"));
            Assert.Equal("30", provider.GetProperty("inactivityTimeoutInMinutes"));
        }

        // J015-05, J015-09
        [Fact]
        public void Discovery_FindsTheStoreEndpoints_AndTheSignedInUser()
        {
            Provider provider = AddStore();
            string doc = null;

            Assert.True(provider.CheckForUpdatedDiscoveryDocument(ref doc, false));
            Assert.Contains(Srid, doc);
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

            Assert.Equal(new[] { "Calculator", "Editor", "OfficeDesktop", "ShareFile", "Spreadsheet", "Timesheet" }, resources.Select(r => r.IdWithinFarm).OrderBy(x => x));
            Assert.Equal("Text Editor", Get(resources, "Editor").FriendlyName);
            Assert.Equal(ServerSubscriptionState.Unsubscribed, Get(resources, "Spreadsheet").ServerState);
            Assert.Equal(ServerSubscriptionState.Subscribed, Get(resources, "Editor").ServerState);
        }

        // J015-08: with pre-launch on, the pre-launch scope is enumerated too; its resources come marked, with a
        // pre-launch command line.
        [Fact]
        public void PreLaunch_ScopeResourcesAreAddedMarked()
        {
            FieldInfo enabled = typeof(Dazzle.Config).GetField("EnablePrelaunch", BindingFlags.NonPublic | BindingFlags.Static);
            enabled.SetValue(null, true);
            try
            {
                Provider provider = AddStore();
                string doc = null;
                provider.CheckForUpdatedDiscoveryDocument(ref doc, false);

                Resource preLaunch = provider.EnumRemoteResources(false).Cast<Resource>().Single(r => r.IsPreLaunchResource);

                Assert.Equal("Editor", preLaunch.IdWithinFarm);
                Assert.Contains("-preLaunch", preLaunch.LaunchCommandLine);
            }
            finally
            {
                enabled.SetValue(null, null);
            }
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

        // J015-11: the display order saved on the store comes back when the one resource is refreshed.
        [Fact]
        public void DisplayOrder_SavedOnTheStore_ReadBackOnRefresh()
        {
            Provider provider = Refreshed(out List<Resource> resources);
            Resource editor = Get(resources, "Editor");
            editor.DisplayOrder = new OrderMarker("m");

            provider.SetServerDisplayOrder(editor, false);
            provider.RefreshResource(editor, false);

            Assert.Equal("m", editor.ServerSideDisplayOrder.ToString());
        }

        // J015-12: an app gets its launch file; a desktop that is still powering on gives a retry.
        [Fact]
        public void LaunchFile_ForAnApp_AndARetryForADesktopPoweringOn()
        {
            Provider provider = Refreshed(out List<Resource> resources);

            string ica = provider.GetICAFile(Get(resources, "Editor").IcaLaunchUrl.ToString(), null, false, out string url, false, Guid.NewGuid().ToString());
            var retry = Assert.Throws<RetryException>(() => provider.GetICAFile(Get(resources, "OfficeDesktop").IcaLaunchUrl.ToString(), null, false, out _, false, ""));

            Assert.Contains("InitialProgram=#Editor", ica);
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

        // J015-13: a silent reconnect (at start-up) finds the user's sessions and reconnects only the desktop's: its launch
        // file is fetched again and handed to the session engine (stand-in); the app's session is left alone.
        [Fact]
        public void SilentReconnect_ReconnectsTheDesktopSessionOnly()
        {
            const string engineClsid = @"CLSID\{238F6F83-B8B4-11CF-8771-00A024541EE3}";
            string engineDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            using (var key = Registry.ClassesRoot.CreateSubKey(engineClsid + @"\InprocServer32"))
                key.SetValue("", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "engine.dll"));
            Environment.SetEnvironmentVariable("DAZZLE_SESSION_ENGINE_DIR", engineDir);
            try
            {
                // The engine is looked up again while none is known, as the launcher does before launching.
                Assert.Equal(Dazzle.ICALaunchMethod.Wfica, Dazzle.Config.ICALaunchMethod);
                _state.Setup(s => s.PassthroughHelper).Returns(PassthroughClientHelper.GetPassthroughClientHelper());
                Provider provider = AddStore();
                string doc = null;
                provider.CheckForUpdatedDiscoveryDocument(ref doc, false);
                var resources = provider.EnumRemoteResources(false).Cast<Resource>().ToList();
                string desktop = Get(resources, "OfficeDesktop").IcaLaunchUrl.ToString();
                var retry = Assert.Throws<RetryException>(() => provider.GetICAFile(desktop, null, false, out _, false, ""));
                System.Threading.Thread.Sleep(retry.retrySpan + TimeSpan.FromMilliseconds(200));
                provider.GetICAFile(desktop, retry.retryKey, false, out _, false, "");
                provider.GetICAFile(Get(resources, "Calculator").IcaLaunchUrl.ToString(), null, false, out _, false, "");
                // Both sessions run: the engine's records of them (empty until the engine rewrites one).
                Directory.CreateDirectory(engineDir);
                File.WriteAllText(Path.Combine(engineDir, "OfficeDesktop.session"), "");
                File.WriteAllText(Path.Combine(engineDir, "Calculator.session"), "");

                Assert.Equal(ReconnectStatus.Reconnected, provider.ReconnectUserSessions(false, null, null, null, true));

                string desktopRecord = Path.Combine(engineDir, "OfficeDesktop.session");
                for (int i = 0; i < 100 && !(File.Exists(desktopRecord) && new FileInfo(desktopRecord).Length > 0); i++)
                    System.Threading.Thread.Sleep(100);
                System.Threading.Thread.Sleep(500);
                Assert.Contains("InitialProgram=#OfficeDesktop", File.ReadAllText(desktopRecord));
                Assert.Equal("", File.ReadAllText(Path.Combine(engineDir, "Calculator.session")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("DAZZLE_SESSION_ENGINE_DIR", null);
                Registry.ClassesRoot.DeleteSubKeyTree(engineClsid, false);
                if (Directory.Exists(engineDir))
                    Directory.Delete(engineDir, true);
            }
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

        // J015-14: a request of the web page is passed to the store and its answer handed back as text.
        [Fact]
        public async Task WebPageRequest_IsPassedToTheStore()
        {
            Provider provider = Refreshed(out _);
            var headers = new Dictionary<string, string> { { "Accept", "application/vnd.obrotro.resources+xml" } };

            Dictionary<string, string> answer = await provider.SendAndReceiveAsync(false, new Uri(_server.BaseUrl + "/resources/v2/Editor"), headers, null, "GET", null);

            Assert.Equal("True", answer["success"]);
            Assert.Contains("Text Editor", answer["responseBody"]);
        }

        // J015-15: the web store's sign-in cookies are fetched; the NGS cookie for the browser is picked out of its answer.
        [Fact]
        public void Cookies_WebStoreAndNgs()
        {
            Provider provider = Refreshed(out _);

            Assert.True(provider.GetWebCookies(false));
            Assert.StartsWith("NGSSession=", provider.GetNgsCookieFromEndPoints(false, provider.GetNgsPolicyURL().ToString()));
        }

        // J015-16
        [Fact]
        public void AnalyticsTicket_IsTheStoresTicketDocument()
        {
            Provider provider = Refreshed(out _);

            string ticket = provider.GetAnalyticsServiceTokenInfo(false);

            Assert.Contains("<ticketresponse status=\"success\">", ticket);
            Assert.Contains("<user>EXAMPLE\\testuser</user>", ticket);
        }

        // J015-20: the device is registered with the id the service gives it, its app deregistered; a second
        // deregistration finds nothing.
        [Fact]
        public void Device_RegisteredThenDeregistered()
        {
            Provider provider = AddStore();
            var device = new Dazzle.DeliveryServicesClient.IWS.IWSDeviceManagement(provider);
            string deregisterUrl = _server.BaseUrl + "/devices/{id}/applications/{applicationIdentifier}";

            Assert.True(device.updateUserIdAndRegister("user-1", _server.BaseUrl + "/devices", "connection-1"));
            Assert.True(device.DeregisterApplicationIfRegistered(deregisterUrl));
            Assert.False(device.DeregisterApplicationIfRegistered(deregisterUrl));
        }

        // J015-24: another part's request (021's content sign-on POST) sent over AuthManager; a body the store
        // rejects comes back as its status, not an exception.
        [Fact]
        public void OtherPartsRequest_IsSentOverAuthManager()
        {
            var web = new AuthenticatingAuthManDeliveryWebService(AuthManager.CreateConnection(), new BasicAuthManDeliveryWebService());
            var request = new DSWebRequest(new Uri(_server.BaseUrl + "/content/sso")) { Method = HttpMethod.POST, Content = "https://files.example/doc" };
            var rejected = new DSWebRequest(new Uri(_server.BaseUrl + "/content/sso")) { Method = HttpMethod.POST, Content = "doc" };

            DSWebResponse response = web.SendAndReceive(request, false, "Content SSO", _server.BaseUrl + "/discovery");

            Assert.StartsWith("https://files.example/doc?ticket=", System.Text.Encoding.UTF8.GetString(response.Content));
            Assert.Equal(HttpStatusCode.BadRequest, web.SendAndReceive(rejected, false, "Content SSO", _server.BaseUrl + "/discovery").Status);
        }

        // J015-09, J015-21, J015-20, J015-23: at logon to the primary store the push channel is negotiated and opened,
        // the device registered with its connection and the receiver told; deleting the store undoes all three.
        [Fact]
        public void Logon_OpensPushAndRegistersTheDevice_DeleteUndoesIt()
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(output));
            Dazzle.Config.RegisteredWithReceiver = true;
            try
            {
                Provider provider = AddStore();
                provider.UpdateProperties("customerId", "cust-1");
                provider.UpdateProperties("storeGuid", "store-1");
                string doc = null;
                provider.CheckForUpdatedDiscoveryDocument(ref doc, false);
                AppReceiver.ServiceRecordUpdate(doc);
                provider.ServiceRecordId = Srid;
                provider.OnProviderInitialized(_ => { }, Mock.Of<IDispatcher>());

                provider.GetUserInfo(false);
                Assert.True(WaitFor(output, "of 3f9c2b1e-8d4a-4e6b-b7c0-5a1d2e3f4a5b registered"), output.ToString());
                Assert.Contains("Push channel of 3f9c2b1e-8d4a-4e6b-b7c0-5a1d2e3f4a5b open", output.ToString());
                Assert.True(AppReceiver.LoggedOn);

                provider.Delete();
                Assert.True(WaitFor(output, "Push channel of 3f9c2b1e-8d4a-4e6b-b7c0-5a1d2e3f4a5b closed"), output.ToString());
                Assert.Contains("/applications/com.obrotro.intelligent_workspace -> 204", output.ToString());
                Assert.False(AppReceiver.LoggedOn);
            }
            finally
            {
                GALRIZOPushNotificationCommunication.Disconnect();
                Console.SetOut(console);
                Dazzle.Config.RegisteredWithReceiver = false;
                AppReceiver.ServiceRecordRemove(Srid);
            }
        }

        static bool WaitFor(StringWriter output, string text)
        {
            for (int i = 0; i < 100 && !output.ToString().Contains(text); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            return output.ToString().Contains(text);
        }

        // J015-19: the file-sync app's sign-on: its SSO data goes to the store, the token that comes back is handed to
        // the pipe client with the data and the signed-in user.
        [Fact]
        public void FileSyncSignOn_GivesTheTokenDataAndUser()
        {
            Provider provider = Refreshed(out _);
            provider.GetUserInfo(false);
            var message = new STFMessage();

            provider.SendShareFileInformation(ref message);

            Assert.Equal(WfmExitCode.SUCCESS, message.ErrCode);
            Assert.False(string.IsNullOrEmpty(message.SecondaryToken));
            Assert.Equal("files-sso-7f3a", message.ShareFileData);
            Assert.Equal("testuser@example.com", message.UserName);
        }

        // J009-03, J006-16: a resource's id is its store's id and its id in the store joined by the separator, so
        // the launch line built for it names its store.
        [Fact]
        public void ResourceId_NamesItsStore_InItsLaunchLine()
        {
            Provider provider = Refreshed(out var resources);
            Resource calculator = Get(resources, "Calculator");

            Assert.Equal(provider.ID, ResourceUtils.ProviderIdFromRID(calculator.RID));
            Assert.Contains("-s " + provider.ID + " -ObrotroID " + calculator.RID + " -ica ", calculator.LaunchCommandLine);
        }

        // J006-36, J009-02: installing a store resource writes its uninstall entry, shortcuts and file type through
        // the installer chain; unsubscribing it here removes them.
        [Fact]
        public void Install_WritesEntryShortcutsAndFileType_UnsubscribeRemovesThem()
        {
            Refreshed(out var resources);
            Resource editor = Get(resources, "Editor");

            Assert.Equal(InstallerJob.Status.Succeeded, editor.Install(true, false));
            InstalledAppData app = InstallAPI.LoadAppFromRegKey(editor.LocalRegistryKey);
            Assert.Equal(editor.RID, app.ObrotroId);
            Assert.Contains("-ObrotroID " + editor.RID + " -ica " + editor.IcaLaunchUrl.AbsoluteUri + " -cmdline", app.LaunchCommandLine);
            Assert.Equal(new[] { ".txt" }, app.FileTypes);
            Assert.Equal(2, app.InstalledFiles.Count(File.Exists));

            Dazzle.AppMonitor.Control.SubscriptionsController.UnsubscribeLocally(editor);
            Assert.Null(InstallAPI.LoadAppFromRegKey(app.RegistryKey));
            Assert.False(app.InstalledFiles.Any(File.Exists));
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + app.ProgIds[0]));
        }

        // J015-17: with leasing on for the store, its lease properties are read and cached, and call home grants leases.
        [Fact]
        public void Leasing_PropertiesAreReadAndCached_CallHomeGrantsTheLeases()
        {
            string settingsPath = "Software\\Obrotro\\Receiver\\SR\\Store\\" + Srid + "\\Properties";
            using (RegistryKey settings = Registry.CurrentUser.CreateSubKey(settingsPath))
            {
                settings.SetValue("ConnectionLeasingEnabled", "true");
            }
            try
            {
                Provider provider = Refreshed(out _);
                provider.ServiceRecordId = Srid;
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
                Registry.CurrentUser.DeleteSubKeyTree("Software\\Obrotro\\Receiver\\SR\\Store\\" + Srid, false);
            }
        }
    }
}
