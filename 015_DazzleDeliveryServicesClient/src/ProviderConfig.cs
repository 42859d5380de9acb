using System;

using Newtonsoft.Json.Linq;

using Dazzle.Model;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Registry;


namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// The ProviderConfig class represents a configuration that may be used to contact a Provider
    /// (aka A/G Farm, Access Gateway Farm, SF-based site, etc..)
    /// </summary>
    public class ProviderConfig : IProviderConfig
    {
        /// <summary>
        /// In-memory configuration: every property is a plain auto-property and nothing is
        /// persisted.
        /// </summary>
        public ProviderConfig()
        {
        }

        #region IProvider Configuration Properties
        /// <summary>
        /// Represents whether store has been configured by administrator or not
        /// </summary>
        public string ConfiguredByAdministrator { get; set; }

        /// <summary>
        /// URL To the configuration.  For a PNA configuration, this Url is Discovery Service URL.
        /// </summary>
        public string ConfigUrl { get; set; }

        /// <summary>
        /// Represents the source address for the configuration.  For example, this could be an email address or IP address.
        /// </summary>
        public string SourceAddress { get; set; }

        /// <summary>
        /// Represents whether the configuration as been discovered by email or not.
        /// </summary>
        public bool IsDiscoveredByEmail { get; set; }

        /// <summary>
        /// URL used to access, aka Session services
        /// </summary>
        public string SessionUrl { get; set; }

        /// <summary>
        /// URL used to access resources
        /// </summary>
        public string ResourcesUrl { get; set; }

        /// <summary>
        /// URL used to access web store, typically only used when browsing PNA type configurations.
        /// </summary>
        public string WebStoreUrl { get; set; }

        /// <summary>
        /// URL used to access cookies
        /// </summary>
        public string GetCookiesUrl { get; set; }

        /// <summary>
        /// URL used to validate tokens
        /// </summary>
        public string TokenValidationUrl { set; get; }

        /// <summary>
        /// Value of https://{FQDN}/Obrotro/Authentication/TokenService, optional parameter. Gets returned with disocvery response if auth service is configured on server
        /// </summary>
        public string TokenServiceUrl { set; get; }

        public string AuthEndpointUrl { get; set; }

        public string TrampolineServiceEndpointUrl { get; set; }

        public string DeviceManagementEndpointsService { get; set; }

        public string DeviceManagementUrl { get; set; }

        public string ApplicationDeregistrationUrl { get; set; }

        public string PushEventsEndpointsService { get; set; }

        public string PushEventsRegistrationEndpoint { get; set; }

        public string PushEventsDeregistrationEndpoint { get; set; }

        public string MicroappsEndpointsService { get; set; }

        public string ZTNAEndpointsService { get; set; }

        /// <summary>
        ///  To store the settings Name given by user while confgiuring NSAccess SaaS URL
        /// </summary>
        public string Description { get; set; }

        public StoreConfigurationStatus StoreConfigurationStatus { get; set; }

        public string ServiceRecordID { get; set; }

        /// <summary>
        /// Different from SourceAddress - this is the username provided in the auth header, not from email.
        /// </summary>
        public string UserName { get; set; }

        public string CustomerId { get; set; }

        public string StoreGuid { get; set; }

        public string UserGuid { get; set; }

        public string DisplayName { get; set; }

        public string ConnectionId { get; set; }

        /// <summary>
        /// Store enabled/disabled value. by default set to true
        /// </summary>
        public bool EnabledByAdmin { get; set; }

        /// <summary>
        /// User can override the store configuration. This property is applicable when roaming is ON.
        /// </summary>
        public bool? EnabledUserOverride { get; set; }

        /// <summary>
        /// Store Friendly name. User can change the store name. This property is applicable when roaming is ON.
        /// </summary>
        public string FriendlyName { get; set; }

        ///<summary>
        ///This property is used to set store url for analytics. This is used to report analytics events to cloud analytics service.
        ///</summary>
        public string AnalyticsServiceStoreUrl { get; set; }

        /// <summary>
        /// Unique identifier
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Proxy configuration url
        /// </summary>
        public string NgsPolicyUrl { get; set; }

        /// <summary>
        /// Proxy configuration secure url
        /// </summary>
        public string NgsPolicyUrlSecure { get; set; }

        /// <summary>
        /// Public certificate url.
        /// </summary>
        public string NgsPublicCertUrl { get; set; }

        /// <summary>
        /// Secure Browser Policy url.
        /// </summary>
        public string SecureBrowserPolicyUrl { get; set; }

        public bool? IsCloudAccount { get; set; }

        /// <summary>
        /// AZure SignalR service endpoint url
        /// </summary>
        public string AzureSignalRServiceEndPoint { get; set; }

        /// <summary>
        /// Signalr hub connection url
        /// </summary>
        public string SignalRHubConnectionEndPoint { get; set; }

        /// <summary>
        /// Leasing request URL [ldc/properties]
        /// </summary>
        public string Lease_PropertiesUrl { get; set; }

        /// <summary>
        /// Cahced version of the set of all properties from Leasing Service
        /// </summary>
        public string Lease_CachedProperties
        {
            get { return _leaseCachedProperties; }
            set
            {
                _leaseCachedProperties = value;
                Lease_CachedPropertiesLastUpdated = DateTime.Now;
            }
        }

        private string _leaseCachedProperties;

        /// <summary>
        /// The setter is private and is assigned whenever Lease_CachedProperties is set.
        /// </summary>
        public DateTime Lease_CachedPropertiesLastUpdated { get; private set; }

        /// <summary>
        /// Home URL for Leasing Sync
        /// </summary>
        public string Lease_CallHomeURL { get; set; }

        /// <summary>
        /// Value of the base url for leasing/properties request : https://{FQDN}/leasingQuery/
        /// </summary>
        public string LeasingEndpointsService { get; set; }

        /// <summary>
        /// Value of the base url for leasing/sync request : https://{FQDN}/leasingSync
        /// </summary>
        public string LeasingSyncEndpointsService { get; set; }

        /// <summary>
        /// Value of the URL for leaseSync/GetRootMetadata request : https://{FQDN}/get.subscribedContents.xml
        /// </summary>
        public string LeaseSync_GetRootMetadataUrl { get; set; }

        /// <summary>
        /// url for get file request
        /// </summary>
        public string LeaseSync_GetFileUrl { get; set; }

        /// <summary>
        /// Value of the base url for leasing/GetChildrenMetadata request 
        /// </summary>
        public string LeaseSync_GetChildrenMetadataUrl { get; set; }

        #endregion IProvider Configuration Properties

        /// <summary>
        /// This method is not implemeneted for store config
        /// </summary>
        public string GetProperty(string propName)
        {
            // This is only for handling properties from Account XML hence not required
            return string.Empty;
        }

        /// <summary>
        /// This method is not implemeneted for store config
        /// </summary>
        public void UpdateProperties(string propName, string propValue)
        {
            // This is only for handling properties from Account XML hence not required
        }

        /// <summary>
        /// The values below are only held in memory, unlike the registry-backed variant, which
        /// writes each one as it is assigned.
        /// </summary>
        public String WSMigrationStatus { get; set; }

        public uint MigrationSkipCount { get; set; }

        public String WSMigrationUrl { get; set; }

        /// <summary>
        /// IdpClientConfiguration - see DS service for format
        /// </summary>
        public JObject IdpClientConfig { get; set; }

        /// <summary>
        /// This property stores whether user has disabled desktop shortcuts. Currenly applicable for SaaS and NSVPX 
        /// when SaaS or NSVPX determines desktop shortcuts over admin settings.
        /// </summary>
        public bool UserEnabledDesktopShortcuts { get; set; }

    }
}
