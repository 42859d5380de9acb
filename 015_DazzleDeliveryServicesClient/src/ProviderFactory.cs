using System;
using System.Linq;
using Microsoft.Win32;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.Model.Authentication;
using Obrotro.DeliveryServices.Clients.AuthManager;
using Dazzle.DeliveryServicesClient.DeliveryServices;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// This class instantiates DeliveryServices Providers from DeliveryServices account templates and from
    /// registry information.
    /// </summary>
    public class ProviderFactory : IProviderFactory
    {
        /// <summary>
        /// The registry value for this provider type
        /// </summary>
        public const string PROVIDER_TYPE = "DS";

        /// <summary>
        /// Shared instance used by callers that cannot take the factory as a dependency; stays null
        /// until InitStaticReference runs, so nothing may read it before then.
        /// </summary>
        public static ProviderFactory Static { get; private set; }

        public static void InitStaticReference(IAuthManagerConnection authManagerConnection)
        {
            Static = new ProviderFactory(authManagerConnection);
        }

        private readonly IAuthenticatingDeliveryWebService authenticatingWeb;
        private readonly IAuthenticatingDeliveryWebService AMLAuthenticatingWeb;
        private readonly IResourcesServiceUrlHelper urlHelper;

        /// <summary>
        /// Construct the provider factory
        /// </summary>
        /// <param name="authManagerConnection">Pass-thru parameter: The client connection to AuthManager.</param>
        public ProviderFactory(IAuthManagerConnection authManagerConnection)
        {
            // Every non-cloud provider and the URL helper share this AuthManager-backed service;
            // the lighter service is only an alternative for cloud accounts.
            authenticatingWeb = new AuthenticatingAuthManDeliveryWebService(authManagerConnection, new BasicAuthManDeliveryWebService());
            DeliveryServicesSet webSet = new DeliveryServicesSet(authenticatingWeb);
            urlHelper = new ResourcesServiceUrlHelper(webSet);

            // When lite sign-in is off this field stays null, so both selection sites below must
            // test AuthmanLiteSupported before picking it.
            if (Config.AuthmanLiteSupported)
            {
                AMLAuthenticatingWeb = new AuthenticatingAMLDeliveryWebService(new BasicAMLDeliveryWebService(null));
            }
        }

        /// <summary>
        /// This method instantiates a provider from the given registry key.
        /// </summary>
        /// <param name="state">The state of the application.</param>
        /// <param name="key">The registry key that defines the provider.</param>
        /// <returns>The provider object, or null of not appropriate.</returns>
        public IProvider Load(IGlobalState state, RegistryKey key)
        {
            return Load(state, LiveRegistry.Static, LiveRegistryKey.Wrap(key));
        }
        public IProvider Load(IGlobalState state, IRegistry registry, IRegistryKey key)
        {
            if (key == null)
                return null;
            // Keys of other provider types sit beside ours under the same parent; anything whose
            // "type" is missing, not a string or not "DS" yields null.
            object typeValue = key.GetValue("type", null);
            if (typeValue != null && typeValue is string && (string)typeValue == PROVIDER_TYPE)
            {

                var config = new ProviderRegistryConfig(registry, key);
                var isCloud = config.IsCloudAccount;
                // A missing IsCloudAccount value counts as non-cloud, so accounts written without
                // that flag keep the AuthManager path.
                var authenticatingWebService = !Config.AuthmanLiteSupported || !isCloud.HasValue || !isCloud.Value 
                    ? this.authenticatingWeb 
                    : AMLAuthenticatingWeb;

                return new Provider(
                    state, 
                    key, 
                    config, 
                    new DeliveryServicesSet(authenticatingWebService));
            }
            else
                return null;
        }

        public IProvider Create(IGlobalState state, RegistryKey parentKey, string name, string configURL, string fromAdmin, bool isCloudAccount=false, bool isCustomPortal=false,
            bool isDiscoveredByEmail = false, string sourceAddress="")
        {
            // Custom portals are not handled by this factory; null lets another factory take them.
            if (isCustomPortal)
                return null;
            return Create(state, LiveRegistry.Static, LiveRegistryKey.Wrap(parentKey), name, configURL, fromAdmin, isCloudAccount, isDiscoveredByEmail, sourceAddress);
        }

        /// <summary>
        /// This method creates a relevant provider for the given info, keeps it, and returns it.
        /// </summary>
        /// <param name="state">The state of the application.</param>
        /// <param name="parentKey">The parent registry key.</param>
        /// <param name="name">The user-supplied name for the support.</param>
        /// <param name="configURL">The URL to query to get the configuration.</param>
        /// <param name="fromAdmin">The administrator if known for this configuration, else null.</param>
        /// <param name="isCloudAccount">is this a Cloud account (StoreFront as a service)?</param>
        /// <returns>The resultant provider; null if failed.</returns>
        public IProvider Create
        (
            IGlobalState state,
            IRegistry registry,
            IRegistryKey parentKey,
            string name,
            string configURL,
            string fromAdmin,
            bool isCloudAccount=false,
            bool isDiscoveredByEmail = false,
            string sourceAddress=""
        )
        {
            using (Tracer.DServices.Block("ProviderFactory.Create name={0} url={1} adm={2} iscloud={3}", name, configURL, fromAdmin, isCloudAccount))
            {
                // Checked before any registry write so a malformed URL leaves no half-made key
                // behind.
                if (!ValidateURLFormat(configURL))
                    return null;

                //hack - disable http stores if the admin requires https-only stores
                if (Config.AllowAddStore == AllowAddStore.HttpsOnly)
                {
                    // Runs only after the format check, which is expected to let through only
                    // strings Uri can parse. Note that "HTTPS" matches too because the scheme is
                    // lower-cased before comparing.
                    var uri = new Uri(configURL);
                    if (uri.Scheme.ToLower() != "https")
                        return null;
                }
                
                // The friendly name can repeat across accounts, so the key name gets a numeric
                // suffix to avoid overwriting an existing store.
                string storeId = MakeUniqueId(Utils.StoreIdFromStoreName(name), parentKey);
                
                Tracer.DServices.Trace("Uniquified id={0}", storeId);
                
                using (IRegistryKey key = parentKey.CreateSubKey(storeId))
                {
                    // Written first: Load recognises this provider only by this value, so a key
                    // without it would never be reloaded.
                    key.SetValue("type", PROVIDER_TYPE);
                    var config = new ProviderRegistryConfig(registry, key)
                    {
                        FriendlyName = name,
                        ConfigUrl = configURL,
                        IsDiscoveredByEmail = isDiscoveredByEmail,
                        SourceAddress = sourceAddress,
                        ConfiguredByAdministrator = fromAdmin,
                        IsCloudAccount = isCloudAccount
                    };
                    // Same choice as in Load, but from the caller's flag rather than the stored
                    // value; with lite sign-in off it always falls back to the AuthManager
                    // service.
                    var authenticatingWebService = Config.AuthmanLiteSupported & isCloudAccount
                        ? AMLAuthenticatingWeb
                        : authenticatingWeb;
                    return new Provider(
                        state,
                        key,
                        config,
                        new DeliveryServicesSet(authenticatingWebService));
                }
            }
        }

        /// <summary>
        /// Appends 1, 2, 3... until the name is free: with "Store" and "Store1" taken, "Store2" is
        /// returned. The plain base id is tried first, so a suffix appears only on a clash. Names
        /// are read once, so a key made concurrently is not seen.
        /// </summary>
        public static string MakeUniqueId(string baseid, IRegistryKey parentKey)
        {
            string uniquified = baseid;
            int iteration = 0;
            var existingStoreIDs = parentKey.GetSubKeyNames();
            while (existingStoreIDs.Contains(uniquified, StringComparer.OrdinalIgnoreCase))
            {
                ++iteration;
                uniquified = baseid + iteration.ToString();
            }
            return uniquified;
        }

        /// <summary>
        /// Check the format of a URL to determine whether it might belong to a given service type. This smells like 
        /// a method that would be implemented as a static method of each service type, but we don't have the information 
        /// we need in that kind of model. Having it here is not ideal, but it's temporary.
        /// </summary>
        /// <param name="configURL">The URL to test.</param>
        /// <returns>True if it's possibly a match; else false.</returns>
        public bool ValidateURLFormat(string configURL)
        {
            return this.urlHelper.IsFormatValid(configURL);
        }

        /// <summary>
        /// Check a URL to determine whether it corresponds to a valid StoreFront server. There's a little information 
        /// we get by pinging the server that helps normalize the URL, if it's not already, so in that case we return 
        /// the actualUrl out-parameter. 
        /// </summary>
        /// <remarks>
        /// This includes special handling for the case where a user typed something that looked kind of like a 
        /// valid URL, but weren't exactly within the general criteria for the service type, but was close. In *that* event, 
        /// we treat it as a success and return a fix url.
        /// </remarks>
        /// <param name="configURL">The URL to test.</param>
        /// <returns>One of the ValidateURLStatus values.</returns>
        public ValidateURLStatus ValidateURLEnteredByUser(string configURL, out string actualUrl, bool useNetwork)
        {
            using (Tracer.DServices.Block("ValidateURLEnteredByUser {0}", configURL))
            {
                // Anything naming config.xml is rejected outright, along with null or empty input;
                // actualUrl is null on every failure path here.
                if (String.IsNullOrEmpty(configURL) || configURL.IndexOf("config.xml", 0, StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    actualUrl = null;
                    return ValidateURLStatus.FORMAT_FAIL;
                }
                if (useNetwork)
                {
                    // The server ping may rewrite the address into its normal form, returned
                    // through actualUrl.
                    ValidateURLStatus toReturn = urlHelper.ValidateUrlWithServerPing(configURL, out actualUrl);
                    Tracer.DServices.Trace("Validation returned {0}, {1}", toReturn, actualUrl);
                    return toReturn;
                }
                else
                {
                    // Offline path: success only means the helper could normalise the text, not
                    // that a server answers there.
                    actualUrl = urlHelper.NormalizeUrl(configURL);
                    return actualUrl == null ? ValidateURLStatus.FORMAT_FAIL : ValidateURLStatus.OK;
                }
            }
        }
    }
}
