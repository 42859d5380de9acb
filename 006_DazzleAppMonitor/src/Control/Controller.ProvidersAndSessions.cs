/*
 * Refreshes store providers and their resources, and reconnects, disconnects or logs off the user
 * sessions those providers hold. A refresh syncs State.Providers with the provider source and
 * builds resources from locally installed apps. It merges those with provider results, then tidies
 * unmatched local resources. It finishes by refreshing user names and tokens and signalling
 * completion through State.IsRefreshInProgress, OnRefreshComplete and RefreshHandler. Changes to
 * State.Providers and State.Resources go through SafeWpfDispatcherInvoke, and the session loops
 * iterate a copy of State.Providers, handling each enabled provider in its own try block so that
 * one failure does not stop the rest.
 */
using AccountConfig;
using Dazzle.AppMonitor.Helper;
using Dazzle.Install;
using Dazzle.Launcher;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;

namespace Dazzle.AppMonitor.Control
{
    public static partial class Controller
    {
        /// <summary>
        /// Runs a whole refresh synchronously on the calling thread. A null providersToRefresh is
        /// replaced by State.Providers in the finally block, and that substituted list is what
        /// OnRefreshComplete receives. Exceptions from the main body are logged and swallowed, so
        /// the completion steps after the finally block still run.
        /// </summary>
        public static void RefreshInCurrentThread(RefreshMode incNetwork, bool allowCredUI, Action onComplete, IList<IProvider> providersToRefresh, UserIntent intent)
        {
            using (Tracer.Controller.Block("Refresh"))
            {
                Tracer.Controller.Trace(TraceKind.Verbose, "Refresh intent={0} allow ui={1}", intent, allowCredUI);
                // A refresh that follows provisioning gets its own in-progress value, so observers
                // can tell it apart from an ordinary refresh. Both values are reset to
                // NotRefreshing near the end of the method.
                if (incNetwork == RefreshMode.NetworkFirstAfterProvisioning)
                    State.IsRefreshInProgress = RefreshInProgress.NetworkFirstPostProvisioning;
                else
                    State.IsRefreshInProgress = RefreshInProgress.InProgress;

                try
                {
                    Config.CheckForInstalledComponentsWhenNeeded();

                    // The provider list is synced first, so that GetProviderById inside
                    // EnumLocalResources and the orphan cleanup both work against the current
                    // providers.
                    RefreshProviderList();
                    var localResources = EnumLocalResources();
                    // Resources already in State that are subscribed but have no plugin join the
                    // local list. They then go through the same provider refresh and
                    // PostRefreshTidy handling as installed apps.
                    foreach (var resource in ((IGlobalState)State).Resources)
                    {
                        if (SubscriptionStateUtils.IsSubscribedButNoPlugin(resource.State))
                        {
                            localResources.Add(resource);
                        }
                    }

                    RefreshProvidersResources(localResources, incNetwork, allowCredUI, providersToRefresh, intent);
                    // Tidying comes after the provider refresh, so State.Resources already holds
                    // the provider results when local RIDs are matched against it.
                    PostRefreshTidy(localResources);

                    // The downloader is optional; when present it is refreshed with the same mode,
                    // UI permission and provider subset.
                    if (_downloader != null)
                        _downloader.Refresh(incNetwork, allowCredUI, providersToRefresh);

                    // The store-property config update is not awaited, so it does not hold up the
                    // completion of the refresh.
                    Utils.FireAndForget(() =>
                    {
                        ConfigUtils.GALRIZOShareConfigUpdateStoreProperties();
                    });
                }
                catch (Exception ex)
                {
                    Tracer.Controller.Error(ex, "Exception during refresh");
                }
                finally
                {
                    // Background refreshes skip the user-name and token refresh, and only the
                    // lease workflow runs for them.
                    if (incNetwork != RefreshMode.Background)
                    {
                        try
                        {
                            // Reassigning the parameter here means the later OnRefreshComplete
                            // call also sees State.Providers when the caller passed null.
                            providersToRefresh = providersToRefresh ?? State.Providers;
                            foreach (var provider in providersToRefresh)
                            {
                                // Only providers whose UserName is null, empty or whitespace are
                                // queried again, so a known name is never refetched.
                                if (provider != null && string.IsNullOrWhiteSpace(provider.UserName))
                                {
                                    RefreshUserName(provider);
                                }
                            }

                            analyticsService.RefreshTokens(providersToRefresh);
                        }
                        catch (Exception e)
                        {
                            Tracer.Controller.Error(e, "Exception while refreshing CAS tokens.");
                        }
                    }
                    
                    // Because it sits in finally, the lease workflow is triggered even when the
                    // refresh body threw. It uses whatever provider is current at that moment.
                    TriggerLeaseWorkflow(getCurrentProvider(), allowCredUI, intent);
                }

                // onComplete runs before prelaunch and while IsRefreshInProgress still shows a
                // refresh in progress.
                if (onComplete != null) // It is used to communicate back completion in V2 mode
                    onComplete();

                // trigger prelaunch resources
                RunPrelaunchIfNecessary();                
                
                // The flag is cleared before the event is raised and the handle is set, so
                // listeners woken by either one observe NotRefreshing.
                State.IsRefreshInProgress = RefreshInProgress.NotRefreshing;
                OnRefreshComplete?.Invoke(providersToRefresh, incNetwork, intent);
                // RefreshHandler is signalled last, so threads waiting on it resume only after all
                // other completion work has finished.
                RefreshHandler.Set();
            }
        }

        /// <summary>
        /// Invoked on UI thread if it isn't
        /// </summary>
        /// <param name="action"></param>
        public static void SafeWpfDispatcherInvoke(Action action)
        {
            // Runs the action inline when there is no State, no dispatcher, or the caller is
            // already on the dispatcher thread. Otherwise Invoke blocks the caller until the
            // action has finished on the dispatcher thread. The thread check keeps the dispatcher
            // thread from invoking onto itself.
            if (State == null || State.Dispatcher == null || State.Dispatcher.Thread == Thread.CurrentThread)
                action();
            else
                State.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// This routine ensures the providers are up-to-date
        /// It must be called from the GUI thread
        /// </summary>
        public static void RefreshProviderList()
        {
            // The latest providers from general file off-thread - allow security validation to succeed and allow local provision of stores
            var plist = ResourceUtils.GetProviders(State, true);

            // Don't let a different thread change the results of this call while the code runs
            SafeWpfDispatcherInvoke(() =>
            {
                // Let the list of providers change while running
                ListUtils.UpdateList(State.Providers,
                    plist, (a, b) => a.ID == b.ID, a => true, (a, b) => a.MergeChanges(b));

                // Providers merged in from the latest list are initialised once, wired to
                // InactivityLogOff and the dispatcher. The ProviderInitialized check stops
                // existing providers from being initialised again on later refreshes.
                foreach (IProvider p in State.Providers)
                {
                    if (p is DeliveryServicesClient.Provider)
                    {
                        DeliveryServicesClient.Provider provider = p as DeliveryServicesClient.Provider;
                        if (provider != null && !provider.ProviderInitialized)
                        {
                            provider.OnProviderInitialized(InactivityLogOff, State.Dispatcher);
                        }
                    }
                }
                // Orphans are materialised with ToList before any removal, because removing from
                // State.Resources while the Where query is still enumerating it would invalidate
                // that enumeration.
                var orphans = State.Resources.Where(r => !State.Providers.Contains(r.Provider)).ToList();
                if (orphans.Any())
                {
                    using (Tracer.Controller.Block("Refresh- remove resources not in provider"))
                    {
                        foreach (var r in orphans)
                        {
                            // A resource the user is logically subscribed to is kept but flagged
                            // when its provider disappears, so the subscription survives.
                            // Unsubscribed orphans are dropped outright.
                            if (r.State.IsLogicallySubscribed())
                            {
                                Tracer.Controller.Trace("Leave {0} but mark as removed from provider", r.RID);
                                r.SetFlag(SubscriptionState.UnsubscribedButInProvider);
                            }
                            else
                            {
                                Tracer.Controller.Trace("Remove {0}", r.RID);
                                State.Resources.Remove(r);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// This method is used to check if Store is marked for deletion.
        /// </summary>
        /// <returns>true or false depending upon if Store is marked for deletion</returns>
        public static bool IsProviderMarkedforDeletion(IProvider provider)
        {
            // Defaults to false. Any exception while reading the registry is traced and treated as
            // not marked.
            bool providerMarkedforDeletion = false;
            try
            {
                // The key is opened read-only under the current user hive, and a missing key
                // yields null, meaning no provider is marked. Marking is decided by a value name
                // equal to the provider ID, compared case-sensitively; the value data is never
                // read.
                using (RegistryKey IsStoreForDeletionKey = Registry.CurrentUser.OpenSubKey("Software\\Obrotro\\Dazzle\\\\GPOStoresMarkedBySSP"))
                {
                    if (IsStoreForDeletionKey != null && provider != null)
                    {
                        providerMarkedforDeletion = IsStoreForDeletionKey.GetValueNames().Contains(provider.ID);
                        Tracer.Controller.Trace("Provider {0} is marked for deletion :{1}", provider.ID, providerMarkedforDeletion);
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Controller.Trace("Exception in  IsProviderMarkedforDeletion function {0}", e.Message);
            }
            return providerMarkedforDeletion;
        }

        /// <summary>
        /// This code checks if there is no Store present at all (after accounting for deleting the Stores due to policy)
        /// </summary>
        /// <returns>True or false depending upon if store is present or not</returns>
        public static bool IsNoStorePresent()
        {
            // A null State or a null Providers collection gives a null count, which is treated as
            // zero, so the method returns true. For example, with three providers of which two are
            // marked, the count is 1 and the result is false.
            var providerListCount = State?.Providers?.Where(p => !IsProviderMarkedforDeletion(p))?.ToList()?.Count;
            return (providerListCount ?? 0) == 0;
        }

        /// <summary>
        /// This routine sets the Provider based on a) currentAccount and b) first enabled forced storebypass.
        /// It should be called from GUI thread
        /// </summary>
        public static void SetCurrentProvider(bool isGALRIZOStarted = false)
        {
            // With no current account the provider is cleared rather than falling back to any
            // other store.
            if (Config.CurrentAccount == null)
            {
                // If current account is null, there should be no provider set.
                ChangeProvider(null);
                return;
            }

            // ignore anything about Store Mode if it was explicitly selected by the user
            if (Config.CurrentAccount != null)
            {
                // The account's own provider wins only if it is enabled, not in StoreFrontMode and
                // not marked for deletion. Otherwise selection falls through to the loop below.
                IProvider p = State.Providers.FirstOrDefault(pp => pp.ID == Config.CurrentAccount);
                if ((p != null) && p.Enabled && (p.StoreType != StoreType.StoreFrontMode) && !IsProviderMarkedforDeletion(p))
                {
                    // When started via GALRIZO and the provider's migration status is Active or
                    // later, the provider returned by GetProviderToSwitchForMigrationStore is used
                    // instead.
                    if (isGALRIZOStarted == true && p.WSMigrationStatus >= WSMigrationState.Active)
                    {
                        p = GetProviderToSwitchForMigrationStore(p);
                    }
                    ChangeProvider(p);
                    return;
                }
            }

            // The fallback picks the first NotConfigured provider, in State.Providers order, that
            // is enabled, top-level, not StoreFrontMode and not marked. A DeliveryServicesClient
            // provider also qualifies only if its customer ID property differs from
            // Config.dummyCustomerId.
            foreach (IProvider p in State.Providers.Where(p => p.StoreConfigurationStatus == StoreConfigurationStatus.NotConfigured))
            {
                if (p.Enabled && (p.IsSubProviderOf == null) && (p.StoreType != StoreType.StoreFrontMode) && !IsProviderMarkedforDeletion(p))
                {
                    DeliveryServicesClient.Provider dsProvider = p as DeliveryServicesClient.Provider;
                    if (dsProvider == null || (dsProvider.GetProperty(Config.propertyCustomerId) != Config.dummyCustomerId))
                    {
                        ChangeProvider(p);
                        return;
                    }
                }
            }

            // Reached when no provider qualifies, so the current provider ends up null.
            ChangeProvider(null);
        }

        /// <summary>
        /// Builds one LocalResource per installed app. The provider is looked up from the app's ID
        /// and may be null when no current provider matches; PostRefreshTidy deals with those
        /// resources.
        /// </summary>
        private static IList<IResource> EnumLocalResources()
        {
            using (Tracer.Controller.Block("GetLocalResources"))
            {
                // create list of configured local resources
                IList<IResource> localResources = new List<IResource>();
                IList<Install.InstalledAppData> installedApps = Install.InstallAPI.InstalledApps;

                // enumerate local resources
                using (Tracer.Misc.Block("Pre-Process Shortcuts"))
                {
                    foreach (Install.InstalledAppData appShortcut in installedApps)
                    {
                        // The provider ID is derived from the app's RID, so local apps attach to
                        // providers only through that ID.
                        string pid = ResourceUtils.ProviderIdFromRID(appShortcut.ObrotroId);
                        IProvider provider = State.GetProviderById(pid);

                        SubscriptionState state = SubscriptionState.Subscribed;
                        // With ConfigMgr support on, apps installed only by ConfigMgr are listed
                        // with state None instead of Subscribed, so they are not treated as user
                        // subscriptions.
                        if (Config.ConfigMgrSupportEnabled && Install.InstallAPI.IsInstalledOnlyByConfigMgr(appShortcut))
                        {
                            state = SubscriptionState.None;
                        }

                        LocalResource mergedResource = new LocalResource(provider, appShortcut.ObrotroId, state,
                                                                         appShortcut.DisplayName, appShortcut.Description,
                                                                         appShortcut.DisplayIcon, appShortcut.DisplayOrder,
                                                                         appShortcut.RegistryKey,
                                                                         appShortcut.LaunchCommandLine,
                                                                         appShortcut.ShowOnDesktop, appShortcut.ShowOnStartmenu,
                                                                         appShortcut.StartmenuFolder, appShortcut.ResourceKey,
                                                                         appShortcut.LaunchPreference, appShortcut.LeaseSupported, appShortcut.LeaseType, appShortcut.LeaseVersion)
                        {
                            Keywords = appShortcut.Keywords,
                            LocalThumbprint = appShortcut.Thumbprint
                        };
                        mergedResource.VPrefer = appShortcut.Vprefer;
                        localResources.Add(mergedResource);
                    }
                }

                return localResources;
            }
        }

        /// <summary>
        /// Builds one LocalResource from a single registry key and returns null when nothing loads.
        /// Unlike EnumLocalResources, it always uses Subscribed and does not set Keywords or
        /// LocalThumbprint.
        /// </summary>
        private static IResource LoadLocalResource(string regkey)
        {
            using (Tracer.Controller.Block("LocaLocalResource"))
            {
                Install.InstalledAppData installApp = Install.InstallAPI.LoadAppFromRegKey(regkey);
                if (installApp == null)
                {
                    return null;
                }

                string pid = ResourceUtils.ProviderIdFromRID(installApp.ObrotroId);
                IProvider provider = State.GetProviderById(pid);

                Tracer.Controller.Trace("adding Vprefer data to new resource. Vprefer : {0}", installApp.Vprefer);
                LocalResource mergedResource = new LocalResource(provider, installApp.ObrotroId, SubscriptionState.Subscribed,
                                                                 installApp.DisplayName, installApp.Description,
                                                                 installApp.DisplayIcon, installApp.DisplayOrder,
                                                                 installApp.RegistryKey,
                                                                 installApp.LaunchCommandLine,
                                                                 installApp.ShowOnDesktop, installApp.ShowOnStartmenu,
                                                                 installApp.StartmenuFolder,
                                                                 installApp.ResourceKey, installApp.LaunchPreference, installApp.LeaseSupported, installApp.LeaseType, installApp.LeaseVersion);
                mergedResource.VPrefer = installApp.Vprefer;
                return mergedResource;
            }

        }

        /// <summary>
        /// Runs on the dispatcher because it reads and adds to State.Resources.
        /// </summary>
        private static void PostRefreshTidy(IEnumerable<IResource> localResources)
        {
            SafeWpfDispatcherInvoke(() =>
            {
                using (Tracer.Controller.Block("PostRefreshTidy-Continuation"))
                {                    
                    // look for unmatched local resources to unsubscribe or add as local only
                    foreach (IResource local in localResources)
                    {
                        // A local app with no provider is matched to existing resources only by
                        // RID. An unmatched one is flagged and added so that it still appears; a
                        // matched one is left as it is.
                        if (local.Provider == null)
                        {
                            String rid = local.RID;
                            IResource match = State.Resources.FirstOrDefault(r => r.RID == rid);
                            if (match == null)
                            {
                                /* Special pre-emptive action for orphan local apps so Launch Status provider can see them.
                                 * Hack added to new resources in OnFetchResourcesComplete */
                                local.SetFlag(SubscriptionState.UnsubscribedButInProvider);

                                // bit of dangling local app with no associated provider - add it
                                State.Resources.Add(local);
                            }

                            // A resource that was in a store we are no longer using will hang around
                            // until something changes the status of the store or the app is removed
                            // There is no need to do anything
                        }
                        else if (local.State.IsSubscribedButNoPlugin() && local.HaveSuitableClient)
                        {
                            // late arrival - subscribe it in the background but don't mark it as the original subscription request being processed
                            // assertion - if we silently subscribed it earlier then local == subscribed
                            local.MarkRequestedSubscriptionWithPlugin();
                            SubscriptionsController.SubscribeLocallyInBackground(local);
                        }
                    }
                }
            });
        }

        private static void ApplyDemoWorkflow(IEnumerable<string> demo, ServerSubscriptionState test, ServerSubscriptionState match, ServerSubscriptionState nomatch, ServerSubscriptionState negative)
        {
            if (demo != null)
            {
                // Without State there are no resources to adjust, so the method returns early.
                if (State == null) return;
                foreach (IResource r in State.Resources)
                {
                    if (Utils.IsDemoResource(demo, r.RID))
                    {
                        if (r.State == SubscriptionState.None)
                        {
                            // For a positive match, a server state equal to test or match becomes
                            // match, and anything else becomes nomatch.
                            if (r.ServerState == test || r.ServerState == match)
                                r.ServerState = match;
                            else
                                r.ServerState = nomatch;
                        }
                        // else ignore already subscribed resources
                    }
                    else if (demo.FirstOrDefault(d => (d.StartsWith("-@@") && r.RID.EndsWith(d.Substring(1), StringComparison.OrdinalIgnoreCase)) || d.Equals("-" + r.RID, StringComparison.OrdinalIgnoreCase)) != null) // ignore the header and match on /string/ or match whole RID (without -)
                    {
                        // For a negative match, a server state equal to test becomes negative, and
                        // anything else becomes nomatch.
                        if (r.State == SubscriptionState.None)
                        {
                            if (r.ServerState == test)
                                r.ServerState = negative;
                            else
                                r.ServerState = nomatch;
                        }
                    }
                }
            }
        }

        public static void ReconnectProvidersSessions(bool allowCredUI, UserIntent intent)
        {
            // Passes refreshAfterwards as false, so no provider is collected and the refresh that
            // follows receives an empty provider list.
            ReconnectProvidersSessions(allowCredUI, false, null, intent, null);
        }

        /// <summary>
        /// Reconnects sessions, then always runs a network-first refresh and a connection-status
        /// update before calling onComplete. A null userRequestedProviders means every enabled,
        /// unmarked provider is reconnected.
        /// </summary>
        public static void ReconnectProvidersSessions(bool allowCredUI, bool refreshAfterwards, Action onComplete, UserIntent intent, IList<IProvider> userRequestedProviders)
        {
            IList<IProvider> providersReconnected = new List<IProvider>();

            using (Tracer.Controller.Block("ReconnectProvidersSessions"))
            {
                //DLM re-launch all apps
                if (intent == UserIntent.RelaunchDesktopsOnly)
                {
                    // RelaunchDesktopsOnly silently reconnects only the current provider, in the
                    // background, whatever the SupportWorkspaceControl setting. No provider is
                    // collected, so the refresh that follows gets an empty list.
                    Tracer.Controller.Trace("Reconnecting the desktops in background on system startup");
                    IProvider provider = State.CurrentProvider;
                    provider?.ReconnectUserSessions(allowCredUI: allowCredUI, internalName: null,
                                                    LaunchProgressUI.CreateAndShow, LaunchProgressUI.UpdateLaunchBox,
                                                    isBackgroundSilentLaunch: true);
                }
                else
                {
                    if (Config.SupportWorkspaceControl)
                    {
                        // Iterating a copy keeps the loop valid if State.Providers changes during
                        // a reconnect, for example through a refresh on the dispatcher.
                        foreach (IProvider provider in new List<IProvider>(State.Providers))
                        {
                            if (provider.Enabled && !IsProviderMarkedforDeletion(provider))
                            {
                                if (userRequestedProviders == null || userRequestedProviders.Contains(provider))
                                {
                                    try
                                    {
                                        ReconnectStatus reconnectStatus = provider.ReconnectUserSessions(allowCredUI: allowCredUI, internalName: null, 
                                            LaunchProgressUI.CreateAndShow, LaunchProgressUI.UpdateLaunchBox, isBackgroundSilentLaunch: false);
                                        // A provider is collected for the follow-up refresh only
                                        // when refreshAfterwards is set and the reconnect was
                                        // neither an authentication error nor cancelled by the
                                        // user.
                                        if (refreshAfterwards && reconnectStatus != ReconnectStatus.AuthenticationError
                                            && reconnectStatus != ReconnectStatus.UserCancelled)
                                        {
                                            providersReconnected.Add(provider);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Tracer.Controller.Error(ex, "Reconnect sessions for {0} threw unexpected exception", provider);
                                    }
                                }
                            }
                        }
                    }
                    else
                        Tracer.Controller.Trace("Workspace Control is not enabled");
                }
            }

            using (Tracer.Controller.Block("Refresh after Reconnect"))
            {
                // Credential UI is allowed for this refresh whatever allowCredUI was, and it runs
                // even when the list is empty.
                RefreshInCurrentThread(RefreshMode.NetworkFirstAfterProvisioning, true, null, providersReconnected, intent);
            }

            // The status check targets one provider only when exactly one reconnected. With zero
            // or two or more, null is passed.
            _connStatusMonitor.RefreshConnectionStatus(providersReconnected.Count == 1 ? providersReconnected[0] : null);

            if (onComplete != null)
                onComplete();
        }

        /// <summary>
        /// This method is to be used only with Workspace control
        /// ReconnectStatus is returned to caller depending upon authentication, app is already running or wait/call IHandler::onSuccess
        /// from Windows Store SDK
        /// </summary>
        /// <param name="provider">provider</param>
        /// <param name="internalName">name of the app to be launched</param>
        /// <returns>ReconnectStatus enum- specifying the reconnect status, whether the plugin is to wait or proceed with launch</returns>
        public static ReconnectStatus ReconnectProvidersSessionsPriorToLaunch(IProvider provider, string internalName, Func<string, string, string, string, bool?, uint> Show = null, Action<uint, string, uint, string> UpdateLaunchBox = null)
        {
            // Returns NotInTail without reconnecting when Workspace Control is off, the provider
            // is disabled, or internalName starts with "PreLaunch". Otherwise it returns the
            // provider's own reconnect status, with credential UI allowed. The provider and
            // internalName are dereferenced without null checks.
            using (Tracer.Controller.Block("ReconnectProvidersSessionsPriorToLaunch"))
            {
                if (!Config.SupportWorkspaceControl)
                {
                    Tracer.Controller.Trace("Workspace control disabled, abort");
                    return ReconnectStatus.NotInTail;
                }

                Tracer.Controller.Trace("provider = {0} name of app to be launched = {1}", provider, internalName);

                if (!provider.Enabled)
                {
                    Tracer.Controller.Trace("Provider disabled, abort");
                    return ReconnectStatus.NotInTail;
                }

                // For initial connect for PreLaunch App, Will not go for initial connect, since During initial connect this will  again call reconnect sessions prior to launch
                if (internalName.StartsWith("PreLaunch"))
                {
                    return ReconnectStatus.NotInTail;
                }

                // If the status is not NotInTail, ultimately returning from Launch API.
                return provider.ReconnectUserSessions(allowCredUI: true, internalName: internalName, Show, UpdateLaunchBox, isBackgroundSilentLaunch: false);
            }
        }

        /// <summary>
        /// This method is to be used only with Workspace control
        /// ReconnectStatus is returned to caller to proceed after launch and start Brokering worker
        /// from Windows Store
        /// </summary>
        /// <param name="launchedProvider">provider</param>
        /// <returns>ReconnectStatus enum- specifying the reconnect status</returns>
        public static ReconnectStatus ReconnectProvidersSessionsAfterLaunch(IProvider launchedProvider)
        {
            // Reconnects every enabled provider except the launched one, without credential UI. A
            // null launchedProvider means all enabled providers.
            using (Tracer.Controller.Block("ReconnectProvidersSessionsAfterLaunch)"))
            {
                if (!Config.SupportWorkspaceControl)
                {
                    Tracer.Controller.Trace("Workspace control disabled, abort");
                    return ReconnectStatus.NotInTail;
                }

                if (launchedProvider != null)
                {
                    Tracer.Controller.Trace("ignore provider provider = {0} ", launchedProvider);
                }
                try
                {
                    foreach (IProvider provider in new List<IProvider>(State.Providers))
                    {
                        if (provider.Enabled)
                        {
                            if (launchedProvider == null || provider != launchedProvider)
                            {
                                try
                                {
                                    ReconnectStatus reconnectStatus = provider.ReconnectUserSessions(allowCredUI: false, internalName: null, 
                                        LaunchProgressUI.CreateAndShow, LaunchProgressUI.UpdateLaunchBox, isBackgroundSilentLaunch: false);
                                    // The first cancellation or authentication error stops the
                                    // loop, so later providers are not attempted, yet the method
                                    // still returns Reconnected.
                                    if (reconnectStatus == ReconnectStatus.UserCancelled || reconnectStatus == ReconnectStatus.AuthenticationError)
                                    {
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Tracer.Controller.Error(ex, "Reconnect sessions for {0} threw unexpected exception", provider);
                                }
                            }
                        }
                    }
                    return ReconnectStatus.Reconnected;
                }
                catch (Exception e)
                {
                    // treat ctx::brokering, node control panel missing or CA/WS Plugin internal error as silent failure - return NotInTail to WSmgr
                    Tracer.Controller.Error(e, "Error during reconnect - treat as silent failure");
                    // Only exceptions raised outside the per-provider try land here, such as
                    // copying the provider list.
                    return ReconnectStatus.NotInTail;
                }
            }
        }

        public static void QueueDisconnectProvidersSessions()
        {
            // Puts the disconnect on the high-priority background queue and returns without
            // waiting for it.
            _backgroundJobList.AddToHighPriorityQueue("Disconnect", DisconnectProvidersSessions);
        }

        /// <summary>
        /// With Workspace Control, every enabled provider disconnects all of its sessions. Without
        /// it, a single native disconnect runs against Config.ObrotroICAPath, and a non-success
        /// error code is only traced.
        /// </summary>
        public static void DisconnectProvidersSessions()
        {
            using (Tracer.Controller.Block("DisconnectProvidersSessions"))
            {
                if (Config.SupportWorkspaceControl)
                {
                    foreach (IProvider provider in new List<IProvider>(State.Providers))
                    {
                        if (provider.Enabled)
                        {
                            try
                            {
                                // In desktop mode IsDisconnectedCalled is set before each provider
                                // call, so it is already true even if that call throws.
                                if (Config.LiveInDesktopMode)
                                {
                                    Tracer.Misc.Trace("Desktop Lock: DisconnectProvidersSessions called");
                                    IsDisconnectedCalled = true;
                                }
                                provider.DisconnectAllUserSessions();
                            }
                            catch (Exception ex)
                            {
                                Tracer.Controller.Error(ex, "DisconnectAllUserSessions for {0} threw unexpected exception", provider);
                            }
                        }
                    }
                }
                else
                {
                    try
                    {
                        int errorCode = LaunchUtils.CCM.DisconnectAllSessions(Config.ObrotroICAPath);
                        if (errorCode == (int)LaunchUtils.CCM.ErrorCode.Success)
                            Tracer.Launch.Trace("WorkspaceControl Disabled:DisconnectAllSessions complete");
                        else
                            Tracer.Launch.Trace("WorkspaceControl Disabled:DisconnectAllSessions error code: {0}", errorCode);
                    }
                    catch (Exception ex)
                    {
                        Tracer.Controller.Error(ex, "WorkspaceControl Disabled:DisconnectAllUserSessions threw unexpected exception");
                    }
                }
            }
        }

        /// <summary>
        /// Disconnects one user's sessions, and only when Workspace Control is enabled; with it
        /// off, nothing is disconnected. Each enabled provider in a snapshot of State.Providers is
        /// asked in turn.
        /// </summary>
        public static void DisconnectProvidersUserSessions(string username, string domain)
        {
            using (Tracer.Controller.Block("DisconnectProvidersUserSessions"))
            {
                if (Config.SupportWorkspaceControl == true)
                {
                    var providers = new List<IProvider>(State.Providers);
                    foreach (IProvider provider in providers)
                    {
                        if (provider.Enabled)
                        {
                            try
                            {
                                if (Config.LiveInDesktopMode)
                                {
                                    Tracer.Misc.Trace("Desktop Lock: DisconnectProvidersUserSessions called");
                                    IsDisconnectedCalled = true;
                                }
                                provider.DisconnectUserSessions(username, domain);
                            }
                            catch (Exception ex)
                            {
                                Tracer.Controller.Error(ex, "DisconnectUserSessions for {0} threw unexpected exception", provider);
                            }
                        }
                    }

                    // All providers are off the table DisconnectUserSessions from Native is a fallback, it is because we dont want to run that code. 
                    if (providers != null && providers.Count == 0)
                    {
                        // The native per-user disconnect runs only when the provider snapshot was
                        // empty. Both success and failure return at once.
                        try
                        {
                            int errorCode = LaunchUtils.CCM.DisconnectUserSessions(Config.ObrotroICAPath, username, domain);
                            if (errorCode == (int)LaunchUtils.CCM.ErrorCode.Success)
                                Tracer.Launch.Trace("DisconnectUserSessions complete");
                            else
                                Tracer.Launch.Error("DisconnectUserSessions error code: {0}", errorCode);
                            return;
                        }
                        catch (Exception ex)
                        {
                            Tracer.Controller.Error(ex, "DisconnectUserSessions threw unexpected exception");
                            return;
                        }
                    }
                }
                else
                {
                    Tracer.Controller.Trace("Workspace Control is not enabled, not disconnecting sessions");
                }
            }
        }

        /// <summary>
        /// Unlike the disconnect methods, log-off does not depend on Workspace Control. Every
        /// enabled provider is asked to log off its sessions.
        /// </summary>
        public static void LogOffProvidersSessions()
        {
            using (Tracer.Controller.Block("LogOffProvidersSessions"))
            {
                foreach (IProvider provider in new List<IProvider>(State.Providers))
                {
                    if (provider.Enabled)
                    {
                        try
                        {
                            provider.LogoffUserSessions();
                        }
                        catch (Exception ex)
                        {
                            Tracer.Controller.Error(ex, "LogOff UserSessions for {0} threw unexpected exception", provider);
                        }
                    }
                }
            }
        }

        public static void GetEndpointsFromAccountConfig(IProvider p)
        {
            // The discovery document is fetched only when CheckIfNetworkCallShouldbeMade allows
            // it; otherwise only a trace is written.
            bool bCheckDiscoveryDocUpdates = CheckIfNetworkCallShouldbeMade(p);
            if (bCheckDiscoveryDocUpdates == true)
            {
                //Gets the discovery document from Account Config
                var responseString = _refreshDiscoveryDocHandler.InvokeRefreshDiscoveryDocEventHandler(null, new GetRefereshDiscoveryDocEventArgs { Id = System.Guid.NewGuid().ToString(), DiscoveryUrl = p.ConfigURL, ReqContext = null });
                // The response is JSON with "status" and "payload". Re-parsing payload's text
                // works whether the payload arrives as a nested object or as a JSON string.
                var responseObj = Newtonsoft.Json.Linq.JObject.Parse(responseString);
                var resultCode = responseObj["status"].ToObject<string>();
                var payload = JObject.Parse(responseObj["payload"].ToString());

                //STATUS for success is 0 and hence check for status is made , status in the payload is deprecated
                if (resultCode == "0")
                {
                    // Optional payload fields become null when absent, and digest defaults to an
                    // empty string.
                    var epsInfo = payload["endpointsInfo"]?.ToObject<IDictionary<string, string>>();
                    var parsedAccountsXML = payload["parsedAccountsXML"]?.ToObject<IDictionary<string, string>>();
                    string rawAccountsXML = payload["rawAccountsXML"]?.ToString();
                    var idpClientConfig = payload["idpClientConfig"];
                    string digest = payload["digest"]?.ToString() ?? "";

                    Dazzle.BaseClassLibrary.Shims.AppReceiver.ConfigureCloudStoreFromAccountConfig(rawAccountsXML, $"https://{new Uri(parsedAccountsXML["discoveryURL"]).Host}/Obrotro/Roaming/Accounts", digest);

                    // The provider configuration is updated only after the cloud store has been
                    // configured, and only on status "0".
                    p.UpdateProviderConfiguration(epsInfo, parsedAccountsXML, idpClientConfig);
                }
                else
                {
                    // On a non-zero status, the failure is only logged, from errorCode and
                    // errorDescription in the payload, and the provider is left unchanged.
                    Tracer.Controller.Error("Error code:" + payload["errorCode"].ToObject<string>() + " Error Message: " + payload["errorDescription"].ToObject<string>());
                }                
            }
            else
            {
                Tracer.Controller.Trace("Store is offline and there is no change in Authdomain");
            }
        }

        /// <summary>
        /// This function is to compare the values of auth endpoint url and auth domain only when the store is enabled.
        /// Discovery receiveXML value is fetched before updating configURL, parsedAccountsXML. Hence stale values will be available at provider.ConfigURL and store.ParsedAccountsXml.
        /// Fetch the latest values of auth endpoint and auth domain and store it in a separate variable. Check if there is any change in the values.
        /// If yes, throw a comms error and move the code to the catch block. In the catch block, notify the UI about authdomain change and switch to the error view.
        /// </summary> 
        /// <param name="provider"></param>       
        /// <param name="currentAuthEndpointUrl"></param> 
        /// <param name="currentAuthDomain"></param> 
        /// <exception cref="CommsError">CredentialsFailure.AuthDomainChanged</exception>
        public static void CheckAuthDomainChange(IProvider provider, string currentAuthEndpointUrl, string currentAuthDomain)
        {
            string fetchedAuthDomain;
            // The latest endpoint and domain are fetched even when the comparison below is
            // skipped.
            string fetchedAuthEndpointUrl = FetchAuthEndpointUrlAfterDiscovery(provider, out fetchedAuthDomain);

            // currentAuthEndpointUrl ??Condition to check if the account entry has been created after reconnect call.
            if (!string.IsNullOrEmpty(currentAuthEndpointUrl) && !provider.ChangeInAuthDomainObserved)
            {
                // Compared only when a current endpoint exists and no change has already been
                // observed. The current values are lowercased and trimmed, while the fetched ones
                // are compared as returned. For example, "Corp.Local " becomes "corp.local", which
                // equals a fetched "corp.local", so there is no change.
                if (currentAuthEndpointUrl.ToLower().Trim() != fetchedAuthEndpointUrl || currentAuthDomain.ToLower().Trim() != fetchedAuthDomain)
                {
                    Tracer.Controller.Trace("Change in Auth Domain has been noticed. Switching to error view.");
                    Tracer.Controller.Trace("Authdomain values : " + currentAuthDomain + " : " + fetchedAuthDomain);
                    Tracer.Controller.Trace("auth ep url values: " + currentAuthEndpointUrl + " : " + fetchedAuthEndpointUrl);
                    // The provider is flagged first, and the protocol-error event is raised only
                    // for the current provider. The CommsError is then thrown in every case where
                    // a change was found, so the caller must handle it.
                    provider.NotifyAboutAuthDomainChange(true);
                    if (provider == State.CurrentProvider)
                    {
                        OnAuthProtocolError?.Invoke();
                    }
                    throw new CommsError(provider, "Auth domain has changed during discovery", CredentialsFailure.AuthDomainChanged);
                }
            }
        }
    }
}
