/*
 * Runs the connection-lease workflow for the current store. It refreshes lease endpoints, fetches
 * lease properties, and sends a throttled call-home that carries the device's public key. It then
 * starts or stops connection-lease sync through the static controller held by WpfAppPicker. It
 * also builds the sync task context from server and policy-file values, decides whether cached
 * resources may be used offline, and queues lease deletion on logoff. State shared between calls
 * lives on each provider: cached lease properties, Lease_LastCallHomeTime and EndpointKeyId. Most
 * entry points log exceptions instead of throwing them.
 */
using System;
using System.Collections.Generic;
using Dazzle.BaseClassLibrary;
using Dazzle.Logger;
using Dazzle.BaseClassLibrary.Net;
using Dazzle.BaseClassLibrary.Shims;
using Dazzle.DeliveryServicesClient;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using Newtonsoft.Json;
using UtilityDotNet;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Dazzle.AppMonitor.WpfUi;

namespace Dazzle.AppMonitor.Control
{
    public class LeaseWorkflowHelper
    {
        /// <summary>
        /// Passed to LeasePropertiesHelper as the fallback call-home interval; 360 minutes is 6
        /// hours.
        /// </summary>
        private const int defaultCallHomeFrequencyInMinutes = 360; // 6 hr
        /// <summary>
        /// Passed as the minimum lease-properties frequency on every properties lookup in this
        /// class.
        /// </summary>
        private const int defaultLeasePropertiesFrequencyInHours = 12;
        /// <summary>
        /// Fallback sync interval in minutes. GetTaskContext converts it to milliseconds: 180 * 60
        /// * 1000 = 10,800,000.
        /// </summary>
        private const int defaultClSyncFrequencyInMinutes = 180; // 3 hr
        /// <summary>
        /// Already in milliseconds (600,000 ms = 10 minutes), unlike the minute-based constants
        /// above.
        /// </summary>
        private const long defaultInitialClSyncDelayInMs = 600000; // 10 minutes
        private const string osType = "Windows";
        private const string clientType = "Native";
        public const int DEFAULT_TRY_OFFLINE_TIMEOUT_IN_SEC = 40;

        /// <summary>
        /// Three preconditions must hold: the provider must be a concrete Provider, user info must
        /// be available without a network fetch, and EndpointKeyId must be set. The call-home
        /// request sets EndpointKeyId, so sync can start only after a call-home has produced a
        /// valid device id.
        /// </summary>
        public static void StartClSync(IProvider provider)
        {
            Tracer.ConnectionLeasing.Trace($"{nameof(LeaseWorkflowHelper)}::{nameof(StartClSync)} Enter");
            // Once logged in - we should start the sync immediately (if CLSync is not running already)
            if (provider is Provider store && store.GetUserInfo(false) != null && !String.IsNullOrEmpty(store.EndpointKeyId))
            {
                Tracer.ConnectionLeasing.Trace("Starting the Connection Lease Sync");
                // The sync controller is created on demand, the first time sync is started.
                if (WpfAppPicker.clSyncController == null)
                {
                    Tracer.ConnectionLeasing.Trace($"{nameof(LeaseWorkflowHelper)}::{nameof(StartClSync)} - ClSyncController not initialized, initializing...");
                    try
                    {
                        // If the main window is not a WpfAppPicker, no controller is created, and
                        // the null-conditional StartSync call below does nothing.
                        var window = Controller.MainWindow;
                        if (window is WpfAppPicker)
                        {
                            // Some min.OS versions do not support multi-threading for COM object instantiation.
                            // Instantiating the ClSyncController must be run in the UI thread.
                            Controller.SafeWpfDispatcherInvoke(() =>
                            {
                                (window as WpfAppPicker).InitCLSyncController();
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and execution continues; StartSync is skipped only
                        // if the controller is still null.
                        Tracer.ConnectionLeasing.Error(ex, $"{nameof(LeaseWorkflowHelper)}::{nameof(StartClSync)} - Error initializing CL Sync Controller");
                    }
                }

                // This call also runs when the controller already existed, so it is made on every
                // qualifying call.
                WpfAppPicker.clSyncController?.StartSync();
            }
            else
            {
                Tracer.ConnectionLeasing.Error($"{nameof(LeaseWorkflowHelper)}::{nameof(StartClSync)} -  Failed to start CL Sync");
            }
        }

        /// <summary>
        /// Get the Initial ClSync Delay from the Policy File 
        /// If the file is not present (other scenarios we are using the defaultInitialClSyncDelayInMs
        /// </summary>
        /// <returns></returns>
        private static long GetDefaultInitialClSyncDelay()
        {
            // A missing key and an explicit zero look the same here, so a policy file cannot set a
            // zero initial delay.
            if (ShieldConfig.IsPolicyFilePresent())
            {
                var initialClSyncDelay = ShieldConfig.GetConfigValue<long>("defaultInitialClSyncDelay");
                if (initialClSyncDelay != 0)
                {
                    return initialClSyncDelay;
                }
            }
            return defaultInitialClSyncDelayInMs;
        }

        public static void DeleteLeasesForStore(IProvider providerToDelete, bool explicitLogoff)
        {
            // If Connection leasing is enabled for atleast one store(the current store),
            // we need to do a logoff workflow if
            //  1) Current Store deleteResourceLeasesOnLogoff == true, or a different store(in the list of stores alive) with same storeGuid has deleteResourceLeasesOnLogoff == true
            // AND
            //  2) If previous logoff of the current store happened with explicit user intent, we need to delete the closkeys as well.
            try
            {
                // Stores without connection leasing enabled are ignored entirely, and nothing is
                // queued for them.
                if (providerToDelete != null && providerToDelete.Settings != null && providerToDelete.Settings.ConnectionLeasingEnabled)
                {
                    Tracer.ConnectionLeasing.Trace($"DeleteLeases: Provider {providerToDelete.ID} is marked for deletion of leases");
                    var providerList = Controller.State.Providers;
                    // This list may end up empty. It is still queued, and the deletion job then
                    // receives no stores.
                    List<Provider> toDelete = new List<Provider>();
                    // An explicit logoff checks every provider in the state, not only
                    // providerToDelete.
                    if (explicitLogoff)
                    {
                        // 1) For every connection leasing enabled store, we need to make sure we do a logoff so checking if the provider was logged in or explicitly logged off before -> cleanup if needed
                        // 2) We also do a logoff on the current store if not connected to any stores in the background
                        foreach (Provider provider in providerList)
                        {
                            // Only lease properties already cached on each provider are consulted
                            // here, with the last argument set to true. A store with no cached
                            // response is skipped.
                            if (provider.GetLeasePropertiesResponse(false, defaultLeasePropertiesFrequencyInHours, true)?.properties?.deleteResourceLeasesOnLogOff == true)
                            {
                                toDelete.Add(provider);
                            }
                        }
                    }
                    else
                    {// 1) Forget is for the Active store, cleanup for (1.1) other stores in the background with the same StoreGuid and (1.2) current store if it's not in the background stores
                        // If the store has no task context or storeGuid, nothing is added and an
                        // empty list is queued.
                        string storeGuid = (providerToDelete as Provider)?.GetCurrentTaskContext()?.storeGuid;
                        if (!string.IsNullOrEmpty(storeGuid))
                        {
                            bool isStillInTheBackground = false;
                            foreach (Provider provider in providerList)
                            { // We need to look for the specific store in the list by Guid, can't compare IDs because the ID may have been updated
                                // providerToDelete is excluded by reference. For example, if a
                                // background store shares its guid, isStillInTheBackground becomes
                                // true and providerToDelete's leases are kept.
                                if ((provider.GetCurrentTaskContext()?.storeGuid == storeGuid) && (provider != (Provider)providerToDelete))
                                {
                                    isStillInTheBackground = true;
                                    break;
                                }
                            }
                            if (!isStillInTheBackground)
                            {
                                toDelete.Add((Provider)providerToDelete);
                            }
                        }
                    }
                    // If the store is removed from WPFAppPicker store list collection, we can assume that the User is intentionally forgetting the Store, we will cleanup closkey also.
                    BackgroundJobList.Instance.AddToHighPriorityQueue("DeleteOnLogoff", () =>
                    {
                        // The closure captures the list, and deletion runs later as a
                        // high-priority background job. If the sync controller is null when the
                        // job runs, nothing is deleted.
                        WpfAppPicker.clSyncController?.DeleteLeasesOnLogoff(toDelete);
                    });
                }
            }
            catch (Exception ex)
            {
                // Failures while building the list are logged; this method never throws to its
                // caller.
                Tracer.ConnectionLeasing.Error("LeaseWorkflowHelper - Failed to delete leases on logoff", ex);
            }
        }

        private static void StopClSync()
        {
            try
            {
                // If no sync controller exists, there is nothing to stop and the call is skipped.
                Tracer.ConnectionLeasing.Trace($"{nameof(LeaseWorkflowHelper)}::{nameof(StopClSync)} - Attempting to stop Cl Sync");
                // If the lease properties response returns false to stop the ClSync - we should stop it if its not stopped already
                WpfAppPicker.clSyncController?.StopSync(false);
            }
            catch (Exception ex)
            {
                Tracer.ConnectionLeasing.Error($"{nameof(LeaseWorkflowHelper)}::{nameof(StopClSync)} - Failed to stop a CLSync task", ex);
            }
        }

        /// <summary>
        /// A return of 0 means "no override": GetTaskContext keeps the server-derived frequency in
        /// that case.
        /// </summary>
        private static long GetCLSyncFrequencyFromPolicyFile()
        {
            if (ShieldConfig.IsPolicyFilePresent())
            {
                var clSyncFrequency = ShieldConfig.GetConfigValue<long>("syncFrequency");
                if (clSyncFrequency != 0)
                {
                    return clSyncFrequency;
                }
            }
            return 0; //return default here, will be overridden in caller
        }

        /// <summary>
        /// The workflow runs only when provider is the current provider, matched by ID; a null ID
        /// on either side counts as stale. The order is: refresh endpoints, read the cached
        /// properties, fetch fresh properties, call home, then start or stop sync.
        /// </summary>
        public static void TriggerLeaseWorkflow(IProvider provider, bool allowCredUI, UserIntent userIntent, bool isSilentLogin = false)
        {
            try
            {
                var currentProvider = Controller.getCurrentProvider();
                if ((provider != null && currentProvider != null) && (provider.ID?.Equals(currentProvider.ID) ?? false))
                {
                    RefreshLeaseEndpoints(provider, allowCredUI);
                    // This cache-only read happens before the fresh request below, so it holds
                    // what was cached earlier and can be compared with the new result.
                    LeasePropertiesModel previousLeasePropertiesResponseModel = provider.GetLeasePropertiesResponse(false, defaultLeasePropertiesFrequencyInHours, true)?.properties;
                    LeasePropertiesResponseModel leasePropertiesResponseModel = LeasePropertiesRequest(provider, allowCredUI, defaultLeasePropertiesFrequencyInHours);
                    if (leasePropertiesResponseModel?.properties != null)
                    {
                        if (leasePropertiesResponseModel.properties.resourceLeasingEnabled)
                        {
                            // Call-home runs for the explicit intents (Refresh, Logon) and also
                            // for ImplicitQuickDeploySessionLaunch and ReloadApps.
                            if (IsRefreshOrLogon(userIntent))
                            {
                                int callHomeFrequencyInMinutes = LeasePropertiesHelper.GetCallHomeFrequencyInMinutes(leasePropertiesResponseModel, defaultCallHomeFrequencyInMinutes);
                                LeaseCallHomeRequest(provider, allowCredUI, callHomeFrequencyInMinutes, isSilentLogin);
                            }

                            // True only when a cached earlier response said leasing was disabled.
                            // With no earlier cache, for example on first run, it is false.
                            var clSyncPreviouslyDisabled = (previousLeasePropertiesResponseModel != null &&
                                                     previousLeasePropertiesResponseModel.resourceLeasingEnabled == false &&
                                                     leasePropertiesResponseModel.properties.resourceLeasingEnabled);

                            // If this is an EXPLICIT user intention to sync (refresh, logon) or if there is no active ClSync (with atleast down level controller),
                            // we should restart the sync for the new server configuration.
                            if (IsExplicitRefreshOrLogon(userIntent) || (WpfAppPicker.clSyncController?.ActiveClSyncStore == null) || clSyncPreviouslyDisabled)
                            {
                                // Example: an ImplicitQuickDeploySessionLaunch with an active sync
                                // store and no re-enable does call home but does not restart sync.
                                StartClSync(provider);
                            }
                        }
                        else
                        {
                            Tracer.ConnectionLeasing.Trace("Lease Properties - ResourceLeasingEnabled is false");

                            if (WpfAppPicker.clSyncController?.ActiveClSyncStore != null)
                            { 
                                Tracer.ConnectionLeasing.Trace("Stopping CL Sync for Active store {0}", WpfAppPicker.clSyncController?.ActiveClSyncStore);
                            }

                            // Stop is requested even when no store is active; StopClSync tolerates
                            // a missing controller.
                            StopClSync();
                        }
                    }
                    else
                    {
                        Tracer.ConnectionLeasing.Trace("Lease - call to get Properties associated with a customer failed.");
                        // If the properties fetch fails, sync is stopped too, treated the same as
                        // leasing being disabled.
                        StopClSync();
                    }
                }
                else
                {
                    // No lease calls are made for a provider that is not current.
                    Tracer.ConnectionLeasing.Trace("LeaseWorkflow - skipping because provider is stale");
                }
            }
            catch (Exception ex)
            {
                Tracer.ConnectionLeasing.Error("An exception occured in LeaseTasks - {0}", ex);
            }
        }

        private static LeasePropertiesResponseModel LeasePropertiesRequest(IProvider provider, bool allowCredUI, int minimumLeasePropertiesFrequencyInHours)
        {
            // Unlike the cache-only reads elsewhere in this class, the last argument is false
            // here.
            return provider.GetLeasePropertiesResponse(allowCredUI, minimumLeasePropertiesFrequencyInHours, false);
        }

        /// <summary>
        /// The network request is skipped when the last successful call-home is recent. For
        /// example, with a frequency of 360 and a last call 120 minutes ago, 120 &lt; 360 returns
        /// "Cached". If the last call was 400 minutes ago, the request is made.
        /// </summary>
        public static CallHomeResponseState LeaseCallHomeRequest(IProvider provider, bool allowCredUI, int callHomeSyncFrequencyInMinutes, bool isSilentLogin = false)
        {
            var lastCallHomeTime = provider.Lease_LastCallHomeTime;
            Tracer.ConnectionLeasing.Trace($"Provider:GetCallHomeResponse Previous callHome executed at: {lastCallHomeTime}");
            // A timestamp in the future is logged as invalid, and the request then proceeds as if
            // there were no earlier call.
            if (lastCallHomeTime > DateTime.Now)
            {
                Tracer.ConnectionLeasing.Trace($"Provider:GetCallHomeResponse invalid lastCallHomeTime");
            }
            else if (lastCallHomeTime > DateTime.MinValue)
            {
                // If the last call home was made < call home freq, then we can skip executing call home.
                if (DateTime.Now - Convert.ToDateTime(lastCallHomeTime) < TimeSpan.FromMinutes(callHomeSyncFrequencyInMinutes))
                {
                    Tracer.ConnectionLeasing.Trace($"Provider:GetCallHomeResponse Skipping callHome, using cachedResponse");
                    // The cached result does not touch Lease_LastCallHomeTime, so the throttle
                    // window keeps counting from the last real call.
                    return new CallHomeResponseState() { ResponseStatus = "Cached" };
                }
            }
            else
            {
                Tracer.ConnectionLeasing.Trace($"Provider:GetCallHomeResponse lastCallHomeTime missing");
            }

            var callHomeResponseState = LeaseCallHomeRequestInternal(provider, allowCredUI, callHomeSyncFrequencyInMinutes, isSilentLogin);
            if (callHomeResponseState != null && callHomeResponseState.IsSuccessfulResponse())
            {
                Tracer.ConnectionLeasing.Trace($"Provider:GetCallHomeResponse response status {callHomeResponseState.ResponseStatus}");
                // The timestamp is updated only on success, so a failed or null result leads to a
                // retry on the next call.
                provider.Lease_LastCallHomeTime = DateTime.Now;
            }
            else
            {
                Tracer.ConnectionLeasing.Error($"Provider:GetCallHomeResponse response status {callHomeResponseState?.ResponseStatus}");
            }

            return callHomeResponseState;
        }

        /// <summary>
        /// The device id comes from the key id of the local public key. For a kid of
        /// "CtxEndpointKey-" followed by a GUID, the text after the prefix must parse as a Guid.
        /// Otherwise no request is sent and null is returned.
        /// </summary>
        private static CallHomeResponseState LeaseCallHomeRequestInternal(IProvider provider,
                                                                 bool allowCredUI,
                                                                 int minimumFrequencyInMinutes,
                                                                 bool isSilentLogin = false)
        {
            CallHomeResponseState result = null;

            string endpointDeviceName = System.Environment.MachineName;
            string endpointDeviceAddress = HostIPAddr.GetClientIPAddress();
            JsonWebKey publicKey = CryptoLibMethods.GetPublicKey();
            if (publicKey != null && !string.IsNullOrEmpty(publicKey.kid))
            {
                // The prefix may appear anywhere in kid, not only at the start; any text before it
                // is ignored.
                var kidPrefixIndex = publicKey.kid?.IndexOf("CtxEndpointKey-");
                if (kidPrefixIndex != null && kidPrefixIndex != -1) //TryParseEndpointDeviceId
                {
                    string galrizoClientVersion = (new GALRIZOHelper()).GetAppVersionForWindows();
                    string endpointDeviceId = publicKey.kid.Substring(kidPrefixIndex.Value + "CtxEndpointKey-".Length);
                    Guid deviceGuid;
                    if (Guid.TryParse(endpointDeviceId, out deviceGuid))
                    {
                        // EndpointKeyId is stored before the request is sent, even if the request
                        // later fails. StartClSync checks this value.
                        provider.EndpointKeyId = endpointDeviceId;
                        string callHomeRequestBody;
                        CallHomeRequestModel request = new CallHomeRequestModel
                        {
                            endpointDevicePublicKey = publicKey,
                            connectionLeaseTypes = new ConnectionLeaseTypes[] {
                                new ConnectionLeaseTypes {
                                    leaseType = "XD", leaseVersion = "2.0"
                                }
                            },
                            endpointDeviceClientName = endpointDeviceName,
                            endpointDeviceId = endpointDeviceId,
                            endpointDeviceAddress = endpointDeviceAddress,
                            endpointDeviceClientType = "ica30",
                            endpointDeviceOSType = osType,
                            endpointDeviceOSVersion = Config.detailedWinVersion,
                            endpointClientVersion = galrizoClientVersion,
                            endpointClientType = clientType,
                            endpointDeviceAppProtectionCapable = !ConfigUtils.IsWindowsServer()
                        };
                        // The request is serialized without indentation and passed to the provider
                        // as a raw body.
                        callHomeRequestBody = JsonConvert.SerializeObject(request, Formatting.None);
                        result = provider.GetCallHomeResponse(allowCredUI, callHomeRequestBody, minimumFrequencyInMinutes, isSilentLogin);
                    }
                    else
                    {
                        Tracer.ConnectionLeasing.Error("Failed to get a valid EndpointDeviceId from JWK KeyId");
                    }
                }
                else
                {
                    Tracer.ConnectionLeasing.Error("Failed to find kid prefix CtxEndpointKey- in JWK KeyId");
                }
            }
            else
            {
                Tracer.ConnectionLeasing.Error("Failed to get JWK Public Key from CryptoLib");
            }

            // Any failed precondition above returns null, and LeaseCallHomeRequest logs that as an
            // error status.
            return result;
        }

        public static bool IsOfflineModeAvailable(IProvider provider)
        {
            // Offline mode needs a non-null cloud provider, a ready offline web store, and
            // permission to use cached resources.
            return (provider != null && provider.IsCloudAccount() == true && provider.OfflineWebStoreReady && AllowAccessToCachedResources(provider));
        }

        /// <summary>
        /// Returns false when leasing is off globally or no properties are cached. Otherwise
        /// alwaysBypassAuthForCachedResources = true returns true. If that flag is false and the
        /// previous logout was explicit, the result is false. In the remaining case,
        /// bypassAuthForCachedResources decides.
        /// </summary>
        public static bool AllowAccessToCachedResources(IProvider provider)
        {
            if (Controller.IsConnectionLeasingEnabled)
            {
                // This is a cache-only read (last argument true), so deciding offline access never
                // triggers a properties request.
                var leasePropertiesResponseModel = provider.GetLeasePropertiesResponse(false, defaultLeasePropertiesFrequencyInHours, true);
                if (leasePropertiesResponseModel?.properties != null)
                {
                    if (!leasePropertiesResponseModel.properties.alwaysBypassAuthForCachedResources && !provider.IsPreviousLogoutExplicit)
                    {
                        return leasePropertiesResponseModel.properties.bypassAuthForCachedResources;
                    }
                    else
                    {
                        return leasePropertiesResponseModel.properties.alwaysBypassAuthForCachedResources;
                    }
                }
            }
            return false;
        }

        internal static void RefreshLeaseEndpoints(IProvider provider, bool allowCredUi)
        {
            try
            {
                // Exceptions are swallowed so the lease workflow can still go on to fetch
                // properties with the existing endpoints.
                provider.RefreshLeaseEndpoints(allowCredUi);
            }
            catch (Exception ex)
            {
                Tracer.ConnectionLeasing.Error("Lease Endpoints - Exception happened in Lease endpoints call", ex);
            }
        }

        /// <summary>
        /// A strict subset of IsRefreshOrLogon; only these two intents force a sync restart.
        /// </summary>
        internal static bool IsExplicitRefreshOrLogon(UserIntent userIntent)
        {
            return userIntent.Equals(UserIntent.Refresh) || userIntent.Equals(UserIntent.Logon);
        }

        internal static bool IsRefreshOrLogon(UserIntent userIntent)
        {
            return userIntent.Equals(UserIntent.Refresh) || userIntent.Equals(UserIntent.Logon) || userIntent.Equals(UserIntent.ImplicitQuickDeploySessionLaunch) || userIntent.Equals(UserIntent.ReloadApps);
        }

        /// <summary>
        /// Builds the sync settings from the current provider's task context without showing
        /// credential UI. If leasing is disabled or properties are missing, the context is returned
        /// without frequency or delay changes.
        /// </summary>
        public static CLSyncTaskContext GetTaskContext()
        {
            try
            {
                CLSyncTaskContext taskContext = null;
                var provider = Controller.getCurrentProvider() as Provider;
                if (provider != null)
                {
                    taskContext = provider.GetCurrentTaskContext();
                    RefreshLeaseEndpoints(provider, false);
                    var leasePropertiesResponseModel = LeasePropertiesRequest(provider, false, defaultLeasePropertiesFrequencyInHours);
                    if (leasePropertiesResponseModel?.properties != null && leasePropertiesResponseModel.properties.resourceLeasingEnabled)
                    {
                        int clSyncFrequencyInMinutes = LeasePropertiesHelper.GetCLSyncFrequencyInMinutes(leasePropertiesResponseModel, defaultClSyncFrequencyInMinutes);
                        // Minutes are converted to milliseconds; for example, 180 minutes becomes
                        // 10,800,000.
                        taskContext.syncFrequency = (long)(clSyncFrequencyInMinutes * 60 * 1000);
                        var clSyncPropertyOnPolicyFile = GetCLSyncFrequencyFromPolicyFile();
                        // A non-zero policy value replaces the server value as is, with no
                        // minute-to-millisecond conversion applied.
                        if (clSyncPropertyOnPolicyFile != 0)
                            taskContext.syncFrequency = clSyncPropertyOnPolicyFile;
                        // The initial delay is set only on this leasing-enabled path.
                        taskContext.initialSyncDelay = GetDefaultInitialClSyncDelay();
                    }
                }

                return taskContext;
            }
            catch (Exception ex)
            {
                Tracer.ConnectionLeasing.Error($"An exception occured in GetTaskContext - {ex}");
                // Any exception, including from the endpoint or properties calls, gives a null
                // context instead of propagating.
                return null;
            }
        }
    }
}
