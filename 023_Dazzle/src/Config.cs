/*
 * Holds the client's process-wide settings as static fields, the registry key and value names they
 * come from, and lazily discovered paths of installed components. The static constructor hooks
 * assembly resolution, starts crash reporting and feature flags, captures two values that stay
 * fixed for the process, then calls ReInit. ReInit recomputes install paths, the install scope and
 * the registry-backed settings. It reads the HKLM policy key, the HKLM and HKCU product keys and
 * an optional per-user primary store key in one of four priority orders, plus shared policy
 * storage and feature flags. It runs again whenever PrimaryStoreConfigRegistryKey changes, and
 * some setters and SetCurrentAccount write values back under HKCU.
 */
namespace Dazzle
{
    using AppPUtilDotNetHelper;
    using Dazzle.BaseClassLibrary.Net;
    using Dazzle.Logger;
    using FeatureFlagDotNetHelper;
    using Microsoft.Win32;
    using SentryCrashReportingHelper;
    using Settings;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using UtilityDotNet;

    public static class Config
    {
        #region RegistryKeyNames
        /// <summary>
        /// Set to true, together with RewriteICAForLiveInDesktopMode and
        /// SupportUnsubscribedICALaunch, when the Winlogon Shell value names this process's own
        /// executable. No code in this class resets it to false, so once set it stays set for the
        /// process.
        /// </summary>
        public static bool LiveInDesktopMode = false;
        public static bool SearchAllFolderOnDesktop = false;
        public static TimeSpan WebUILoadingWatchDogTimeout = TimeSpan.FromSeconds(60);
        public static bool RewriteICAForLiveInDesktopMode = false;
        /// <summary>
        /// Read in GlobalOnly order, so neither the per-user key nor the primary store key can
        /// change it.
        /// </summary>
        public static bool LiveInDesktopDisconnectOnLock = false;

        /// <summary>
        /// 10000 is only the fallback passed on the first ReInit; after that the current value is
        /// the fallback for the WaitForSession read in LocalWins order.
        /// </summary>
        public static int WaitForSession = 10000;

        public static bool ShowSignInPageOnLogOff = false;
        public static bool DesktopLockRunExplorer = false;
        public static bool ObrotroReceiverAnalytics = true;
        /// <summary>
        /// IsRxWeb, HideAddAccountOnRestart, bIsAdmin, SuppressNetworkFailureMessage, the four AG
        /// names below and b64Bit are overwritten from ConfigUtils helpers on every ReInit. These
        /// initial values are therefore seen only if ReInit fails before it reaches those
        /// assignments.
        /// </summary>
        public static bool IsRxWeb = false;
        public static bool HideAddAccountOnRestart = false;
        public static int WaitForErrorScreen = 30000;
        public static bool bIsAdmin = false;
        public static int SuppressNetworkFailureMessage = 32;
        public static string AGStoreName = "";
        public static string AGStoreNameCLI = "";
        public static string AGFriendlyName = "";
        public static string AGFriendlyNameCLI = "";
        /// <summary>
        /// Read in GlobalWins order first, then forced to true in live-in-desktop mode, whatever
        /// the registry holds.
        /// </summary>
        public static bool SupportUnsubscribedICALaunch = true;
        public static bool WarnAboutFMDRemoval = false;
        public static int LiveInLaunchFailureRetries = 3;
        public static bool ReEvaluateNetwork = false;
        public static bool RefreshWebUIFirst = true;
        public static bool AsyncWebUIDownload = true;
        /// <summary>
        /// PublishSafeContent and PublishUnsafeContent are read from the GlobalOnly keys together
        /// with the shared policy storage paths.
        /// </summary>
        public static bool PublishSafeContent = true;
        public static bool PublishUnsafeContent = false;
        public static int MaxSimultaneousImageFetches = 6;
        public static int MaxSimultaneousSubscribes = 6;
        /// <summary>
        /// Read from SelfServiceFlags in LocalWins order. When signoutCustomWebstoreOnExit is on,
        /// ReInit then ANDs it with a mask computed at run time, which turns the default 9 into 1.
        /// </summary>
        public static int SelfServiceFlags = 9;
        public static int LegacySupport = 0;
        public static bool b64Bit = false;
        /// <summary>
        /// VpreferEnable, AllowApps and VpreferSwitch are read in GlobalOnly order, so per-user and
        /// primary store values are ignored for them.
        /// </summary>
        public static int VpreferEnable = 2;
        public static int AllowApps = 0;
        public static bool VpreferSwitch = true;
        /// <summary>
        /// Bit field described by DisableSharefileFlags: 1 is SecondGen, 2 is Deletion, and 3 is
        /// both. It is read in GlobalWins order, so policy and HKLM values beat per-user ones.
        /// </summary>
        public static int DisableSharefile = 0;
        public static bool DisableOnlineModeForCloudAccount = false;
        public static bool DoBackgroundRefresh = false;
        public static bool ConnectionLeasingEnabled = false;
        public static TimeSpan ProgressUIDisplayTimeout = TimeSpan.FromSeconds(60);
        /// <summary>
        /// Must stay above detailedWinVersion. Static field initializers run in textual order, so
        /// if this were declared later, detailedWinVersion's initializer would call through a null
        /// reference and the type initializer would fail.
        /// </summary>
        static GALRIZOHelper GALRIZOHelperObject = new GALRIZOHelper();
        public static bool ICAInMemoryEnabled = false;
        public static bool IsNewLogOffFlowEnabled = false;
        /// <summary>
        /// The local app discovery settings are read like PublishSafeContent, from GlobalOnly keys
        /// plus the shared policy storage.
        /// </summary>
        public static bool EnableLocalAppDiscovery = false;
        public static string LocalAppWhitelist = string.Empty;
        public static bool EnableUserManageLocalApps = true;
        public static bool EdgeInspectEnabled = false;
        public static string ProtectedLocalAppsJSON = string.Empty;
        public static bool GlobalAppConfigEnabled = true;
        /// <summary>
        /// Three-state. ReInit sets DisabledBySelfService when Edge WebView is unavailable, and
        /// DisableCloudFeature sets it too. ReInit re-reads the PwaSupport registry value only
        /// while the state is not DisabledBySelfService, so that state persists for the rest of the
        /// process.
        /// </summary>
        public static PwaSupportCapability PwaSupport = PwaSupportCapability.Enabled;
        public static bool EdgeChromiumEnabled = false;
        public static PreferredEdgeRunTime edgeRunTime = PreferredEdgeRunTime.Default;
        public static bool AuthmanLiteSupported = false;
        /// <summary>
        /// Duration string in d.hh:mm:ss form. ReInit's constant fallbacks are one day for this
        /// field and one hour for AMLSecondaryTokenValidity.
        /// </summary>
        public static string AMLPrimaryTokenValidity = string.Empty;
        public static string WSUIFeatureBranch = string.Empty;

        /// <summary>
        /// Previous store validity timeout setting
        /// </summary>
        public static string AMLSecondaryTokenValidity = string.Empty;

        public static bool StoreAuthenticationTokens = true;
        public static bool SentrySupport = true;
        public static bool WebLogoffUrlSupport = true;
        public static bool UTInProgress = false;
        public static bool recordAppLaunch = true;
        public static bool UserAgentController = true;
        public static string Version = string.Empty;
        public static string ClientId = string.Empty;
        public static string BranchName = string.Empty;
        public static string SentryEnv = string.Empty;
        public static string CustomUserAgent = string.Empty;
        /// <summary>
        /// Evaluated once by the type initializer. It gives the platform fragment baked into
        /// defaultUseragent, for example "Win64; x64" on a 64-bit machine.
        /// </summary>
        public static readonly string WinPlatform = ConfigUtils.Is64BitMachine() ? "Win64; x64" : "Win32; x32";
        /// <summary>
        /// Joins Major and MajorRevision of Environment.OSVersion with a dot; for Major 10 and
        /// MajorRevision 0 it is "10.0".
        /// </summary>
        public static readonly string WinVersion = Environment.OSVersion.Version.Major.ToString() + "." +
            Environment.OSVersion.Version.MajorRevision.ToString();
        public static readonly string detailedWinVersion = GALRIZOHelperObject.GetDetailedWin32OSVersionForUserAgent();
        /// <summary>
        /// Composite format string. WinVersion and WinPlatform are concatenated in now, while {0},
        /// {1} and {2} are left for a later string.Format call. On 64-bit Windows 10 it begins
        /// "Mozilla/5.0 (Windows NT 10.0; Win64; x64)".
        /// </summary>
        public static readonly string defaultUseragent = "Mozilla/5.0 (Windows NT " + WinVersion + "; " + WinPlatform +
                ") AppleWebKit/537.36 (KHTML, like Gecko) {0} Safari/537.36 {1} {2}";
        public static bool bBrowserCachingEnabled = true;
        public static string RemoteDebuggingPort = string.Empty;
        public static bool AllowSSOForEdgeWebview = true;
        public static bool AutomationSupport = false;
        public static string DisableSiteIsolation = "disable-site-isolation-trials";
        public static bool SendPublicIPAddress = true;
        public static TimeSpan PollingServiceWatchDogTimer = TimeSpan.FromMinutes(60);
        public static bool LongLivedTokenSupport = false;
        public static bool ConfigAccountFromSelfService = true;
        /// <summary>
        /// Maximise the Workspace window
        /// </summary>
        public static bool MaximiseWorkspaceWindow = false;
        public static bool JumplistSupport = false;
        public static bool StartmenuActionsSupport = false;
        public static bool SkipReloadOnWindowOpen = false;
        public static bool AccountMigrationEnabled = false;
        public static bool InactivityTimeoutSupport = false;
        /// <summary>
        /// To supress the certificate selection prompt
        /// </summary>
        public static bool SuppressCertSelectionPrompt = false;
        public static bool IsNewLaunchExpEnabled = false;
        public static bool IsNewLaunchExperienceForSFEnabled = false;
        public static bool IsQuickDesktopLaunchEnabled = false;
        public static bool IsQuickAccessWidgetUIEnabled = false;
        public static bool IsLaunchCEBFromWSUIEnabled = false;
        public static bool IsCompressedGroupEnabled = false;
        public static bool IsDesktopShortcutsViaWSUIEnabled = false;
        public static bool ThirdPartyTelemetryDisabled = false;
        /// <summary>
        /// Enabled is the default. DisabledInReg means the PwaSupport registry value turned it off,
        /// and a later ReInit may set it back to Enabled. No code here leaves DisabledBySelfService
        /// once it is set. AuthmanLiteSupported, ConnectionLeasingEnabled,
        /// ConfigAccountFromSelfService and CustomPortalEnabled each require Enabled.
        /// </summary>
        public enum PwaSupportCapability
        {
            Enabled = 0,
            DisabledInReg,
            DisabledBySelfService
        }

        /// <summary>
        /// Chosen by GetPreferredEdgeRunTime from the PreferredEdgeRunTime registry string. Canary
        /// is reached only through that string, never through the auto-update channel lookup.
        /// </summary>
        public enum PreferredEdgeRunTime
        {
            Default = 0,
            Beta,
            Dev,
            Canary
        }

        /// <summary>
        /// Bits of DisableSharefile: what of the share feature is turned off.
        /// </summary>
        [Flags]
        public enum DisableSharefileFlags
        {
            SecondGen = 1,
            Deletion = 2
        }

        /// <summary>
        /// Numeric meaning of the auto-update channel registry value: Disable 0, Release 1, Beta 2,
        /// Dev 3, Canary 4. Only 3 and 4 alter the Edge runtime choice.
        /// </summary>
        private enum UpdaterChannel
        {
            Disable = 0,
            Release,
            Beta,
            Dev,
            Canary
        }

        public enum CallHomeRequestType
        {
            LeaseCallHome = 0,
            SignKey = 1
        }

        /// <summary>
        /// Bit flags. ALL_CONFIGTYPE is 63, the OR of the six source bits 1 through 32. The two
        /// message bits 4096 and 8192 lie outside it, so ANDing a value with ALL_CONFIGTYPE clears
        /// them.
        /// </summary>
        [Flags]
        public enum ConfigType
        {
            NONE = 0,
            EMAIL_DISCOVERY = 1,
            URL_BASED = 2,
            CONFIG_FILE = 4,
            URL_WITHOUT_CERT_VALIDATION = 8,
            AGURL = 16,
            CUSTOM_PORTAL_URL = 32,
            ALL_CONFIGTYPE = 63,
            MSG_FROM_SS_REFRESH = 4096,
            MSG_FROM_SS_ACC_ADD = 8192
        }

        /// <summary>
        /// Turns the cloud features off together, and a later ReInit keeps them off. ReInit skips
        /// the PWA registry read while PwaSupport is DisabledBySelfService. AuthmanLiteSupported,
        /// ConnectionLeasingEnabled and the ConfigAccountFromSelfService half of
        /// InitializeWebModules all require PwaSupport to be Enabled.
        /// </summary>
        public static void DisableCloudFeature()
        {
            PwaSupport = PwaSupportCapability.DisabledBySelfService;
            AuthmanLiteSupported = false;
            InitializeWebModules = false;
            ConnectionLeasingEnabled = false;
        }

        /// <summary>
        /// User preference for reconnection of desktop sessions
        /// </summary>
        private static string _userPreferenceForReconnection;

        /// <summary>
        /// User reconnection preference options
        /// </summary>
        public enum UserPreferenceForReconnectionOptions { NotConfigured = 0, Reconnect, DoNotReconnect };

        /// <summary>
        /// Gets and sets user preference for reconnection value
        /// </summary>
        public static string UserPreferenceForReconnection
        {
            get
            {
                return _userPreferenceForReconnection;
            }

            // ReInit assigns this property on every run. Each ReInit therefore also writes the
            // value it just read back to UserPreferenceForReconnection under the HKCU product key,
            // opened writable here.
            set
            {
                _userPreferenceForReconnection = value;
                ConfigUtils.SetConfigValue(Registry.CurrentUser.OpenSubKey(AnthemGlobalRegKey, true),
                                            "UserPreferenceForReconnection", value);
            }
        }

        public static string? Platform = "windows";
        public static bool InitializeWebModules = false;
        public static string? AuthDialogDescription = "";
        public static bool CustomPortalEnabled = false;
        public static bool SignoutCustomPortalOnExit = false;
        public static bool AppConfigStagingEnabled = false;
        /// <summary>
        /// 15 × 60 × 1000 = 900,000, which is 15 minutes when counted in milliseconds.
        /// </summary>
        public static int SilentAutoUpdateInactivityTimerInterval = 15 * 60 * 1000;
        public static bool SilentAutoUpdateEnabled = false;
        public static bool UseWorkspaceBrowserAsSystemBrowser = false;
        public static bool WorkspaceBrowserSSOEnabled = false;
        public static bool PolicyDocVerificationEnabled = false;
        public static bool WorkspaceBrowserGACSEnabled = false;
        public static bool MakeWorkBrowserEnabled = false;
        public static bool OpenCWBOutsideGALRIZOEnabled = false;
        /// <summary>
        /// The true here lasts only until the first ReInit, which replaces it with the feature flag
        /// value.
        /// </summary>
        public static bool SPAOnPremWithCEBEnabled = true;
        public static readonly string propertyAuthDomain = "authDomain";
        public static readonly string propertyOidcConfiguration = "oidcConfiguration";
        public static readonly string propertyStoreGuid = "storeGuid";
        public static readonly string propertyCustomerId = "customerId";
        public static readonly string propertyInactivityTimeoutInMinutes = "inactivityTimeoutInMinutes";
        public static readonly string gatewayLogonPoint = "LogonPoint";
        public static readonly string gatewayIsDefault = "IsDefault";
        public static readonly string dummyCustomerId = "dummyCustomerId";
        public static readonly string dummySRID = "dummySRID";
        public static readonly string propertyAcrValues = "acr_values";
        public static readonly string propertyPromptLoginEnabled = "promptLoginEnabled";
        /// <summary>
        /// Holds the account XML property names in a fixed order. It is built from the static
        /// readonly fields above, which already hold their values because static initializers run
        /// top to bottom.
        /// </summary>
        public static readonly string[]? accountsXMLProperties = { propertyAuthDomain, propertyOidcConfiguration,
                                                        propertyAcrValues, propertyStoreGuid,
                                                        propertyCustomerId, propertyInactivityTimeoutInMinutes, propertyPromptLoginEnabled };
        public static string? xenMobileServiceHostRegKey = "XenMobileServiceHost";
        public static string? discoveryDocument = "DiscoveryDocument";
        public static string? listResourcesWithAutoProvision = "ListResourcesWithAutoProvision";
        public static string? listSessions = "ListSessions";
        public static string? webUI = "WebUI";
        public static string? webUIAuthentication = "WebUIAuthentication";
        public static string? casTicket = "CasTicket";
        public static string? webSaaSPolicy = "WebSaaSPolicy";
        /// <summary>
        /// Initialized from constants declared further down. Consts are compile-time values, so
        /// unlike static readonly fields their position in the class does not matter.
        /// </summary>
        public static string? webSaaSPolicySecure = WebSaasPolicySecureEndpoint;
        public static string? webSaaSPolicySecureCert = WebSaasPublicCertEndpoint;
        public static string? WebSecurePolicy = "WebSecurePolicy";
        public static string? authEndpointUrl = RegistryAuthEndpointUrlValue;
        public static string? trampolineService = "TrampolineService";
        public static string? tokenValidationService = "TokenValidationService";
        public static string? tokenService = "TokenService";

        public static string? leasingService = "leasingService"; // SDs lease proxy this is just DASs lease service name
        public static string? leasingSyncService = "leasingSyncService";
        public static string? microApps = "microApps";
        public static string? deviceRegistration = "deviceRegistration";
        public static string? serviceRecordId = RegistrySiteServiceRecordIDValue;
        public static string? deviceManagement = "DeviceManagement";
        public static string? applicationDeregistration = "ApplicationDeregistration";
        public static string? azureSignalRService = "AzureSignalRService";
        public static string? signalRHub = "SignalRHub";
        public static string? pushEvents = "pushEvents";
        public static string? pushEventsRegistration = "PushEventsRegistration";
        public static string? pushEventsDeregistration = "PushEventsDeregistration";
        // [Receipt] For URL-based accounts, this contains the address we
        // used to contact the config server (with http:// or http://
        // stripped, and with the port number we used used to contact the
        // config server attached with a colon).  (It might also contain
        // "localfile:", in which case it wasn't really contacted)
        public const string RegistryAddrValue = "Addr";
        public static string listResources = "ListResources";   // key to retrieve listResources from account's XML file
        public static string DesktopViewerWindowName = "Desktop Viewer";

        public static string? getRootMetadata = "leasing_sync_service/GetRootMetadata";
        public static string? getChildrenMetadata = "leasing_sync_service/GetChildrenMetadata";
        public static string? getFile = "leasing_sync_service/GetFile";

        #endregion RegistryKeyNames

        /// <summary>
        /// Both helpers are fetched by field initializers, which run before the static constructor.
        /// The constructor then calls Init on the feature flag helper before
        /// InitStaticMembersOnlyOnce or ReInit query any flag.
        /// </summary>
        public static FeatureFlagDotNetHelper ldFeatureFlagHelper = FeatureFlagDotNetHelper.GetFeatureFlagHelper();
        public static AppPUtilHelper appPSdk = AppPUtilHelper.GetAppPUtilHelper();
        /// <summary>
        /// Token storing flag captured once by InitStaticMembersOnlyOnce. ReInit only combines this
        /// captured value with shared config, so a change to that feature flag after startup is not
        /// picked up by later ReInit calls.
        /// </summary>
        static bool ldTokenSavingValue = true;

        #region Anthem Registry Keys
        public const string regLauncherValue = "Launcher";
        /// <summary>
        /// AnthemRegKey and AnthemGlobalRegKey name the same path. ReInit opens it under both HKLM
        /// and HKCU, while the setters and SetCurrentAccount write only to the HKCU copy.
        /// </summary>
        public const string AnthemRegKey = @"Software\Obrotro\Dazzle";
        public const string GPOStoresMarkedBySSPKey = @"Software\Obrotro\Dazzle\\GPOStoresMarkedBySSP";
        /// <summary>
        /// Policy branch. It is opened only under HKLM in this class, and it comes first in
        /// GlobalWins and third in LocalWins.
        /// </summary>
        public const string PolicyGlobalRegKey = @"Software\Policies\Obrotro\Dazzle";
        public const string PolicyGlobalAppProtectionKey = @"Software\Policies\Obrotro\App protection";
        public const string AnthemGlobalRegKey = @"Software\Obrotro\Dazzle";
        /// <summary>
        /// Full path including the hive, because AnthemXenClientRunner reads it with
        /// Registry.GetValue rather than OpenSubKey.
        /// </summary>
        public const string XenClientRegKey = @"HKEY_LOCAL_MACHINE\Software\Obrotro\XCI";
        public const string XenClientRegValueName = "XCIRunnerPath";

        /// <summary>
        /// Read under HKLM by IsStoreAdminConfiguredAtInstall, which scans its STORE0 to STORE9
        /// values for install-time store entries.
        /// </summary>
        public const string RegistrySitesKey = @"Software\Obrotro\Dazzle\Sites";
        public const string RegistryPolicySitesKey = @"Software\Policies\Obrotro\Receiver\Sites";

        /// <summary>
        /// Registry values for the 'store' section of the ds.ini (under HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\Dazzle\Sites\&lt;Site GUID&gt;)
        /// </summary>
        public const string RegistryStorePrefixValueName = "STORE";
        public const string RegistryConfigIdValue = "ConfigId";
        public const string RegistrySiteUrlValue = "configUrl";
        public const string RegistrySiteEmailValue = "email";
        public const string RegistrySiteSourceAddressValue = "sourceAddress";
        public const string RegistrySiteIsDiscoveredByEmailValue = "discoveredByEmail";
        public const string RegistryStoreUrlValue = "storeUrl";
        public const string RegistryGetCookiesUrlValue = "cookiesUrl";
        public const string RegistrySessionUrlValue = "sessionUrl";
        public const string RegistryTokenValidationUrlValue = "tokenValidationUrl";
        public const string RegistryTokenServiceUrlValue = "tokenServiceUrl";
        public const string RegistryAuthEndpointUrlValue = "authEndpointUrl";
        public const string RegistryTrampolineServiceEndpointUrlValue = "trampolineServiceEndpointUrl";
        public const string RegistryDeviceManagementEndpointsService = "DeviceManagementEndpointsService";
        public const string RegistryApplicationDeregistrationUrlValue = "ApplicationDeregistrationUrl";
        public const string RegistryDeviceManagementUrlValue = "DeviceManagementUrl";
        public const string RegistryPushEventsEndpointService = "PushEventsEndpointsService";
        public const string RegistryPushEventsDeregistrationEndpointUrlValue = "PushEventsDeregistrationEndpoint";
        public const string RegistryPushEventsRegistrationEndpointUrlValue = "PushEventsRegistrationEndpoint";
        public const string RegistryAzureSignalRServiveEndPoint = "AzureSignalRServiveEndPoint";
        public const string RegistrySignalRHubConnectionEndPoint = "SignalRHubConnectionEndPoint";
        public const string RegistryResourcesUrlValue = "resourcesUrl"; // this is the "ListResources" URL

        public const string RegistrySiteNameValue = "name";
        public const string RegistrySiteDescriptionValue = "description";
        public const string RegistrySiteServiceRecordIDValue = "serviceRecordId";
        public const string RegistrySiteStoreConfigStatusValue = "storeConfigurationStatus";
        public const string RegistryAnalyticsStoreUrlValue = "analyticsStoreUrl";
        public const string RegistryNgsPolicyUrlValue = "ngsPolicyUrl";
        public const string RegistryNgsPolicyUrlSecureValue = "ngsPolicyUrlSecure";
        public const string WebSaasPolicySecureEndpoint = "WebSaaSPolicySecure";
        public const string RegistryNgsPublicCertUrlValue = "ngsPublicCertUrl";
        public const string RegistrySecureBrowserPolicyUrlValue = "SecureBrowserPolicyUrl";
        public const string WebSaasPublicCertEndpoint = "WebSaaSPolicySecureCert";
        public const string RegistryCloudAccountValue = "cloudAccount";

        public const string RegistryLeasingEndpointsServiceValue = "LeasingServiceEndpointsService";
        public const string RegistryLeasingSyncEndpointsServiceValue = "LeasingSyncServiceEndpointsService";

        public const string RegistryMicroappsEndpointsServiceValue = "MicroappsEndpointsService";

        public const string RegistryLease_CallHomeURLValue = "leaseCallHomeURL"; // Populated from SDs callHomeURL or from DAs leasing service call home url
        public const string RegistryLease_LastCallHomeTime = "leaseLastCallHomeTime";
        public const string RegistryLease_LastLeaseSyncStatus = "leaseLastSyncStatus";
        public const string RegistryLease_PropertiesUrl = "leasePropertiesUrl"; // Populated from SDs callHomeURL or from DAs leasing service call home url
        public const string RegistryLease_CachedProperties = "leaseCachedProperties"; // The last fetched lease provider and tenant properties
        public const string RegistryLease_CachedPropertiesLastUpdated = "leaseCachedPropertiesLastUpdated";

        public const string RegistryLeaseSync_GetRootMetadataUrlValue = "leaseGetSyncRootMetadataURL";
        public const string RegistryLeaseSync_GetChildrenMetadataUrlValue = "leaseSyncGetChildrenMetadataURL";
        public const string RegistryLeaseSync_GetFileUrlValue = "leaseSyncGetFileURL";
        public const string RegistryLease_ToBeDownloadedInLastCLSync = "leaseToBeDownloadedInLastCLSync";
        public const string RegistryLease_DownloadedInLastCLSync = "leaseDownloadedInLastCLSync";
        public const string IsPreviousLogoutExplicitValue = "isPreviousLogoutExplicit";
        public const string WSMigrationStatus = "WSMigrationStatus";
        public const string IdpClientConfiguration = "IdpClientConfiguration";
        public const string RegistryUserEnabledDesktopShortcutsValue = "UserEnabledDesktopShortcuts";
        public const string ZTNAEndpointsService = "SecureAccessServicesEndpoint";
        /// <summary>
        /// Opened under HKCU by GetPreferredEdgeRuntimeBasedOnAutoUpdateChannel. The value named
        /// below holds a channel number interpreted through UpdaterChannel.
        /// </summary>
        public const string RegistryAutoUpdateChannelKey = @"Software\Obrotro\ICA Client\AutoUpdate";
        public const string RegistryAutoUpdateChannelValue = "GALRIZOAutoUpdateChannel";

        // Keys used for connection lease launches
        public const string Key_ResourceKey = "CL_RESOURCEKEY";
        public const string Key_CLSyncFolder = "CL_CLSYNCFOLDER";
        public const string Key_ResourceId = "CL_RESOURCEID";
        public const string KidPrefix = "CtxEndpointKey-";
        public const string Key_UserName = "CL_USERNAME";
        public const string Key_CorrelationID = "CL_CORRELATIONID";
        public const string Key_LaunchPref = "CL_LAUNCHPREF";
        public const string Key_CloudOffline = "CL_CLOUD_OFFLINE";
        public const string Key_TelemetryLaunch = "CL_TELEMETRY_LAUNCH";
        public const string Key_LaunchBoxId = "CL_LAUNCHBOXID";
        public const string Key_DisplayName = "CL_DISPLAYNAME";
        public const string Key_StoreUrl = "CL_STORE_URL";
        public const string Key_ServiceRecordID = "CL_SERVICERECORD_ID";
        public const string Key_Launcher = "CL_LAUNCHER";
        public const string Key_IsCloudStore = "CL_ISCLOUDSTORE";
        public const string RegKey_LastSuccessfulTelemetryLaunchTime = "LastSuccessfulTelemetryLaunchTime";
        public const string RegKey_LastFailedTelemetryLaunchTime = "LastFailedTelemetryLaunchTime";
        public const string RegKey_LastTelemetryLaunchTriggeredTime = "LastTelemetryLaunchTriggeredTime";
        public const string RegKey_LastLeaseLaunchTriggeredTime = "LastLeaseLaunchTriggeredTime";
        public const string RegKey_LastClSyncCycleCompletedStatus = "LastClSyncCycleCompletedStatus";
        /// <summary>
        /// Full path with the hive and a trailing backslash, unlike the hive-relative key paths
        /// above.
        /// </summary>
        public const string TelemetryLaunchRegPath = @"HKEY_CURRENT_USER\Software\Obrotro\Dazzle\Sites\";

        // Window state persistence
        public const string PreservedWindowState = "PreservedWindowState";
        public const string WindowState_Normal = "Normal";
        public const string WindowState_Minimized = "Minimized";
        public const string WindowState_Maximized = "Maximized";
        public const string learn_more_url = "https://www.vendor.example/products/workspace-app/download-workspace-app.html";

        // Registry values for subscription data
        public const string RegistrySiteUserName = "userName";
        public const string RegistrySiteUserGuid = "userGuid";
        public const string RegistryCurrentAccount = "CurrentAccount";
        public const string RegistryDisplayName = "displayName";
        public const string RegistryReceiverStoreKey = @"Software\\Obrotro\\Receiver\\SR\\Store\\";
        public const string RegistryReceiverFtuUrlKey = @"Software\Obrotro\Receiver\SR\FtuUrl";
        public const string RegistryEdgeClient = @"SOFTWARE\\Microsoft\\EdgeUpdate\\Clients";

        // Registry values for un-install data
        public const string OfflineUninstallListRegValueName = "pendingUninstalls";

        // Registry values for hidden sites key
        public const string RegistrySiteTypeValue = "type";
        public const string RegistrySiteEnabledByAdminValue = "enabledByAdmin";
        public const string RegistrySiteEnabledUserOverrideValue = "enabledUserOverride";
        public const string RegistrySiteConfiguredByAdministratorValue = "ConfiguredByAdministrator";

        public const string DateInstalledRegValue = "DateInstalled";
        public const string FirstRunInstalledRegValue = "FirstRunInstalledDate";

        // Path to registry key which stores obrotro native client settings.(Installed by Receiver.MSI).
        public const string PNAInstallKey = @"Software\Obrotro\Install\PNAgent";
        public const string PNAInstallKey64 = @"Software\Wow6432Node\Obrotro\Install\PNAgent";
        public const string PNAInstallFolderValue = @"InstallFolder";

        public const string SubscriptionDataKey_User = "dazzle:userinfo";
        public const string SubscriptionDataKey_Host = "dazzle:hostinfo";
        public const string SubscriptionDataKey_DisplayOrder = "dazzle:position";
        /// <summary>
        /// Composite format string; {0} must be filled with string.Format before it can serve as a
        /// key path.
        /// </summary>
        public const string IcaSessionConnectionRegKey = @"Software\Obrotro\Ica\Session\{0}\Connection";

        /// <summary>
        /// Starts with a backslash so it can be appended to a folder path by plain concatenation.
        /// </summary>
        public const string LocalBrowserCachePathSuffix = @"\Obrotro\Browser";
        #endregion Anthem Registry Keys

        #region themes
        static public string AppProtectionHeader = "X-Obrotro-AppProtection-Capable";
        #endregion themes

        #region RegistryKeyValues

        /// <summary>
        /// Starts as AppData\Local\Obrotro\SelfService, and ReInit may replace it from the Local
        /// registry value. The image, raw image, credential, cache, trace, temp and web directories
        /// take their first defaults from whatever it holds at that moment.
        /// </summary>
        public static string SelfServiceAppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotro\\SelfService");
        /// <summary>
        /// These directories stay null until ReInit fills them. Each later ReInit passes the
        /// current value as the fallback, so the derived default is computed only on the first run.
        /// </summary>
        public static string ImageCacheDir;
        public static string RawCacheDir;
        public static string CredSaveDir;
        public static string TempDirectory;
        public static string CacheDirectory;
        public static string PWACacheDirectoryName = "ObrotroWebControlCache";
        /// <summary>
        /// ReInit does not reuse this initial value. It passes
        /// Path.Combine(SelfServiceAppDataFolder, "web") as the fallback on every run, so a changed
        /// Local folder moves the web store directory too.
        /// </summary>
        public static string WebStoreDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotro\\SelfService\\web");   // The web stores get placed here
        public static string JsonResourceFile = "resource.json";   // Resource file name that will be stored for each user
        public static string StoreDetails = "storedetails.json";
        /// <summary>
        /// Roaming AppData location, unlike the Local AppData folders above. ReInit may replace it
        /// from the Store value, and BatchFileDir and IconDirectory default to it.
        /// </summary>
        public static string AnthemStoreDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Obrotro\\SelfService");
        public static string IconDirectory;
        public static string BatchFileDir;
        public static string AnthemTraceDirectory;
        public static string DazzleIconPath;
        public static bool AutoTrace = false;
        public static bool AuxAutoTrace = false;
        public static bool SuppressOpenOnNoApps = true;
        public static bool LaunchSelfServiceOnStartup = false;
        public static bool EnableFTA = true;
        public static bool EnabledDefaultFTAs = true;
        /// <summary>
        /// Defaults to the negation of ConfigUtils.IsWindows8OrLater, evaluated once when the type
        /// is initialized. ReInit can override it from EnableFTACheckOnFirstUse.
        /// </summary>
        public static bool EnableFTACheckOnFirstUse = !ConfigUtils.IsWindows8OrLater;
        public static bool DisableCacheOfResourceList = false;
        public static bool AllowOfflineUnsubscribe = false;
        public static bool EagerFetchIcons = true;
        /// <summary>
        /// Four hours. It is overridden by BubbleSupressMs, spelled with one p in the registry.
        /// </summary>
        public static TimeSpan BubbleSuppressPeriod = new TimeSpan(4, 0, 0);
        public static bool EnableFactoryReset = true;
        public static bool AllowAllMachineReset = false;
        /// <summary>
        /// Null stands for all accounts. SetCurrentAccount stores that as AllAccount in the
        /// registry, and ReInit maps AllAccount back to null.
        /// </summary>
        public static string CurrentAccount = null;
        #endregion RegistryKeyValues

        #region Service and Process names
        public const string SelfServicePluginFilename = "SelfServicePlugin";    // Dazzle exe name - ignore the extension
        public const string SelfServiceProcessName = "SelfService.exe";
        #endregion Service and Process names

        #region Demo
        public static bool DemoMode = false;
        public static bool DisablePoll = false;
        /// <summary>
        /// These lists stay null until the matching Demo* registry strings exist. ReInit then sets
        /// each one to the semicolon-separated parts of its string.
        /// </summary>
        public static IEnumerable<string> DemoWorkflowResources;
        public static IEnumerable<string> DemoWorkflowApproved;
        public static IEnumerable<string> DemoWorkflowRequired;
        public static IEnumerable<string> DemoWorkflowPending;
        #endregion Demo

        #region global settings
        public static string CommonStubDirectory = null;
        public static bool CopyStubsFromCommonStubDirectory = false;

        // The location of selfservice, sspicker and virtual desktop files
        // These are usually images and template files, these files are found in the selfserviceplugin subfolder of the main installation location.
        // If the actual selfservice plugin is stored in something other than the anthem installation directory then we look for the images relative
        // to the actual file system location
        public static string AnthemUninstallProg;
        public static string AppPickerProg;
        /// <summary>
        /// Directory where the Dazzle client code is installed
        /// </summary>
        public static string AnthemInstallDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Obrotro\ICA Client\SelfServicePlugin");
        public static string WebModulesURL = "https://workspace.example/workspace.html#native=windows";
        public static string NewWSExperienceURL;
        public static string IcaClientInstallDirectory;
        public static string ExtensionDirectory;

        /// <summary>
        /// Filled together with _icaLaunchMethod by a single DiscoverICALaunchMethod call, made
        /// from either the ICALaunchMethod getter or the ObrotroICAPath getter.
        /// </summary>
        private static string _ObrotroICAPath;
        /// <summary>
        /// None means discovery has not produced a method yet, and both ICA getters use it as the
        /// signal to run discovery.
        /// </summary>
        private static ICALaunchMethod _icaLaunchMethod = ICALaunchMethod.None;

        /// <summary>
        /// Backed by an array, so through the IList interface elements can be replaced, but Add and
        /// Remove throw NotSupportedException.
        /// </summary>
        public static IList<int> AppPickerIconSize = new int[] { 32, 48 };

        public static bool SupportPNAStores = true;

        public static bool IgnoreConfigFromMS = false;

        public static bool DisableSessionSharing = false;

        /// <summary>
        /// Enables fast connect api support
        /// </summary>
        public static bool FastConnectAPISupportEnabled = false;

        /// <summary>
        /// Fallback to explict login on SSON failure
        /// </summary>
        public static bool FallbackToExplictOnSSONFailure = true;

        public static bool SupportWorkspaceControl = true;

        /// <summary>
        /// Workspace control reconnect all
        /// </summary>
        public static bool WorkspaceControlReconnectAll = true;

        /// <summary>
        /// To enable Reconnection modal dialog
        /// </summary>
        public static bool WSCReconnectionPromptEnabled = false;

        /// <summary>
        /// Enabling of WSC reconnection prompt dialog based on below config
        ///  - FF wscReconnectionPromptEnabled should be enabled
        ///  - WSCReconnectMode should be  Unspecified value(-1)
        ///  - RegistrySitesKeyValue(UserPreferenceForReconnection) should not be specified
        ///  - When to reconnect AdminModel should be not set
        /// </summary>
        public static bool WorkspaceControlReconnectionPromptEnabled = false;

        /// <summary>
        /// Reconnects on Receiver Open
        /// </summary>
        public static bool ReconnectAllProvidersOnReceiverOpen = false;

        /// <summary>
        /// Reconnects on start application
        /// </summary>
        public static bool ReconnectAllProvidersOnLaunch = false;

        public static bool NewAdminTemplateFoundAtStartup = false;
        /// <summary>
        /// Numeric mode read as a string from WSCReconnectMode and wscReconnectModeUser and
        /// converted with Convert.ToInt32. RefreshWorkspaceControlReconnectMode recomputes it
        /// without rerunning ReInit.
        /// </summary>
        public static WhenToReconnectEnum WorkspaceControlReconnectMode = WhenToReconnectEnum.Default;

        /// <summary>
        /// Cache for AnthemXenClientRunner. A null value, whether never read or not found, makes
        /// the next get read the registry again.
        /// </summary>
        private static string _AnthemXenClientRunner;

        public static string AppProtectionFilteredApp;

        public const char INITIAL_PROVIDER_CONFIG_SEPARATOR = ';';

        public static string PreferTemplateDirectory;

        #endregion global settings

        #region Dazzle consumer UI settings

        /// <summary>
        /// AllowSavePassword and AllowAddStore are recomputed by ConfigUtils from the GlobalOnly
        /// keys on each ReInit.
        /// </summary>
        public static AllowSavePassword AllowSavePassword = AllowSavePassword.UsePNAConfig;
        public static AllowAddStore AllowAddStore = AllowAddStore.Never;
        /// <summary>
        /// Tri-state, where null means no configuration has supplied a value yet. ReInit assigns it
        /// only when the shared-config read returns non-null, and PreLaunchIsEnabled treats null as
        /// false.
        /// </summary>
        private static bool? EnablePrelaunch = null;
        public static bool AllowIntegrated = true;
        public static bool AllowPassword = true;
        public static bool SquareOfRowsOfIcons = false;
        public static bool KioskMode = false;
        public static bool HideSSPLaunch = false;
        public static bool HideEditStoresDialog = false;
        public static bool HideStoreMenu = false;
        /// <summary>
        /// When ReInit finds this false, it forces several UI and subscription fields before
        /// reading their own registry values.
        /// </summary>
        public static bool SelfServiceMode = true;
        public static bool EnableSilentAuthForCloudStore = false;
        public static bool ShowOpenReceiver = true;
        public static bool ShowRefresh = false;
        public static bool DontShowDialog = true;
        public static bool RemoveAppsOnLogoff = false;
        public static bool RemoveAppsOnExit = false;
        public static bool ClearAppListOnLogoff = false;
        public static bool ClearAppListOnExit = false;
        public static bool DisableInteractiveLogon = false;
        public static bool SuppressRefreshOnStartup = false;
        public static bool HardResetWhenClearingAppList = false;
        public static bool EnableFastConnectTransitionAPI = false;

        #endregion Dazzle consumer UI settings

        #region Anthem settings

        public static bool ReuseStubs = false;

        public static bool DisableStubCreation = false;

        public static bool AlwaysUseStubs = false;

        public static string DefaultTracingConfiguration = "global all -detail\n";

        /// <summary>
        /// 5,242,880 = 5 × 1024 × 1024.
        /// </summary>
        public static long MaxLogLengthAtStartup = 5242880;

        public static bool DontDownloadOrUpdatePackages = false;

        public static bool TreatOfflineAppsAsOnline = false;

        public static bool EncourageExitOnWindowClose = true;

        public static TimeSpan MaxLingerTimeOnStartup = new TimeSpan(0, 0, 30);

        public static TimeSpan ServerTimeoutShort = new TimeSpan(0, 0, 30);

        /// <summary>
        /// Ten hours; overridden by WatchdogStartupDelayMs.
        /// </summary>
        public static TimeSpan WatchDogStartupDelay = new TimeSpan(10, 0, 0);
        /// <summary>
        /// 3,600,000 milliseconds times TimeSpan.TicksPerMillisecond, a long constant of 10,000,
        /// gives 36,000,000,000 ticks, which is exactly one hour. The multiplication is done in
        /// long arithmetic, so it does not overflow int.
        /// </summary>
        public static TimeSpan WatchDogPollPeriod = new TimeSpan(1 * 60 * 60 * 1000 * TimeSpan.TicksPerMillisecond);
        /// <summary>
        /// 94,371,840 bytes, which is 90 × 1024 × 1024. ReInit reads the override in kilobytes from
        /// WatchdogMaxPrivateMemoryKb and multiplies it back by 1024.
        /// </summary>
        public static long WatchdogMaxPrivateMemory = 90 * 1024 * 1024;
        public static bool DualPlugin = true;
        /// <summary>
        /// One minute; its registry override is named LingerOnExitMs.
        /// </summary>
        public static TimeSpan DualPluginPollPeriod = new TimeSpan(0, 1, 0);

        public static string PackageDownloaderClass = "";

        private static bool _SilentlyDownloadUpdatedPackages = false;

        /// <summary>
        /// InitialRefreshIntervalMax is 30 minutes and InitialRefreshIntervalMin is 2 minutes. They
        /// are overridden by InitialRefreshMaxMs and InitialRefreshMinMs.
        /// </summary>
        public static TimeSpan InitialRefreshIntervalMax = new TimeSpan(0, 30, 0);

        public static TimeSpan InitialRefreshIntervalMin = new TimeSpan(0, 2, 0);

        /// <summary>
        /// Null unless the Culture registry string names a culture that CultureInfo accepts.
        /// </summary>
        public static CultureInfo Culture = null;

        public static TimeSpan EffectSuspendTime = TimeSpan.Zero;

        public static TimeSpan RefreshInterval = new TimeSpan(1, 0, 0);

        public static TimeSpan SuppressRefreshInterval = new TimeSpan(0, 15, 0);

        public static TimeSpan RefreshPauseWhenOpen = new TimeSpan(0, 0, 10);

        public static TimeSpan MinimumRefreshIntervalForCloud = new TimeSpan(0, 10, 0);

        public static TimeSpan DefaultRefreshInterval = new TimeSpan(1, 0, 0);

        public static TimeSpan LaunchTimeout = new TimeSpan(0, 3, 0);

        public static TimeSpan ShellUpdateDelay = new TimeSpan(0, 0, 5);

        public static TimeSpan RadeVanishDelayBeforeError = new TimeSpan(0, 1, 0);

        public static TimeSpan RadeStaleDelayBeforeError = new TimeSpan(1, 0, 0);

        public static TimeSpan FTALoopPreventionTime = new TimeSpan(0, 0, 30);

        public static TimeSpan DelayBetweenICALaunchs = new TimeSpan(0);

        public static int StreamingLicenseInteractiveRefreshLwmDays = 2;

        public static string ExtensionDownloadWebSitePrefix = null;

        public static string BluestacksMode = null;

        public static bool ReportAllLaunches = false;

        public static bool EnableProblemReporter = true;

        public static bool HideMyAppsWithNoPlugin = false;

        public static bool ShowOfflineAppsInStoreWithoutPlugin = true;
        #endregion Anthem settings

        #region Anthem hidden settings

        public static string MigrateToNewStores = null;

        /// <summary>
        /// ReInit ORs the UsingMS value into this field, so once true it stays true for the process
        /// even if the value is later removed.
        /// </summary>
        public static bool ConfiguredByMerchandisingServer = false;

        public static bool UseSoftwareOnlyRendering = false;

        public static bool DisableServerSideSubscription = false;

        public static bool DisableSubscription = false;

        public static bool LaunchRadeViaRadFile = false;

        public static bool LaunchViaRegKey = true;

        public static bool RemoveRadFileOnLaunch = true;

        public static string DisabledICAMethods = null;

        public static bool LogCalls = false;
        // This flags if first installation is per-user or machine wide
        public static InstallScope InstallScope = InstallScope.Undetermined;

        /// <summary>
        /// Value name that ReadInstallScope checks under HKLM first, then under HKCU.
        /// </summary>
        private const string InstallScopeKey = "InstallScope";

        public static string FakeStreamingErrors = null;

        #endregion Anthem hidden settings

        /// <summary>
        /// The user part comes from the LocalOnly keys and the host part from the GlobalOnly keys,
        /// both under the value name ClientInfoForSubscription.
        /// </summary>
        public static string ClientInfoForSubscription_User = null;

        public static string ClientInfoForSubscription_Host = null;

        #region Shell.AdminConfig settings

        /// <summary>
        /// To supress the warning with Guided Reconnect Dialog when something is removed from filters
        /// </summary>
        public static bool DontWarnOfRemovedResources = true;

        public static bool SilentlyUninstallRemovedResources = true;

        /// <summary>
        /// To supress the prompt, when a user tries to launch an app that is no longer available
        /// </summary>
        public static bool AskToRemoveResourcesOnLaunch = true;

        public static bool SilentlyUninstallResourceWithNoStore = true;

        public static bool ShowApprovedAppDialog = false;

        public static bool ShowDeniedAppDialog = false;

        public static bool ShowUpdatedAppDialog = true;

        public static bool TreatSysTrayLogOffAsVPNLogoff = false;

        /// <summary>
        /// Nullable. ReInit reads it with GetOptionalBoolValue and passes the current value as the
        /// fallback.
        /// </summary>
        public static bool? UseDesktopViewer = true;
        #endregion Shell.AdminConfig settings

        /// <summary>
        /// For ConfigMgrSupportEnabled and ReportSubscribedAppsAsConfigMgrInstalled, ReInit passes
        /// the constant defaults below as fallbacks instead of the current field value.
        /// </summary>
        public static bool ConfigMgrSupportEnabled = true;

        private const bool ConfigMgrSupportEnabledDefault = true;

        public static bool ReportSubscribedAppsAsConfigMgrInstalled = false;

        private const bool ReportSubscribedAppsAsConfigMgrInstalledDefault = false;

        public const string ConfigMgrRegistryStateKey = "ConfigManagerState";

        public const string InstalledOnlyByConfigMgrValue = "c";

        public const string InstalledByConfigMgrAndReceiverValue = "cr";

        /// <summary>
        /// Matches the localfile: marker that RegistryAddrValue can hold for URL-based accounts.
        /// </summary>
        public const string WebFileSchemeName = "localfile";

        public const string WebFileHostName = "localMachine";

        /// <summary>
        /// Property to store the count that will be used for previous skip count
        /// </summary>
        public const string WSMigrationSkipCount = "WSMigrationSkipCount";

        /// <summary>
        /// Per customer setting back button validity period
        /// </summary>
        public const uint WSMigrationMaxSkipCount = 3;

        /// <summary>
        /// Registry key to retrieve new workspace legacy url migration status
        /// WSMigration url is required to save two urls i.e. destination url for the first time user and one instance previous url
        /// If user navigates for first time both the urls(destination and previous pass same url), if user navigates second time onwards destination
        /// url has saved all the time and previous url (which is the grand parent) keeps changing for up to n number of skips.
        /// </summary>
        public const string WSMigrationUrl = "WSMigrationUrl";

        /// <summary>
        /// Crash reporting handle
        /// </summary>
        static SentryCrashReporting sentryCrashReporting = null;
        static bool _RegisteredWithReceiver = false;
        public static string HelpButton1URL;
        public static string HelpButton2URL;
        public static string HelpButton3URL;

        #region Class RegKeys
        /// <summary>
        /// Opens the policy key, the HKLM and HKCU product keys and, when
        /// PrimaryStoreConfigRegistryKey is set, the primary store key, all read-only. It exposes
        /// them in the four RegPriority orders. The instance owns the keys, so create it in a using
        /// block, as RefreshWorkspaceControlReconnectMode does.
        /// </summary>
        public class RegKeys : IDisposable
        {
            public CachedRegistryKey PolicyKey;
            public CachedRegistryKey HKLMKey;
            public CachedRegistryKey PerUserKey;
            public CachedRegistryKey PrimaryStoreKey;

            // Defines the order in which the registry keys are searched.
            // Each order is a list of key values in decreasing priority.
            // Priority is given to registry keys defining the active configuration 
            // of the Receiver such as which stores are available.  Registry keys
            // that are only used to update the state (e.g. SelfServiceFlags) are read
            // with a systen wide default value. 
            public CachedRegistryKey[] LocalWins;
            public CachedRegistryKey[] GlobalWins;
            public CachedRegistryKey[] LocalOnly;
            public CachedRegistryKey[] GlobalOnly;

            public RegKeys()
            {
                PolicyKey = new CachedRegistryKey(Registry.LocalMachine.OpenSubKey(PolicyGlobalRegKey, false));
                HKLMKey = new CachedRegistryKey(Registry.LocalMachine.OpenSubKey(AnthemGlobalRegKey, false));
                PerUserKey = new CachedRegistryKey(Registry.CurrentUser.OpenSubKey(AnthemGlobalRegKey, false));
                // The primary store path is read once here, so an existing instance does not see a
                // later change of PrimaryStoreConfigRegistryKey. When the path is null this field
                // is null, and LocalWins, GlobalWins and LocalOnly then each hold a null entry.
                PrimaryStoreKey = (PrimaryStoreConfigRegistryKey == null) ? null : new CachedRegistryKey(Registry.CurrentUser.OpenSubKey(PrimaryStoreConfigRegistryKey, false));

                LocalWins = new CachedRegistryKey[] { PerUserKey, PrimaryStoreKey, PolicyKey, HKLMKey };
                GlobalWins = new CachedRegistryKey[] { PolicyKey, HKLMKey, PerUserKey, PrimaryStoreKey };
                LocalOnly = new CachedRegistryKey[] { PerUserKey, PrimaryStoreKey };
                GlobalOnly = new CachedRegistryKey[] { PolicyKey, HKLMKey };
            }

            /// <summary>
            /// PrimaryStoreKey is the only key that can be null, hence the check before disposing
            /// it.
            /// </summary>
            public void Dispose()
            {
                PolicyKey.Dispose();
                HKLMKey.Dispose();
                PerUserKey.Dispose();
                if (PrimaryStoreKey != null)
                    PrimaryStoreKey.Dispose();
            }
        }

        /// <summary>
        /// This defines the order in which the registry keys are searched.
        /// Each order is a list of key values in decreasing priority.
        ///
        /// Priority is given to registry keys defining the active configuration of 
        /// the Receiver such as which stores are available.  Registry keys
        /// that are only used to update the state (e.g. SelfServiceFlags) are read
        /// with a system wide default value.
        /// </summary>
        public enum RegOrder { HKLM_THEN_HKCU, HKCU_THEN_HKLM, HKCU_ONLY };
        public enum RegPriority
        {
            LocalWins,  //assumes there's a primary store; uses all keys in priority order. 
            GlobalWins, //assumes there's a primary store; uses all keys in priority order.
            LocalOnly,  //assumes there's a primary store; ignores global keys.  
            GlobalOnly  //assumes no primary store; ignores both local keys, and the per-user key.
        };
        #endregion Class RegKeys

        /// <summary>
        /// Static field initializers have already run when this body starts, so the helper
        /// instances, user-agent strings and path defaults exist before the resolver is hooked.
        /// Inside, Init must precede InitStaticMembersOnlyOnce, which queries flags, and ReInit
        /// depends on both. Any exception is logged and swallowed; if it happens before ReInit, the
        /// settings keep their initializer values.
        /// </summary>
        static Config()
        {

            try
            {
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ConfigUtils.Resolver);
                sentryCrashReporting = new SentryCrashReporting();
                ldFeatureFlagHelper.Init(string.Empty);
                InitStaticMembersOnlyOnce();
                ReInit();
            }
            catch (Exception ex)
            {
                Tracer.Misc.Error("Error occured in config: " + ex.ToString());
            }
        }

        /// <summary>
        /// Computed once in InitStaticMembersOnlyOnce and ORed into UseSoftwareOnlyRendering on
        /// every ReInit. While it is true, the registry cannot switch software rendering off.
        /// </summary>
        private static bool IsSoftwareRenderingEnabledforGraphicsCard = false;

        /// <summary>
        /// The &amp;&amp; short-circuits, so the graphics card is probed only when the feature flag
        /// asks for it.
        /// </summary>
        private static void InitStaticMembersOnlyOnce()
        {
            IsSoftwareRenderingEnabledforGraphicsCard = ldFeatureFlagHelper.isSoftwareRenderingEnabledforSelfService() && ConfigUtils.DetectGraphicsCardAndEnableSoftwareRendering();
            ldTokenSavingValue = ldFeatureFlagHelper.isTokenStoringEnabled();
        }

        /// <summary>
        /// Uses the folder as it stands at call time, which ReInit may have changed from the Local
        /// value. With the default folder the result is AppData\Local\Obrotro\SelfService\Cache.
        /// </summary>
        public static string GetIcaFileCacheDirectory()
        {
            return Path.Combine(SelfServiceAppDataFolder, "Cache");
        }

        public static bool RegisteredWithReceiver
        {
            get { return _RegisteredWithReceiver; }
            set
            {
                _RegisteredWithReceiver = value;
            }
        }

        /// <summary>
        /// Becomes true the first time the primary store key is found to hold values, and it is
        /// never reset.
        /// </summary>
        static bool havePSConfig = false;
        static string _primaryStoreConfigRegistryKey;
        /// <summary>
        /// Setting the same path again does nothing. Until a primary store key has been seen with
        /// values, a path whose HKCU key is missing or empty is stored without running ReInit.
        /// After that, every change, including a change to null, triggers ReInit so the cached
        /// settings follow the new key.
        /// </summary>
        public static string PrimaryStoreConfigRegistryKey
        {
            get { return _primaryStoreConfigRegistryKey; }
            set
            {
                if (_primaryStoreConfigRegistryKey != value)
                {
                    _primaryStoreConfigRegistryKey = value;

                    // Schedule an update of some systemwide caches based on registry keys.
                    if (havePSConfig)
                    {
                        ReInit();
                    }
                    else
                    {
                        try
                        {
                            // While havePSConfig is still false, a null value makes OpenSubKey
                            // throw ArgumentNullException, which is caught and logged; the new
                            // value has already been stored.
                            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(value, false))
                            {
                                if (key != null && key.ValueCount > 0)
                                {
                                    havePSConfig = true;
                                    ReInit();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Tracer.Misc.Error(e, "Failed to open Registry.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the registry on every get instead of using a cached field, in GlobalWins order
        /// with false as the fallback.
        /// </summary>
        public static bool LeaveAppsRuningOnLogoff
        {
            get { return ReadDynamicBool("LeaveAppsRuningOnLogoff", RegPriority.GlobalWins, false); }
        }

        // Just call one of the Read routines appropriate to the tpe

        #region Read routines
        private static bool ReadDynamicBool(string name, RegPriority priority, bool defaultValue)
        {
            // Opens fresh keys on every call and disposes them at the end, so the result reflects
            // the registry at call time rather than at the last ReInit. A null primary key is
            // allowed as a using resource and is simply not disposed, but it still appears in the
            // orders that include it. An unknown priority returns the default without reading
            // anything.
            using (var globalKey = new CachedRegistryKey(Registry.LocalMachine.OpenSubKey(PolicyGlobalRegKey, false)))
            using (var global2Key = new CachedRegistryKey(Registry.LocalMachine.OpenSubKey(AnthemGlobalRegKey, false)))
            using (var localKey = new CachedRegistryKey(Registry.CurrentUser.OpenSubKey(AnthemGlobalRegKey, false)))
            using (var primary = (PrimaryStoreConfigRegistryKey == null) ? null : new CachedRegistryKey(Registry.CurrentUser.OpenSubKey(PrimaryStoreConfigRegistryKey)))
            {
                CachedRegistryKey[] keysToReadFrom;
                switch (priority)
                {
                    case RegPriority.LocalWins:
                        keysToReadFrom = new CachedRegistryKey[] { localKey, primary, globalKey, global2Key };
                        break;
                    case RegPriority.GlobalWins:
                        keysToReadFrom = new CachedRegistryKey[] { globalKey, global2Key, localKey, primary };
                        break;
                    case RegPriority.LocalOnly:
                        keysToReadFrom = new CachedRegistryKey[] { localKey, primary };
                        break;
                    case RegPriority.GlobalOnly:
                        keysToReadFrom = new CachedRegistryKey[] { globalKey, global2Key };
                        break;
                    default:
                        return defaultValue;
                }

                return ConfigUtils.GetBoolValue(keysToReadFrom, name, defaultValue);
            }
        }

        /// <summary>
        /// The caller chooses the key path, which is opened under both HKLM and HKCU whatever the
        /// order. For example, HKCU_THEN_HKLM reads the HKCU copy first, and HKCU_ONLY ignores the
        /// HKLM copy even though it was opened. Both keys are disposed before returning.
        /// </summary>
        public static string ReadDynamicString(string regPath, string name, RegOrder order, string defaultValue)
        {
            using (var globalKey = new CachedRegistryKey(Registry.LocalMachine.OpenSubKey(regPath, false)))
            using (var localKey = new CachedRegistryKey(Registry.CurrentUser.OpenSubKey(regPath, false)))
            {
                CachedRegistryKey[] keysToReadFrom;
                switch (order)
                {
                    case RegOrder.HKLM_THEN_HKCU:
                        keysToReadFrom = new CachedRegistryKey[] { globalKey, localKey };
                        break;
                    case RegOrder.HKCU_THEN_HKLM:
                        keysToReadFrom = new CachedRegistryKey[] { localKey, globalKey };
                        break;
                    case RegOrder.HKCU_ONLY:
                        keysToReadFrom = new CachedRegistryKey[] { localKey };
                        break;
                    default:
                        return defaultValue;
                }

                // The out flag from GetStringValue is not passed on and is discarded here.
                bool fromTemp = false;
                return ConfigUtils.GetStringValue(keysToReadFrom, name, defaultValue, out fromTemp, false, false);
            }
        }
        #endregion


        /// <summary>
        /// Function that will reinit all the ObrotroReceiverPolicyFlags in Config.cs
        /// (basically just those flags related to app protartion)
        /// </summary>
        public static void ReInitAppConfigFlags()
        {
            // Refreshes only the four app-protection settings, from the HKLM keys and the two
            // shared-storage policy paths, without running the rest of ReInit and its registry
            // write-back. Errors are logged as fatal and swallowed.
            try
            {
                using (var hklm = new CachedRegistryKey(Registry.LocalMachine.OpenSubKey(Config.PolicyGlobalRegKey, false)))
                using (var hklmsspKey = new CachedRegistryKey(Registry.LocalMachine.OpenSubKey(Config.AnthemGlobalRegKey, false)))
                {
                    // Adding this key as we now read from both the following registries
                    // HKLM\Software\Policies\Obrotro\App protection, heracles keys are present  here
                    // HKLM\Software\Policies\Obrotro\Dazzle, obrotro from server keys are present here
                    CachedRegistryKey[]? globalOnly = new CachedRegistryKey[] { hklm, hklmsspKey };
                    // Same two shared-storage paths that ReInit passes, so both routes read the
                    // same sources.
                    var sdkPaths = new[] { PolicyGlobalRegKey, PolicyGlobalAppProtectionKey };
                    ReadConfigWithSharedConfigForAppProtection(globalOnly, sdkPaths);
                }
            }
            catch (Exception ex)
            {
                Tracer.Misc.FatalError(ex, "Config exception");
            }
        }


        /// <summary>
        /// Called when things change
        /// This routine should be immune to failure
        /// </summary>
        public static void ReInit()
        {
            // The order matters. The install, template and extension directories are first derived
            // from the running executable's folder, then the registry may replace them, and
            // AppPickerProg is built only afterwards so it follows an Install override.
            // PreferTemplateDirectory and ExtensionDirectory are not rebuilt from an overridden
            // Install path unless their own values are set.
            try
            {
                AnthemInstallDirectory = GetCurrentExeDirectory();
                PreferTemplateDirectory = Path.Combine(AnthemInstallDirectory, "..\\shortcuts");
                ExtensionDirectory = Path.Combine(AnthemInstallDirectory, "extensions");

                using (var sspKey = new CachedRegistryKey(Registry.LocalMachine.OpenSubKey(Config.PolicyGlobalRegKey, false)))
                using (var sspHKLMKey = new CachedRegistryKey(Registry.LocalMachine.OpenSubKey(Config.AnthemGlobalRegKey, false)))
                using (var sspPerUserKey = new CachedRegistryKey(Registry.CurrentUser.OpenSubKey(Config.AnthemGlobalRegKey, false)))
                using (var primary = PrimaryStoreConfigRegistryKey == null ? null : new CachedRegistryKey(Registry.CurrentUser.OpenSubKey(PrimaryStoreConfigRegistryKey, false)))
                {
                    // Read before the other settings. The Key of a product key may be null when
                    // that key is absent, and ReadInstallScope accepts null.
                    InstallScope = ReadInstallScope(sspHKLMKey.Key, sspPerUserKey.Key);

                    // Same four orders as RegKeys, built from keys opened for this run only;
                    // primary is null when no primary store path is set.
                    CachedRegistryKey[] localWins = new CachedRegistryKey[] { sspPerUserKey, primary, sspKey, sspHKLMKey };
                    CachedRegistryKey[] globalWins = new CachedRegistryKey[] { sspKey, sspHKLMKey, sspPerUserKey, primary };
                    CachedRegistryKey[] localOnly = new CachedRegistryKey[] { sspPerUserKey, primary };
                    CachedRegistryKey[] globalOnly = new CachedRegistryKey[] { sspKey, sspHKLMKey };
                    var sdkPaths = new[] { PolicyGlobalRegKey, PolicyGlobalAppProtectionKey };


                    ReadConfigWithSharedConfig(localWins, globalWins, localOnly, globalOnly, sdkPaths);
                    // The Receiver implementation of these has to be in Dazzle.Core because we are in the awkward position of having to apply the
                    // logger settings before we even open any settings logger
                    Dazzle.Logger.TraceRegistry.EnableProblemReporter = EnableProblemReporter;
                    // Copied after the read so the logger sees this run's values.
                    Dazzle.Logger.TraceRegistry.ReportAllLaunches = ReportAllLaunches;
                }
                // Built from AnthemInstallDirectory after any Install override, giving <install
                // folder>\SelfService.exe.
                AppPickerProg = System.IO.Path.Combine(AnthemInstallDirectory, SelfServiceProcessName);
            }
            catch (Exception ex)
            {
                Tracer.Misc.FatalError(ex, "Config exception");
            }
        }

        /// <summary>
        /// Directory of the current process's main module, so a copy started from another folder
        /// reports that folder.
        /// </summary>
        private static string GetCurrentExeDirectory()
        {
            return System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        }

        /// <summary>
        /// HKLM wins: there, a string that parses to a positive integer means PerMachine, and any
        /// other string, such as "0", gives Undetermined without checking HKCU. Only when HKLM has
        /// no value does HKCU count; an empty string there means PerUser and anything else means
        /// Undetermined. A value that is not a string makes the cast throw, and the exception
        /// reaches ReInit's handler.
        /// </summary>
        private static InstallScope ReadInstallScope(RegistryKey? globalConfig, RegistryKey? localConfig)
        {
            // First check if "InstallScope" flag has be set system wide
            if (globalConfig != null)
            {

                string installScope = (string)globalConfig.GetValue(InstallScopeKey);

                // key not present, no value assigned, so no definition for it under definitions under HKLM
                if (installScope != null)
                {
                    int intValue;
                    // value that represents a positive integer if InstallScope has been defined under HKLM
                    if ((installScope != String.Empty) && Int32.TryParse(installScope, out intValue) && (intValue > 0))
                        return InstallScope.PerMachine;
                    else
                    {
                        // garbage
                        Tracer.Misc.Error("InstallScope under HKLM has an invalid value for a machine wide key: {0}", installScope);
                        return InstallScope.Undetermined;
                    }
                }
            }
            // Now check if InstallScope is set at user level
            if (localConfig != null)
            {
                string installScope = (string)localConfig.GetValue(InstallScopeKey);

                if (installScope != null)
                {
                    // perUser installation keys should be empty, anything else is garbage
                    if (installScope == String.Empty)
                        return InstallScope.PerUser;
                    else
                    {
                        Tracer.Misc.Error("InstallScope under HKCU has an invalid value for a per-user key: {0}. ", installScope);
                        return InstallScope.Undetermined;
                    }
                }
            }
            Tracer.Misc.Error("InstallScope flag not found in the registry.");
            return InstallScope.Undetermined;
        }

        /// <summary>
        /// For each anti-capture flag, the shared policy storage is tried first, and the GlobalOnly
        /// registry value is read only when no policy setting supplied it. The filtered-app and
        /// local-app-protection strings come from combined shared-config reads with null as the
        /// fallback.
        /// </summary>
        private static void ReadConfigWithSharedConfigForAppProtection(IList<CachedRegistryKey> globalOnly, IList<string> sdkPaths)
        {
            bool fromLocal = false;
            bool fromTemp = false;
            bool fromPolicySetting = false;
            AntiScreenCaptureEnabled = ConfigUtils.GetBoolValueFromStorage(sdkPaths, "enableAntiScreenCaptureForAuthAndSSP", false, out fromPolicySetting);
            if (!fromPolicySetting)
                AntiScreenCaptureEnabled = ConfigUtils.GetBoolValue(globalOnly, "AntiScreenCaptureEnabled", false);
            fromPolicySetting = false;

            AntiKeyLoggingEnabled = ConfigUtils.GetBoolValueFromStorage(sdkPaths, "enableAntiKeyLoggingForAuthAndSSP", false, out fromPolicySetting);
            if (!fromPolicySetting)
                AntiKeyLoggingEnabled = ConfigUtils.GetBoolValue(globalOnly, "AntiKeyLoggingEnabled", false);

            AppProtectionFilteredApp = ConfigUtils.GetStringValueWithSharedConfig(globalOnly, sdkPaths, "AppProtection LocalAppFilter", null, out fromLocal, out fromTemp, true, true);
            ProtectedLocalAppsJSON = ConfigUtils.GetStringValueWithSharedConfigForLocalAppProtection(globalOnly, sdkPaths, "localAppProtection", null, out fromLocal, out fromTemp, true, true);
        }

        /// <summary>
        /// Reads the settings in one pass, mostly passing the field's current value as the
        /// fallback, so a field keeps what an earlier pass or its initializer left. Where a
        /// constant is passed instead, that constant applies each time. Later steps depend on
        /// earlier ones: the self-service-mode block seeds UI fallbacks, PwaSupport gates several
        /// cloud flags, and the reconnect prompt depends on where the reconnect mode came from.
        /// </summary>
        private static void ReadConfigWithSharedConfig(IList<CachedRegistryKey> localWins, IList<CachedRegistryKey> globalWins, IList<CachedRegistryKey> localOnly, IList<CachedRegistryKey> globalOnly, IList<string> sdkPaths)
        {
            SupportUnsubscribedICALaunch = ConfigUtils.GetBoolValue(globalWins, "SupportUnsubscribedICALaunch", SupportUnsubscribedICALaunch);
            bool fromLocal = false, fromTemp = false;
            // When the Winlogon Shell value equals this process's executable path, ignoring case,
            // the client is configured as the Windows shell. Three flags are then forced on,
            // overriding the SupportUnsubscribedICALaunch value read just before.
            using (RegistryKey localkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Winlogon"))
            {
                if (localkey != null)
                {
                    string lkMagic = (string)localkey.GetValue("Shell");
                    string l32Magic = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
                    if (lkMagic != null && lkMagic.Equals(l32Magic, StringComparison.OrdinalIgnoreCase))
                    {
                        LiveInDesktopMode = true;
                        SupportUnsubscribedICALaunch = true;
                        RewriteICAForLiveInDesktopMode = true;
                    }
                }
            }

            // These come from ConfigUtils helpers rather than the key arrays and are recomputed on
            // every run.
            GlobalAppConfigEnabled = ConfigUtils.IsGALRIZOConfigManagerEnabled();

            IsRxWeb = ConfigUtils.IsObrotroReceiverWeb();
            HideAddAccountOnRestart = ConfigUtils.HideAddAccountWindowOnRestart();
            bIsAdmin = ConfigUtils.IsAdmin();

            b64Bit = ConfigUtils.Is64BitMachine();
            SuppressNetworkFailureMessage = ConfigUtils.IsSuppressNetFailureMessage();
            AGStoreName = ConfigUtils.GetAGAccountName();
            AGStoreNameCLI = ConfigUtils.GetAGAccountNameFromCLI();
            AGFriendlyName = ConfigUtils.GetAGFriendlyName();
            AGFriendlyNameCLI = ConfigUtils.GetAGFriendlyNameCLI();

            // The following settings are global to Anthem
            LiveInDesktopDisconnectOnLock = ConfigUtils.GetBoolValue(globalOnly, "LiveInDesktopDisconnectOnLock", LiveInDesktopDisconnectOnLock);
            WaitForSession = ConfigUtils.GetDwordValue(localWins, "WaitForSession", WaitForSession);
            DisableSharefile = ConfigUtils.GetDwordValue(globalWins, "DisableSharefile", DisableSharefile);
            WebUILoadingWatchDogTimeout = ConfigUtils.GetTimeSpanValueAsMs(localWins, "WebUILoadingWatchDogTimeoutMs", WebUILoadingWatchDogTimeout);
            AsyncWebUIDownload = ConfigUtils.GetBoolValue(localWins, "AsyncWebUIDownload", AsyncWebUIDownload);
            PublishSafeContent = ConfigUtils.GetBoolValueWithSharedConfig(globalOnly, sdkPaths, "publishSafeContent", PublishSafeContent);
            PublishUnsafeContent = ConfigUtils.GetBoolValueWithSharedConfig(globalOnly, sdkPaths, "publishUnsafeContent", PublishUnsafeContent);
            ReEvaluateNetwork = ConfigUtils.GetBoolValue(globalWins, "ReEvaluateNetwork", ReEvaluateNetwork);

            ObrotroReceiverAnalytics = ConfigUtils.GetBoolValue(globalOnly, "ObrotroReceiverAnalytics", ObrotroReceiverAnalytics);
            DesktopLockRunExplorer = ConfigUtils.GetBoolValue(globalOnly, "DesktopLockRunExplorer", DesktopLockRunExplorer);

            LiveInLaunchFailureRetries = ConfigUtils.GetDwordValue(localWins, "LiveInLaunchFailureRetries", LiveInLaunchFailureRetries);

            PreferTemplateDirectory = ConfigUtils.GetStringValue(localWins, "PreferTemplateDirectory", PreferTemplateDirectory, out fromTemp, true, true);

            // The following are local to user
            SearchAllFolderOnDesktop = ConfigUtils.GetBoolValue(localWins, "SearchAllFolderOnDesktop", SearchAllFolderOnDesktop);
            EncourageExitOnWindowClose = ConfigUtils.GetBoolValue(localWins, "EncourageExitOnWindowClose", EncourageExitOnWindowClose);
            ShowSignInPageOnLogOff = ConfigUtils.GetBoolValue(localWins, "ShowSignInPageOnLogOff", ShowSignInPageOnLogOff);

            // The following should not be read from primary store key - those are application settings, not account stuff
            DisableOnlineModeForCloudAccount = ConfigUtils.GetBoolValue(globalOnly, "DisableOnlineMode", DisableOnlineModeForCloudAccount);
            VpreferEnable = ConfigUtils.GetDwordValue(globalOnly, "VPrefer", VpreferEnable);
            AllowApps = ConfigUtils.GetDwordValue(globalOnly, "AllowApps", AllowApps);
            VpreferSwitch = ConfigUtils.GetBoolValue(globalOnly, "VpreferSwitch", VpreferSwitch);

            // package install flags
            DontDownloadOrUpdatePackages = !ConfigUtils.GetBoolValue(globalWins, "DownloadPackages", !DontDownloadOrUpdatePackages);

            // Fake tracer
            DefaultTracingConfiguration = ConfigUtils.GetStringValue(localWins, "DefaultTracingConfiguration", DefaultTracingConfiguration, out fromTemp, true, true);

            // merchandising server flags
            ConfiguredByMerchandisingServer |= ConfigUtils.GetBoolValue(globalWins, "UsingMS", false);

            // Backward compatibility with AG-type configuration
            SupportPNAStores = ConfigUtils.GetBoolValue(localWins, "SupportLegacyPNAgentBasedStores", SupportPNAStores);

            // ignore two-stage install flags
            IgnoreConfigFromMS = ConfigUtils.GetBoolValue(localWins, "IgnoreConfigFromMS", IgnoreConfigFromMS);

            // session sharing flag
            DisableSessionSharing = ConfigUtils.GetBoolValue(localWins, "DisableSessionSharing", DisableSessionSharing);

            // The workspace control settings use the registry names WSCSupported and
            // WSCReconnectAll.
            SupportWorkspaceControl = ConfigUtils.GetBoolValue(localWins, "WSCSupported", SupportWorkspaceControl);

            WorkspaceControlReconnectAll = ConfigUtils.GetBoolValue(localWins, "WSCReconnectAll", WorkspaceControlReconnectAll);

            ReconnectAllProvidersOnReceiverOpen = ConfigUtils.GetBoolValue(localWins, "ReconnectAllProvidersOnReceiverOpen", ReconnectAllProvidersOnReceiverOpen);

            ReconnectAllProvidersOnLaunch = ConfigUtils.GetBoolValue(localWins, "ReconnectAllProvidersOnLaunch", ReconnectAllProvidersOnLaunch);

            
           // Seeded with the current mode as a decimal string, so the fallback for both reads
           // below is the current mode.
           string reconnectValue = ((int)WorkspaceControlReconnectMode).ToString();
            reconnectValue = ConfigUtils.GetStringValue(globalWins, "WSCReconnectMode", reconnectValue,
                                                           out fromTemp, true, true);
            
            // Saves the out flag from the WSCReconnectMode read before the next call overwrites
            // fromTemp.
            bool from_AdminUInt32 = fromTemp;
            reconnectValue = ConfigUtils.GetStringValueWithSharedConfig(globalWins, sdkPaths, "wscReconnectModeUser", reconnectValue,
                                                           out fromLocal, out fromTemp, true, true);
            // Both out flags from the wscReconnectModeUser read are saved. Together with
            // from_AdminUInt32 they mark an admin-set mode, and any of the three being true turns
            // the reconnection prompt off.
            bool from_Admin = fromLocal;
            bool from_AdminModel = fromTemp;
            // A non-numeric string makes Convert.ToInt32 throw FormatException. That ends this
            // pass in ReInit's handler, and the settings after this point keep their previous
            // values.
            WorkspaceControlReconnectMode = (WhenToReconnectEnum)Convert.ToInt32(reconnectValue);

            WSCReconnectionPromptEnabled = ldFeatureFlagHelper.isReconnectionPromptEnabled();
            // The prompt needs all of the following: the feature flag,
            // wscReconnectionPromptEnabled not turned off (true is the fallback), no admin-set
            // mode, and the mode still Default.
            if (ConfigUtils.GetBoolValueWithSharedConfig(globalWins, sdkPaths, "wscReconnectionPromptEnabled", true))
            {
                WorkspaceControlReconnectionPromptEnabled = WSCReconnectionPromptEnabled &&
                                                            !from_AdminUInt32 && !from_AdminModel && !from_Admin && WorkspaceControlReconnectMode == WhenToReconnectEnum.Default;
            }
            else
            {
                WorkspaceControlReconnectionPromptEnabled = false;
            }

            // Assigning through the property also writes the value to HKCU. The switch below
            // compares case-sensitively against the enum names Reconnect and DoNotReconnect;
            // NotConfigured's name is the fallback and matches neither case.
            UserPreferenceForReconnection = ConfigUtils.GetStringValue(localWins, "UserPreferenceForReconnection",
                                           Config.UserPreferenceForReconnectionOptions.NotConfigured.ToString(),
                                           out fromTemp, true, true);

            // If user user preference for reconnection is set...
            // and reconnection prompt is enabled then..
            // - If user preference is to reconnect then disable the reconnection prompt..
            // - If user preference is NOT to reconnect then disable the support of workspace control..
            if (WorkspaceControlReconnectionPromptEnabled)
            {
                // SupportWorkspaceControl is re-read from WSCSupported with its current value as
                // the fallback, so a false set here becomes the fallback for the next pass.
                switch (UserPreferenceForReconnection)
                {
                    case "Reconnect":
                        WorkspaceControlReconnectionPromptEnabled = false;
                        break;
                    case "DoNotReconnect":
                        SupportWorkspaceControl = false;
                        break;
                    default:
                        break;
                }
            }


            // Access to various portions of selfservice
            SelfServiceFlags = ConfigUtils.GetDwordValue(localWins, "SelfServiceFlags", SelfServiceFlags);
            LegacySupport = ConfigUtils.GetDwordValue(localWins, "LegacySupport", LegacySupport);

            // global settings
            RemoveAppsOnLogoff = ConfigUtils.GetBoolValueWithSharedConfig(globalWins, sdkPaths, "removeAppsOnLogoff", RemoveAppsOnLogoff);
            ClearAppListOnLogoff = ConfigUtils.GetBoolValueWithSharedConfig(globalWins, sdkPaths, "clearAppListOnLogoff", ClearAppListOnLogoff);
            DisableInteractiveLogon = ConfigUtils.GetBoolValue(globalWins, "DisableInteractiveLogon", DisableInteractiveLogon);
            SuppressRefreshOnStartup = ConfigUtils.GetBoolValueWithSharedConfig(globalWins, sdkPaths, "suppressRefreshOnStartup", SuppressRefreshOnStartup);
            EnableFastConnectTransitionAPI = ConfigUtils.GetBoolValue(globalWins, "EnableFastConnectTransitionAPI", EnableFastConnectTransitionAPI);
            RemoveAppsOnExit = ConfigUtils.GetBoolValueWithSharedConfig(globalWins, sdkPaths, "removeAppsOnExit", RemoveAppsOnExit);
            ClearAppListOnExit = ConfigUtils.GetBoolValueWithSharedConfig(globalWins, sdkPaths, "clearAppListOnExit", ClearAppListOnExit);
            HardResetWhenClearingAppList = ConfigUtils.GetBoolValue(globalWins, "HardResetWhenClearingAppList",
                                                                    HardResetWhenClearingAppList);

            // Stubs: only for Anthem
            ReuseStubs = ConfigUtils.GetBoolValue(localWins, "ReuseStubs", ReuseStubs);

            MaxSimultaneousImageFetches = ConfigUtils.GetDwordValue(localWins, "MaxSimultaneousImageFetches", MaxSimultaneousImageFetches);
            MaxSimultaneousSubscribes = ConfigUtils.GetDwordValue(localWins, "MaxSimultaneousSubscribes", MaxSimultaneousSubscribes);
            DisableStubCreation = ConfigUtils.GetBoolValue(localWins, "DisableStubCreation", DisableStubCreation);
            AlwaysUseStubs = ConfigUtils.GetBoolValue(localWins, "AlwaysUseStubs", AlwaysUseStubs);

            AllowSavePassword = ConfigUtils.GetAllowSavePasswordValue(globalOnly);
            AllowAddStore = ConfigUtils.GetAllowAddStoreValue(globalOnly);
            IsHttpAllowed = ConfigUtils.IsHttpAllowed();

            // Only a non-null answer updates EnablePrelaunch, so with no configuration anywhere
            // the field keeps its previous state, which starts as null.
            bool? fromConfig = ConfigUtils.GetOptionalBoolValueWithSharedConfig(localWins, sdkPaths, "enablePreLaunch", EnablePrelaunch);
            if (fromConfig != null)
            {
                EnablePrelaunch = fromConfig;
            }

            AllowIntegrated = ConfigUtils.GetBoolValue(globalWins, "AllowIntegrated", AllowIntegrated);
            AllowPassword = ConfigUtils.GetBoolValue(globalWins, "AllowPassword", AllowPassword);

            AllowAllMachineReset = ConfigUtils.GetBoolValue(globalWins, "AllowAllMachineReset", AllowAllMachineReset);

            //admin config
            DisableCacheOfResourceList = ConfigUtils.GetBoolValue(localWins, "DisableCacheOfResourceList", DisableCacheOfResourceList);

            EnableFTA = ConfigUtils.GetBoolValueWithSharedConfig(localWins, sdkPaths, "enableFTA", EnableFTA);
            // EnabledDefaultFTAs is false whenever EnableFTA is false, and the && then skips the
            // enabledDefaultFTAs read.
            EnabledDefaultFTAs = EnableFTA && ConfigUtils.GetBoolValueWithSharedConfig(localWins, sdkPaths, "enabledDefaultFTAs", EnabledDefaultFTAs);
            EnableFTACheckOnFirstUse = ConfigUtils.GetBoolValue(localWins, "EnableFTACheckOnFirstUse", EnableFTACheckOnFirstUse);

            SuppressOpenOnNoApps = ConfigUtils.GetBoolValue(localWins, "SuppressOpenOnNoApps", SuppressOpenOnNoApps);
            LaunchSelfServiceOnStartup = ConfigUtils.GetBoolValue(localWins, "LaunchSelfServiceOnStartup", LaunchSelfServiceOnStartup);

            AllowOfflineUnsubscribe = ConfigUtils.GetBoolValue(localWins, "AllowOfflineUnsubscribe", AllowOfflineUnsubscribe);

            EnableFactoryReset = ConfigUtils.GetBoolValue(globalWins, "EnableFactoryReset", EnableFactoryReset);

            DisabledICAMethods = ConfigUtils.GetStringValue(localWins, "DisabledICAMethods", DisabledICAMethods, out fromTemp, true, true);

            DemoMode = ConfigUtils.GetBoolValue(localWins, "DemoMode", DemoMode);
            DisablePoll = ConfigUtils.GetBoolValue(localWins, "DisablePoll", DisablePoll);
            // The registry names Tracing and AuxTracing feed AutoTrace and AuxAutoTrace.
            AutoTrace = ConfigUtils.GetBoolValue(localWins, "Tracing", AutoTrace);
            AuxAutoTrace = ConfigUtils.GetBoolValue(localWins, "AuxTracing", AuxAutoTrace);

            // Factor in the desktop type to decide on whether to fetch icons + subscription
            EagerFetchIcons = ConfigUtils.GetBoolValue(localWins, "EagerFetchIcons", EagerFetchIcons);

            SquareOfRowsOfIcons = ConfigUtils.GetBoolValue(localWins, "SquareOfRowsOfIcons", SquareOfRowsOfIcons);

            // Process kiosk mode setings
            KioskMode = ConfigUtils.GetBoolValue(globalWins, "KioskMode", KioskMode);

            // Devs don't have to strictly set all the various flags, but it is recommended.
            // In future there will be more processing of this flag to ensure that the other flags conform to this type of flag's conditions
            // You will not want to read any individual flag's setting directly from future because
            // we will enfroce a cetral settings strategy to stop customer confusion
            SelfServiceMode = ConfigUtils.GetBoolValueWithSharedConfig(globalWins, sdkPaths, "selfServiceMode", SelfServiceMode);
            EnableSilentAuthForCloudStore = ConfigUtils.GetBoolValue(globalWins, "EnableSilentAuthForCloudStore", EnableSilentAuthForCloudStore);

            // Process setting for self service mode
            if (!SelfServiceMode)
            {
                // Each assignment uses !SelfServiceMode, which is true inside this block. So
                // HideSSPLaunch, HideEditStoresDialog and ShowRefresh become true and
                // ShowOpenReceiver false. The reads that follow use these as fallbacks and can
                // still override them. The two subscription flags are re-read later too, but
                // EagerFetchIcons was already read above and stays false for this pass.
                HideSSPLaunch = !SelfServiceMode;
                HideEditStoresDialog = !SelfServiceMode;
                ShowRefresh = !SelfServiceMode;
                ShowOpenReceiver = SelfServiceMode;
                DisableServerSideSubscription = true;
                DisableSubscription = true;
                EagerFetchIcons = false;
            }

            // Dazzle UI changes
            // UPGRADEISSUE: Receiver.exe config overrides Dazzle.exe shell.AdminConfig.ssp and shell.ssp
            HideSSPLaunch = ConfigUtils.GetBoolValue(globalWins, "HideSSPLaunch", HideSSPLaunch);
            HideEditStoresDialog = ConfigUtils.GetBoolValue(globalWins, "HideEditStoresDialog", HideEditStoresDialog);
            HideStoreMenu = ConfigUtils.GetBoolValue(globalWins, "HideStoreMenu", HideStoreMenu);
            ShowRefresh = ConfigUtils.GetBoolValue(globalWins, "ShowRefresh", ShowRefresh);
            ShowOpenReceiver = ConfigUtils.GetBoolValue(globalWins, "ShowOpenReceiver", ShowOpenReceiver);

            // The values AskURL, LearnURL and ShareURL fill help buttons 1 to 3.
            HelpButton1URL = ConfigUtils.GetStringValue(localWins, "AskURL", HelpButton1URL, out fromTemp, true, true);
            HelpButton2URL = ConfigUtils.GetStringValue(localWins, "LearnURL", HelpButton2URL, out fromTemp, true, true);
            HelpButton3URL = ConfigUtils.GetStringValue(localWins, "ShareURL", HelpButton3URL, out fromTemp, true, true);

            RefreshWebUIFirst = ConfigUtils.GetBoolValue(localWins, "RefreshWebUIFirst", RefreshWebUIFirst);

            // For consumer UI
            ShowApprovedAppDialog = ConfigUtils.GetBoolValue(localWins, "ShowApprovedAppDialog", ShowApprovedAppDialog);

            ShowDeniedAppDialog = ConfigUtils.GetBoolValue(localWins, "ShowDeniedAppDialog", ShowDeniedAppDialog);

            ShowUpdatedAppDialog = ConfigUtils.GetBoolValue(localWins, "ShowUpdatedAppDialog", ShowUpdatedAppDialog);

            // Anthem flags
            CommonStubDirectory = ConfigUtils.GetStringValue(localWins, "CommonStubDirectory", CommonStubDirectory, out fromTemp, true, true);
            CopyStubsFromCommonStubDirectory = ConfigUtils.GetBoolValue(localWins, "CopyStubsFromCommonStubDirectory", CopyStubsFromCommonStubDirectory);

            string value;
            // Each Demo* string is split on ';'. "a;b" gives two entries and an empty string gives
            // one empty entry, while an absent value leaves the previous list in place.
            value = ConfigUtils.GetStringValue(localWins, "DemoWorkflow", null, out fromTemp, true, true);
            if (value != null)
                DemoWorkflowResources = value.Split(';');
            value = ConfigUtils.GetStringValue(localWins, "DemoApproved", null, out fromTemp, true, true);
            if (value != null)
                DemoWorkflowApproved = value.Split(';');
            value = ConfigUtils.GetStringValue(localWins, "DemoRequired", null, out fromTemp, true, true);
            if (value != null)
                DemoWorkflowRequired = value.Split(';');
            value = ConfigUtils.GetStringValue(localWins, "DemoPending", null, out fromTemp, true, true);
            if (value != null)
                DemoWorkflowPending = value.Split(';');

            // Store and Local are read first because BatchFiles falls back to the store directory,
            // and Web falls back to a subfolder of the Local folder chosen here.
            AnthemStoreDirectory = ConfigUtils.GetStringValue(localWins, "Store", AnthemStoreDirectory, out fromTemp, true, true);
            SelfServiceAppDataFolder = ConfigUtils.GetStringValue(localWins, "Local", SelfServiceAppDataFolder, out fromTemp, true, true);
            BatchFileDir = ConfigUtils.GetStringValue(localWins, "BatchFiles", AnthemStoreDirectory, out fromTemp, true, true);
            // Install can replace the directory derived from the running executable; AppPickerProg
            // and DazzleIconPath are built from the resulting value.
            AnthemInstallDirectory = ConfigUtils.GetStringValue(localWins, "Install", AnthemInstallDirectory, out fromTemp, true, true);
            WebStoreDirectory = ConfigUtils.GetStringValue(localWins, "Web", Path.Combine(SelfServiceAppDataFolder, @"web"), out fromTemp, true, true);
            ExtensionDirectory = ConfigUtils.GetStringValue(localWins, "ExtensionDirectory", ExtensionDirectory, out fromTemp, true, true);

            FastConnectAPISupportEnabled = ConfigUtils.GetBoolValueWithSharedConfig(localWins, sdkPaths, "fastConnectAPISupportEnabled", FastConnectAPISupportEnabled);

            FallbackToExplictOnSSONFailure = ConfigUtils.GetBoolValue(localWins, "FallbackToExplictOnSSONFailure", FallbackToExplictOnSSONFailure);

            ReadConfigWithSharedConfigForAppProtection(globalOnly, sdkPaths);

            // Used to post different packages
            PackageDownloaderClass = ConfigUtils.GetStringValue(localWins, "PackageDownloaderClass", PackageDownloaderClass, out fromTemp, true, true);
            _SilentlyDownloadUpdatedPackages = ConfigUtils.GetBoolValue(localWins, "SilentlyDownloadUpdatedPackages", _SilentlyDownloadUpdatedPackages);

            // This setting needs to fall back on global setting of policy from XC 
            bool? tempStaleDeploy = ConfigUtils.GetOptionalBoolValue(localWins, "TreatOfflineAppsAsOnline", null);

            // When no LocalWins key sets TreatOfflineAppsAsOnline, a nonzero DWORD DisableDeploy
            // under HKLM\Software\Obrotro\Rade turns it on. This fallback only ever sets true, so
            // it never clears a true left by an earlier pass, and a DisableDeploy of another
            // registry type is ignored.
            if (tempStaleDeploy == null)
            {
                using (RegistryKey radeKey = Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\Rade"))
                {
                    if (radeKey != null)
                    {
                        object disableDeployPolicy = radeKey.GetValue("DisableDeploy", null);
                        if (disableDeployPolicy != null && disableDeployPolicy is int && (int)disableDeployPolicy != 0)
                            TreatOfflineAppsAsOnline = true;
                    }
                }
            }
            else
            {
                // An explicit value, true or false, overrides the Rade fallback.
                TreatOfflineAppsAsOnline = (bool)tempStaleDeploy;
            }

            ExtensionDownloadWebSitePrefix = ConfigUtils.GetStringValue(localWins, "ExtensionDownloadWebSite", ExtensionDownloadWebSitePrefix, out fromTemp, true, true);

            MigrateToNewStores = ConfigUtils.GetStringValue(localWins, "MigrateStores", MigrateToNewStores, out fromTemp, true, true);

            LaunchRadeViaRadFile = ConfigUtils.GetBoolValue(localWins, "LaunchRadeViaRadFile", LaunchRadeViaRadFile);
            RemoveRadFileOnLaunch = ConfigUtils.GetBoolValue(localWins, "RemoveRadFileOnLaunch", RemoveRadFileOnLaunch);
            LaunchViaRegKey = ConfigUtils.GetBoolValue(localWins, "LaunchViaRegKey", LaunchViaRegKey);

            // All of these TimeSpans go through GetTimeSpanValueAsMs, including value names
            // without an Ms suffix such as MaxLingerTimeOnStartup and RadeVanishDelayBeforeError.
            EffectSuspendTime = ConfigUtils.GetTimeSpanValueAsMs(localWins, "EffectSuspendTimeMs", EffectSuspendTime);
            RefreshInterval = ConfigUtils.GetTimeSpanValueAsMs(localWins, "RefreshMs", RefreshInterval);
            SuppressRefreshInterval = ConfigUtils.GetTimeSpanValueAsMs(localWins, "SuppressRefreshMs", SuppressRefreshInterval);

            InitialRefreshIntervalMin = ConfigUtils.GetTimeSpanValueAsMs(localWins, "InitialRefreshMinMs", InitialRefreshIntervalMin);
            InitialRefreshIntervalMax = ConfigUtils.GetTimeSpanValueAsMs(localWins, "InitialRefreshMaxMs", InitialRefreshIntervalMax);

            RefreshPauseWhenOpen = ConfigUtils.GetTimeSpanValueAsMs(localWins, "RefreshOnOpenDelayMs", RefreshPauseWhenOpen);
            BubbleSuppressPeriod = ConfigUtils.GetTimeSpanValueAsMs(localWins, "BubbleSupressMs", BubbleSuppressPeriod);
            ServerTimeoutShort = ConfigUtils.GetTimeSpanValueAsMs(localWins, "ServerTimeoutShortMs", ServerTimeoutShort);
            MaxLingerTimeOnStartup = ConfigUtils.GetTimeSpanValueAsMs(localWins, "MaxLingerTimeOnStartup", MaxLingerTimeOnStartup);
            ShellUpdateDelay = ConfigUtils.GetTimeSpanValueAsMs(localWins, "ShellUpdateDelayMs", ShellUpdateDelay);
            LaunchTimeout = ConfigUtils.GetTimeSpanValueAsMs(localWins, "LaunchTimeoutMs", LaunchTimeout);
            RadeVanishDelayBeforeError = ConfigUtils.GetTimeSpanValueAsMs(localWins, "RadeVanishDelayBeforeError", RadeVanishDelayBeforeError);
            RadeStaleDelayBeforeError = ConfigUtils.GetTimeSpanValueAsMs(localWins, "RadeStaleDelayBeforeError", RadeStaleDelayBeforeError);
            FTALoopPreventionTime = ConfigUtils.GetTimeSpanValueAsMs(localWins, "FTALoopPreventionTimeMs", FTALoopPreventionTime);
            DelayBetweenICALaunchs = ConfigUtils.GetTimeSpanValueAsMs(localWins, "DelayBetweenICALaunchsMs", DelayBetweenICALaunchs);
            StreamingLicenseInteractiveRefreshLwmDays = ConfigUtils.GetDwordValue(localWins, "StreamingLicenseInteractiveRefreshLwmDays", StreamingLicenseInteractiveRefreshLwmDays);
            WatchDogStartupDelay = ConfigUtils.GetTimeSpanValueAsMs(localWins, "WatchdogStartupDelayMs", WatchDogStartupDelay);
            WatchDogPollPeriod = ConfigUtils.GetTimeSpanValueAsMs(localWins, "WatchdogPollPeriodMs", WatchDogPollPeriod);
            // Converted to kilobytes for the read and back to bytes afterwards. The default of
            // 94,371,840 bytes is passed as 92,160, and a registry value of 204800 gives
            // 209,715,200 bytes; multiplying by 1024L keeps the product in long.
            WatchdogMaxPrivateMemory = ConfigUtils.GetDwordValue(localWins, "WatchdogMaxPrivateMemoryKb", (int)(WatchdogMaxPrivateMemory / 1024)) * 1024L;
            DualPluginPollPeriod = ConfigUtils.GetTimeSpanValueAsMs(localWins, "LingerOnExitMs", DualPluginPollPeriod);

            // The startup graphics-card result is ORed in, so when it is true, software rendering
            // is on regardless of the registry value.
            UseSoftwareOnlyRendering = ConfigUtils.GetBoolValue(localWins, "UseSoftwareOnlyRendering", UseSoftwareOnlyRendering) || IsSoftwareRenderingEnabledforGraphicsCard;
            DisableServerSideSubscription = ConfigUtils.GetBoolValue(localWins, "DisableServerSideSubscription", DisableServerSideSubscription);
            DisableSubscription = ConfigUtils.GetBoolValue(localWins, "DisableSubscription", DisableSubscription);

            ReportAllLaunches = ConfigUtils.GetBoolValue(localWins, "ReportAllLaunches", ReportAllLaunches);
            EnableProblemReporter = ConfigUtils.GetBoolValue(localWins, "EnableProblemReporter", EnableProblemReporter);

            DontWarnOfRemovedResources = ConfigUtils.GetBoolValue(localWins, "DontWarnOfRemovedResources", DontWarnOfRemovedResources);
            SilentlyUninstallRemovedResources = ConfigUtils.GetBoolValue(localWins, "SilentlyUninstallRemovedResources", SilentlyUninstallRemovedResources);

            DontShowDialog = ConfigUtils.GetBoolValue(localWins, "DontShowDialog", DontShowDialog);

            AskToRemoveResourcesOnLaunch = ConfigUtils.GetBoolValue(localWins, "AskToRemoveResourcesOnLaunch", AskToRemoveResourcesOnLaunch);
            SilentlyUninstallResourceWithNoStore = ConfigUtils.GetBoolValue(localWins, "SilentlyUninstallResourceWithNoStore", SilentlyUninstallResourceWithNoStore);

            TreatSysTrayLogOffAsVPNLogoff = ConfigUtils.GetBoolValue(localWins, "TreatSysTrayLogOffAsVPNLogoff", TreatSysTrayLogOffAsVPNLogoff);

            // An unknown culture name makes CultureInfo throw; the error is logged and Culture
            // keeps its previous value, as it does when the value is absent.
            string CultureString = ConfigUtils.GetStringValue(localWins, "Culture", null, out fromTemp, true, true);
            if (CultureString != null)
            {
                try
                {
                    Culture = new CultureInfo(CultureString);
                }
                catch (Exception e)
                {
                    Tracer.Misc.Error(e, "Failed.");
                }
            }

            HideMyAppsWithNoPlugin = ConfigUtils.GetBoolValue(localWins, "HideMyAppsWithNoPlugin", HideMyAppsWithNoPlugin);
            ShowOfflineAppsInStoreWithoutPlugin = ConfigUtils.GetBoolValue(localWins, "AlwaysShowOfflineApps", ShowOfflineAppsInStoreWithoutPlugin);

            // The ?? picks the current value when it is set. The derived default, such as the
            // store directory plus \Icons, is therefore used only while the field is still null,
            // which is the first pass.
            IconDirectory = ConfigUtils.GetStringValue(localWins, "IconDir", IconDirectory ?? AnthemStoreDirectory + @"\Icons", out fromTemp, true, true);
            ImageCacheDir = ConfigUtils.GetStringValue(localWins, "ImageCache", ImageCacheDir ?? SelfServiceAppDataFolder + @"\img", out fromTemp, true, true);
            RawCacheDir = ConfigUtils.GetStringValue(localWins, "RawImageCache", RawCacheDir ?? SelfServiceAppDataFolder + @"\rawimg", out fromTemp, true, true);
            CredSaveDir = ConfigUtils.GetStringValue(localWins, "CredSaveDir", CredSaveDir ?? SelfServiceAppDataFolder + @"\stores", out fromTemp, true, true);
            CacheDirectory = ConfigUtils.GetStringValue(localWins, "CacheDir", CacheDirectory ?? SelfServiceAppDataFolder, out fromTemp, true, true);
            AnthemUninstallProg = ConfigUtils.GetStringValue(localWins, "AnthemUninstall", AnthemUninstallProg ?? AnthemInstallDirectory + @"\SelfServiceUninstaller.exe", out fromTemp, true, true);
            AnthemTraceDirectory = ConfigUtils.GetStringValue(localWins, "TraceDir", AnthemTraceDirectory ?? SelfServiceAppDataFolder, out fromTemp, true, true);
            TempDirectory = ConfigUtils.GetStringValue(localWins, "Temp", TempDirectory ?? SelfServiceAppDataFolder + @"\Temp", out fromTemp, true, true);

            // Rebuilt on every pass from the final AnthemInstallDirectory.
            DazzleIconPath = AnthemInstallDirectory + @"\Receiver.ico";

            // WebView2Feature to enable Webviews to take edge chromium based browser as its engine. Flag default is true.
            EdgeChromiumEnabled = ldFeatureFlagHelper.isEdgeWebviewEnabled() && (ConfigUtils.IsEdgeWebViewRuntimeInstalled(global::Dazzle.BaseClassLibrary.Registry.LiveRegistry.Static.LocalMachine)
                || ConfigUtils.IsEdgeWebViewRuntimeInstalled(global::Dazzle.BaseClassLibrary.Registry.LiveRegistry.Static.CurrentUser));

            // Preferred Edge based on broweser edge channel selected in workspace settings Any, Beta, Development, Canary
            edgeRunTime = GetPreferredEdgeRunTime(ConfigUtils.GetStringValue(globalWins, "PreferredEdgeRunTime", "default", out fromTemp, true, true));

            // ClientInfoForSubscription is read twice: the LocalOnly read gives the user part and
            // the GlobalOnly read gives the host part.
            ClientInfoForSubscription_User = ConfigUtils.GetStringValue(localOnly, "ClientInfoForSubscription", ClientInfoForSubscription_User, out fromTemp, false, true);
            ClientInfoForSubscription_Host = ConfigUtils.GetStringValue(globalOnly, "ClientInfoForSubscription", ClientInfoForSubscription_Host, out fromTemp, false, true);

            BluestacksMode = ConfigUtils.GetStringValue(localWins, "BluestacksMode", BluestacksMode, out fromTemp, true, true);

            UseDesktopViewer = ConfigUtils.GetOptionalBoolValue(localWins, "UseDesktopViewer", UseDesktopViewer);

            // flag to indicate that the Configuration manager is enabled
            ConfigMgrSupportEnabled = ConfigUtils.GetBoolValue(localWins, "ConfigMgrSupportEnabled", ConfigMgrSupportEnabledDefault);

            ReportSubscribedAppsAsConfigMgrInstalled = ConfigUtils.GetBoolValue(localWins, "ReportSubscribedAppsAsConfigMgrInstalled", ReportSubscribedAppsAsConfigMgrInstalledDefault);

            // Read in GlobalWins order even though SetCurrentAccount writes only to HKCU, so a
            // policy or HKLM value takes precedence over the user's choice.
            CurrentAccount = ConfigUtils.GetStringValue(globalWins, RegistryCurrentAccount, CurrentAccount, out fromTemp, true, true);
            if (string.Equals(CurrentAccount, "AllAccount", StringComparison.OrdinalIgnoreCase))
                CurrentAccount = null; // By convention, "AllAccount" is represented by the null string.

            // Runs before the PwaSupport read below. Once DisabledBySelfService is set, here or by
            // DisableCloudFeature, that read is skipped on every later pass.
            if (EdgeChromiumEnabled == false)
            {
                // If WebView2 is not enabled don't launch apps in pwa mode.
                PwaSupport = PwaSupportCapability.DisabledBySelfService;
            }
            // The fallback mirrors the current state: it is true only while PwaSupport is Enabled.
            // An explicit registry value moves the state between Enabled and DisabledInReg.
            if (PwaSupport != PwaSupportCapability.DisabledBySelfService)
            {
                // All of acceleration must be enabled together
                PwaSupport = ConfigUtils.GetBoolValue(localWins, "PwaSupport", PwaSupport == PwaSupportCapability.Enabled) ? PwaSupportCapability.Enabled : PwaSupportCapability.DisabledInReg;
            }
            // This flag, ConnectionLeasingEnabled, ConfigAccountFromSelfService and
            // CustomPortalEnabled are computed after PwaSupport is final, and each one needs it to
            // be Enabled.
            AuthmanLiteSupported = ldFeatureFlagHelper.isAuthmanLiteEnabled() && (PwaSupport == PwaSupportCapability.Enabled);
            // This is a shared string. Hence using shared class for read
            AuthDialogDescription = CommonResource.AuthDialogDescription;
            // The constant fallbacks are in d.hh:mm:ss form: one day here and one hour for the
            // secondary validity.
            AMLPrimaryTokenValidity = ConfigUtils.GetStringValue(localWins, "AMLPrimaryTokenValidity", "1.00:00:00", out fromTemp, true, true);
            EdgeInspectEnabled = ConfigUtils.GetBoolValue(localWins, "EdgeInspectEnabled", false);
            WSUIFeatureBranch = ConfigUtils.GetStringValue(localWins, "WSUIFeatureBranch", String.Empty, out fromTemp, true, true);
            AMLSecondaryTokenValidity = ConfigUtils.GetStringValue(localWins, "AMLSecondaryTokenValidity", "0.01:00:00", out fromTemp, true, true);
            // Both the feature flag captured at startup and the shared config must allow storing;
            // the captured value is also the shared-config fallback.
            StoreAuthenticationTokens = ldTokenSavingValue && ConfigUtils.GetBoolValueWithSharedConfig(globalOnly, sdkPaths, "StoreAuthenticationTokens", ldTokenSavingValue);
            // The settings object is initialised here because the analytics queries on the next
            // lines use it.
            CtxSettings.GetSettings().Init(string.Empty);
            // Sentry is off if the analytics settings disable it or the crash reporter's own flag
            // does.
            SentrySupport = CtxSettings.GetSettings().IsAnalyticsEnabled(GalretiaSettingsConst.Analytics.Sentry) && !sentryCrashReporting.IsSentryFlagDisabled();
            //ThirdPartyTelemetryDisabled - This is the reverse of google analytics as flag is for capturing third party tools and all of them are bundled together by Google Analytics
            ThirdPartyTelemetryDisabled = !CtxSettings.GetSettings().IsAnalyticsEnabled(GalretiaSettingsConst.Analytics.GoogleAnalytics);
            HTTPFetch.Version = GALRIZOHelperObject.GetAppVersionForWindows();
            RemoteDebuggingPort = ConfigUtils.GetStringValue(localWins, "RemoteDebuggingPort", string.Empty, out fromTemp, true, true);
            ConnectionLeasingEnabled = ldFeatureFlagHelper.isConnectionLeaseEnabled() && (PwaSupport == PwaSupportCapability.Enabled);
            bBrowserCachingEnabled = ConfigUtils.IsBrowserCachingEnabled();
            AutomationSupport = ConfigUtils.GetBoolValue(localWins, "AutomationSupport", false);
            SendPublicIPAddress = ConfigUtils.GetBoolValue(localWins, "SendPublicIPAddress", true);
            AllowSSOForEdgeWebview = ConfigUtils.GetBoolValue(localWins, "AllowSSOForEdgeWebview", true);
            WebLogoffUrlSupport = ConfigUtils.GetBoolValue(localWins, "WebLogoffUrlSupport", true);

            // Built on AuthmanLiteSupported from above, so it also requires PwaSupport to be
            // Enabled.
            LongLivedTokenSupport = ldFeatureFlagHelper.isLongLivedTokenEnabled() && AuthmanLiteSupported;
            UserAgentController = ldFeatureFlagHelper.isUserAgentControllerEnabled();
            Version = GALRIZOHelperObject.GetAppVersionForWindows();
            ClientId = GALRIZOHelperObject.GetClientIdForWindows();
            // BranchName is filled by reference and then classified by substring. A name
            // containing release gives Production, otherwise a name containing master gives
            // Master, and anything else gives Development. A name containing both words gives
            // Production, because release is tested first.
            GALRIZOHelperObject.CheckIfInternalData(ref BranchName);
            if (BranchName.Contains("release"))
            {
                SentryEnv = "Production";
            }
            else if (BranchName.Contains("master"))
            {
                SentryEnv = "Master";
            }
            else
            {
                SentryEnv = "Development";
            }
            CustomUserAgent = ConfigUtils.GetStringValue(localWins, "CustomUserAgent", string.Empty, out fromTemp, true, true);
            ConfigAccountFromSelfService = ldFeatureFlagHelper.isConfigAccountFromSelfServiceEnabled() && (PwaSupport == PwaSupportCapability.Enabled);
            JumplistSupport = ldFeatureFlagHelper.isJumpListSupportEnabled();
            StartmenuActionsSupport = ldFeatureFlagHelper.isStartMenuActionsSupportEnabled();
            //skip reload now by default
            SkipReloadOnWindowOpen = ConfigUtils.GetBoolValue(localWins, "SkipReloadOnWindowOpen", true);
            AccountMigrationEnabled = ldFeatureFlagHelper.isAccountMigrationEnabled();
            InactivityTimeoutSupport = ConfigUtils.GetBoolValue(localWins, "InactivityTimeoutSupport", true);
            // Both operands are fields already computed above, so the non-short-circuit |
            // evaluates nothing extra.
            InitializeWebModules = AuthmanLiteSupported | ConfigAccountFromSelfService;
            ICAInMemoryEnabled = ldFeatureFlagHelper.isIcaFileInMemoryEnabled();
            CustomPortalEnabled = (PwaSupport == PwaSupportCapability.Enabled) &&
                                                ConfigUtils.GetBoolValue(localWins, "AllowCustomPortalConfig", false);
            EnableLocalAppDiscovery = ConfigUtils.GetBoolValueWithSharedConfig(globalOnly, sdkPaths, "enableLocalAppDiscovery", EnableLocalAppDiscovery);
            LocalAppWhitelist = ConfigUtils.GetStringValueWithSharedConfig(globalOnly, sdkPaths, "localAppWhitelist", LocalAppWhitelist, out fromLocal, out fromTemp, true, true);
            EnableUserManageLocalApps = ConfigUtils.GetBoolValueWithSharedConfig(globalOnly, sdkPaths, "enableUserManageLocalApps", EnableUserManageLocalApps);
            AppConfigStagingEnabled = ConfigUtils.IsAppConfigStagingEnabled();
            SilentAutoUpdateEnabled = ldFeatureFlagHelper.isSilentAutoUpdateEnabled();
            UseWorkspaceBrowserAsSystemBrowser = ldFeatureFlagHelper.UseWorkspaceBrowserAsSystemBrowser();
            WorkspaceBrowserSSOEnabled = ldFeatureFlagHelper.isWorkspaceBrowserSSOEnabled();
            PolicyDocVerificationEnabled = ldFeatureFlagHelper.isPolicyDocVerificationEnabled();
            MakeWorkBrowserEnabled = ldFeatureFlagHelper.isMakeWorkBrowserEnabled();
            IsLaunchCEBFromWSUIEnabled = ldFeatureFlagHelper.isLaunchCEBFromWSUIEnabled();
            OpenCWBOutsideGALRIZOEnabled = ldFeatureFlagHelper.isOpenCWBOutsideGALRIZOEnabled();
            SPAOnPremWithCEBEnabled = ldFeatureFlagHelper.isSPAOnPremWithCEBEnabled();
            // A per Anthem session flag only enabled when upgrading to custom webstore policy. A
            // Custom webstore policy Experience/Logout resets this flag to false.
            SignoutCustomPortalOnExit = ConfigUtils.GetBoolValueWithSharedConfig(globalWins, sdkPaths,
                                                                   "signoutCustomWebstoreOnExit",
                                                                   SignoutCustomPortalOnExit);
            // The mask is built from text. -9 in hexadecimal is fffffff7, trimming the leading f
            // characters leaves "7", and Convert.ToInt32 parses that as the decimal 7.
            // SelfServiceFlags is then ANDed with 7, which clears the 8 bit and every bit above
            // it, so the default 9 becomes 1.
            if (SignoutCustomPortalOnExit == true)
            {
                // Get the complement of the flag to be set in order to set it to zero.
                string mask = Convert.ToString(-9, 16);
                mask = mask.TrimStart(new char[] { 'f' });
                SelfServiceFlags &= Convert.ToInt32(mask);
            }
            SuppressCertSelectionPrompt = ConfigUtils.GetBoolValue(localWins, "SuppressCertSelectionPrompt", false);
            MaximiseWorkspaceWindow = ConfigUtils.GetBoolValueWithSharedConfig(globalWins, sdkPaths, "maximiseWorkspaceWindow", MaximiseWorkspaceWindow);
            IsNewLaunchExpEnabled = ldFeatureFlagHelper.isNewLaunchExpEnabled();
            // Needs both the feature flag and quickDesktopLaunchSupport in shared config, with
            // false as the fallback.
            IsQuickDesktopLaunchEnabled = ldFeatureFlagHelper.isQuickDesktopLaunchEnabled() && ConfigUtils.GetBoolValueWithSharedConfig(globalWins, sdkPaths, "quickDesktopLaunchSupport", false);
            IsNewLaunchExperienceForSFEnabled = ldFeatureFlagHelper.isNewLaunchExperienceForSFEnabled();
            IsQuickAccessWidgetUIEnabled = ConfigUtils.GetBoolValue(localWins, "QuickAccessWidgetUIEnabled", false);
            WorkspaceBrowserGACSEnabled = ldFeatureFlagHelper.isWorkspaceBrowserGACSEnabled();
            IsCompressedGroupEnabled = ldFeatureFlagHelper.isCompressedGroupsEnabled();
            IsDesktopShortcutsViaWSUIEnabled = ldFeatureFlagHelper.isDesktopShortcutsViaWSUIEnabled();
        }

        /// <summary>
        /// Case and surrounding spaces are ignored, so " Beta " gives Beta. The string default
        /// defers to the auto-update channel. Any unrecognised string, such as stable, gives
        /// Default without that lookup.
        /// </summary>
        private static PreferredEdgeRunTime GetPreferredEdgeRunTime(string preferRuntime)
        {
            const string PreferRuntimeDefault = "default";
            const string PreferRuntimeBeta = "beta";
            const string PreferRuntimeDev = "dev";
            const string PreferRuntimeCanary = "canary";

            string preferRuntimeLower = preferRuntime.ToLower().Trim();
            switch (preferRuntimeLower)
            {
                case PreferRuntimeDefault:
                    return GetPreferredEdgeRuntimeBasedOnAutoUpdateChannel();
                case PreferRuntimeBeta:
                    return PreferredEdgeRunTime.Beta;
                case PreferRuntimeDev:
                    return PreferredEdgeRunTime.Dev;
                case PreferRuntimeCanary:
                    return PreferredEdgeRunTime.Canary;
                default:
                    return PreferredEdgeRunTime.Default;
            }
        }

        /// <summary>
        /// Only a Dev or Canary auto-update channel changes the result, and both map to
        /// PreferredEdgeRunTime.Dev. A stored 4 gives Dev, while 1 or 2 give Default, as does a
        /// missing key or value.
        /// </summary>
        private static PreferredEdgeRunTime GetPreferredEdgeRuntimeBasedOnAutoUpdateChannel()
        {
            PreferredEdgeRunTime preferredEdgeRunTime = PreferredEdgeRunTime.Default;
            using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(RegistryAutoUpdateChannelKey))
            {
                if (key != null)
                {
                    string? channelValue = key.GetValue(RegistryAutoUpdateChannelValue)?.ToString();
                    if (channelValue != null)
                    {
                        // int.Parse throws on a non-numeric string. The exception passes through
                        // ReadConfigWithSharedConfig to ReInit's handler, so the settings read
                        // after edgeRunTime keep their values from the previous pass.
                        UpdaterChannel autoUpdateChannel = (UpdaterChannel)int.Parse(channelValue);
                        if (autoUpdateChannel == UpdaterChannel.Dev || autoUpdateChannel == UpdaterChannel.Canary)
                        {
                            preferredEdgeRunTime = PreferredEdgeRunTime.Dev;
                        }
                    }
                }
            }
            return preferredEdgeRunTime;
        }

        /// <summary>
        /// Refresh Workspace control WhenReconnectMode registry value, this value is being used WhenResumeReconnectAllSessions()
        /// This value is modified in GALRIZOConfigManager.cs in case of migration from old GALRIZO to new when "WSCReconnectModeUser" 
        /// value is set during migration.
        /// </summary>
        public static void RefreshWorkspaceControlReconnectMode()
        {
            // Rereads only the reconnect mode, using a RegKeys instance that is disposed at the
            // end. Here the user mode is read from the registry in LocalWins order, whereas ReInit
            // reads it through shared config in GlobalWins order. The reconnection prompt flag is
            // not recomputed.
            using (RegKeys rk = new RegKeys())
            {
                string reconnectValue = ((int)WorkspaceControlReconnectMode).ToString();
                bool fromtemp = false;
                reconnectValue = ConfigUtils.GetStringValue(rk.GlobalWins, "WSCReconnectMode", reconnectValue,
                                                                out fromtemp, true, true);
                reconnectValue = ConfigUtils.GetStringValue(rk.LocalWins, "WSCReconnectModeUser",
                                                               reconnectValue, out fromtemp, true, true);
                // As in ReInit, a non-numeric string throws FormatException, but no handler in
                // this method catches it.
                WorkspaceControlReconnectMode = (WhenToReconnectEnum)Convert.ToInt32(reconnectValue);
            }
        }

        /// <summary>
        /// Set only by ReInit, from ConfigUtils.IsHttpAllowed.
        /// </summary>
        public static bool IsHttpAllowed { get; private set; }

        /// <summary>
        /// Returns false both for null, which means never configured, and for an explicit false.
        /// </summary>
        public static bool PreLaunchIsEnabled
        {
            get
            {
                bool? temp = EnablePrelaunch;
                return (temp.HasValue && (temp.Value == true));
            }
        }

        /// <summary>
        /// Reads the runner path from HKLM on demand, expands environment variables in it and
        /// caches the result. A missing value or a registry error leaves the cache null, so the
        /// next get tries again.
        /// </summary>
        public static string AnthemXenClientRunner
        {
            get
            {
                if (_AnthemXenClientRunner == null)
                {
                    string AnthemXenClientRunnerTemp;
                    try
                    {
                        AnthemXenClientRunnerTemp = (string)Registry.GetValue(XenClientRegKey, XenClientRegValueName, null);
                    }
                    catch (Exception)
                    {
                        AnthemXenClientRunnerTemp = null;
                    }
                    if (AnthemXenClientRunnerTemp != null)
                        AnthemXenClientRunnerTemp = Utils.ExpandEnvironmentVariables(AnthemXenClientRunnerTemp);
                    _AnthemXenClientRunner = AnthemXenClientRunnerTemp;
                }
                return _AnthemXenClientRunner;
            }
        }

        /// <summary>
        /// Reads EnableExtendedCommandLine from the HKLM product key on each get. False is the
        /// fallback and also the result of any exception.
        /// </summary>
        public static bool AllowExtendedCommandLine
        {
            get
            {
                bool allowExtendedCommandLine = false;
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\Dazzle", false))
                    {
                        return ConfigUtils.GetBoolValue(new CachedRegistryKey[] { new CachedRegistryKey(key) },
                                                        "EnableExtendedCommandLine", allowExtendedCommandLine);
                    }
                }
                catch (Exception)
                {
                    return allowExtendedCommandLine;
                }
            }
        }

        /// <summary>
        /// Updates the in-memory account first, then persists it under HKCU. A null account with at
        /// least one provider is written as AllAccount, which ReInit maps back to null. A null
        /// account with zero providers reaches SetValue as null, which RegistryKey.SetValue
        /// rejects; the exception is logged and the in-memory value stays.
        /// </summary>
        public static void SetCurrentAccount(string account, int providerCount)
        {
            try
            {
                CurrentAccount = account;
                using (RegistryKey keyCU = Registry.CurrentUser.OpenSubKey(AnthemGlobalRegKey, true))
                {
                    // Keys are stored under HKCU, so this should always be non null, unless we don't have disk space, registry is full, some other error, thus we don't check.
                    if (keyCU != null)
                    {
                        if ((account == null) && (providerCount > 0))
                            account = "AllAccount";
                        keyCU.SetValue(RegistryCurrentAccount, account, RegistryValueKind.String);
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Misc.Error(e, "Failed to edit registry");
            }
        }

        #region COM

        const string radeFtaKey = "RadeDocument";
        const string rcoClsid = "{4384F3C5-4A9E-4E81-9AAE-4251C2813861}";

        const string standardRadePath = @"\Obrotro\Streaming Client\";

        private static string _ObrotroRadeProg;
        private static bool CheckForRadeProgNextTimeNeeded = true;
        /// <summary>
        /// Re-arms the one-shot guards. The next get of ObrotroRadeProg or ObrotroRadePnaDll
        /// searches again if its path is still null, and ObrotroICAPath searches again while no
        /// launch method is known. Paths already found are not searched again.
        /// </summary>
        public static void CheckForInstalledComponentsWhenNeeded()
        {
            CheckForRadeProgNextTimeNeeded = true;
            CheckForRadeDLLNextTimeNeeded = true;
            CheckForIcaNextTimeNeeded = true;
        }
        /// <summary>
        /// Searches at most once per guard reset. A null result stays null until
        /// CheckForInstalledComponentsWhenNeeded re-arms the search.
        /// </summary>
        public static string ObrotroRadeProg
        {
            get
            {
                if ((_ObrotroRadeProg == null) && CheckForRadeProgNextTimeNeeded)
                {
                    _ObrotroRadeProg = ObrotroClientInterop.FindComponentPath("{DB784F69-576A-42CC-9096-651E3CC305EB}", "RadeRun.exe", rcoClsid, standardRadePath, radeFtaKey, true);
                    CheckForRadeProgNextTimeNeeded = false;
                }

                return _ObrotroRadeProg;
            }
        }

        private static string _ObrotroRadePnaDll = null;
        private static bool CheckForRadeDLLNextTimeNeeded = true;
        /// <summary>
        /// Same one-shot search as ObrotroRadeProg, for a different component and file, with false
        /// instead of true as the last argument.
        /// </summary>
        public static string ObrotroRadePnaDll
        {
            get
            {
                if ((_ObrotroRadePnaDll == null) && CheckForRadeDLLNextTimeNeeded)
                {
                    _ObrotroRadePnaDll = ObrotroClientInterop.FindComponentPath("{4F135852-82E5-4E4F-84B6-BCD891CE731C}", "radepna.dll", rcoClsid, standardRadePath, radeFtaKey, false);
                    CheckForRadeDLLNextTimeNeeded = false;
                }
                return _ObrotroRadePnaDll;
            }
        }

        /// <summary>
        /// App protection DLL path
        /// </summary>
        private static string _AppProtectionDll = null;
        /// <summary>
        /// Only a non-null path is cached. With no guard flag, a failed search is repeated on every
        /// get.
        /// </summary>
        public static string AppProtectionPath
        {
            get
            {
                if (_AppProtectionDll == null)
                {
                    _AppProtectionDll = ObrotroClientInterop.FindComponentPath("{24e00ed1-6308-40ef-880a-4c0cabffca05}", "epclient32.dll");
                }
                return _AppProtectionDll;
            }
        }

        /// <summary>
        /// App protection extension DLL path
        /// </summary>
        private static string _AppProtectionAdvanceDll = null;
        /// <summary>
        /// The backing field is only read here and the search result is not stored, so each get
        /// performs the component search again.
        /// </summary>
        public static string AppProtectionAdvancePath
        {
            get
            {
                return _AppProtectionAdvanceDll ?? ObrotroClientInterop.FindComponentPath("{BFEA4BB6-975A-4256-84AE-68580B47F0FD}", "sfclient32.dll");
            }
        }

        /// <summary>
        /// Runs discovery on every get while the method is still None, and that run also refreshes
        /// ObrotroICAPath. ObrotroICAPath's own getter searches only once per guard reset.
        /// </summary>
        public static ICALaunchMethod ICALaunchMethod
        {
            get
            {
                if (_icaLaunchMethod == ICALaunchMethod.None)
                {
                    ObrotroClientInterop.DiscoverICALaunchMethod(out _ObrotroICAPath, out _icaLaunchMethod);
                }
                return _icaLaunchMethod;
            }
        }
        private static bool CheckForIcaNextTimeNeeded = true;
        public static string ObrotroICAPath
        {
            get
            {
                if ((_icaLaunchMethod == ICALaunchMethod.None) && CheckForIcaNextTimeNeeded)
                {
                    ObrotroClientInterop.DiscoverICALaunchMethod(out _ObrotroICAPath, out _icaLaunchMethod);
                    CheckForIcaNextTimeNeeded = false;
                }
                return _ObrotroICAPath;
            }
        }

        /// <summary>
        /// Looks up the htmlfile open command in HKEY_CLASSES_ROOT, then in the Wow6432Node copy,
        /// and keeps the first token of the command. It returns that path only if the file exists;
        /// File.Exists returns false for null, so a missing command also yields null.
        /// </summary>
        public static string WebBrowser
        {
            get
            {
                string browser = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_CLASSES_ROOT\htmlfile\shell\open\command", null, null);
                if (browser == null)
                {
                    browser = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_CLASSES_ROOT\Wow6432Node\htmlfile\shell\open\command", null, null);
                }
                if (browser != null)
                {
                    browser = Utils.Tokenize(browser)[0];
                }
                if (!File.Exists(browser))
                {
                    browser = null;
                }

                return browser;
            }
        }

        #endregion COM

        /// <summary>
        /// The setter updates the field and writes the bool's text, True or False, to the HKCU
        /// product key. If that key is missing, the null key throws, the error is logged and only
        /// the field is changed. ReInit reads the same value name back with GetBoolValue.
        /// </summary>
        public static bool SilentlyDownloadUpdatedPackages
        {
            get { return _SilentlyDownloadUpdatedPackages; }
            set
            {
                _SilentlyDownloadUpdatedPackages = value;
                try
                {
                    using (RegistryKey userKeyR = Registry.CurrentUser.OpenSubKey(AnthemGlobalRegKey, true))
                    {
                        userKeyR.SetValue("SilentlyDownloadUpdatedPackages", value.ToString());
                    }
                }
                catch (Exception e)
                {
                    Tracer.Misc.Error(e, "Setting SilentyDownloadUpdatedPackages");
                }
            }
        }

        /// <summary>
        /// The current user's Start menu Programs folder, read again on each get.
        /// </summary>
        public static string PlayListBase
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Programs);
            }
        }

        #region InteractiveAppLaunchMethods

        /// <summary>
        /// Set by ReadConfigWithSharedConfigForAppProtection, which is reached from both ReInit and
        /// ReInitAppConfigFlags.
        /// </summary>
        public static bool AntiScreenCaptureEnabled { get; set; } = false;

        public static bool AntiKeyLoggingEnabled { get; set; } = false;

        //Determine if the provided store has been admin configured at install time
        public static bool IsStoreAdminConfiguredAtInstall(string storename, Uri configUri)
        {
            // Returns true only when an install-time STORE entry under HKLM is valid, has exactly
            // this name (compared case-sensitively), and has a URL whose Uri equals configUri
            // under Uri's own comparison. A URL that fails to parse leaves uri null, which matches
            // only a null configUri. Any exception yields false.
            using (RegistryKey keyCU = Registry.LocalMachine.OpenSubKey(RegistrySitesKey))
            {
                try
                {

                    if (keyCU == null)
                    {
                        return false;
                    }
                    foreach (string value in ReadInstallTimeStoreConfig(keyCU).Values)
                    {
                        CommandLineStoreConfig commandLineStoreConfig = new CommandLineStoreConfig(value);
                        if (commandLineStoreConfig.IsValid)
                        {
                            Uri uri = null;
                            try
                            {
                                uri = new Uri(commandLineStoreConfig.Url);
                            }
                            catch (Exception)
                            {
                            }
                            if ((storename == commandLineStoreConfig.Name) && (uri == configUri))
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }


        /// <summary>
        /// Collects the values STORE0 through STORE9 that are present and non-empty, keyed by value
        /// name; if only STORE0 and STORE3 are set, the result has those two keys. A non-string
        /// value throws on the cast, which is logged, and the entries gathered so far are returned.
        /// A null key gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> ReadInstallTimeStoreConfig(RegistryKey key)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {

                if (key != null)
                {
                    for (int index = 0; index <= 9; index++)
                    {
                        string value = RegistryStorePrefixValueName + index.ToString();
                        string stringValue = (string)key.GetValue(value, "");
                        if (stringValue != "")
                        {
                            result.Add(value, stringValue);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Misc.Error(e, "ReadInstallTimeStoreConfig");
            }
            return result;
        }


        // Use of this flag should be limited to adjusting user feedback. Changes to
        // establish security or stability should not depend on this flag.
        public static bool DebugMode
        {
            get { return false; }
        }

        /// <summary>
        /// Maps the current culture to a language code. A supported two-letter prefix is returned
        /// as is, so fr-CA gives fr. zh-Hans or zh-CN names give zh-CN, and zh-Hant or zh-TW names
        /// give zh-TW. Everything else, including the invariant culture's empty name, gives en.
        /// </summary>
        public static string Locale
        {
            get
            {
                string locale = CultureInfo.CurrentCulture.Name;
                string languageCode = locale.Split('-')[0];
                string[] supportedLanguages = { "da", "de", "en", "es", "fr", "it", "ja", "ko", "nl", "pt", "ru", "sv" };
                // Default language (for non-supported languages)
                if (!supportedLanguages.Contains(languageCode))
                {
                    if (locale.StartsWith("zh-Hans", StringComparison.OrdinalIgnoreCase) ||
                        locale.StartsWith("zh-CN", StringComparison.OrdinalIgnoreCase))
                        languageCode = "zh-CN";
                    else if (locale.StartsWith("zh-Hant", StringComparison.OrdinalIgnoreCase) ||
                             locale.StartsWith("zh-TW", StringComparison.OrdinalIgnoreCase))
                        languageCode = "zh-TW";
                    else
                        languageCode = "en";
                }
                return languageCode;
            }
        }

        #endregion InteractiveAppLaunchMethods
    }
}
