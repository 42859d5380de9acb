/*
 * Contract for one store as the rest of the program sees it. Identity and configuration sit in
 * settable properties, and the registry settings come through Settings. Resources are fetched by
 * RefreshResources and kept with CacheResourceList. The remaining methods talk to the store's
 * services: tokens, cookies, lease and call-home data, and session reconnect, disconnect and
 * logoff. The interface is IDisposable, so whoever drops a provider has Dispose to call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Obrotro.Workspace.Client.SDK;

namespace Dazzle.Model
{
    /// <summary>
    /// A store: its settings and persisted state, its resource list and refresh, its sessions and
    /// the calls the program makes to it. ProviderBase implements the shared part.
    /// </summary>
    public interface IProvider : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// ID is the part of every RID of this store's resources before the backslash.
        /// </summary>
        string ID { get; }
        string FriendlyName { get; set; }
        string Description { get; set; }
        string ServiceRecordId { get; set; }
        string UserName { get; set; }
        string UserGuid { get; set; }
        string StoreGuid { get; set; }
        string ConfigURL { get; set; }
        string SourceAddress { get; set; }
        bool IsDiscoveredByEmail { get; set; }
        bool EnabledByAdmin { get; set; }
        bool? EnabledUserOverride { get; set; }
        /// <summary>
        /// Enabled has no setter, unlike EnabledByAdmin and EnabledUserOverride; the implementation
        /// computes it.
        /// </summary>
        bool Enabled { get; }
        string ConfiguredByAdministator { get; set; }
        bool UserEnabledDesktopShortcuts { get; set; }
        IProviderFactory Factory { get; }
        IProviderSettings Settings { get; }
        StoreType StoreType { get; }
        StoreConfigurationStatus StoreConfigurationStatus { get; set; }
        ObservableCollection<string> Categories { get; }
        LastRefreshStatus LastRefreshStatus { get; set; }
        DateTime LastRefreshTime { get; set; }
        DateTime LastActiveTime { get; set; }
        double LastLoginTimeForCloud { get; set; }
        bool LastEnemerationWasPartial { get; }
        bool SupportsSubscription { get; }
        bool ChangeInAuthDomainObserved { get; set; }
        bool OfflineWebStoreReady { get; set; }
        bool TryOfflineClicked { get; set; }
        bool IsTryOfflineVisible { get; set; }
        bool IsPreviousLogoutExplicit { get; set; }
        DateTime Lease_LastCallHomeTime { get; set; }
        string IsSubProviderOf { get; set; }
        string EndpointKeyId { get; set; }
        string OnlineStatus { get; set; }
        string Lease_LastLeaseSyncStatus { get; set; }
        /// <summary>
        /// These handler slots are settable properties, not events, so an assignment replaces any
        /// handler already there; the same holds for OnSuccessfulStoreDiscovery and
        /// CommsErrorReceived.
        /// </summary>
        EventHandler<InActivityLogOffStoreArgs> InactivityLogOffOnStartCompleted { get; set; }
        bool IsDeleting { get; }
        string LastClSyncCycleCompletedStatus { get; set; }
        string Lease_ToBeDownloadedInLastCLSync { get; set; }
        string Lease_DownloadedInLastCLSync { get; set; }
        WSMigrationState WSMigrationStatus { get; set; }
        string WSMigrationUrl { get; set; }
        EventHandler OnSuccessfulStoreDiscovery { get; set; }
        EventHandler<CommsError> CommsErrorReceived { get; set; }

        /// <summary>
        /// local is the caller's list of known resources. intent says why the refresh runs, and
        /// UserIntentUtils.IsForeground tells whether a user is waiting on it.
        /// </summary>
        bool RefreshResources(IList<IResource> local, RefreshMode networkMode, bool allowCredUi, Action actionOnNetwork, UserIntent intent);
        void CacheResourceList(bool overrideIfAlreadyExists, IEnumerable<IResource> resources);
        void Reset(bool clearPersistentCaches);
        void Delete();
        IProvider MergeChanges(IProvider newVersion);
        string GetZTNAEndpointsService();
        /// <summary>
        /// The messages are passed by ref, so the callee may modify or replace the caller's
        /// variable and the caller sees the result. waitingUserLogin on SendCemInformation defaults
        /// to false.
        /// </summary>
        void SendShareFileInformation(ref STFMessage sfmsg);
        void SendLoggedInUserInformation(ref STFMessage sfmsg);
        void SendCemInformation(ref STFMessage sfmsg, string primaryStoreId, bool waitingUserLogin = false);
        void FillZTNAInformation(ref SsoIPCMessage sMsg);
        void SendSaasContextInformation(ref CBMessage sfmsg, string storeId, bool allowCredUI);
        void FlushCredentials(bool keepUsername);
        void ChangeDeliveryServiceSetForCloudStores();
        /// <summary>
        /// discoveryDoc is passed by ref, so a newer document can be handed back in the caller's
        /// variable.
        /// </summary>
        bool CheckForUpdatedDiscoveryDocument(ref string discoveryDoc, bool allowCredUi);
        void UpdateProviderConfiguration(IDictionary<string, string> discoveryJson, IDictionary<string, string> roamingAccountsJson, JToken idpClientConfig);
        void NotifyAboutAuthDomainChange(bool isAuthDomainChanged = true);
        bool? IsCloudAccount();
        bool isPrimaryStore();
        string GetProperty(string name);
        UserInfo GetUserInfo(bool allowCredUi);
        bool GetWebCookies(bool allowCredUi);
        bool IsLoggedOnToAuthService(string authTokenServiceUrl);
        string GetAnalyticsServiceTokenInfo(bool allowCredUi);
        Uri GetStoreURL();
        Uri GetAnalyticsStoreURL();
        Uri GetNgsPolicyURL();
        Uri GetSecureBrowserPolicyUrl();
        string GetNgsCookieFromEndPoints(bool allowCredUi, string ngsEndPointUrl);
        HashSet<string> GetIdpDomains();
        NetworkLocation NetworkLocation { get; set; }
        string GetAuthEndpointUrl();
        string GetTokenServiceUrl();
        void SetSaasContextInformation(string authDomain, string ngsPolicyUrl, string storeId, string ssourl, string url);
        /// <summary>
        /// Both return tasks, so callers await the string dictionary result.
        /// </summary>
        Task<Dictionary<string, string>> SendAndReceiveAsync(bool allowCredUi, Uri requestUri, Dictionary<string, string> packedHeaders, string data, string method, string saveasfile);
        Task<Dictionary<string, string>> SendAndReceiveAsyncWithToken(bool allowCredUi, Uri requestUri, Dictionary<string, string> packedHeaders, string data, string method, string saveasfile);
        CallHomeResponseState GetCallHomeResponse(bool allowCredUi, string jsonPayload, int minimumFrequencyInMinutes, bool isSilentLogin = false);
        /// <summary>
        /// cachedOnly defaults to false. The response wraps a LeasePropertiesModel under
        /// properties.
        /// </summary>
        LeasePropertiesResponseModel GetLeasePropertiesResponse(bool allowCredUi, int minimumFrequencyInHours, bool cachedOnly = false);
        void RefreshLeaseEndpoints(bool allowCredUi);
        /// <summary>
        /// Show and UpdateLaunchBox are optional callbacks that default to null. The outcome comes
        /// back as a ReconnectStatus.
        /// </summary>
        ReconnectStatus ReconnectUserSessions(bool allowCredUI, string internalName,
            Func<string, string, string, string, bool?, uint> Show = null,
            Action<uint, string, uint, string> UpdateLaunchBox = null, bool isBackgroundSilentLaunch = false);
        bool DisconnectAllUserSessions();
        /// <summary>
        /// The disconnect and logoff calls return bool, and domain here defaults to an empty
        /// string.
        /// </summary>
        bool DisconnectUserSessions(string username, string domain = "");
        bool LogoffUserSessions();
    }
}
