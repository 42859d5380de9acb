namespace Dazzle.DeliveryServicesClient
{

    using System;

    using Dazzle.BaseClassLibrary.Xml;
    using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
    using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
    using Dazzle.Model;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Configuration for a connection to a delivery services based store.
    /// </summary>
    public interface IProviderConfig
    {
        #region Properties (27) 
        string ConfiguredByAdministrator { get; set; }
        string ConfigUrl { get; set; }
        string SourceAddress { get; set; }
        bool IsDiscoveredByEmail { get; set; }
        string SessionUrl { get; set; }
        string ResourcesUrl { get; set; }
        string WebStoreUrl { get; set; }
        string GetCookiesUrl { get; set; }
        string Description { get; set; }
        string TokenValidationUrl { get; set; }
        string TokenServiceUrl { get; set; }
        string AuthEndpointUrl { get; set; }
        string TrampolineServiceEndpointUrl { get; set; }
        string DeviceManagementEndpointsService { get; set; }
        string DeviceManagementUrl { get; set; }
        string ApplicationDeregistrationUrl { get; set; }
        string PushEventsEndpointsService { get; set; }
        string PushEventsRegistrationEndpoint { get; set; }
        string PushEventsDeregistrationEndpoint { get; set; }
        string AzureSignalRServiceEndPoint { get; set; }
        string SignalRHubConnectionEndPoint { get; set; }
        string MicroappsEndpointsService { get; set; }
        string ZTNAEndpointsService { get; set; }
        string ServiceRecordID { get; set; }
        string UserName { get; set; }
        string CustomerId { get; set; }
        string StoreGuid { get; set; }
        string UserGuid { get; set; }
        string DisplayName { get; set; }
        string ConnectionId { get; set;}
        /// <summary>
        /// Determines whether the store is explicitely enabled by administrator
        /// </summary>
        bool EnabledByAdmin { get; set; }
        /// <summary>
        /// Indicates whether the store has been enable / disabled explicitly by the user
        /// if this value is set to false the store will not discoverd and will not result
        /// in a merged feed.
        /// This value shall not be null in the event that it is administrator enabled.
        /// Administrator enabled stores can be disabled and enabled at run time
        /// </summary>
        bool? EnabledUserOverride { get; set; }
        string FriendlyName { get; set; }
        string AnalyticsServiceStoreUrl { get; set; }
        string ID { get; }
        string NgsPolicyUrl { get; set; }
        string NgsPolicyUrlSecure { get; set; }
        string NgsPublicCertUrl { get; set; }
        string SecureBrowserPolicyUrl { get; set; }
        /// <summary>
        /// Indicates whether store is Cloud 
        /// </summary>
        bool? IsCloudAccount { get; set; }
        /// <summary>
        /// Endpoint document address for leasing; the Lease_ URLs below sit next to it in the
        /// configuration.
        /// </summary>
        string LeasingEndpointsService { get; set; }
        string Lease_PropertiesUrl { get; set; }
        string Lease_CachedProperties { get; set; }
        /// <summary>
        /// Read-only here; the time is set by whoever stores Lease_CachedProperties.
        /// </summary>
        DateTime Lease_CachedPropertiesLastUpdated { get; }
        string Lease_CallHomeURL { get; set; }
        string LeasingSyncEndpointsService { get; set; }
        string LeaseSync_GetRootMetadataUrl { get; set; }
        string LeaseSync_GetFileUrl { get; set; }
        string LeaseSync_GetChildrenMetadataUrl { get; set; }
        /// <summary>
        /// Generic string property access beside the typed properties; UpdateProperties sets a
        /// value by name.
        /// </summary>
        string GetProperty(string propName);
        void UpdateProperties(string propName, string propValue);
        string WSMigrationStatus { get; set; }
        /// <summary>
        /// Unsigned, so the count can never go negative.
        /// </summary>
        UInt32 MigrationSkipCount { get; set; }
        StoreConfigurationStatus StoreConfigurationStatus { get; set; }
        string WSMigrationUrl { get; set; }
        JObject IdpClientConfig { get; set; }
        bool UserEnabledDesktopShortcuts { get; set; }
        #endregion Properties 
    }

    /// <summary>
    /// Validates and normalizes store URLs; ValidateUrlWithServerPing returns the URL actually
    /// reached in actualUrl.
    /// </summary>
    public interface IResourcesServiceUrlHelper
    {
        bool IsFormatValid(string url);
        ValidateURLStatus ValidateUrlWithServerPing(string configUrl, out string actualUrl);
        String NormalizeUrl(String configUrl);
    }
}
