/*
 * Connects one configured store to the client's resource-provider base class. Its settings and
 * endpoint URLs live in one IProviderConfig, filled from discovery documents, JSON dictionaries or
 * the registry, and network work goes to a DeliveryServicesSet through sub-providers built in
 * SetupSubProviders. The constructor must link services and build those sub-providers before
 * anything else runs. OnProviderInitialized then creates the push, toast and inactivity objects
 * that logon, logoff and reconnection depend on. GetResources, GetUserInfo and
 * ReconnectUserSessions read URLs that CheckForUpdatedDiscoveryDocument or
 * UpdateProviderConfiguration must have stored first. Cached user info is shared state: it is
 * guarded by a lock in GetUserInfo and its failure states are cleared after each successful
 * network exchange.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionState;
using Obrotro.Workspace.Client.SDK;
using Dazzle.BaseClassLibrary.Analytics;
using Dazzle.BaseClassLibrary.Net;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.BaseClassLibrary.Shims;
using Dazzle.BaseClassLibrary.Utility;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.DeliveryServicesClient.IWS;
using Dazzle.Install;
using Dazzle.LaunchUtils;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.Model.Authentication;
using Dazzle.ResourceProvider;
using Newtonsoft.Json.Linq;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// Most properties read and write straight through to _config and raise change notifications
    /// only when the stored value actually differs, so setting an equal value is silent.
    /// </summary>
    public class Provider : ProviderBase, IDeliveryServicesProvider, IProvider, INotifyPropertyChanged, IDisposable, IDbDump, IICAProvider, IRADProvider
    {
        /// <summary>
        /// Overwritten by every SendAndReceiveAsyncWithToken response. While it is non-empty,
        /// GetLeasingSyncServiceResponse sends it as the Authorization value for requests whose URL
        /// contains the children-metadata or get-file markers; once a response leaves it null or
        /// empty, those requests use the normal services path again.
        /// </summary>
        public string getRootMetadataSecondaryToken;
        /// <summary>
        /// The constructor rejects null, and most members below dereference this field without a
        /// null check, so every path assumes a config is present.
        /// </summary>
        private IProviderConfig _config;
        /// <summary>
        /// This and the other sub-providers are all created together in SetupSubProviders, each
        /// bound to the services instance and logPrefix current at that moment.
        /// </summary>
        private ResourceProvider resourceProvider;
        private IcaProvider icaProvider;
        private RadProvider radProvider;
        private ShareFileSSOProvider ssoProvider;
        private ISubscriptionProvider subscriptionProvider;
        private ISessionProvider sessionProvider;
        /// <summary>
        /// May be null when passed to the constructor; only a non-null set is given a
        /// back-reference to this provider.
        /// </summary>
        private DeliveryServicesSet services;
        /// <summary>
        /// Appended to the resources URL in GetResources to run a second enumeration that returns
        /// prelaunch resources only.
        /// </summary>
        private const string PRELAUNCH_SCOPE = "?Scope=$PRELAUNCH$";
        /// <summary>
        /// Filled from the resource named by shareFileFriendlyName, either during GetResources or
        /// on demand in CheckAndFillShareFileData, before SSO messages are built from it.
        /// </summary>
        private ShareFileData shareFileData;
        /// <summary>
        /// Filled on demand by CheckAndFillCemData: host name from the registry, auth domain from
        /// cached resources or the server.
        /// </summary>
        private CemData cemData;
        private const string shareFileFriendlyName = "ShareFile";
        /// <summary>
        /// Null until OnProviderInitialized runs; RegisterPushEventEndPointService checks for that
        /// and returns early.
        /// </summary>
        private PushNotificationHandler pushNotificationHandler;
        private ToastNotificationManager toastNotificationManager;
        /// <summary>
        /// Set to true at the start of OnProviderInitialized, before any handler is created, so it
        /// stays true even if that creation throws.
        /// </summary>
        public bool ProviderInitialized;
        /// <summary>
        /// Result of the last successful GetUserInfo fetch, returned as a cache while
        /// _userInfoStats allows it.
        /// </summary>
        private UserInfo _userInfo;
        /// <summary>
        /// Decides whether GetUserInfo goes to the network. Success and FailedWithCreds are served
        /// from the cache; ResetUserInfoAfterNetworkAccess and Reset drop everything but Success
        /// back to Unknown.
        /// </summary>
        private UserInfoStatus _userInfoStats;
        /// <summary>
        /// Backing value for SupportsSubscription. GetResources only ever sets it to true; no path
        /// shown sets it back to false.
        /// </summary>
        private bool _supportsSubscription;
        /// <summary>
        /// Assigned in OnProviderInitialized and used by ShowReconnectionPrompt to run the dialog.
        /// </summary>
        private IDispatcher Dispatcher;

        /// <summary>
        /// Format list passed to every services.GetImage call. Its single element is left at the
        /// type's default value.
        /// </summary>
        private static readonly RawImageFormat[] acceptableFormats = new RawImageFormat[1];

        /// <summary>
        /// Result of the last user-info attempt. FailedWithoutCreds is retried only when the caller
        /// allows credential UI; FailedWithCreds is not retried until the status is reset.
        /// </summary>
        public enum UserInfoStatus
        {
            Unknown = 0,
            Success = 1,
            FailedWithCreds = 2,
            FailedWithoutCreds = 3,
        }

        /// <summary>
        /// Computed in GetResources from the sorted resource list and saved as the "hash" attribute
        /// of the cache file.
        /// </summary>
        public string ServerResourceListHash { get; private set; }

        private IWSDeviceManagement Iwsdevmgmt { get; set; }

        private SaasContextProvider saasContextProvider { get; set; }

        private InactivityTimer InactivityTimer { get; set; }

        /// <summary>
        /// Raised by GetUserInfo when a fetch comes back with Success status. The constructor
        /// subscribes OnUserLoggedOn to it.
        /// </summary>
        public event EventHandler<UserLoginEventArgs> UserLoggedOnEvent;

        /// <summary>
        /// Invoked by LogOffHandler when a logged-on user must be logged off. Handlers are added in
        /// OnProviderInitialized.
        /// </summary>
        public Action<InactivityLogOffArgs> InactivityLogOffInitiated { get; set; }

        /// <summary>
        /// Replaced in GetResources with the download whitelist of the resource named by
        /// shareFileFriendlyName, but only while it is non-null and bit 4 of
        /// Config.DisableSharefile is clear. CheckAndFillShareFileData replaces it with
        /// WhiteListURL instead.
        /// </summary>
        public List<string> whiteList = new List<string>();
        /// <summary>
        /// Saved as the "whash" cache attribute and restored from it.
        /// </summary>
        public string LastWebEnumHash = "x";
        /// <summary>
        /// Auto-reset event, set only by OnUserLoggedOn and only on a non-server Windows 10 or
        /// later machine with an admin user and the MDM auto-enroll toggle on. SendCemInformation
        /// waits on it with no timeout, so a waiting caller blocks until a later login sets it.
        /// </summary>
        private readonly AutoResetEvent userLoginSuccessEvent = new AutoResetEvent(false);
        /// <summary>
        /// RestoreResourceFromXml appends every resource restored from the cache file to this list.
        /// </summary>
        private IList<IResource> resources = new List<IResource>();

        public string launchSource { get; set; } = string.Empty;

        /// <summary>
        /// Serialises GetUserInfo so two callers cannot fetch and overwrite _userInfo at the same
        /// time.
        /// </summary>
        private readonly object LockObjectForUserInfo = new object();

        /// <summary>
        /// Starts true and is set back to true by ShowReconnectionPrompt before the dialog may
        /// change it. A non-silent ReconnectUserSessions returns NoReconnect while it is false.
        /// </summary>
        public bool reconnectionOptionPreferred { get; set; } = true;

        /// <summary>
        /// The cast goes through object, so T must be DeliveryServicesSet or a type it derives from
        /// or implements; any other T throws InvalidCastException.
        /// </summary>
        public T GetServices<T>()
        {
            return (T)(object)services;
        }

        /// <summary>
        /// Marks the store as cloud and, unless the current authenticating service is already the
        /// AML type, swaps in a new service set. The sub-providers are rebuilt because each one
        /// holds the services reference it was created with.
        /// </summary>
        public void ChangeDeliveryServiceSetForCloudStores()
        {
            _config.IsCloudAccount = true;
            if (services.GetAuthenticatingDeliveryWebService().GetType() != typeof(AuthenticatingAMLDeliveryWebService))
            {
                services = new DeliveryServicesSet(new AuthenticatingAMLDeliveryWebService(new BasicAMLDeliveryWebService(null)));
                if (services != null)
                {
                    services.Provider = this;
                }
                SetupSubProviders();
            }
        }

        /// <summary>
        /// Sub-providers are built only after the services back-reference is set, and
        /// ReInitSettings runs after that. The handler added last makes OnUserLoggedOn run after
        /// every successful GetUserInfo.
        /// </summary>
        public Provider(IGlobalState state, IRegistryKey registry, IProviderConfig config, DeliveryServicesSet services)
            : base(state, registry, Tracer.DServices)
        {
            _config = config ?? throw new ArgumentNullException("config");
            this.services = services;
            if (services != null)
            {
                services.Provider = this;
            }
            SetupSubProviders();
            ReInitSettings();
            UserLoggedOnEvent += OnUserLoggedOn;
        }

        /// <summary>
        /// Runs on every successful user-info fetch. It restarts the inactivity countdown, starts
        /// the feature-flag updater, reports store properties to analytics when analytics is
        /// available, may release userLoginSuccessEvent, and finally registers push notifications
        /// and marks the receiver as logged on.
        /// </summary>
        private void OnUserLoggedOn(object sender, UserLoginEventArgs e)
        {
            InactivityTimer.Reset();
            FeatureFlagUpdaterHelper.RunFeatureFlagUpdaterProcess();
            Analytics.CtxAnalytics analytics = Analytics.CtxAnalytics.GetAnalytics();
            if (analytics != null && _config != null)
            {
                // cachedOnly is true, so this reads stored lease properties and makes no network
                // call; with nothing cached, the telemetry flag below is false.
                LeasePropertiesResponseModel leaseProperties = GetLeasePropertiesResponse(false, 0, true);
                bool telemetryHeadlessLaunchEnabled = leaseProperties?.properties != null && leaseProperties.properties.telemetryHeadlessLaunchEnabled;
                StoreProperties storeProperties = new StoreProperties
                {
                    IsCloudAccount = _config.IsCloudAccount.GetValueOrDefault(false),
                    ConfigUrl = _config.ConfigUrl,
                    AppProtectionActive = Config.appPSdk.Init("") && Config.appPSdk.AppPSdkIsAppProtectionRunning(),
                    AuthmanLiteSupported = Config.AuthmanLiteSupported,
                    StoreAuthenticationTokens = Config.StoreAuthenticationTokens,
                    AntiKeyLoggingEnabled = Config.AntiKeyLoggingEnabled,
                    AntiScreenCaptureEnabled = Config.AntiScreenCaptureEnabled,
                    ConnectionLeaseEnabled = telemetryHeadlessLaunchEnabled
                };
                if (!GAEvents.SendUserLoginSuccessEventsToAnalytics(analytics, storeProperties))
                {
                    Tracer.DServices.Trace("Provider -- GetUserInfo : User login succeded, sending store and appProtection info to GA failed..");
                }
                // CAS reporting is a separate opt-in: with the flag off, only the analytics event
                // above is sent.
                if (Config.ObrotroReceiverAnalytics)
                {
                    Tracer.DServices.Trace("Provider -- GetUserInfo : User login succeded, sending user info to CAS service..");
                    if (!GAEvents.SendUserLoginSuccessEventsToCAS(analytics, _config.ConfigUrl, _config.ServiceRecordID, _config.UserName))
                    {
                        Tracer.DServices.Trace("Provider -- GetUserInfo : User login succeded, sending user info to CAS service failed..");
                    }
                }
                else
                {
                    Tracer.DServices.Trace("Provider -- GetUserInfo : Obrotro Analytics is disabled");
                }
            }
            // All three conditions must hold for the CEM wait in SendCemInformation to be released
            // by this login.
            bool isClientWindows10OrLater = ConfigUtils.IsWindows10OrLater() && !ConfigUtils.IsWindowsServer();
            bool isAdmin = ConfigUtils.IsAdmin();
            bool isMdmAutoEnrollOn = ConfigUtils.IsMdmAutoEnrollToggleOn();
            if (isClientWindows10OrLater && isAdmin && isMdmAutoEnrollOn)
            {
                userLoginSuccessEvent.Set();
            }
            // Uses the user id carried in the event args, which GetUserInfo takes from the token
            // validation response's UserOid.
            RegisterPushEventEndPointService(e.resourceUserID);
            SyncLogonStateWithReceiver(true);
        }

        /// <summary>
        /// Creates the objects that need a fully built provider. An exception is only traced, so
        /// objects created after the failing one stay null. Calling this twice adds the logoff
        /// callback twice.
        /// </summary>
        public void OnProviderInitialized(Action<InactivityLogOffArgs> OnInactivityLogoffInitiated, IDispatcher dispatcher)
        {
            ProviderInitialized = true;
            try
            {
                Iwsdevmgmt = new IWSDeviceManagement(this);
                pushNotificationHandler = new PushNotificationHandler(this);
                toastNotificationManager = new ToastNotificationManager(this);
                // The timer gets LogOffHandler and ShowInactivityToastHandler as callbacks, so
                // logoff and toast behaviour flows back into this class.
                InactivityTimer = new InactivityTimer(this, new PushNotificationController.InactivityToastHandler(), LogOffHandler, ShowInactivityToastHandler, Config.InactivityTimeoutSupport);
                InactivityLogOffInitiated += OnInactivityLogoffInitiated;
                Dispatcher = dispatcher;
            }
            catch (Exception ex)
            {
                Tracer.Misc.Trace("Error during initialization of provider: " + ex.Message);
            }
        }

        /// <summary>
        /// Used when MergeChanges adopts a new config. Null throws; an equal config is ignored.
        /// Enabled is read before the swap so that both notification helpers can compare old
        /// against new.
        /// </summary>
        private IProviderConfig ProviderConfig
        {
            get { return _config; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                if (!_config.Equals(value))
                {
                    IProviderConfig oldConfig = _config;
                    bool oldEnabled = Enabled;
                    _config = value;
                    RaisePropertyNotificationsForChanges(oldConfig, value);
                    RaiseEnabledNotificationIfChanged(oldEnabled);
                }
            }
        }

        /// <summary>
        /// Cache files are stamped with "Provider-" and the assembly's four-part version, so a
        /// different assembly version yields a different stamp.
        /// </summary>
        protected override string CachingFileVersion()
        {
            return GetType().Name + "-" + Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Stores both hashes on the cache document's root element so RestoreAttributes can read
        /// them back.
        /// </summary>
        protected override void CacheAttributes(XmlDocument doc)
        {
            doc.DocumentElement.SetAttribute("hash", ServerResourceListHash);
            doc.DocumentElement.SetAttribute("whash", LastWebEnumHash);
        }

        /// <summary>
        /// Reads back the two hashes written by CacheAttributes; a missing attribute comes back as
        /// an empty string.
        /// </summary>
        protected override void RestoreAttributes(XmlDocument doc)
        {
            ServerResourceListHash = doc.DocumentElement.GetAttribute("hash");
            LastWebEnumHash = doc.DocumentElement.GetAttribute("whash");
            // An empty stored hash is replaced with "X_" plus the current tick count, so the hash
            // is never left empty after a restore.
            if (string.IsNullOrEmpty(ServerResourceListHash))
            {
                ServerResourceListHash = "X_" + DateTime.Now.Ticks.ToString();
            }
        }

        /// <summary>
        /// Only Resource objects owned by this provider are written; any other resource is skipped
        /// with no element added.
        /// </summary>
        protected override void CacheResourceToXml(XmlElement parent, IResource r)
        {
            if (r is Resource resource && r.Provider == this)
            {
                XmlElement element = Utils.AppendChild(parent, "resource");
                resource.SaveServerStateToXml(element);
            }
        }

        /// <summary>
        /// Every restored element becomes a Resource owned by this provider and is added to the
        /// resources list as well as returned.
        /// </summary>
        protected override IResource RestoreResourceFromXml(XmlElement el)
        {
            IResource resource = new Resource(this, el);
            if (resource != null)
            {
                resources.Add(resource);
            }
            return resource;
        }

        /// <summary>
        /// Compares the Enabled value captured before a config change with the current one and
        /// notifies only on a difference.
        /// </summary>
        private void RaiseEnabledNotificationIfChanged(bool oldEnabledValue)
        {
            if (oldEnabledValue != Enabled)
            {
                NotifyPropertyChanged("Enabled");
            }
        }

        /// <summary>
        /// Only FriendlyName, Description and ConfigUrl are compared; other config fields change
        /// with no notification. The ConfigUrl change is reported under the name "ConfigURL",
        /// matching the public property.
        /// </summary>
        private void RaisePropertyNotificationsForChanges(IProviderConfig oldConfig, IProviderConfig newConfig)
        {
            if (oldConfig.FriendlyName != newConfig.FriendlyName)
            {
                NotifyPropertyChanged("FriendlyName");
            }
            if (oldConfig.Description != newConfig.Description)
            {
                NotifyPropertyChanged("Description");
            }
            if (oldConfig.ConfigUrl != newConfig.ConfigUrl)
            {
                NotifyPropertyChanged("ConfigURL");
            }
        }

        public override string ID
        {
            get { return _config.ID; }
        }

        public override IProviderFactory Factory
        {
            get { return ProviderFactory.Static; }
        }

        public override string FriendlyName
        {
            get { return _config.FriendlyName; }
            set
            {
                if (_config.FriendlyName != value)
                {
                    _config.FriendlyName = value;
                    NotifyPropertyChanged("FriendlyName");
                }
            }
        }

        public override string Description
        {
            get { return _config.Description; }
            set
            {
                if (_config.Description != value)
                {
                    _config.Description = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// The getter is null-tolerant, but the setter dereferences _config. A changed value
        /// re-runs ReInitSettings before listeners are notified.
        /// </summary>
        public override string ServiceRecordId
        {
            get
            {
                if (_config != null)
                {
                    return _config.ServiceRecordID;
                }
                return null;
            }
            set
            {
                if (_config.ServiceRecordID != value)
                {
                    _config.ServiceRecordID = value;
                    ReInitSettings();
                    NotifyPropertyChanged("ServiceRecordID");
                }
            }
        }

        /// <summary>
        /// Moving to Success invokes OnSuccessfulStoreDiscovery and then clears it, so each
        /// subscriber runs at most once and must subscribe again for a later discovery.
        /// </summary>
        public override StoreConfigurationStatus StoreConfigurationStatus
        {
            get { return _config.StoreConfigurationStatus; }
            set
            {
                if (value != _config.StoreConfigurationStatus)
                {
                    _config.StoreConfigurationStatus = value;
                    if (value == StoreConfigurationStatus.Success)
                    {
                        OnSuccessfulStoreDiscovery?.Invoke(this, new EventArgs());
                        OnSuccessfulStoreDiscovery = null;
                    }
                }
            }
        }

        /// <summary>
        /// As with ServiceRecordId, a changed user name re-runs ReInitSettings; GetUserInfo sets
        /// this from each successful response.
        /// </summary>
        public override string UserName
        {
            get
            {
                if (_config != null)
                {
                    return _config.UserName;
                }
                return null;
            }
            set
            {
                if (_config.UserName != value)
                {
                    _config.UserName = value;
                    ReInitSettings();
                    NotifyPropertyChanged("UserName");
                }
            }
        }

        public override string UserGuid
        {
            get
            {
                if (_config != null)
                {
                    return _config.UserGuid;
                }
                return null;
            }
            set
            {
                if (_config.UserGuid != value)
                {
                    _config.UserGuid = value;
                }
            }
        }

        public override string StoreGuid
        {
            get
            {
                if (_config != null)
                {
                    return _config.StoreGuid;
                }
                return null;
            }
            set
            {
                if (_config.StoreGuid != value)
                {
                    _config.StoreGuid = value;
                }
            }
        }

        /// <summary>
        /// Constructing a Uri validates the value before it is stored: a malformed string throws
        /// and leaves the config unchanged.
        /// </summary>
        public override string ConfigURL
        {
            get { return _config.ConfigUrl; }
            set
            {
                if (_config.ConfigUrl != value)
                {
                    new Uri(value);
                    _config.ConfigUrl = value;
                    NotifyPropertyChanged("ConfigURL");
                }
            }
        }

        public override string SourceAddress
        {
            get { return _config.SourceAddress; }
            set
            {
                if (_config.SourceAddress != value)
                {
                    _config.SourceAddress = value;
                }
            }
        }

        public override bool IsDiscoveredByEmail
        {
            get { return _config.IsDiscoveredByEmail; }
            set
            {
                if (_config.IsDiscoveredByEmail != value)
                {
                    _config.IsDiscoveredByEmail = value;
                }
            }
        }

        public string DisplayName
        {
            get { return _config.DisplayName; }
            set
            {
                if (_config.DisplayName != value)
                {
                    _config.DisplayName = value;
                }
            }
        }

        public string StoreBaseUri
        {
            get { return _config.ConfigUrl; }
        }

        internal string WebStoreUri
        {
            get { return _config.WebStoreUrl; }
        }

        internal string AnalyticsServiceStoreUri
        {
            get { return _config.AnalyticsServiceStoreUrl; }
        }

        /// <summary>
        /// Checks run in a fixed precedence. For example, a cloud account that also has
        /// ResourcesUrl set is a WebStore, because the cloud check comes first. HideStore is read
        /// from the base class's config, not from this class's _config field.
        /// </summary>
        public override StoreType StoreType
        {
            get
            {
                if (base._config.HideStore)
                {
                    return StoreType.Hidden;
                }
                if (Settings.UseLegacyStore)
                {
                    return StoreType.Native;
                }
                // IsCloudAccount is nullable, so only an explicit true counts here; null and false
                // fall through to the WebStoreUri test.
                if (IsCloudAccount() == true || WebStoreUri != null)
                {
                    return StoreType.WebStore;
                }
                if (_config.ResourcesUrl != null)
                {
                    return StoreType.Native;
                }
                if (_config.CustomerId == Config.dummyCustomerId)
                {
                    return StoreType.Placeholder;
                }
                return StoreType.Unknown;
            }
        }

        /// <summary>
        /// The value is always written, but a notification is raised only when the combined Enabled
        /// value changes as a result.
        /// </summary>
        public override bool EnabledByAdmin
        {
            get { return _config.EnabledByAdmin; }
            set
            {
                bool oldEnabled = Enabled;
                _config.EnabledByAdmin = value;
                if (oldEnabled != Enabled)
                {
                    NotifyPropertyChanged("Enabled");
                }
            }
        }

        /// <summary>
        /// Writes only on change and then uses the no-check notifier for Enabled, since the
        /// comparison is already done here.
        /// </summary>
        public override bool? EnabledUserOverride
        {
            get { return _config.EnabledUserOverride; }
            set
            {
                if (_config.EnabledUserOverride != value)
                {
                    bool oldEnabled = Enabled;
                    _config.EnabledUserOverride = value;
                    if (oldEnabled != Enabled)
                    {
                        NotifyPropertyChanged_NoCheck("Enabled");
                    }
                }
            }
        }

        /// <summary>
        /// Stores configured at install report "CLI" whatever is stored. The setter keeps "adm" and
        /// "gpfx" (any letter case) and traces an error instead of overwriting them.
        /// </summary>
        public override string ConfiguredByAdministator
        {
            get
            {
                if (Config.IsStoreAdminConfiguredAtInstall(FriendlyName, new Uri(_config.ConfigUrl)))
                {
                    return "CLI";
                }
                return _config.ConfiguredByAdministrator;
            }
            set
            {
                if (string.Compare(_config.ConfiguredByAdministrator, "adm", true) == 0 || string.Compare(_config.ConfiguredByAdministrator, "gpfx", true) == 0)
                {
                    Tracer.DServices.Error("Store " + _config.FriendlyName + " is adm or gpfx, keeping store as already configured type");
                    return;
                }
                _config.ConfiguredByAdministrator = value;
            }
        }

        public override bool UserEnabledDesktopShortcuts
        {
            get { return _config.UserEnabledDesktopShortcuts; }
            set { _config.UserEnabledDesktopShortcuts = value; }
        }

        /// <summary>
        /// keepUsername is not used: the call always becomes Reset(false), which keeps persistent
        /// caches.
        /// </summary>
        public override void FlushCredentials(bool keepUsername)
        {
            Reset(false);
        }

        /// <summary>
        /// Built from ID on each read, e.g. "DSClient: [id=store1]" for an ID of "store1".
        /// Sub-providers receive the value current when SetupSubProviders runs.
        /// </summary>
        private string logPrefix
        {
            get { return string.Format("DSClient: [id={0}]", ID); }
        }

        /// <summary>
        /// Enumerates the store's resources, captures SSO data, computes the list hash and
        /// subscription flags, builds launch command lines for unsubscribed items, and appends
        /// prelaunch resources last.
        /// </summary>
        protected override IList<IResource> GetResources(bool allowCredUi)
        {
            string resourcesUrl = _config.ResourcesUrl;
            Tracer.DServices.Trace("Provider -- GetResource -- {0}", resourcesUrl);
            // Without a stored resources URL, ConfigUrl is used if it is itself a resources URL;
            // otherwise the method returns null instead of an empty list.
            if (string.IsNullOrEmpty(_config.ResourcesUrl))
            {
                if (ResourceUtils.IsResourcesURL(new Uri(_config.ConfigUrl)))
                {
                    resourcesUrl = _config.ConfigUrl;
                }
                else
                {
                    Tracer.DServices.Error("Resources URL has not been set");
                    return null;
                }
            }

            IList<IResource> enumeratedResources = resourceProvider.EnumerateResources(allowCredUi, new Uri(resourcesUrl));
            // Each enumerated item is cast to Resource, so any other IResource type throws
            // InvalidCastException here.
            foreach (Resource resource in enumeratedResources)
            {
                if (resource.FriendlyName == shareFileFriendlyName)
                {
                    Tracer.DServices.Trace("Provider -- Updating ShareFile data");
                    // Bit 4 of DisableSharefile blocks the whitelist update only; the SSO fields
                    // below are still copied.
                    if (whiteList != null && (Config.DisableSharefile & 4) != 4)
                    {
                        whiteList = resource.WhiteListUrlForDownload;
                    }
                    shareFileData.m_Url = resource.ssourl;
                    shareFileData.m_ssoData = resource.ssodata;
                    shareFileData.m_ssoAddressUrl = resource.ContentSSOAddress;
                }
            }
            Tracer.DServices.Trace("Provider -- Complete GetResource -- {0}", resourcesUrl);

            // An existing List is reused and sorted in place; any other IList is copied first.
            // Sorting by RID makes the hash independent of the order the server returns.
            List<IResource> sortedResources = enumeratedResources as List<IResource> ?? new List<IResource>(enumeratedResources);
            sortedResources.Sort((first, second) => first.RID.CompareTo(second.RID));
            enumeratedResources = sortedResources;

            HashBuilder hashBuilder = new HashBuilder();
            // Starts true and is AND-ed per resource, so it stays true only when every resource is
            // Mandatory, and also when the list is empty or subscription is disabled.
            Settings.IsMandatory = true;
            // With subscriptions disabled the loop is skipped, so the hash covers no resources and
            // subscription support is left unchanged.
            if (!Config.DisableSubscription)
            {
                foreach (IResource resource in enumeratedResources)
                {
                    hashBuilder.Update(resource as Resource);
                    // Only a false-to-true change is made, so one resource supporting server-side
                    // subscription is enough to turn support on.
                    if (!SupportsSubscription && resource.SupportsServerSideSubscription)
                    {
                        SupportsSubscription = resource.SupportsServerSideSubscription;
                    }
                    Settings.IsMandatory = Settings.IsMandatory && resource.Recommended == RecommendedMode.Mandatory;
                }
            }
            // Computed before prelaunch resources are appended, so those never affect the hash.
            ServerResourceListHash = hashBuilder.ToHashString();
            LastEnemerationWasPartial = resourceProvider.LastEnumerationStatus == ResourceEnumerationStatus.Partial;
            ResetUserInfoAfterNetworkAccess();

            // For resources that are not logically subscribed, a launch line is still built:
            // content resources without an ICA URL use their content addresses, others use the ICA
            // URL, and the store URL is passed only when VPNLaunchHint is set.
            if (Config.SupportUnsubscribedICALaunch)
            {
                foreach (Resource resource in enumeratedResources)
                {
                    if (!SubscriptionStateUtils.IsLogicallySubscribed(resource.State))
                    {
                        if (resource.IcaLaunchUrl == null && resource.ResourceType == ResourceType.Content && !string.IsNullOrEmpty(resource.ContentAddress))
                        {
                            resource.LaunchCommandLine = XenAppInstaller.GetContentLaunchString(resource.RID, resource.ContentAddress, resource.ContentSSOAddress);
                        }
                        else if (resource.IcaLaunchUrl != null)
                        {
                            resource.LaunchCommandLine = XenAppInstaller.GetIcaLaunchString(resource.RID, resource.IcaLaunchUrl.AbsoluteUri, resource.VPNLaunchHint ? resource.Provider.ConfigURL : null, false);
                        }
                        else
                        {
                            Tracer.DServices.Error("Failed to generate launch command line for " + resource.FriendlyName);
                        }
                    }
                }
            }

            // A second enumeration with the prelaunch scope. Only results with an ICA launch URL
            // are kept, flagged as prelaunch and added to the returned list. Any failure is traced
            // and suppressed, and resources added before it remain in the list.
            if (PreLaunch.PreLaunchConfig.PreLaunchIsEnabled)
            {
                try
                {
                    resourcesUrl += PRELAUNCH_SCOPE;
                    Tracer.DServices.Trace("Provider -- Prelaunch -- {0}", resourcesUrl);
                    IEnumerable<IResource> prelaunchResources = resourceProvider.EnumerateResources(allowCredUi, new Uri(resourcesUrl))
                        .Where(x => x is Resource && ((Resource)x).IcaLaunchUrl != null);
                    foreach (Resource prelaunchResource in prelaunchResources)
                    {
                        prelaunchResource.IsPreLaunchResource = true;
                        prelaunchResource.LaunchCommandLine = XenAppInstaller.GetIcaLaunchString(prelaunchResource.RID, prelaunchResource.IcaLaunchUrl.AbsoluteUri, prelaunchResource.VPNLaunchHint ? prelaunchResource.Provider.ConfigURL : null, true);
                        Tracer.DServices.Trace("LaunchCommandLine for prelaunch resource: {0} is {1}", prelaunchResource.FriendlyName, prelaunchResource.LaunchCommandLine);
                        enumeratedResources.Add(prelaunchResource);
                    }
                }
                catch (Exception ex)
                {
                    Tracer.DServices.UninterestingError(ex, "Prelaunch resource enumeration failed and was suppressed");
                }
            }
            return enumeratedResources;
        }

        /// <summary>
        /// Any network exchange that succeeded discards a failed or unknown user-info result so the
        /// next GetUserInfo retries; a cached Success is kept.
        /// </summary>
        private void ResetUserInfoAfterNetworkAccess()
        {
            if (_userInfoStats != UserInfoStatus.Success)
            {
                _userInfoStats = UserInfoStatus.Unknown;
                _userInfo = null;
            }
        }

        /// <summary>
        /// Deregistration is only queued on a background job, so it may still be running after
        /// Reset returns. The logon menu is cleared before the base reset, and user info and the
        /// lease call-home time are cleared after it.
        /// </summary>
        public override void Reset(bool clearPersistentCaches)
        {
            DeregisteringIWSFromSSP();
            SyncLogonStateWithReceiver(false);
            base.Reset(clearPersistentCaches);
            _userInfoStats = UserInfoStatus.Unknown;
            _userInfo = null;
            Lease_LastCallHomeTime = DateTime.MinValue;
        }

        /// <summary>
        /// Returns an empty string when the endpoint is empty, when the response or its document is
        /// null, or when any exception occurs; a null endpoint fails in the Uri constructor and is
        /// caught the same way.
        /// </summary>
        public override string GetAnalyticsServiceTokenInfo(bool allowCredUi)
        {
            Tracer.DServices.Trace("Provider -- GetAnalyticsServiceTokenInfo");
            string tokenInfo = "";
            try
            {
                string analyticsStoreUrl = _config.AnalyticsServiceStoreUrl;
                if (analyticsStoreUrl != "")
                {
                    ObrotroAnalyticsTokenResponse response = services.GetAnalyticsServiceTokenInfo(allowCredUi, FriendlyName, new Uri(analyticsStoreUrl));
                    if (response != null)
                    {
                        if (response.DocXmlString != null)
                        {
                            Tracer.DServices.Trace("Provider -- GetAnalyticsServiceTokenInfo : Received token response");
                            tokenInfo = response.DocXmlString;
                        }
                    }
                    else
                    {
                        Tracer.DServices.Error("Provider -- GetAnalyticsServiceTokenInfo : Null response received.");
                    }
                }
                else
                {
                    Tracer.DServices.Trace("Provider -- GetAnalyticsServiceTokenInfo : No endpoint for Analytics token.");
                }
            }
            catch (Exception)
            {
                Tracer.DServices.Error("Exception while trying to fetch the token. Ignore...");
            }
            return tokenInfo;
        }

        /// <summary>
        /// Cached results are returned for Success and FailedWithCreds, and for FailedWithoutCreds
        /// when UI is not allowed. For example, FailedWithoutCreds with allowCredUi true goes back
        /// to the network so the user can be prompted.
        /// </summary>
        public override UserInfo GetUserInfo(bool allowCredUi)
        {
            Tracer.DServices.Trace("Provider -- GetUserInfo");
            lock (LockObjectForUserInfo)
            {
                if (_userInfoStats == UserInfoStatus.Success || _userInfoStats == UserInfoStatus.FailedWithCreds || (!allowCredUi && _userInfoStats == UserInfoStatus.FailedWithoutCreds))
                {
                    // A cache hit with user info still re-runs push registration and the receiver
                    // logon sync, which do nothing further once already registered.
                    if (_userInfo != null)
                    {
                        RegisterPushEventEndPointService(_userInfo.UserOid);
                        SyncLogonStateWithReceiver(true);
                    }
                    return _userInfo;
                }

                // Without a token validation URL, even after trying to load it, the status becomes
                // FailedWithCreds and the cached value, possibly null, is returned; later calls
                // keep returning it until a reset.
                if (string.IsNullOrEmpty(GetTokenValidationUrl(allowCredUi)))
                {
                    _userInfoStats = UserInfoStatus.FailedWithCreds;
                    return _userInfo;
                }

                try
                {
                    ITokenValidationResponse response = services.GetUserInfo(allowCredUi, FriendlyName, new Uri(_config.TokenValidationUrl));
                    if (response != null)
                    {
                        // A non-null response is cached as Success even if its Status is not
                        // Success; only the logon event below depends on Status.
                        _userInfo = new UserInfo
                        {
                            DisplayName = response.DisplayName,
                            EmailAddress = response.EmailAddress,
                            UserOid = response.UserOid,
                            UserGuid = response.UserGuid,
                            UserUPN = response.UserUPN,
                            UserSID = response.UserSID
                        };
                        Tracer.DServices.Trace("Provider -- GetUserInfo : Setting user name as {0}.", response.UserName);
                        // Changing UserName through the property re-runs ReInitSettings and raises
                        // a notification when the name differs.
                        UserName = response.UserName;
                        UserGuid = response.UserGuid;
                        DisplayName = response.DisplayName;
                        _userInfoStats = UserInfoStatus.Success;
                    }
                    else if (allowCredUi)
                    {
                        _userInfoStats = UserInfoStatus.FailedWithCreds;
                    }
                    else
                    {
                        _userInfoStats = UserInfoStatus.FailedWithoutCreds;
                    }

                    // Only a Success status raises the logon event, which runs OnUserLoggedOn
                    // synchronously inside the lock. A credentials error or user cancellation
                    // instead queues deregistration and marks the receiver as logged off.
                    if (response != null && response.Status == ResponseStatus.Success)
                    {
                        Tracer.DServices.Trace("Provider -- GetUserInfo : User login succeded.");
                        UserLoggedOnEvent?.Invoke(this, new UserLoginEventArgs { resourceUserID = response.UserOid });
                        IsPreviousLogoutExplicit = false;
                    }
                    else if (response != null && (response.Status == ResponseStatus.CredentialsError || response.Status == ResponseStatus.UserCancelled))
                    {
                        DeregisteringIWSFromSSP();
                        SyncLogonStateWithReceiver(false);
                    }
                }
                catch (CommsError commsError)
                {
                    Tracer.DServices.Error(commsError, "Failed to obtain user info from provider CredProb={0}", commsError.CredentialsProblem);
                    // An auth-domain change is reported and leaves the status untouched. A user
                    // cancellation also leaves it untouched, so the next call retries. Any other
                    // credentials problem records FailedWithoutCreds.
                    if (commsError.CredentialsProblem == CredentialsFailure.AuthDomainChanged)
                    {
                        NotifyAboutAuthDomainChange(true);
                    }
                    else if (commsError.CredentialsProblem != CredentialsFailure.UserCancelled)
                    {
                        _userInfoStats = UserInfoStatus.FailedWithoutCreds;
                    }
                    // The comms error is passed to listeners only for interactive calls; silent
                    // calls just trace it.
                    if (allowCredUi)
                    {
                        CommsErrorReceived?.Invoke(this, commsError);
                    }
                }
                catch (Exception ex)
                {
                    Tracer.DServices.Error(ex, "Failed to obtain user info from provider");
                }
                return _userInfo;
            }
        }

        /// <summary>
        /// Raises InactivityLogOffOnStartCompleted for this store with the given arguments.
        /// </summary>
        public override void OnInActivityLogOffOnStartCompleted(InActivityLogOffStoreArgs e)
        {
            InactivityLogOffOnStartCompleted.Invoke(this, e);
        }

        /// <summary>
        /// Returns null when the response is null or a CommsError occurs; other exception types are
        /// not caught and reach the caller.
        /// </summary>
        public override string GetNgsCookieFromEndPoints(bool allowCredUi, string ngsEndPointUrl)
        {
            string ngsCookie = null;
            try
            {
                GetNGSCookieResponse response = services.GetNgsCookieFromEndPoints(allowCredUi, FriendlyName, new Uri(ngsEndPointUrl));
                if (response != null)
                {
                    ngsCookie = response.ngsCookie;
                }
                else
                {
                    Tracer.Launch.Trace("StandAloneBrowser : Failed to get ngs cookie, no response received");
                }
                Tracer.Launch.Trace("StandAloneBrowser : Successfully fetched NGS Cookie");
            }
            catch (CommsError commsError)
            {
                Tracer.DServices.Error(commsError, "StandAloneBrowser: Exception while tryting to fetch NGS cookie");
            }
            return ngsCookie;
        }

        /// <summary>
        /// The StoreLogOff event is sent synchronously; the login check and the callbacks run on
        /// the thread pool so the caller is not blocked by network access.
        /// </summary>
        public void LogOffHandler(bool isExplicitLogoff = false)
        {
            Tracer.Misc.Trace("AML tokens and cookies cleared for Provider:{0} due to inactivity", ConfigURL);
            Shared.EventManager.SendEvent("StoreLogOff", this, new Shared.StoreLogOffEventArgs(DateTime.Now, isExplicitLogoff));
            Task.Run(() =>
            {
                // When the user is still logged on, logoff is requested with a user prompt and a
                // fresh callback id.
                bool isLoggedOn = IsLoggedOnToAuthService(GetTokenServiceUrl());
                if (isLoggedOn)
                {
                    Tracer.Misc.Trace("User is logged in, initiating log off due to inactivity.");
                    InactivityLogOffInitiated.Invoke(new InactivityLogOffArgs
                    {
                        PromptUser = true,
                        CallbackId = Guid.NewGuid().ToString(),
                        ConfigURL = ConfigURL,
                        ExplicitLogoff = isExplicitLogoff
                    });
                }
                // With no on-start subscriber, the AML controller is told the login was cancelled;
                // with one, it is completed here only when no logged-on user was found.
                if (InactivityLogOffOnStartCompleted == null)
                {
                    AuthmanLite.AuthmanLiteController.GetInstance()?.InformAMLAboutExit("ERROR_CANCEL_LOGIN");
                }
                if (!isLoggedOn && InactivityLogOffOnStartCompleted != null)
                {
                    OnInActivityLogOffOnStartCompleted(new InActivityLogOffStoreArgs { ConfigUrl = ConfigURL });
                }
            });
        }

        /// <summary>
        /// Shows the inactivity toast only while the AML controller reports a logged-on session for
        /// this store's token service URL.
        /// </summary>
        public void ShowInactivityToastHandler()
        {
            if (AuthmanLite.AuthmanLiteController.GetInstance().IsLoggedOnToAuthService(GetTokenServiceUrl(), null))
            {
                Tracer.Misc.Trace("Toast notification shown due to Inactivity for " + FriendlyName + ":" + ConfigURL);
                toastNotificationManager.ShowInactivityToastNotification();
                return;
            }
            Tracer.Misc.Trace("Toast notification not shown for " + FriendlyName + ":" + ConfigURL);
        }

        /// <summary>
        /// Only the primary store drives the receiver's logon menu, so secondary stores never
        /// change it.
        /// </summary>
        private void SyncLogonStateWithReceiver(bool isLoggedOn)
        {
            if (isPrimaryStore())
            {
                Dazzle.AppMonitor.Helper.Receiver.AppReceiverLogonMenu(isLoggedOn);
            }
        }

        /// <summary>
        /// Returns an empty dictionary unless the URL contains the children-metadata or get-file
        /// marker, a secondary token is held, and the fetch answers with status "200".
        /// SendAndReceiveAsync treats the empty result as "use the normal path".
        /// </summary>
        private async Task<Dictionary<string, string>> GetLeasingSyncServiceResponse(Uri requestUri, Dictionary<string, string> packedHeaders, string data, string method)
        {
            Dictionary<string, object> fetchResult = new Dictionary<string, object>();
            Dictionary<string, string> response = new Dictionary<string, string>();
            if (requestUri.ToString().Contains(Config.getChildrenMetadata) || requestUri.ToString().Contains(Config.getFile))
            {
                if (!string.IsNullOrEmpty(getRootMetadataSecondaryToken))
                {
                    string escapedData = Newtonsoft.Json.JsonConvert.ToString(data);
                    string headers = "{";
                    foreach (KeyValuePair<string, string> header in packedHeaders)
                    {
                        // Each header becomes a "name":"value" pair followed by a comma; the fixed
                        // Cache-Control and Authorization entries are added after them, so the
                        // object is closed without a trailing comma.
                        headers = headers + "\"" + header.Key + "\":\"" + header.Value.Trim() + "\",";
                    }
                    headers += "\"Cache-Control\":\"no-cache\",";
                    headers = headers + "\"Authorization\":\"ObrotroAuth " + getRootMetadataSecondaryToken + "\"";
                    headers += "}";
                    // The request is sent as a hand-built JSON string that HTTPFetch.Fetch parses.
                    // The body is a JSON string literal; header values are inserted as they are,
                    // after trimming.
                    fetchResult = await (Task<Dictionary<string, object>>)HTTPFetch.Fetch("{\"method\":\"" + method + "\",\"url\":\"" + requestUri.AbsoluteUri + "\",\"headers\":" + headers + ",\"body\":" + escapedData + "}");
                    if (fetchResult.ContainsKey("statusCode"))
                    {
                        // The status is compared as text, so only exactly "200" counts; any other
                        // status falls through to the empty result.
                        string statusCode = fetchResult["statusCode"].ToString();
                        if (statusCode == "200")
                        {
                            // The fast path reports no response headers.
                            return new Dictionary<string, string>
                            {
                                { "responseStatus", statusCode },
                                { "responseBody", fetchResult["body"].ToString() },
                                { "responseHeaders", null },
                                { "success", "true" }
                            };
                        }
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Tries the leasing-sync path first and falls back to the service set when that returns
        /// nothing. Both paths return the same four keys, with success as the text of a bool.
        /// </summary>
        public override async Task<Dictionary<string, string>> SendAndReceiveAsync(bool allowCredUi, Uri requestUri, Dictionary<string, string> packedHeaders, string data, string method, string saveasfile)
        {
            Dictionary<string, string> leasingSyncResponse = await GetLeasingSyncServiceResponse(requestUri, packedHeaders, data, method);
            if (leasingSyncResponse.Count != 0)
            {
                return leasingSyncResponse;
            }
            AjaxResponse response = await services.SendAndReceiveAsync(allowCredUi, requestUri, packedHeaders, data, method, saveasfile);
            return new Dictionary<string, string>
            {
                { "responseStatus", response.ResponseStatus },
                { "responseBody", response.ResponseBody },
                { "responseHeaders", response.ResponseHeaders },
                { "success", response.Success.ToString() }
            };
        }

        /// <summary>
        /// The response token is stored even when null, which turns off the leasing-sync path in
        /// GetLeasingSyncServiceResponse.
        /// </summary>
        public override async Task<Dictionary<string, string>> SendAndReceiveAsyncWithToken(bool allowCredUi, Uri requestUri, Dictionary<string, string> packedHeaders, string data, string method, string saveasfile)
        {
            AjaxResponse response = await services.SendAndReceiveAsyncWithToken(allowCredUi, requestUri, packedHeaders, data, method, saveasfile);
            getRootMetadataSecondaryToken = response.ResponseToken;
            return new Dictionary<string, string>
            {
                { "responseStatus", response.ResponseStatus },
                { "responseBody", response.ResponseBody },
                { "responseHeaders", response.ResponseHeaders },
                { "success", response.Success.ToString() }
            };
        }

        /// <summary>
        /// Any exception while checking counts as not logged on.
        /// </summary>
        public override bool IsLoggedOnToAuthService(string authTokenServiceUrl)
        {
            bool isLoggedOn = false;
            try
            {
                isLoggedOn = services.IsLoggedOnToAuthService(authTokenServiceUrl);
            }
            catch (Exception ex)
            {
                Tracer.AuthMan.Error("Caught Exception when checking the loggedon status", ex.Message);
            }
            return isLoggedOn;
        }

        /// <summary>
        /// async void, so callers cannot await it or see its exceptions. SignalRConnected is set
        /// before the await so a second call during the connect attempt skips registration; it is
        /// cleared again only when no connection id comes back.
        /// </summary>
        private async void RegisterPushEventEndPointService(string userId)
        {
            try
            {
                if (pushNotificationHandler == null)
                {
                    Tracer.DServices.Error("Push notification handler is null. Cannot register for provider : " + FriendlyName);
                    return;
                }
                // Registration happens only for the primary store, and only while no connection
                // exists and no connection id is held.
                if (isPrimaryStore() && !pushNotificationHandler.SignalRConnected && string.IsNullOrEmpty(pushNotificationHandler.ConnectionID))
                {
                    pushNotificationHandler.SignalRConnected = true;
                    string connectionId = await Task.Run(() => pushNotificationHandler.CreatePushNotificationConnection(userId, _config.SignalRHubConnectionEndPoint));
                    if (!string.IsNullOrEmpty(connectionId))
                    {
                        Tracer.IWS.Trace("Signal-R connected connection ID is " + connectionId + " ");
                        // Device registration needs the new connection id, so it is queued only
                        // after a successful connect.
                        IwsRegisterDevice(userId, connectionId);
                        return;
                    }
                    Tracer.IWS.Trace("Signal-R connection failed ");
                    pushNotificationHandler.SignalRConnected = false;
                }
            }
            catch (Exception)
            {
                Tracer.IWS.Trace("Exception occur inside RegisterPushEventEndPointService {}");
            }
        }

        /// <summary>
        /// Leaves the builder unchanged when the client is not registered with the receiver or the
        /// lookup throws.
        /// </summary>
        internal static void GetPrimaryStore(StringBuilder primaryStoreID, int size)
        {
            if (Config.RegisteredWithReceiver)
            {
                try
                {
                    AppReceiver.GetPrimaryStore(primaryStoreID, size);
                }
                catch (Exception ex)
                {
                    Tracer.Misc.Error(ex, "Error in AppReceiverShim SSP GetPrimaryStore");
                }
            }
            else
            {
                Tracer.Misc.Error("SSP not registered with Receiver");
            }
        }

        private void StopSignalRConnection()
        {
            try
            {
                if (isPrimaryStore())
                {
                    pushNotificationHandler?.CloseSignalRConnection();
                }
            }
            catch (Exception ex)
            {
                Tracer.IWS.Error("Error occured inside StopSignalRConnection " + ex.ToString());
            }
        }

        /// <summary>
        /// Queries the receiver on every call into a 256-character buffer and compares the result
        /// with ServiceRecordID using case-sensitive equality.
        /// </summary>
        public override bool isPrimaryStore()
        {
            StringBuilder primaryStoreId = new StringBuilder(256);
            GetPrimaryStore(primaryStoreId, 256);
            return primaryStoreId.ToString().Equals(_config.ServiceRecordID);
        }

        /// <summary>
        /// Deregisters only from the primary store, only through a device manager that exists, and
        /// traces any error instead of throwing.
        /// </summary>
        private void IwsDeregisterApplication()
        {
            try
            {
                if (isPrimaryStore())
                {
                    Iwsdevmgmt?.DeregisterApplicationIfRegistered(_config.ApplicationDeregistrationUrl);
                }
            }
            catch (Exception ex)
            {
                Tracer.IWS.Error("Error occured inside IwsDeregisterApplication " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs registration as a named background job so the caller, the push setup path, is not
        /// blocked.
        /// </summary>
        private void IwsRegisterDevice(string userID, string connectionId)
        {
            BackgroundJobList.Instance.StartAsyncAction("IWSRegisterDevice", () =>
            {
                Iwsdevmgmt.updateUserIdAndRegister(userID, _config.DeviceManagementUrl, connectionId);
            });
        }

        /// <summary>
        /// After a refresh, any failed user-info status is cleared so the next GetUserInfo retries.
        /// </summary>
        public void RefreshResource(IDeliveryServicesResource resource, bool allowCredUi)
        {
            Tracer.DServices.Trace("Provider -- Refresh Resource");
            resourceProvider.RefreshResource(allowCredUi, resource);
            ResetUserInfoAfterNetworkAccess();
        }

        /// <summary>
        /// Passes the request to the ICA sub-provider; url is filled by it.
        /// </summary>
        public string GetICAFile(string resourceUri, string retryUrl, bool allowCredUi, out string url, bool isRequestForPreLaunch, string transactionId)
        {
            Tracer.DServices.Trace("Provider -- GetICAFile -- {0}", resourceUri);
            string icaFile = icaProvider.GetICAFile(resourceUri, retryUrl, allowCredUi, out url, isRequestForPreLaunch, transactionId);
            ResetUserInfoAfterNetworkAccess();
            return icaFile;
        }

        /// <summary>
        /// Always returns true; any exception from the sub-provider reaches the caller instead.
        /// </summary>
        public bool SetLaunchParam(string strJasonLaunchParam)
        {
            icaProvider.SetLaunchParam(strJasonLaunchParam);
            return true;
        }

        public string GetRadFile(string resourceUri, bool allowCredUi)
        {
            return radProvider.GetRadFile(resourceUri, allowCredUi);
        }

        /// <summary>
        /// Resources of other IResource types get null without calling the RAD sub-provider.
        /// </summary>
        public string GetRadFile(IResource r, bool allowCredUi)
        {
            if (!(r is Resource))
            {
                return null;
            }
            return radProvider.GetRadFile(r, allowCredUi);
        }

        /// <summary>
        /// Always fetched without credential UI. Only an auth exception is caught and turned into
        /// null; a non-success status also returns null.
        /// </summary>
        public byte[] GetImage(IDeliveryServicesResource resource, int pixelSize)
        {
            try
            {
                if (resource.BaseImageUrl == null)
                {
                    Tracer.DServices.Trace("No Image URI");
                    return null;
                }
                Tracer.DServices.Trace("Get Image call - URI - {0}", resource.BaseImageUrl);
                ImageResponse response = services.GetImage(false, FriendlyName, resource.BaseImageUrl, pixelSize, acceptableFormats);
                return response.Status == ResponseStatus.Success ? response.RawImage.Bytes : null;
            }
            catch (DSAuthException ex)
            {
                Tracer.DServices.Error("Couldn't get image for {0} due to AuthenticationException: {1}", resource.RID, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Unlike GetImage, failures reach the caller: a user cancellation becomes a CommsError,
        /// and an auth exception is converted and rethrown.
        /// </summary>
        public byte[] GetIcon(IDeliveryServicesResource resource, bool allowCredUi)
        {
            try
            {
                Tracer.DServices.Trace("Get ICON call - URI - {0}", resource.IconUrl);
                if (resource.IconUrl == null)
                {
                    return null;
                }
                IconResponse response = services.GetIcon(allowCredUi, FriendlyName, resource.IconUrl);
                if (response.Status == ResponseStatus.UserCancelled)
                {
                    throw new CommsError(this, "Cancelled", CredentialsFailure.None);
                }
                return response.Status == ResponseStatus.Success ? response.IconBytes : null;
            }
            catch (DSAuthException ex)
            {
                Tracer.DServices.Error("Couldn't get icon for {0} due to AuthenticationException: {1}", resource.RID, ex.Message);
                throw CommsErrorConverter.Convert(ex, this);
            }
        }

        /// <summary>
        /// Each change invalidates the cache file so the next load re-enumerates with the new
        /// subscription state.
        /// </summary>
        public ISubscriptionData Subscribe(IDeliveryServicesResource resource, ISubscriptionData workflowData, bool allowCredUi)
        {
            ISubscriptionData subscriptionData = subscriptionProvider.Subscribe(resource, workflowData, allowCredUi);
            InvalidateCacheFile();
            ResetUserInfoAfterNetworkAccess();
            return subscriptionData;
        }

        public void Unsubscribe(IDeliveryServicesResource resource, bool allowCredUi)
        {
            subscriptionProvider.Unsubscribe(resource, allowCredUi);
            InvalidateCacheFile();
            ResetUserInfoAfterNetworkAccess();
        }

        /// <summary>
        /// The global server-side subscription switch overrides whatever GetResources found.
        /// </summary>
        public override bool SupportsSubscription
        {
            get { return !Config.DisableServerSideSubscription && _supportsSubscription; }
            protected set { _supportsSubscription = value; }
        }

        /// <summary>
        /// These timer wrappers do nothing before OnProviderInitialized has created the timer, and
        /// CheckIfItsTimetoLogOffOnStart then returns false.
        /// </summary>
        public void ResetInactivityTimer()
        {
            InactivityTimer?.Reset();
        }

        public void InitiateLogOff(bool isExplicitLogOff)
        {
            InactivityTimer?.InitiateLogoff(isExplicitLogOff);
        }

        public bool CheckIfItsTimetoLogOffOnStart()
        {
            bool isTimeToLogOff = false;
            if (InactivityTimer != null)
            {
                isTimeToLogOff = InactivityTimer.CheckIfItsTimeToLogOffOnStart();
            }
            return isTimeToLogOff;
        }

        public void InitiateInactivityTimerLogOff()
        {
            InactivityTimer?.InitiateLogoff(false);
        }

        /// <summary>
        /// Server-side display order is part of the cached state, so the cache file is invalidated
        /// too.
        /// </summary>
        public void SetServerDisplayOrder(IDeliveryServicesResource resource, bool allowCredUi)
        {
            subscriptionProvider.SetDisplayOrder(resource, allowCredUi);
            InvalidateCacheFile();
        }

        /// <summary>
        /// Mirrors Reset's cleanup and also invalidates the cache file before the base deletion
        /// runs.
        /// </summary>
        public override void Delete()
        {
            DeregisteringIWSFromSSP();
            SyncLogonStateWithReceiver(false);
            InvalidateCacheFile();
            base.Delete();
        }

        /// <summary>
        /// Both steps run in one high-priority background job, each with its own error handling, so
        /// a failed deregistration does not stop the push connection from closing.
        /// </summary>
        private void DeregisteringIWSFromSSP()
        {
            BackgroundJobList.Instance.AddToHighPriorityQueue("Deregister IWS ", () =>
            {
                IwsDeregisterApplication();
                StopSignalRConnection();
            });
        }

        /// <summary>
        /// Only the friendly name and config URL count; other config changes keep the existing
        /// sub-providers.
        /// </summary>
        private static bool ConfigChangeAffectsCredentialsOrServiceAddress(IProviderConfig oldConfig, IProviderConfig newConfig)
        {
            return oldConfig.FriendlyName != newConfig.FriendlyName || oldConfig.ConfigUrl != newConfig.ConfigUrl;
        }

        /// <summary>
        /// The existing instance survives and takes the new config, so references held elsewhere
        /// stay valid. Providers of another type go to the base merge.
        /// </summary>
        public override IProvider MergeChanges(IProvider newVersion)
        {
            if (newVersion is Provider newProvider)
            {
                bool affectsCredentials = ConfigChangeAffectsCredentialsOrServiceAddress(ProviderConfig, newProvider.ProviderConfig);
                ProviderConfig = newProvider.ProviderConfig;
                if (affectsCredentials)
                {
                    SetupSubProviders();
                }
                return this;
            }
            return base.MergeChanges(newVersion);
        }

        /// <summary>
        /// Links the local image file and disables offline use for apps that the client registry
        /// does not record as deployed, then continues with the base merge.
        /// </summary>
        protected override void MergeLocalResource(IResource rr, IResource ll)
        {
            if (ll is LocalResource localResource && rr is ResourceImageCacheBase imageCacheResource)
            {
                imageCacheResource.RegisterLocalImageFile(localResource.RawImageFile);
            }
            if (rr.SupportsOfflineUse && !Dazzle.Install.Env.Installer.GetRadeDeployApp_ByReg(rr.LocalRegistryKey))
            {
                Tracer.DServices.Trace("Note offline capable server app is marked as not-offline on client");
                rr.SupportsOfflineUse = false;
            }
            base.MergeLocalResource(rr, ll);
        }

        /// <summary>
        /// Replaces all six sub-providers, dropping any state the previous ones held; the SaaS
        /// context values set earlier are lost with the old instance.
        /// </summary>
        private void SetupSubProviders()
        {
            resourceProvider = new ResourceProvider(services, logPrefix, this);
            icaProvider = new IcaProvider(services, logPrefix, this);
            radProvider = new RadProvider(services, logPrefix, this);
            subscriptionProvider = new SubscriptionProvider(services, logPrefix, this);
            sessionProvider = new SessionProvider(services, logPrefix, this);
            saasContextProvider = new SaasContextProvider(services, logPrefix);
        }

        /// <summary>
        /// Enumerates the user's sessions, may prompt, then relaunches each session's ICA file
        /// except the one for appToLookFor. A silent background launch only reconnects desktop
        /// sessions.
        /// </summary>
        public override ReconnectStatus ReconnectUserSessions(bool allowCredUi, string appToLookFor, Func<string, string, string, string, bool?, uint> Show = null, Action<uint, string, uint, string> UpdateLaunchBox = null, bool isBackgroundSilentLaunch = false)
        {
            using (Tracer.DServices.Block("ReconnectUserSessions"))
            {
                bool requestedAppReconnected = false;
                if (string.IsNullOrEmpty(_config.SessionUrl))
                {
                    Tracer.DServices.Error("There is no Session URL available");
                    return ReconnectStatus.NoReconnect;
                }
                IList<SessionDto> sessions;
                ResponseStatus status = sessionProvider.EnumerateSessions(allowCredUi, new Uri(_config.SessionUrl), out sessions, isBackgroundSilentLaunch);
                bool hasRequestedApp = sessions.Any(s => s.InitialApp.Equals(appToLookFor, StringComparison.OrdinalIgnoreCase));
                // The prompt is skipped for silent launches and when the only session is the
                // requested app. For example, one session for that app gives no prompt, while two
                // sessions do.
                if (sessions.Count > 0 && !isBackgroundSilentLaunch && !(sessions.Count == 1 && hasRequestedApp))
                {
                    ShowReconnectionPrompt(sessions.Count);
                }
                // The prompt runs before this check so the choice it records in
                // reconnectionOptionPreferred can take effect here. Silent launches bypass both
                // the workspace-control and preference tests.
                if (!isBackgroundSilentLaunch && (!Config.SupportWorkspaceControl || !reconnectionOptionPreferred))
                {
                    Tracer.DServices.Trace("ReconnectUserSessions: Workspace control is not enabled");
                    return ReconnectStatus.NoReconnect;
                }
                if (status == ResponseStatus.UserCancelled)
                {
                    return ReconnectStatus.UserCancelled;
                }
                if (status != ResponseStatus.Success)
                {
                    return ReconnectStatus.NoReconnect;
                }
                // If a reconnection is already in progress on a cloud store with the new launch
                // experience, success is reported without launching again.
                if (ICALaunchUtils.ReconnectionInProgress && Config.IsNewLaunchExpEnabled && IsCloudAccount() == true)
                {
                    return ReconnectStatus.Reconnected;
                }
                if (Config.FastConnectAPISupportEnabled)
                {
                    FastConnectAPISupport.FastConnectSupport.InitialiseFcIsReconnectInProgressSessionSupport(sessions.Count);
                }
                ResetUserInfoAfterNetworkAccess();
                // Set before launching so that a concurrent call on a cloud store with the new
                // launch experience returns early at the check above.
                ICALaunchUtils.ReconnectionInProgress = true;
                IList<IResource> remoteResources = EnumRemoteResources(true);
                SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("Reconnecting to the disconnected sessions", "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
                Tracer.DServices.Trace("SessionList contains:");
                foreach (SessionDto session in sessions)
                {
                    // Every remote resource is cast to Resource; sessions with no matching
                    // resource are treated as non-desktop.
                    IResource matchingResource = remoteResources.FirstOrDefault(r => ((Resource)r).PublisherResourceId == session.InitialApp);
                    bool isDesktop = matchingResource != null && string.Compare(((ResourceBase)matchingResource).ResourceType.ToString(), "Desktop", true) == 0;
                    if (!isBackgroundSilentLaunch || isDesktop)
                    {
                        Tracer.DServices.Trace("Session Id = " + session.Id);
                        Tracer.DServices.Trace("    LaunchIca.Url = " + session.LaunchIca.Url);
                        Tracer.DServices.Trace("    InitialApp = " + session.InitialApp);
                        // The requested app is skipped because the caller is launching it; its
                        // presence changes the result to RequestedAppReconnected.
                        if (appToLookFor != null && session.InitialApp == appToLookFor)
                        {
                            Tracer.DServices.Trace("Launched app " + appToLookFor + " and reconnecting resource is same hence continue to next resource reconnection ");
                            requestedAppReconnected = true;
                        }
                        else if (mstate.PassthroughHelper.IsAppLaunchAllowed(session.InitialApp))
                        {
                            // Launch time in whole milliseconds since the Unix epoch; for example,
                            // 1.5 seconds after the epoch gives "1500".
                            TimeSpan sinceEpoch = DateTime.UtcNow - new DateTime(1970, 1, 1);
                            string launchTime = string.Format("{0:0}", sinceEpoch.TotalMilliseconds);
                            string icaUrl = "";
                            string icaContent = "";
                            string transactionId = Guid.NewGuid().ToString();
                            Tracer.Misc.Trace("TransactionId during Reconnect: {0}", transactionId);
                            icaContent = icaProvider.GetICAFile(session.LaunchIca.Url, null, allowCredUi, out icaUrl, false, transactionId);
                            // The ICA content is adjusted by ICALaunchUtils before it is passed to
                            // the launcher.
                            icaContent = ICALaunchUtils.GetChangedIcaFileWithEndIFDCD(icaContent);
                            bool launched = true;
                            try
                            {
                                IICALauncher launcher = ICALauncherFactory.GetICALauncher(ICALauncherFactory.ICALauncherType.Reconnect);
                                LauncherContext context = new LauncherContext
                                {
                                    Content = icaContent,
                                    CmdLine = "",
                                    StoreURL = _config.ConfigUrl,
                                    StoreSR = _config.ServiceRecordID,
                                    Username = _config.UserName,
                                    LaunchTime = launchTime,
                                    FileLocation = "",
                                    IsCloudStore = _config.IsCloudAccount.GetValueOrDefault().ToString(),
                                    IsBackgroundSilentLaunch = isBackgroundSilentLaunch
                                };
                                launcher.PrepareICA(context);
                                // Show and UpdateLaunchBox default to null, so callers that enable
                                // the new launch experience must pass both; otherwise the call
                                // throws, the catch below traces it, and the session counts as not
                                // launched.
                                if (CanShowNewLaunchExperience(isBackgroundSilentLaunch))
                                {
                                    string resourceKey = _config.ID + "@@" + session.InitialAppResourceId;
                                    string resourceName = ICALaunchUtils.GetResourceNameFromICAFileContent(icaContent);
                                    uint launchBoxId = Show(resourceKey, transactionId, string.Empty, resourceName, IsCloudAccount());
                                    UpdateLaunchBox(launchBoxId, CommonResource.ReconnectingToResource, 0u, CommonResource.ReconnectingToResource);
                                }
                                launcher.Launch(icaUrl, transactionId);
                                ICALaunchUtils.AllowSetForegroundWindowToWfcrun32();
                            }
                            catch (Exception ex)
                            {
                                Tracer.DServices.Error(ex, "Error launching the ICA file");
                                launched = false;
                            }
                            // Silent launches that succeeded are reported to analytics; a
                            // reporting failure is only traced.
                            if (launched && isBackgroundSilentLaunch)
                            {
                                Analytics.CtxAnalytics analytics = Analytics.CtxAnalytics.GetAnalytics();
                                if (analytics != null && !GAEvents.SendSilentLaunchInitiationEventtoGA(analytics, _config.ConfigUrl))
                                {
                                    Tracer.DServices.Trace("sending store and silent launch info to GA failed..");
                                }
                            }
                        }
                    }
                }
                // The requested-app result wins whenever that app's session was seen, even if
                // other sessions failed to launch.
                return requestedAppReconnected ? ReconnectStatus.RequestedAppReconnected : ReconnectStatus.Reconnected;
            }
        }

        /// <summary>
        /// Interactive launches on cloud stores use the new-launch-experience flag; every other
        /// case uses the flag for other stores.
        /// </summary>
        public bool CanShowNewLaunchExperience(bool isBackgroundSilentLaunch)
        {
            if (!isBackgroundSilentLaunch && IsCloudAccount() == true)
            {
                return Config.IsNewLaunchExpEnabled;
            }
            return Config.IsNewLaunchExperienceForSFEnabled;
        }

        /// <summary>
        /// Resets the preference to true, then shows the dialog only when the prompt setting is on
        /// and the store is a cloud account with workspace control; otherwise the preference stays
        /// true.
        /// </summary>
        public override void ShowReconnectionPrompt(int sessionCount)
        {
            reconnectionOptionPreferred = true;
            Dispatcher.Invoke(new Action(() =>
            {
                if (Config.WorkspaceControlReconnectionPromptEnabled)
                {
                    if (ProviderConfig.IsCloudAccount == true && Config.SupportWorkspaceControl)
                    {
                        Components.WorkspaceControl.ReconnectionDialog dialog = new Components.WorkspaceControl.ReconnectionDialog(false);
                        dialog.SetPromptContent(sessionCount);
                        dialog.ShowDialog();
                        reconnectionOptionPreferred = dialog.ReconnectionOptionPreferred;
                    }
                }
            }));
        }

        /// <summary>
        /// A new wrapper is built per call over the current config; the user id is null until
        /// GetUserInfo has cached user info.
        /// </summary>
        public override CallHomeResponseState GetCallHomeResponse(bool allowCredUi, string jsonPayload, int minimumFrequencyInMinutes, bool isSilentLogin = false)
        {
            LeaseApiWrapper leaseApi = new LeaseApiWrapper(services, _config);
            return leaseApi.GetCallHomeResponse(allowCredUi, FriendlyName, ProviderConfig.StoreGuid, _userInfo?.UserOid, jsonPayload, minimumFrequencyInMinutes, isSilentLogin);
        }

        /// <summary>
        /// With cachedOnly the wrapper returns cached properties or a default and makes no network
        /// call.
        /// </summary>
        public override LeasePropertiesResponseModel GetLeasePropertiesResponse(bool allowCredUi, int minimumFrequencyInHours, bool cachedOnly = false)
        {
            LeaseApiWrapper leaseApi = new LeaseApiWrapper(services, _config);
            if (cachedOnly)
            {
                return leaseApi.GetCachedLeasePropertiesOrDefault();
            }
            return leaseApi.GetLeasePropertiesResponse(allowCredUi, FriendlyName, ProviderConfig.StoreGuid, _userInfo?.UserOid, minimumFrequencyInHours);
        }

        /// <summary>
        /// Does nothing unless connection leasing is enabled. A null call-home response clears both
        /// lease URLs, whereas a null sync response leaves the previous sync URLs in place.
        /// </summary>
        public override void RefreshLeaseEndpoints(bool allowCredUi)
        {
            if (Settings != null && Settings.ConnectionLeasingEnabled)
            {
                if (!string.IsNullOrEmpty(_config.LeasingEndpointsService))
                {
                    LeasingEndpointsServiceResponse leasingEndpoints = services.GetLeasingServiceEndpoints(allowCredUi, FriendlyName, new Uri(_config.LeasingEndpointsService));
                    _config.Lease_CallHomeURL = leasingEndpoints?.LeaseCallHomeUrl;
                    _config.Lease_PropertiesUrl = leasingEndpoints?.LeasePropertiesUrl;
                }
                if (!string.IsNullOrEmpty(_config.LeasingSyncEndpointsService))
                {
                    LeasingSyncEndpointsServiceResponse leasingSyncEndpoints = services.GetLeasingSyncServiceEndpoints(allowCredUi, FriendlyName, new Uri(_config.LeasingSyncEndpointsService));
                    if (leasingSyncEndpoints != null)
                    {
                        _config.LeaseSync_GetChildrenMetadataUrl = leasingSyncEndpoints.LeaseSync_GetChildrenMetadataUrl;
                        _config.LeaseSync_GetFileUrl = leasingSyncEndpoints.LeaseSync_GetFileUrl;
                        _config.LeaseSync_GetRootMetadataUrl = leasingSyncEndpoints.LeaseSync_GetRootMetadataUrl;
                    }
                }
                Tracer.DServices.Trace("LeaseService endpoints - CallHome=" + UrlHandler.GetUrlForLogs(_config.Lease_CallHomeURL));
                Tracer.DServices.Trace("LeasingSyncService endpoints - GetFile=" + UrlHandler.GetUrlForLogs(_config.LeaseSync_GetFileUrl) + " GetRootMetadata=" + UrlHandler.GetUrlForLogs(_config.LeaseSync_GetRootMetadataUrl) + " GetChildrenMetadata=" + UrlHandler.GetUrlForLogs(_config.LeaseSync_GetChildrenMetadataUrl));
            }
        }

        /// <summary>
        /// V1 stores return false and leave discoveryDoc untouched. Otherwise discoveryDoc is
        /// cleared first, a non-success response returns false, and a null response still returns
        /// true with an empty document. Errors outside the device-management block are rethrown.
        /// </summary>
        public override bool CheckForUpdatedDiscoveryDocument(ref string discoveryDoc, bool allowCredUi)
        {
            Uri configUri = new Uri(_config.ConfigUrl);
            if (DeliveryServicesV1Handler.IsV1Request(configUri))
            {
                return false;
            }
            discoveryDoc = "";
            try
            {
                DiscoveryDocumentResponse discoveryResponse = services.GetDiscoveryDocument(allowCredUi, FriendlyName, configUri);
                if (discoveryResponse != null)
                {
                    ResetUserInfoAfterNetworkAccess();
                    // A user cancellation is traced and then also fails the status check below, so
                    // it returns false too.
                    if (discoveryResponse.Status == ResponseStatus.UserCancelled)
                    {
                        Tracer.DServices.Trace("Did not get discovery doc, user cancelled");
                    }
                    if (discoveryResponse.Status != ResponseStatus.Success)
                    {
                        Tracer.DServices.Trace("Unable to get discovery document");
                        return false;
                    }
                    if (discoveryResponse.DocXmlString != null)
                    {
                        discoveryDoc = discoveryResponse.DocXmlString;
                    }
                    if (discoveryResponse.EndpointUrl != null)
                    {
                        EndpointEnumerationResponse endpoints = services.GetEndpoints(allowCredUi, FriendlyName, new Uri(discoveryResponse.EndpointUrl));
                        if (endpoints != null)
                        {
                            // The auto-provision resources URL is preferred when the server
                            // provides one.
                            if (!string.IsNullOrEmpty(endpoints.resourceswithautoprovisionUrl))
                            {
                                _config.ResourcesUrl = endpoints.resourceswithautoprovisionUrl;
                            }
                            else
                            {
                                _config.ResourcesUrl = endpoints.resourcesUrl;
                            }
                            _config.SessionUrl = endpoints.sessionsUrl;
                            _config.WebStoreUrl = endpoints.webStoreUrl;
                            _config.GetCookiesUrl = endpoints.getCookiesUrl;
                            _config.AnalyticsServiceStoreUrl = endpoints.analyticsServiceStoreUrl;
                            _config.NgsPolicyUrl = endpoints.ngsPolicyUrl;
                            _config.NgsPolicyUrlSecure = endpoints.ngsPolicyUrlSecure;
                            _config.NgsPublicCertUrl = endpoints.ngsPublicCertUrl;
                            _config.SecureBrowserPolicyUrl = endpoints.secureBrowserPolicyUrl;
                            _config.IsCloudAccount = endpoints.IsCloudAccount;
                        }
                    }
                    _config.AuthEndpointUrl = discoveryResponse.AuthEndpointUrl;
                    // Runs after AuthEndpointUrl is stored because LoadTokenUrls reads it.
                    LoadTokenUrls(allowCredUi);
                    _config.LeasingEndpointsService = discoveryResponse.LeasingEndpointsService;
                    _config.LeasingSyncEndpointsService = discoveryResponse.LeasingSyncEndpointsService;
                    _config.MicroappsEndpointsService = discoveryResponse.MicroappsEndpointsService;
                    _config.ZTNAEndpointsService = discoveryResponse.ZTNAEndpointsService;
                    // Device-management and push-event lookups are best effort: any failure is
                    // traced and the method still returns true.
                    try
                    {
                        if (!string.IsNullOrEmpty(discoveryResponse.DeviceManagementEndpointsService))
                        {
                            _config.DeviceManagementEndpointsService = discoveryResponse.DeviceManagementEndpointsService;
                            DeviceManagementEndpointsServiceResponse deviceManagement = services.GetDeviceManagementEndpoints(allowCredUi, FriendlyName, new Uri(discoveryResponse.DeviceManagementEndpointsService));
                            _config.DeviceManagementUrl = deviceManagement.DeviceManagementUrl;
                            _config.ApplicationDeregistrationUrl = deviceManagement.ApplicationDeregistrationUrl;
                            _config.AzureSignalRServiceEndPoint = deviceManagement.AzureSignalRServiceEndPoint;
                            _config.SignalRHubConnectionEndPoint = deviceManagement.SignalRHubConnectionEndPoint;
                        }
                        if (!string.IsNullOrEmpty(discoveryResponse.PushEventsEndpointsService))
                        {
                            _config.PushEventsEndpointsService = discoveryResponse.PushEventsEndpointsService;
                            PushEventsEndpointsServiceResponse pushEvents = services.GetPushEventsEndpoints(allowCredUi, FriendlyName, new Uri(discoveryResponse.PushEventsEndpointsService));
                            _config.PushEventsRegistrationEndpoint = pushEvents.PushEventsRegistrationEndpoint;
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.DServices.Error(ex, "Exception while registering device endpoints or pushevent services");
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error(ex, "Exception whilst getting discovery document");
                throw;
            }
            return true;
        }

        /// <summary>
        /// Reads the lease-sync URLs stored by RefreshLeaseEndpoints; they are null until that has
        /// run.
        /// </summary>
        public CLSyncTaskContext GetCurrentTaskContext()
        {
            return new CLSyncTaskContext
            {
                customerId = _config.CustomerId,
                storeGuid = _config.StoreGuid,
                userId = _config?.UserGuid,
                deviceId = EndpointKeyId,
                longLivedTokenSupport = Config.LongLivedTokenSupport,
                endpoints = new LeaseSyncEndpoints
                {
                    getFile = _config.LeaseSync_GetFileUrl,
                    getRootMetadata = _config.LeaseSync_GetRootMetadataUrl,
                    getChildrenMetadata = _config.LeaseSync_GetChildrenMetadataUrl
                }
            };
        }

        /// <summary>
        /// Loads token URLs only when none is stored, so a URL that is already cached is never
        /// refreshed here.
        /// </summary>
        public string GetTokenValidationUrl(bool allowCredUi)
        {
            if (string.IsNullOrEmpty(_config.TokenValidationUrl))
            {
                LoadTokenUrls(allowCredUi);
            }
            return _config.TokenValidationUrl;
        }

        public string GetAuthEndpointUrl()
        {
            return _config.AuthEndpointUrl;
        }

        public override string GetTrampolineEndpointUrl()
        {
            return _config.TrampolineServiceEndpointUrl;
        }

        public string GetTokenServiceUrl(bool allowCredUi)
        {
            if (string.IsNullOrEmpty(_config.TokenServiceUrl))
            {
                LoadTokenUrls(allowCredUi);
            }
            return _config.TokenServiceUrl;
        }

        private void LoadTokenUrls(bool allowCredUi)
        {
            try
            {
                if (_config.AuthEndpointUrl != null)
                {
                    EndpointEnumerationResponse endpoints = services.GetEndpoints(allowCredUi, FriendlyName, new Uri(_config.AuthEndpointUrl));
                    if (endpoints != null)
                    {
                        if (!string.IsNullOrEmpty(endpoints.tokenValidationUrl))
                        {
                            _config.TokenValidationUrl = endpoints.tokenValidationUrl.Replace("{tokenValidationServiceId}", "");
                        }
                        if (!string.IsNullOrEmpty(endpoints.tokenServiceUrl))
                        {
                            _config.TokenServiceUrl = endpoints.tokenServiceUrl.Replace("{tokenServiceId}", "");
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only null is turned into a null result here; an empty or malformed string throws from
        /// the Uri constructor.
        /// </summary>
        public override Uri GetStoreURL()
        {
            if (_config.WebStoreUrl == null)
            {
                return null;
            }
            return new Uri(_config.WebStoreUrl);
        }

        public override Uri GetAnalyticsStoreURL()
        {
            if (_config.AnalyticsServiceStoreUrl == null)
            {
                return null;
            }
            return new Uri(_config.AnalyticsServiceStoreUrl);
        }

        public override Uri GetNgsPolicyURL()
        {
            if (_config.NgsPolicyUrl == null)
            {
                return null;
            }
            return new Uri(_config.NgsPolicyUrl);
        }

        public override string GetMicroappsEndpointsService()
        {
            return _config.MicroappsEndpointsService;
        }

        public override string GetZTNAEndpointsService()
        {
            return _config.ZTNAEndpointsService;
        }

        public override Uri GetNgsPolicyURLSecure()
        {
            if (_config.NgsPolicyUrlSecure != null)
            {
                return new Uri(_config.NgsPolicyUrlSecure);
            }
            return null;
        }

        /// <summary>
        /// Unlike the getters above, blank or whitespace strings also give null.
        /// </summary>
        public override Uri GetNgsPublicCertUrl()
        {
            if (!string.IsNullOrWhiteSpace(_config.NgsPublicCertUrl))
            {
                return new Uri(_config.NgsPublicCertUrl);
            }
            return null;
        }

        public override Uri GetSecureBrowserPolicyUrl()
        {
            if (_config.SecureBrowserPolicyUrl != null)
            {
                return new Uri(_config.SecureBrowserPolicyUrl);
            }
            return null;
        }

        public override bool? IsCloudAccount()
        {
            return _config.IsCloudAccount;
        }

        /// <summary>
        /// Returns false when no cookie URL exists. A failure is swallowed for silent calls when
        /// the sign-in page on logoff is disabled or the store is cloud; all other failures are
        /// rethrown.
        /// </summary>
        public override bool GetWebCookies(bool allowCredUi)
        {
            if (_config.GetCookiesUrl == null)
            {
                return false;
            }
            try
            {
                resourceProvider.GetWebCookies(allowCredUi, new Uri(_config.GetCookiesUrl));
                ResetUserInfoAfterNetworkAccess();
            }
            catch (Exception)
            {
                if (!allowCredUi && (!Config.ShowSignInPageOnLogOff || _config.IsCloudAccount == true))
                {
                    return false;
                }
                throw;
            }
            return true;
        }

        public override void SendRecordLaunchUrlToServer(IResource resource, string transactionId)
        {
            resourceProvider.SendRecordLaunchUrlToServer(resource, transactionId);
        }

        /// <summary>
        /// Only stores the values; the SaaS and NGS methods below check them before sending
        /// anything.
        /// </summary>
        public override void SetSaasContextInformation(string authDomain, string ngsPolicyUrl, string storeId, string ssourl, string url)
        {
            saasContextProvider.NgsPolicyUrl = ngsPolicyUrl;
            saasContextProvider.AuthDomain = authDomain;
            saasContextProvider.StoreId = storeId;
            saasContextProvider.ssoUrl = ssourl;
            saasContextProvider.contentUrl = url;
        }

        public override string GetTokenServiceUrl()
        {
            string tokenServiceUrl = _config.TokenServiceUrl;
            try
            {
                tokenServiceUrl = new Uri(tokenServiceUrl).AbsoluteUri;
            }
            catch (Exception ex)
            {
                Tracer.DServices.Trace("Invalid tokenServiceUrl in GetTokenServiceUrl : " + _config.TokenServiceUrl, ex);
            }
            return tokenServiceUrl;
        }

        /// <summary>
        /// Fails with code 10 when the NGS policy URL, auth domain or store id is missing.
        /// </summary>
        public override void SendSaasContextInformation(ref CBMessage cbmsg, string storeId, bool allowCredUI)
        {
            if (string.IsNullOrEmpty(saasContextProvider.NgsPolicyUrl) || string.IsNullOrEmpty(saasContextProvider.AuthDomain) || string.IsNullOrEmpty(saasContextProvider.StoreId))
            {
                cbmsg.ErrMsg = "Data not available.";
                cbmsg.ErrCode = 10;
                return;
            }
            saasContextProvider.SendSaasContextInformation(ref cbmsg, allowCredUI);
        }

        /// <summary>
        /// Missing CEM data is filled first; if that fails, error code 8 is set. The optional wait
        /// on userLoginSuccessEvent has no timeout.
        /// </summary>
        public override void SendCemInformation(ref STFMessage sfmsg, string primaryStoreId, bool waitingUserLogin = false)
        {
            if (string.IsNullOrWhiteSpace(cemData.CemFqdn) || string.IsNullOrWhiteSpace(cemData.AuthDomain))
            {
                if (!CheckAndFillCemData(primaryStoreId))
                {
                    sfmsg.ErrMsg = "Get Obrotro Endpoint Management SSO Data failed";
                    sfmsg.ErrCode = 8;
                    return;
                }
            }
            if (waitingUserLogin)
            {
                userLoginSuccessEvent.WaitOne();
            }
            CemSsoProvider cemSsoProvider = new CemSsoProvider(cemData, _config, services);
            string errorDetails = string.Empty;
            cemSsoProvider.SendCemInformation(ref sfmsg, ref errorDetails);
        }

        /// <summary>
        /// Fails with code 3 when the SSO data is incomplete and cannot be refilled; a new SSO
        /// provider is built per call with the current user info.
        /// </summary>
        public override void SendShareFileInformation(ref STFMessage sfmsg)
        {
            if (string.IsNullOrEmpty(shareFileData.m_ssoAddressUrl) || string.IsNullOrEmpty(shareFileData.m_ssoData) || string.IsNullOrEmpty(shareFileData.m_Url))
            {
                if (!CheckAndFillShareFileData())
                {
                    sfmsg.ErrMsg = "SSO data is not available at this time";
                    sfmsg.ErrCode = 3;
                    return;
                }
            }
            ssoProvider = new ShareFileSSOProvider(shareFileData, _config, _userInfo, services, logPrefix, this);
            ssoProvider.SendShareFileInformation(ref sfmsg);
        }

        /// <summary>
        /// Refills only when the SSO data field is empty and proceeds even if refilling fails; any
        /// exception is traced, not thrown.
        /// </summary>
        public override void SendLoggedInUserInformation(ref STFMessage sfmsg)
        {
            try
            {
                if (string.IsNullOrEmpty(shareFileData.m_ssoData))
                {
                    CheckAndFillShareFileData();
                }
                ssoProvider = new ShareFileSSOProvider(shareFileData, _config, _userInfo, services, logPrefix, this);
                ssoProvider.SendLoggedInUserInformation(ref sfmsg);
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error(ex, "Failed ShareFileSSO: ");
            }
        }

        /// <summary>
        /// Enumerates remote resources and decides on the first resource named by
        /// shareFileFriendlyName: found is true only if all three SSO fields are non-empty. Every
        /// item is cast to Resource.
        /// </summary>
        public bool CheckAndFillShareFileData()
        {
            IList<IResource> remoteResources = EnumRemoteResources(true);
            bool found = false;
            if (remoteResources != null)
            {
                foreach (Resource resource in remoteResources)
                {
                    if (resource.FriendlyName == shareFileFriendlyName)
                    {
                        Tracer.DServices.Trace("Filling ShareFile data from cache");
                        whiteList = resource.WhiteListURL;
                        shareFileData.m_Url = resource.ssourl;
                        shareFileData.m_ssoData = resource.ssodata;
                        shareFileData.m_ssoAddressUrl = resource.ContentSSOAddress;
                        if (string.IsNullOrEmpty(shareFileData.m_Url) || string.IsNullOrEmpty(shareFileData.m_ssoData) || string.IsNullOrEmpty(shareFileData.m_ssoAddressUrl))
                        {
                            found = false;
                            break;
                        }
                        Tracer.DServices.Trace("Share File Information found in the Cache File");
                        found = true;
                        break;
                    }
                }
            }
            else
            {
                Tracer.DServices.Error("Unable to enumerate resources");
            }
            return found;
        }

        private bool CheckAndFillCemData(string primaryStoreId)
        {
            bool found = false;
            string hostRegKey = Config.xenMobileServiceHostRegKey;
            cemData.CemFqdn = ConfigUtils.GetValueByStoreId(primaryStoreId, hostRegKey);
            if (!string.IsNullOrWhiteSpace(cemData.CemFqdn))
            {
                IList<IResource> remoteResources = EnumRemoteResources(true);
                if (remoteResources != null)
                {
                    foreach (Resource resource in remoteResources)
                    {
                        if (!string.IsNullOrWhiteSpace(resource.ContentSSOAddress) && resource.ContentSSOAddress.Contains("?AD="))
                        {
                            Tracer.DServices.Trace("Getting auth domain from cache");
                            Uri ssoAddress = new Uri(resource.ContentSSOAddress);
                            cemData.AuthDomain = HttpUtility.ParseQueryString(ssoAddress.Query).Get("AD");
                            break;
                        }
                    }
                }
                else
                {
                    Tracer.DServices.Error("Unable to enumerate resources");
                }
                if (string.IsNullOrWhiteSpace(cemData.AuthDomain))
                {
                    cemData.AuthDomain = GetAuthDomain();
                }
                if (string.IsNullOrWhiteSpace(cemData.AuthDomain))
                {
                    found = false;
                }
                else
                {
                    Tracer.DServices.Trace("Auth domain found in the Cache File and got cem FQDN from registry");
                    found = true;
                }
            }
            else
            {
                Tracer.DServices.Error("Unable to get CEM FQDN from pimary store registry");
            }
            return found;
        }

        /// <summary>
        /// Fails with code 12 when the ZTNA FQDN or auth domain is missing; otherwise the provider
        /// fills the message.
        /// </summary>
        public override void FillZTNAInformation(ref SsoIPCMessage sMsg)
        {
            ZTNASSOProvider ztnaProvider = new ZTNASSOProvider(_config, services);
            string errorDetails = string.Empty;
            if (!CheckAndFillZTNAData(ref ztnaProvider))
            {
                sMsg.ErrorMessage = "Login cancelled or SSO data is not available at this time";
                sMsg.ErrorCode = 12;
                return;
            }
            ztnaProvider.FillSSOInformation(ref sMsg, ref errorDetails);
        }

        /// <summary>
        /// Both values are required. The auth domain comes through GetProperty, which falls back to
        /// the registry.
        /// </summary>
        private bool CheckAndFillZTNAData(ref ZTNASSOProvider spaData)
        {
            bool found = false;
            spaData.Fqdn = GetZTNAEndpointsService();
            if (!string.IsNullOrWhiteSpace(spaData.Fqdn))
            {
                spaData.AuthDomain = GetProperty(Config.propertyAuthDomain);
                if (!string.IsNullOrWhiteSpace(spaData.AuthDomain))
                {
                    Tracer.DServices.Trace("Found AuthDomain and FQDN from registry");
                    found = true;
                }
            }
            else
            {
                Tracer.DServices.Error("Unable to get ZTNA FQDN from primary store registry");
            }
            return found;
        }

        /// <summary>
        /// Requests server info over HTTPS from the CEM host and selects the value that follows the
        /// label 'athena.auth.domain'. It returns an empty string on any exception and null when
        /// the node is absent.
        /// </summary>
        private string GetAuthDomain()
        {
            string authDomain = string.Empty;
            try
            {
                Stream responseStream = WebRequest.Create(string.Format("https://{0}/zdm/cxf/public/getserverinfo", cemData.CemFqdn)).GetResponse().GetResponseStream();
                string serverInfo = string.Empty;
                using (StreamReader reader = new StreamReader(responseStream))
                {
                    serverInfo = reader.ReadToEnd();
                }
                XmlDocument document = new XmlDocument { XmlResolver = null };
                document.LoadXml(serverInfo);
                authDomain = document.SelectSingleNode("/result/result/serverInfo/clientPropertiesList/clientProperty//label[text() = 'athena.auth.domain']/following-sibling::value")?.InnerText;
            }
            catch (Exception ex)
            {
                Tracer.Misc.Error("Exception Occur while Getting Auth Domain {0}", ex.ToString());
            }
            return authDomain;
        }

        /// <summary>
        /// The accounts document is fetched from the host of ConfigURL, with the path and port
        /// replaced.
        /// </summary>
        private string FetchAccountsDocumentForProvider()
        {
            return HTTPFetch.SendSimpleRequest("https://" + new Uri(ConfigURL).Host + "/Obrotro/Roaming/Accounts");
        }

        /// <summary>
        /// The root element's namespace is bound to prefix "c" so the XPath can address elements in
        /// a default namespace. Each listed property is updated in turn, so one missing from the
        /// document is stored as null; a parse error stops all updates.
        /// </summary>
        public void FetchAccountsXMLAndUpdateProperties()
        {
            try
            {
                string accountsDocument = FetchAccountsDocumentForProvider();
                if (!string.IsNullOrWhiteSpace(accountsDocument))
                {
                    string namespacePrefix = "c";
                    string prefixWithColon = string.Empty;
                    XmlDocument document = new XmlDocument { XmlResolver = null };
                    XmlNamespaceManager namespaceManager = null;
                    document.LoadXml(accountsDocument);
                    string namespaceUri = document.DocumentElement.NamespaceURI;
                    namespaceManager = new XmlNamespaceManager(document.NameTable);
                    namespaceManager.AddNamespace(namespacePrefix, namespaceUri);
                    prefixWithColon = namespacePrefix + ":";
                    string propertyPath = string.Format("/{0}accounts/{0}account/{0}details/{0}annotatedServices/{0}annotatedService/{0}metadata/{0}properties/{0}property", prefixWithColon);
                    foreach (string propertyName in Config.accountsXMLProperties)
                    {
                        string propertyXPath = propertyPath + "[@name = '" + propertyName + "']";
                        XmlNode propertyNode = document.SelectSingleNode(propertyXPath, namespaceManager);
                        string propertyValue = null;
                        if (propertyNode != null && propertyNode.Attributes != null)
                        {
                            propertyValue = propertyNode.Attributes["value"].InnerText;
                        }
                        UpdateProperties(propertyName, propertyValue);
                    }
                }
            }
            catch (Exception)
            {
                Tracer.Controller.Trace("Exception parsing the accounts document for store " + FriendlyName);
            }
        }

        public void UpdateProperties(string prop, string propValue)
        {
            _config.UpdateProperties(prop, propValue);
        }

        /// <summary>
        /// An empty or whitespace config value falls back to the registry, and the registry result
        /// is stored even when it is also empty.
        /// </summary>
        public string GetProperty(string prop)
        {
            string value = _config.GetProperty(prop);
            if (string.IsNullOrWhiteSpace(value))
            {
                value = ConfigUtils.GetValueByStoreId(ServiceRecordId, prop);
                UpdateProperties(prop, value);
            }
            return value;
        }

        /// <summary>
        /// Every field is overwritten, so keys absent from the dictionary leave the matching config
        /// fields null. Token URL templates lose their id placeholders.
        /// </summary>
        public void UpdateDiscoveryEndpoints(IDictionary<string, string> discoveryJson)
        {
            string Lookup(string key) => discoveryJson.ContainsKey(key) ? discoveryJson[key] : null;

            _config.ConfigUrl = Lookup(Config.discoveryDocument);
            _config.ResourcesUrl = !string.IsNullOrEmpty(Lookup(Config.listResourcesWithAutoProvision))
                ? Lookup(Config.listResourcesWithAutoProvision)
                : Lookup(Config.listResources);
            _config.TokenValidationUrl = Lookup(Config.tokenValidationService)?.Replace("{tokenValidationServiceId}", "");
            _config.TokenServiceUrl = Lookup(Config.tokenService)?.Replace("{tokenServiceId}", "");
            _config.IsCloudAccount = true;
            _config.SessionUrl = Lookup(Config.listSessions);
            _config.WebStoreUrl = Lookup(Config.webUI);
            _config.GetCookiesUrl = Lookup(Config.webUIAuthentication);
            _config.AnalyticsServiceStoreUrl = Lookup(Config.casTicket);
            _config.NgsPolicyUrl = Lookup(Config.webSaaSPolicy);
            _config.NgsPolicyUrlSecure = Lookup(Config.webSaaSPolicySecure);
            _config.NgsPublicCertUrl = Lookup(Config.webSaaSPolicySecureCert);
            _config.SecureBrowserPolicyUrl = Lookup(Config.WebSecurePolicy);
            _config.IsCloudAccount = true;
            _config.AuthEndpointUrl = Lookup(Config.authEndpointUrl);
            _config.TrampolineServiceEndpointUrl = Lookup(Config.trampolineService);
            _config.LeasingEndpointsService = Lookup(Config.leasingService);
            _config.LeasingSyncEndpointsService = Lookup(Config.leasingSyncService);
            _config.MicroappsEndpointsService = Lookup(Config.microApps);
            _config.ZTNAEndpointsService = Lookup("SecureAccessServicesEndpoint");
            _config.DeviceManagementEndpointsService = Lookup(Config.deviceRegistration);
            _config.ServiceRecordID = Lookup(Config.serviceRecordId);
            _config.DeviceManagementUrl = Lookup(Config.deviceManagement);
            _config.ApplicationDeregistrationUrl = Lookup(Config.applicationDeregistration);
            _config.AzureSignalRServiceEndPoint = Lookup(Config.azureSignalRService);
            _config.SignalRHubConnectionEndPoint = Lookup(Config.signalRHub);
            _config.PushEventsEndpointsService = Lookup(Config.pushEvents);
            _config.PushEventsRegistrationEndpoint = Lookup(Config.pushEventsRegistration);
            _config.PushEventsDeregistrationEndpoint = Lookup(Config.pushEventsDeregistration);
        }

        /// <summary>
        /// Copies into a case-insensitive dictionary, so keys that differ only in case make Add
        /// throw ArgumentException. Each listed property absent from the input is stored as null.
        /// </summary>
        public void UpdateRoamingAccountsEndpoints(IDictionary<string, string> roamingAccountsJson)
        {
            Dictionary<string, string> accountProperties = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (KeyValuePair<string, string> entry in roamingAccountsJson)
            {
                accountProperties.Add(entry.Key, entry.Value);
            }
            foreach (string propertyName in Config.accountsXMLProperties)
            {
                UpdateProperties(propertyName, accountProperties.ContainsKey(propertyName) ? accountProperties[propertyName] : null);
            }
        }

        /// <summary>
        /// Overwrites each listed property with the registry value for this store's service record.
        /// </summary>
        public void GetPropertiesFromReceiverRegistry()
        {
            foreach (string propertyName in Config.accountsXMLProperties)
            {
                UpdateProperties(propertyName, ConfigUtils.GetValueByStoreId(ServiceRecordId, propertyName));
            }
        }

        /// <summary>
        /// Acts only when the flag changes; the receiver is shown as logged off while a changed
        /// auth domain is in effect.
        /// </summary>
        public override void NotifyAboutAuthDomainChange(bool isAuthDomainChanged = true)
        {
            Tracer.DServices.Trace(string.Format("{0} AuthDomain has been changed from {1} to {2}", FriendlyName, ChangeInAuthDomainObserved, isAuthDomainChanged));
            if (isAuthDomainChanged != ChangeInAuthDomainObserved)
            {
                Tracer.DServices.Trace("Notifying to Provider and Receiver that authdomain changed for Provider : " + FriendlyName);
                SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("AuthDomain changed for provider " + ConfigURL, "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
                ChangeInAuthDomainObserved = isAuthDomainChanged;
                SyncLogonStateWithReceiver(!isAuthDomainChanged);
            }
        }

        /// <summary>
        /// Applies discovery, roaming and IdP data in that order, then sets Success, which fires
        /// the one-shot discovery event.
        /// </summary>
        public override void UpdateProviderConfiguration(IDictionary<string, string> discoveryJson, IDictionary<string, string> roamingAccountsJson, JToken idpClientConfig)
        {
            UpdateDiscoveryEndpoints(discoveryJson);
            UpdateRoamingAccountsEndpoints(roamingAccountsJson);
            UpdateIdpClientConfig(idpClientConfig);
            StoreConfigurationStatus = StoreConfigurationStatus.Success;
        }

        /// <summary>
        /// Keeps only "idp_domains" and "windows". If either is missing or the text is empty, an
        /// empty object is stored; a null token leaves the previous config unchanged.
        /// </summary>
        private void UpdateIdpClientConfig(JToken idpClientConfig)
        {
            if (idpClientConfig == null)
            {
                Tracer.DServices.Trace("UpdateIdpClientConfig received null config");
                return;
            }
            try
            {
                JObject filteredConfig = new JObject();
                string configText = idpClientConfig.ToString();
                if (configText.Length == 0)
                {
                    Tracer.DServices.Error("Received empty IDP Client config.");
                }
                else
                {
                    JObject parsedConfig = JObject.Parse(configText);
                    if (parsedConfig.TryGetValue("idp_domains", out JToken idpDomains) && parsedConfig.TryGetValue("windows", out JToken windowsConfig))
                    {
                        filteredConfig["idp_domains"] = idpDomains;
                        filteredConfig["windows"] = windowsConfig;
                    }
                    else
                    {
                        Tracer.DServices.Error("Did not find all the required tokens in IdpClientConfig:{0}", idpClientConfig.ToString());
                    }
                }
                _config.IdpClientConfig = filteredConfig;
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error("Exception Occur while Updating IDP Config {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Parsing ignores case; a null or unrecognised stored value reads as NotStarted.
        /// </summary>
        public WSMigrationState WSMigrationStatus
        {
            get
            {
                WSMigrationState state;
                if (!Enum.TryParse(_config.WSMigrationStatus, true, out state))
                {
                    state = WSMigrationState.NotStarted;
                }
                return state;
            }
            set
            {
                _config.WSMigrationStatus = value.ToString();
            }
        }

        /// <summary>
        /// Returns null without calling the SaaS provider if the content URL, auth domain or SSO
        /// URL has not been set.
        /// </summary>
        public override string GetNGSCookie(bool allowCredUI)
        {
            string ngsCookie = null;
            if (string.IsNullOrEmpty(saasContextProvider.contentUrl) || string.IsNullOrEmpty(saasContextProvider.AuthDomain) || string.IsNullOrEmpty(saasContextProvider.ssoUrl))
            {
                Tracer.DServices.Error("SaaS context provider not set");
            }
            else
            {
                saasContextProvider.GetNgsCookie(allowCredUI, ref ngsCookie);
            }
            return ngsCookie;
        }

        public override uint MigrationSkipCount
        {
            get { return _config.MigrationSkipCount; }
            set { _config.MigrationSkipCount = value; }
        }

        public override string WSMigrationUrl
        {
            get { return _config.WSMigrationUrl; }
            set { _config.WSMigrationUrl = value; }
        }

        /// <summary>
        /// Returns null unless windows.shareIDPsessions is true. Missing keys throw inside the try
        /// and also give null. Domains are compared case-insensitively in the returned set.
        /// </summary>
        public override HashSet<string> GetIdpDomains()
        {
            JObject idpClientConfig = _config.IdpClientConfig;
            try
            {
                if (!idpClientConfig["windows"]["shareIDPsessions"].Value<bool>())
                {
                    Tracer.DServices.Trace("Workspace SSO Feature is disabled for the store {0}. Returning null idp list", FriendlyName);
                    return null;
                }
                List<string> idpDomains = idpClientConfig["idp_domains"].ToObject<List<string>>();
                Tracer.DServices.Trace("Fetched the following idp_domains:{0} for store:{1}", string.Join(",", idpDomains), FriendlyName);
                return new HashSet<string>(idpDomains, StringComparer.InvariantCultureIgnoreCase);
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error(ex, "Error when trying to read idp domains. idpClientConfig:{0}", idpClientConfig == null ? "null" : idpClientConfig.ToString());
                return null;
            }
        }
    }
}
