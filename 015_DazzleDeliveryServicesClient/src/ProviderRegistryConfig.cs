/*
 * Holds one store's provider configuration in memory and mirrors most of it into a per-user
 * registry key. The constructor keeps the parent key, derives that key's path below
 * HKEY_CURRENT_USER, then calls Load. Load reads each value from the parent key and assigns it
 * through the property setters while disableSave is set. After that, most setters store the value
 * and write it at once through Save, which reopens the key by the derived path on every call;
 * SaveAll writes a few values in one pass. Account-level properties live in a name-to-value
 * dictionary that Load fills and GetProperty reads.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Newtonsoft.Json.Linq;
using Dazzle.Model;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.Logger;
using Microsoft.Win32;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// This is a ProviderConfig that uses the Registry to store and retrieve persisted values.
    /// </summary>
    public class ProviderRegistryConfig : IProviderConfig
    {
        /// <summary>
        /// Registry abstraction used for every write and for the service-record Properties lookup
        /// in Load; plain reads go through _parentKey instead.
        /// </summary>
        private readonly IRegistry _registry;
        /// <summary>
        /// Source of every Read call; its Name also supplies ID and the relative path below.
        /// </summary>
        private readonly IRegistryKey _parentKey;
        /// <summary>
        /// Path of the parent key relative to HKEY_CURRENT_USER, or null when the parent's name
        /// lies under another root; Save, SaveAll and the lease getters reopen the key with it.
        /// </summary>
        private readonly string _registryKeyUnderCU;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="registry"></param>
        /// <param name="parentKey"></param>
        public ProviderRegistryConfig(IRegistry registry, IRegistryKey parentKey)
        {
            // Both arguments are required: a null registry raises ArgumentException and a null
            // parent key raises ArgumentNullException, before any field is set.
            if (registry == null) throw new ArgumentException("registry");
            if (parentKey == null) throw new ArgumentNullException("parentKey");

            _registry = registry;
            _parentKey = parentKey;

            // Before loadng, need to adjust the profilePath, which includes 'Users', since registry access here is explict.
            // Take the RegistryPath below "HKEY_CURRENT_USER\".
            var name = parentKey.Name;
            // Example: a parent named HKEY_CURRENT_USER\Software\A\Store1 gives Software\A\Store1,
            // while HKEY_LOCAL_MACHINE\Software\A\Store1 gives null; the prefix test is
            // case-sensitive.
            string profilePath = (name.StartsWith("HKEY_CURRENT_USER\\") ? name.Substring("HKEY_CURRENT_USER\\".Length) : null);
            _registryKeyUnderCU = profilePath;

            // Load runs last because it needs _parentKey and _registryKeyUnderCU; the field
            // initializers for _properties and disableSave have already run by this point.
            Load();
        }

        /// <summary>
        /// Backing fields for persisting properties; Equals and GetHashCode read _id and
        /// _description directly.
        /// </summary>
        private string _id;
        private string _description;
        private StoreConfigurationStatus _storeConfigStatus;
        private string _serviceRecordID;
        private string _UserName;
        private string _UserGuid;
        private string _DisplayName;

        private string _configuredByAdministrator;
        /// <summary>
        /// Represents whether store has been configured by administrator or not
        /// </summary>
        public string ConfiguredByAdministrator
        {
            get { return _configuredByAdministrator; }
            set
            {
                _configuredByAdministrator = value;
                // Load replaces a null or empty stored value with the string "False" without
                // writing it back, so after Load this is never null or empty.
                Save("ConfiguredByAdministrator", value);
            }
        }

        /// <summary>
        /// A unique id for the configuration.  This id can be used to qualify the configuration for operations.
        /// </summary>
        public string ID
        {
            get { return _id; }
            // Private, and assigned only in Load while saving is off, so the Save call here
            // returns without writing.
            private set
            {
                _id = value;
                Save("configUrl", value);
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                Save("description", value);
            }
        }

        public StoreConfigurationStatus StoreConfigurationStatus
        {
            get { return _storeConfigStatus; }
            set
            {
                _storeConfigStatus = value;
                // Stored as the enum member name; Load parses that text back, so renaming a member
                // changes how existing stored values load.
                Save("storeConfigurationStatus", value.ToString());
            }
        }

        public string ServiceRecordID
        {
            get { return _serviceRecordID; }
            set
            {
                _serviceRecordID = value;
                Save("serviceRecordId", value);
            }
        }

        public string UserName
        {
            get { return _UserName; }
            set
            {
                _UserName = value;
                Save("userName", value);
            }
        }

        /// <summary>
        /// Not persisted by a setter; Load fills it, together with StoreGuid, from the service
        /// record's Properties key, and leaves it null if that key or value is missing or the
        /// lookup throws.
        /// </summary>
        public string CustomerId { get; set; }

        public string StoreGuid { get; set; }

        public string UserGuid
        {
            get { return _UserGuid; }
            set
            {
                _UserGuid = value;
                Save("userGuid", value);
            }
        }

        public string DisplayName
        {
            get { return _DisplayName; }
            set
            {
                _DisplayName = value;
                Save("displayName", value);
            }
        }

        /// <summary>
        /// Held in memory only: neither Load nor any Save call touches it.
        /// </summary>
        public string ConnectionId { get; set; }

        private string _configUrl;
        /// <summary>
        /// URL To the configuration.  For a PNA configuration, this Url is Discovery Service URL.
        /// </summary>
        public string ConfigUrl
        {
            get { return _configUrl; }
            set
            {
                _configUrl = value;
                // SaveAll also writes this value under the same name.
                Save("configUrl", value);
            }
        }

        private string _sourceAddress;
        /// <summary>
        /// Represents the source address for the configuration.  For example, this could be an email address or IP address.
        /// </summary>
        public string SourceAddress
        {
            get { return _sourceAddress; }
            set
            {
                // Load assigns this before it turns saving off, so every load writes the value
                // back under "sourceAddress" and also runs the null save for "email" below; a
                // value found only under "email" is stored again as "sourceAddress".
                _sourceAddress = value;
                Save("sourceAddress", value);
                // For backcompat, remove the registry value that used to contain just the e-mail.
                Save("email", null);
            }
        }

        /// <summary>
        /// This field is public, so assigning it directly changes the value without the registry
        /// write the setter performs.
        /// </summary>
        public bool _isDiscoveredByEmail;
        /// <summary>
        /// Represents whether the configuration as been discovered by email or not.
        /// </summary>
        public bool IsDiscoveredByEmail
        {
            get { return _isDiscoveredByEmail; }
            set
            {
                _isDiscoveredByEmail = value;
                // Saved as "True" or "False"; Load turns it back with ToBool, which treats a
                // missing value as false.
                Save("discoveredByEmail", value.ToString());
            }
        }

        private string _getStoreUrl;
        /// <summary>
        /// URL used to access web store, typically only used when browsing PNA type configurations.
        /// </summary>
        public string WebStoreUrl
        {
            get { return _getStoreUrl; }
            set
            {
                _getStoreUrl = value;
                // The registry value name differs from the property name here; Load reads
                // "storeUrl" too, so the two names must change together or the value stops
                // round-tripping.
                Save("storeUrl", value);
            }
        }

        private string _getAnalyticsServiceStoreUrl;
        /// <summary>
        /// This is used to set store url for analytics report
        /// It's url where analytics events from this store will be reported
        /// </summary>
        public string AnalyticsServiceStoreUrl
        {
            get { return _getAnalyticsServiceStoreUrl; }
            set
            {
                _getAnalyticsServiceStoreUrl = value;
                Save("analyticsStoreUrl", value);
            }
        }

        private string _getCookiesUrl;
        /// <summary>
        /// URL used to access cookies
        /// </summary>
        public string GetCookiesUrl
        {
            get { return _getCookiesUrl; }
            set
            {
                _getCookiesUrl = value;
                Save("cookiesUrl", value);
            }
        }

        private string _resourcesUrl;
        /// <summary>
        /// URL used to access resources
        /// </summary>
        public string ResourcesUrl
        {
            get { return _resourcesUrl; }
            set
            {
                _resourcesUrl = value;
                Save("resourcesUrl", value);
            }
        }

        private string _sessionUrl;
        /// <summary>
        /// URL used to access, aka Session services
        /// </summary>
        public string SessionUrl
        {
            get { return _sessionUrl; }
            set
            {
                _sessionUrl = value;
                Save("sessionUrl", value);
            }
        }

        private string _tokenValidationUrl;
        /// <summary>
        /// URL used to validate tokens
        /// </summary>
        public string TokenValidationUrl
        {
            // Same store-then-save pattern as the block-bodied setters, written on one line.
            set { _tokenValidationUrl = value; Save("tokenValidationUrl", value); }
            get { return _tokenValidationUrl; }
        }

        private string _tokenServiceUrl;
        /// <summary>
        /// Value of https://{FQDN}/Obrotro/Authentication/TokenService, optional parameter. Gets returned with disocvery response if auth service is configured on server
        /// </summary>
        public string TokenServiceUrl
        {
            set { _tokenServiceUrl = value; Save("tokenServiceUrl", value); }
            get { return _tokenServiceUrl; }
        }

        private string _authEndpointUrl;

        public string AuthEndpointUrl
        {
            set { _authEndpointUrl = value; Save("authEndpointUrl", value); }
            get { return _authEndpointUrl; }
        }

        private string _trampolineServiceEndpointUrl;

        public string TrampolineServiceEndpointUrl
        {
            set { _trampolineServiceEndpointUrl = value; Save("trampolineServiceEndpointUrl", value); }
            get { return _trampolineServiceEndpointUrl; }
        }

        private string _deviceManagementEndpointsService;

        public string DeviceManagementEndpointsService
        {
            set { _deviceManagementEndpointsService = value; Save("DeviceManagementEndpointsService", value); }
            get { return _deviceManagementEndpointsService; }
        }

        private string _deviceManagementEndpoint;

        public string DeviceManagementUrl
        {
            set { _deviceManagementEndpoint = value; Save("DeviceManagementUrl", value); }
            get { return _deviceManagementEndpoint; }
        }

        private string _ApplicationDeregistrationUrl;

        public string ApplicationDeregistrationUrl
        {
            set { _ApplicationDeregistrationUrl = value; Save("ApplicationDeregistrationUrl", value); }
            get { return _ApplicationDeregistrationUrl; }
        }

        private string _pushEventsEndpointsService;

        public string PushEventsEndpointsService
        {
            set { _pushEventsEndpointsService = value; Save("PushEventsEndpointsService", value); }
            get { return _pushEventsEndpointsService; }
        }

        private string _pushEventsDeregistrationEndpoint;

        public string PushEventsDeregistrationEndpoint
        {
            set { _pushEventsDeregistrationEndpoint = value; Save("PushEventsDeregistrationEndpoint", value); }
            get { return _pushEventsDeregistrationEndpoint; }
        }

        private string _pushEventsRegistrationEndpoint;

        public string PushEventsRegistrationEndpoint
        {
            set { _pushEventsRegistrationEndpoint = value; Save("PushEventsRegistrationEndpoint", value); }
            get { return _pushEventsRegistrationEndpoint; }
        }

        private string _microappsEndpointsService;

        public string MicroappsEndpointsService
        {
            set { _microappsEndpointsService = value; Save("MicroappsEndpointsService", value); }
            get { return _microappsEndpointsService; }
        }

        private string _ztnaEndpointsService;

        public string ZTNAEndpointsService
        {
            // Saved as "SecureAccessServicesEndpoint" rather than under the property's own name;
            // Load reads the same value name.
            set { _ztnaEndpointsService = value; Save("SecureAccessServicesEndpoint", value); }
            get { return _ztnaEndpointsService; }
        }
        private bool _enabledByAdmin;

        ///<summary>
        /// Store enabled/disabled value. by default set to true
        ///</summary>
        public bool EnabledByAdmin
        {
            get { return _enabledByAdmin; }
            set
            {
                _enabledByAdmin = value;
                // A missing or unparsable stored value loads as false through ToBool.
                Save("enabledByAdmin", value.ToString());
            }
        }

        ///<summary>
        /// User can override the store configuration. This property is applicable when roaming is ON.
        ///</summary>
        private bool? _enabledUserOverride;
        public bool? EnabledUserOverride
        {
            get { return _enabledUserOverride; }
            set
            {
                _enabledUserOverride = value;
                // Nullable<bool>.ToString gives "True", "False" or, for null, an empty string;
                // Load converts the text back with Utils.ParseTriState.
                Save("enabledUserOverride", value.ToString());
            }
        }

        ///<summary>
        /// Store Friendly name. User can change the store name. This property is applicable when roaming is ON.
        ///</summary>
        private string _friendlyName;
        public string FriendlyName
        {
            get { return _friendlyName; }
            set
            {
                _friendlyName = value;
                // Stored under "name"; SaveAll writes the same value name.
                Save("name", value);
            }
        }

        private string _getNgsPolicyUrl;
        /// <summary>
        /// url to proxy configuration
        /// </summary>
        public string NgsPolicyUrl
        {
            get { return _getNgsPolicyUrl; }
            set
            {
                _getNgsPolicyUrl = value;
                Save("ngsPolicyUrl", value);
            }
        }

        private string _getNgsPolicyUrlSecure;
        /// <summary>
        /// url to proxy configuration
        /// </summary>
        public string NgsPolicyUrlSecure
        {
            get { return _getNgsPolicyUrlSecure; }
            set
            {
                _getNgsPolicyUrlSecure = value;
                Save("ngsPolicyUrlSecure", value);
            }
        }
        private string _secureBrowserPolicyUrl;
        /// <summary>
        /// Secure Browser Policy URL
        /// </summary>
        public string SecureBrowserPolicyUrl
        {
            get { return _secureBrowserPolicyUrl; }
            set
            {
                _secureBrowserPolicyUrl = value;
                Save("SecureBrowserPolicyUrl", value);
            }
        }

        private string _getNgsPublicCertUrl;
        /// <summary>
        /// Public certificate URL.
        /// </summary>
        public string NgsPublicCertUrl
        {
            get { return _getNgsPublicCertUrl; }
            set
            {
                _getNgsPublicCertUrl = value;
                Save("ngsPublicCertUrl", value);
            }
        }
        private bool? _isCloudAccount;
        public bool? IsCloudAccount
        {
            get { return _isCloudAccount; }
            set
            {
                _isCloudAccount = value;
                // Uses the same text form as EnabledUserOverride, so null is saved as an empty
                // string; Load also converts it back with Utils.ParseTriState.
                Save("cloudAccount", value.ToString());
            }
        }
        private string _azureSignalRServiceEndPoint;

        /// <summary>
        /// AZure SignalR service endpoint url
        /// </summary>
        public string AzureSignalRServiceEndPoint
        {
            get { return _azureSignalRServiceEndPoint; }
            set
            {
                _azureSignalRServiceEndPoint = value;
                // Load reads back exactly this value name, so the two strings must be kept
                // identical.
                Save("AzureSignalRServiveEndPoint", value);
            }
        }

        private string _leasingEndpointsService;

        /// <summary>
        /// Value of the base url for leasing/properties request : https://{FQDN}/leasingQuery/
        /// </summary>
        public string LeasingEndpointsService
        {
            set
            {
                _leasingEndpointsService = value;
                // Load assigns this after saving is re-enabled, so on each load the setter writes
                // the value it just read back to the registry.
                Save("LeasingServiceEndpointsService", value);
            }
            get { return _leasingEndpointsService; }
        }

        private string _leasingSyncEndpointsService;

        /// <summary>
        /// Value of the base url for leasing/sync request : https://{FQDN}/leasingSync
        /// </summary>
        public string LeasingSyncEndpointsService
        {
            set
            {
                _leasingSyncEndpointsService = value;
                Save("LeasingSyncServiceEndpointsService", value);
            }
            get { return _leasingSyncEndpointsService; }
        }

        /// <summary>
        /// Home URL for Leasing Sync
        /// </summary>
        public string _lease_callHomeURL;

        public string Lease_CallHomeURL
        {
            set
            {
                _lease_callHomeURL = value;
                // A null assignment clears only the field; Save is skipped, so the stored value
                // stays and a later load restores it.
                if (_lease_callHomeURL != null) Save("leaseCallHomeURL", value.ToString());
            }
            get { return _lease_callHomeURL; }
        }

        public string _lease_PropertiesUrl;

        /// <summary>
        /// Leasing request URL [ldc/properties]
        /// </summary>
        public string Lease_PropertiesUrl
        {
            set
            {
                _lease_PropertiesUrl = value;
                if (_lease_PropertiesUrl != null) Save("leasePropertiesUrl", value.ToString());
            }
            get { return _lease_PropertiesUrl; }
        }

        /// <summary>
        /// Cahced version of the set of all properties from Leasing Service
        /// </summary>
        public string Lease_CachedProperties
        {
            set
            {
                // No backing field: a null assignment is ignored altogether, and a non-null one is
                // written to the registry and stamps Lease_CachedPropertiesLastUpdated with the
                // current local time.
                if (value != null)
                {
                    Save("leaseCachedProperties", value.ToString());
                    // Both writes go through Save, so while saving is off or the key is missing,
                    // neither the text nor the timestamp is stored.
                    Lease_CachedPropertiesLastUpdated = DateTime.Now;
                }
            }
            get
            {
                // Read fresh from the registry on every get; there is no cached field. A deleted
                // key has nothing cached.
                using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(_registryKeyUnderCU, true))
                {
                    // The cast expects a string value; a value stored with another kind would make
                    // it throw InvalidCastException.
                    return (string)key?.GetValue("leaseCachedProperties");
                }
            }
        }

        /// <summary>
        /// Not kept in a field: the setter only writes, and the getter re-reads and parses the
        /// registry text on every call.
        /// </summary>
        public DateTime Lease_CachedPropertiesLastUpdated
        {
            private set
            {
                // DateTime.ToString uses the current culture and drops fractional seconds, so a
                // stamp taken at 10:15:30.750 reads back as 10:15:30, and parsing depends on the
                // same culture being in effect when it is read.
                Save("leaseCachedPropertiesLastUpdated", value.ToString());
            }

            get
            {
                if (_registryKeyUnderCU != null)
                {
                    using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(_registryKeyUnderCU, true))
                    {
                        string lastModifiedTime = (string)key?.GetValue("leaseCachedPropertiesLastUpdated");

                        DateTime result;
                        if (!string.IsNullOrEmpty(lastModifiedTime) && DateTime.TryParse(lastModifiedTime, out result))
                        {
                            return result;
                        }
                    }
                }
                // Returned when the path is null, the key or value is missing, the text is empty,
                // or the text does not parse.
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Value of the URL for leaseSync/GetRootMetadata request : https://{FQDN}/get.subscribedContents.xml
        /// </summary>
        public string _leaseSync_GetRootMetadataUrl;

        public string LeaseSync_GetRootMetadataUrl
        {
            set
            {
                _leaseSync_GetRootMetadataUrl = value;
                if (_leaseSync_GetRootMetadataUrl != null) Save("leaseGetSyncRootMetadataURL", value.ToString());
            }
            get { return _leaseSync_GetRootMetadataUrl; }
        }

        /// <summary>
        /// url for get file request
        /// </summary>
        public string _leaseSync_GetFileUrl;

        public string LeaseSync_GetFileUrl
        {
            set
            {
                _leaseSync_GetFileUrl = value;
                if (_leaseSync_GetFileUrl != null) Save("leaseSyncGetFileURL", value.ToString());
            }
            get { return _leaseSync_GetFileUrl; }
        }

        /// <summary>
        /// Value of the base url for leasing/GetChildrenMetadata request 
        /// </summary>
        public string _leaseSync_GetChildrenMetadataUrl;

        public string LeaseSync_GetChildrenMetadataUrl
        {
            set
            {
                _leaseSync_GetChildrenMetadataUrl = value;
                if (_leaseSync_GetChildrenMetadataUrl != null) Save("leaseSyncGetChildrenMetadataURL", value.ToString());
            }
            get { return _leaseSync_GetChildrenMetadataUrl; }
        }

        private string _signalRHubConnectionEndPoint;

        public string SignalRHubConnectionEndPoint
        {
            get { return _signalRHubConnectionEndPoint; }
            set
            {
                _signalRHubConnectionEndPoint = value;
                Save("SignalRHubConnectionEndPoint", value);
            }
        }

        public string GetProperty(string propName)
        {
            // Dictionary indexer: a name that Load did not list and UpdateProperties never set
            // throws KeyNotFoundException, while a listed name with no stored value returns null.
            return _properties[propName];
        }

        public void UpdateProperties(string propName, string propValue)
        {
            _properties[propName] = propValue;
            // The property name doubles as the registry value name, and the write follows the
            // usual Save rules: it is skipped while saving is off or when the key is missing.
            Save(propName, propValue);
        }

        private string _wsmigrationStatus;
        public String WSMigrationStatus
        {
            get { return _wsmigrationStatus; }
            set
            {
                _wsmigrationStatus = value;
                Save("WSMigrationStatus", value);
            }
        }

        private uint _migrationSkipCount;
        public uint MigrationSkipCount
        {
            get { return _migrationSkipCount; }
            set
            {
                _migrationSkipCount = value;
                // Stored as decimal text; Load converts it back with Utils.ParseUInt.
                Save("WSMigrationSkipCount", _migrationSkipCount.ToString());
            }
        }

        private string _wsmigrationurl;
        public String WSMigrationUrl
        {
            get { return _wsmigrationurl; }
            set
            {
                _wsmigrationurl = value;
                Save("WSMigrationUrl", _wsmigrationurl);
            }
        }

        private JObject _idpClientConfig;

        /// <summary>
        /// IdpClientConfiguration - see DS service for format
        /// </summary>
        public JObject IdpClientConfig
        {
            get { return _idpClientConfig; }
            set
            {
                _idpClientConfig = value;
                if (_idpClientConfig != null)
                {
                    // Serialized without indentation; LoadIdpClientConfig parses the same text
                    // back into a JObject.
                    Save("IdpClientConfiguration", value.ToString(Newtonsoft.Json.Formatting.None));
                }
                else
                {
                    // A null config passes null to Save for the same value name.
                    Save("IdpClientConfiguration", null);
                }
            }
        }

        private bool _userEnabledDesktopShortcuts;
        /// <summary>
        /// This property stores whether user has disabled desktop shortcuts. Currenly applicable for SaaS and NSVPX 
        /// when SaaS or NSVPX determines desktop shortcuts over admin settings.
        /// </summary>
        public bool UserEnabledDesktopShortcuts
        {
            get
            {
                return _userEnabledDesktopShortcuts;
            }
            set
            {
                _userEnabledDesktopShortcuts = value;
                Save("UserEnabledDesktopShortcuts", value.ToString());
            }
        }

        /// <summary>
        /// Keys are account property names and values are the stored text or null; as a field
        /// initializer, it exists before the constructor calls Load.
        /// </summary>
        private IDictionary<string, string> _properties = new Dictionary<string, string>();

        /// <summary>
        /// Load config values from the persisted backing store.
        /// </summary>
        public void Load()
        {
            SourceAddress = Read("sourceAddress") ?? Read("email"); // If sourceAddress doesn't exist, use email.
            disableSave = true;                     // NOTE! turn off saving during Load!  Don't save properties to registry that were retrieved from DS.
            // ID comes from the parent key's name via Utils.SubStringAfterLast with a backslash
            // separator; the private setter's Save is skipped here.
            ID = Utils.SubStringAfterLast(_parentKey.Name, '\\');
            ConfigUrl = Read("configUrl");
            IsDiscoveredByEmail = ToBool(Read("discoveredByEmail"));
            ResourcesUrl = Read("resourcesUrl");
            SessionUrl = Read("sessionUrl");
            TokenValidationUrl = Read("tokenValidationUrl");
            TokenServiceUrl = Read("tokenServiceUrl");
            AuthEndpointUrl = Read("authEndpointUrl");
            TrampolineServiceEndpointUrl = Read("trampolineServiceEndpointUrl");
            DeviceManagementEndpointsService = Read("DeviceManagementEndpointsService");
            DeviceManagementUrl = Read("DeviceManagementUrl");
            ApplicationDeregistrationUrl = Read("ApplicationDeregistrationUrl");
            SignalRHubConnectionEndPoint = Read("SignalRHubConnectionEndPoint");
            AzureSignalRServiceEndPoint = Read("AzureSignalRServiveEndPoint");
            PushEventsEndpointsService = Read("PushEventsEndpointsService");
            PushEventsDeregistrationEndpoint = Read("PushEventsDeregistrationEndpoint");
            PushEventsRegistrationEndpoint = Read("PushEventsRegistrationEndpoint");
            MicroappsEndpointsService = Read("MicroappsEndpointsService");
            GetCookiesUrl = Read("cookiesUrl");
            WebStoreUrl = Read("storeUrl");
            FriendlyName = Read("name");
            Description = Read("description");

            StoreConfigurationStatus configStatus = StoreConfigurationStatus.NotConfigured;
            // Enum.TryParse writes configStatus even when parsing fails, setting it to the enum's
            // zero value; names are matched case-sensitively, as the setter's ToString wrote them.
            Enum.TryParse<StoreConfigurationStatus>(Read("storeConfigurationStatus"), out configStatus);

            this.StoreConfigurationStatus = configStatus;
            this.EnabledUserOverride = Utils.ParseTriState(Read("enabledUserOverride"));
            this.EnabledByAdmin = ToBool(Read("enabledByAdmin"));

            this.AnalyticsServiceStoreUrl = Read("analyticsStoreUrl");

            NgsPolicyUrl = Read("ngsPolicyUrl");
            NgsPolicyUrlSecure = Read("ngsPolicyUrlSecure");
            NgsPublicCertUrl = Read("ngsPublicCertUrl");
            SecureBrowserPolicyUrl = Read("SecureBrowserPolicyUrl");


            IsCloudAccount = Utils.ParseTriState(Read("cloudAccount"));
            ConfiguredByAdministrator = Read("ConfiguredByAdministrator");
            WSMigrationStatus = Read("WSMigrationStatus");
            MigrationSkipCount = Utils.ParseUInt(Read("WSMigrationSkipCount"));
            WSMigrationUrl = Read("WSMigrationUrl");
            ZTNAEndpointsService = Read("SecureAccessServicesEndpoint");

            // For When configuredAdministrator value is not connected.
            if (String.IsNullOrEmpty(ConfiguredByAdministrator))
            {
                // Saving is still off, so this default lives only in memory until the property is
                // set again or SaveAll runs.
                ConfiguredByAdministrator = "False";
            }

            // For fetching user disable/enabled desktop shortcuts setting
            UserEnabledDesktopShortcuts = ToBool(Read("UserEnabledDesktopShortcuts"));

            // Loaded before the account-property loop and the service-record key path below, both
            // of which use it.
            ServiceRecordID = Read("serviceRecordId");

            // Every listed name gets a dictionary entry even when neither the registry nor the
            // service record supplies a value, so GetProperty returns null rather than throwing
            // for these names.
            foreach (var property in Config.accountsXMLProperties)
            {
                _properties[property] = Read(property);

                // Sometimes if its disabled from receiver then if enabled these parameters wont be there on registry.
                // This only gets updated on pol time. Hence getting this value from the SR details. 
                //  If value not found try to get from the newly format ServiceRecordID.
                if (_properties[property] == null)
                {
                    _properties[property] = ConfigUtils.GetValueByStoreId(ServiceRecordID, property);
                }
            }

            // Roaming
            this.UserName = Read("userName");
            this.UserGuid = Read("userGuid");
            this.DisplayName = Read("displayName");

            // Saving is enabled again here, so every setter used below writes through;
            // LoadIdpClientConfig relies on this to replace an unparsable stored value with an
            // empty object.
            this.disableSave = false;

            try
            {
                // Built from _serviceRecordID, read above, and opened read-only through the
                // IRegistry abstraction rather than through _parentKey.
                string keypath = string.Format("{0}{1}{2}", "Software\\\\Obrotro\\\\Receiver\\\\SR\\\\Store\\\\", _serviceRecordID, "\\Properties");
                using (IRegistryKey propKey = _registry.CurrentUser.OpenSubKey(keypath, false)) // returns null if it doesn't exist
                {
                    if (propKey != null)
                    {
                        // The null-conditional leaves each value null when it is absent.
                        this.CustomerId = propKey.GetValue("customerId")?.ToString();
                        this.StoreGuid = propKey.GetValue("storeGuid")?.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and dropped, leaving CustomerId and StoreGuid null, so the
                // rest of Load still runs.
                Tracer.DServices.Error(ex, "Registry Failed:");
            }

            // Leasing service
            LeasingEndpointsService = Read("LeasingServiceEndpointsService");
            LeasingSyncEndpointsService = Read("LeasingSyncServiceEndpointsService");
            Lease_CallHomeURL = Read("leaseCallHomeURL");
            Lease_PropertiesUrl = Read("leasePropertiesUrl");
            LeaseSync_GetChildrenMetadataUrl = Read("leaseSyncGetChildrenMetadataURL");
            LeaseSync_GetFileUrl = Read("leaseSyncGetFileURL");
            LeaseSync_GetRootMetadataUrl = Read("leaseGetSyncRootMetadataURL");

            LoadIdpClientConfig();
        }

        /// <summary>
        /// A missing value leaves the field null. A valid value is parsed straight into the field,
        /// bypassing the setter, so nothing is written. An invalid one is logged and replaced
        /// through the setter, which saves "{}" because saving is on by now.
        /// </summary>
        private void LoadIdpClientConfig()
        {
            string idpClientConfig = Read("IdpClientConfiguration");

            if (idpClientConfig == null)
                return;

            try
            {
                _idpClientConfig = JObject.Parse(idpClientConfig);
            }
            catch (Exception e)
            {
                Tracer.DServices.Error("Invalid IdpClientConfiguration value in Registry. Overwriting with {}. val:" + idpClientConfig + " error:" + e.ToString());
                IdpClientConfig = new JObject();
            }
        }

        /// <summary>
        /// Every read comes from _parentKey; the explicit cast throws InvalidCastException for a
        /// value that is not a string, such as a boxed number.
        /// </summary>
        private string Read(string valueName)
        {
            return (string)_parentKey.GetValue(valueName);
        }

        private static bool ToBool(string input)
        {
            bool result;
            // Boolean.TryParse ignores case and surrounding whitespace and leaves false on
            // failure: "TRUE" gives true, while "1" or null give false.
            Boolean.TryParse(input, out result);
            return result;
        }

        /// <summary>
        /// Write config values to the backing store.
        /// </summary>
        public void SaveAll()
        {
            // Skipped while Load is running.
            if (disableSave) return;

            // Save all at once to avoid many individual updates (and notifications)
            using (Tracer.DServices.Block("ProviderRegistryConfig saveAll"))
            {
                using (IRegistryKey key = _registry.CurrentUser.OpenSubKey(_registryKeyUnderCU, true))
                {
                    // If the key cannot be opened, nothing is written and no error is raised.
                    if (key == null) return;
                    // Writes only these six values; every other property depends on its own setter
                    // having already saved it.
                    key.SetValue("configUrl", ConfigUrl, RegistryValueKind.String);
                    key.SetValue("name", FriendlyName, RegistryValueKind.String);
                    key.SetValue("description", Description, RegistryValueKind.String);
                    // A null override is written as an empty string, the same text the property
                    // setter produces.
                    key.SetValue("enabledUserOverride", EnabledUserOverride.ToString(), RegistryValueKind.String);
                    key.SetValue("enabledByAdmin", EnabledByAdmin.ToString(), RegistryValueKind.String);
                    key.SetValue("ConfiguredByAdministrator", ConfiguredByAdministrator.ToString(), RegistryValueKind.String);
                }
            }
        }

        /// <summary>
        /// Opens and disposes the key on each call, so a run of property assignments costs one open
        /// per value; it does nothing while disableSave is set or when the key is missing.
        /// </summary>
        private void Save(string key, string value)
        {
            if (disableSave) return;

            using (IRegistryKey regKey = _registry.CurrentUser.OpenSubKey(_registryKeyUnderCU, true))  // Important: regkey depends on roaming or not.
            {
                if (regKey == null) return;
                // Writes or removes the value through SetOrDeleteValue; the SourceAddress setter
                // passes null here for the old email value.
                regKey.SetOrDeleteValue(key, value);
            }
        }

        public override bool Equals(object obj)
        {
            // Delegates to object.Equals, which compares references; the field-wise overload below
            // is chosen only when the argument's static type is ProviderRegistryConfig.
            return base.Equals(obj);
        }

        public bool Equals(ProviderRegistryConfig other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Compares only the registry, ID, description, administrator flag text, config URL,
            // both enabled flags and friendly name; URLs and the other persisted values take no
            // part.
            return object.Equals(other._registry, _registry)
                   && object.Equals(other._id, _id)
                   && object.Equals(other._description, _description)
                   && other._configuredByAdministrator.Equals(_configuredByAdministrator)
                   && object.Equals(other._configUrl, _configUrl)
                   && other._enabledByAdmin.Equals(_enabledByAdmin)
                   && other._enabledUserOverride.Equals(_enabledUserOverride)
                   && object.Equals(other._friendlyName, _friendlyName);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplications wrap on overflow instead of throwing when checked
            // arithmetic is enabled.
            unchecked
            {
                // Combines the same fields as the typed Equals, so configs equal by that overload
                // hash alike; for example, a registry hash of 1 followed by a null ID gives
                // (1*397)^0 = 397.
                int result = (_registry != null ? _registry.GetHashCode() : 0);
                result = (result * 397) ^ (_id != null ? _id.GetHashCode() : 0);
                result = (result * 397) ^ (_description != null ? _description.GetHashCode() : 0);
                result = (result * 397) ^ (_configuredByAdministrator.GetHashCode());
                result = (result * 397) ^ (_configUrl != null ? _configUrl.GetHashCode() : 0);
                result = (result * 397) ^ (_enabledByAdmin.GetHashCode());
                result = (result * 397) ^ ((_enabledUserOverride != null ? _enabledUserOverride.Value.GetHashCode() : 0));
                result = (result * 397) ^ (_friendlyName != null ? _friendlyName.GetHashCode() : 0);

                return result;
            }
        }

        // Turn off "save" during "Load()"
        private bool disableSave = false;
    }
}
