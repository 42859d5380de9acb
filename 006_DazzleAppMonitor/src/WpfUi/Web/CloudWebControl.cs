/*
 * Drives the cloud store web page for one shared instance: it signs the current Provider in, sets
 * its online or offline status string, refreshes the provider and its sub-providers, then builds
 * the store address and navigates the browser. ReloadWebPage either authenticates directly or
 * first waits for a silent refresh when an auth domain change was flagged. Failures go through
 * HandleCommsError or HandleGeneralException, which fall back to cached resources through
 * CanOfflineLoadContinue or switch the view to sign-in or error. LastLoginTimeForCloud doubles as
 * a login marker: 0 while pending, a positive Unix-millisecond login time on success, -1 on
 * failure. Provider and web must be assigned before most members run, since they are dereferenced
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Dazzle.AppMonitor.Control;
using Dazzle.BaseClassLibrary.Analytics;
using Analytics;
using System.Timers;
using Dazzle.BaseClassLibrary;
using Dazzle.Logger;
using Dazzle.Model;

namespace Dazzle.AppMonitor.WpfUi.Web
{
    public class CloudWebControl : IProviderWebControl
    {
        /// <summary>
        /// Created on the first GetInstance call and then reused, so every caller shares one login
        /// subscription and one load state.
        /// </summary>
        private static IProviderWebControl _instance;

        /// <summary>
        /// Starts as Loading, the enum's default value, so a login event does nothing until
        /// OnUnloadWebPage or a failed sign-in sets Unloaded.
        /// </summary>
        private WebUiState _currentState;

        /// <summary>
        /// Not assigned in this class; every load, status and offline decision below reads and
        /// writes this provider.
        /// </summary>
        public IProvider Provider { get; set; }
        /// <summary>
        /// Browser host whose view, watchdog timer, navigation and page callbacks are driven from
        /// here.
        /// </summary>
        public IWebControl web { get; set; }

        public Uri PageUri { get; set; }

        private CloudWebControl()
        {
            var authmanLiteController = AuthmanLite.AuthmanLiteController.GetInstance();
            // With no lite controller instance, the subscription is skipped and logins never
            // trigger a reload.
            if (authmanLiteController != null)
            {
                authmanLiteController.UserLoggedInEvent += UserLoggedInEventHandler;
            }
        }
        public static IProviderWebControl GetInstance()
        {
            if (_instance == null)
            {
                _instance = new CloudWebControl();
            }
            return _instance;
        }
        /// <summary>
        /// A flagged auth domain change sends the load through a silent refresh first; otherwise
        /// sign-in and load start at once.
        /// </summary>
        public void ReloadWebPage(Boolean cachedResourcesAvailable)
        {
            if (Provider.ChangeInAuthDomainObserved)
            {
                FixAuthDomainChangeAndLoadWebUI(cachedResourcesAvailable);

            }
            else
            {
                AuthenticateAndLoadWebUI(cachedResourcesAvailable);
            }
        }

        /// <summary>
        /// Whether the store page and its browser can be set up for a quick launch of this store.
        /// </summary>
        public bool CanLoadAnthemdAndDazzlingMod(IProvider provider)
        {
            // Only the null check decides; nothing else about the provider is consulted.
            return provider != null;
        }

        public void OnUnloadWebPage()
        {
            _currentState = WebUiState.Unloaded;
        }

        /// <summary>
        /// Unless the provider is already offline, the login marker answers directly: 0 gives
        /// Pending, -1 gives Failure, and a login 3000 ms ago gives Success because 3000 &lt; 5000;
        /// a login 6000 ms ago falls through and signs in again.
        /// </summary>
        public string GoOnline()
        {
            if (Provider.OnlineStatus != StatusStrings.cloudOfflineStatus)
            {
                // Milliseconds since the Unix epoch, the same scale AuthenticateAndLoadWebUI
                // stores.
                var currentTime = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
                if (Provider.LastLoginTimeForCloud == 0)
                {
                    return StatusStrings.Pending;
                }
                else if (Provider.LastLoginTimeForCloud > 0 && currentTime - Provider.LastLoginTimeForCloud < 5000)
                {
                    return StatusStrings.Success;
                }
                else if (Provider.LastLoginTimeForCloud < 0)
                {
                    return StatusStrings.Failure;
                }
            }

            // Reached when offline or when the last login is older than five seconds;
            // SetCloudOnlineStatus then starts the lease workflow if the provider had been
            // offline.
            Provider.GetWebCookies(true);

            Controller.RefreshUserName(Provider);
            SetCloudOnlineStatus();
            return StatusStrings.Success;
        }

        public void pageReady()
        {
            // The refresh runs as a background job so the caller returns at once; the page is told
            // the user name only after the refresh ends.
            BackgroundJobList.Instance.StartAsyncAction("RefreshUserName", () =>
            {
                Controller.RefreshUserName(Controller.State.CurrentProvider);
                web.InvokeNoteUsernameAction(Controller.State.LoggedOnUser);
            });
        }

        /// <summary>
        /// Returns the status string for the page; each branch also decides the view, and the
        /// offline branch has the side effects of CanOfflineLoadContinue.
        /// </summary>
        public string HandleCommsError(CommsError err, bool cachedResourcesAvailable = false)
        {
            Tracer.Cloud.Trace("Exception occured : " + err.Message + " , " + err.StackTrace);
            string status;

            // A prior try-offline click wins over every other outcome; a null Provider counts as
            // not clicked.
            if (Provider?.TryOfflineClicked??false)
            {
               status = StatusStrings.cloudOfflineStatus;
            }            
            else if (Provider?.IsDeleting == false && !err.WasCancelled && CanOfflineLoadContinue(cachedResourcesAvailable, GetOfflineBannerReason(err)))
            {
                status = StatusStrings.cloudOfflineStatus;
            }
            else
            {
                //Switch to signin page on close.
                if (err.WasCancelled)
                {
                    Controller.SafeWpfDispatcherInvoke(() =>
                    {
                        web.CurrentView = View.SignIn;
                    });

                    status = StatusStrings.Cancelled;
                }
                else
                {
                    Controller.SafeWpfDispatcherInvoke(() =>
                    {
                        web.CurrentView = View.Error;
                    });

                    status = StatusStrings.Failure;
                }
            }

            // Runs after any branch, so the auth domain change is flagged even when the offline
            // fallback succeeded.
            if (err.CredentialsProblem == CredentialsFailure.AnotherSourceAlreadyLoggedOn)
            {
                Provider.NotifyAboutAuthDomainChange(true);
            }

            return status;
        }

        public string HandleGeneralException(Exception e)
        {
            Controller.SafeWpfDispatcherInvoke(() =>
            {
                web.CurrentView = View.Error;
            });

            Tracer.Cloud.Trace("Exception occured : " + e.Message + " , " + e.StackTrace);
            return StatusStrings.Failure;
        }

        /// <summary>
        /// A ready window with an OK refresh that is out of sync or explicitly requested makes the
        /// page refresh itself and returns before caching; that applies only when the list is null
        /// or holds this provider. Otherwise an OK refresh outside CheckStaleness marks the page in
        /// sync and caches the resources.
        /// </summary>
        public void VerifyRefreshStateAndUpdateCacheFile(IList<IProvider> providersRefreshed, RefreshMode mode, bool webWindowReady, bool webUIOutOfSync,
            bool explicitRefresh)
        {
            //cachedResources Refresh was completed, WebUI doesn't need to be reloaded.
            if (webWindowReady && Provider.LastRefreshStatus == LastRefreshStatus.LastOK && (webUIOutOfSync || explicitRefresh))
            {
                if (providersRefreshed == null || providersRefreshed.Contains(Provider))
                {
                    if (webUIOutOfSync)
                    {
                        Tracer.DServices.Trace("OnRefreshComplete : Setting DoBackgroundRefresh true");
                        Config.DoBackgroundRefresh = true;
                    }

                    explicitRefresh = false;
                    Tracer.Web.Trace("invoke_Refresh");
                    web.InvokeRefresh(false);
                    return;
                }
            }

            // CheckStaleness is the mode offline loads use in EnsureResourcesAreLoaded, so those
            // checks never re-cache the resources.
            if (Provider.LastRefreshStatus == LastRefreshStatus.LastOK && mode != RefreshMode.CheckStaleness)
            {
                web.NoteWebUIInSyncWithNativeRefresh();
                Controller.CacheCurrentProviderResource(true);
                Tracer.DServices.Trace("Completed caching the resource for provider {0}.", Provider.ID.ToString());
            }
        }

        public void EnsureResourcesLoadOnOffline()
        {
            web.ResetTimer();
            // Same reload as the offline branch of CanOfflineLoadContinue, but the online status
            // is left as it is.
            EnsureResourcesAreLoaded(true, LoadWebUI);
        }

        /// <summary>
        /// Runs on a timer thread, so the view check and switch are marshalled to the WPF
        /// dispatcher.
        /// </summary>
        public void WatchDogloadScreenTimerHandler(System.Object sender, ElapsedEventArgs e)
        {
            using (Tracer.Web.Block(" WatchDogloadScreenTimerHandler"))
            {
                Controller.SafeWpfDispatcherInvoke(() =>
                {
                    //Check for any critical action is running. If yes, wait. 
                    if (web.CurrentView == View.Loading && !Controller.State.SecondaryDialogOpen && !AuthmanLite.AuthmanLiteController.IsAMLWindowOpen)
                    {

                        // A page still loading at the timeout falls back to the cached offline
                        // store when allowed, else shows the error view; both paths stop the
                        // download threads.
                        if (CanOfflineLoadContinue(Provider.OfflineWebStoreReady, GAEvents.OfflineBannerReason.Timeout))
                        {
                            Tracer.Web.Trace("Transitioning to web view, timeout {0} met in ShieldOfflineModeEnabled", Config.WebUILoadingWatchDogTimeout);
                            AsyncDownloader.bStopThreads = true;
                            web.CurrentView = View.Web;
                        }
                        else
                        {
                            Tracer.Web.Trace("Transitioning error screen, loading screen is there for {0}", Config.WebUILoadingWatchDogTimeout);
                            AsyncDownloader.bStopThreads = true;
                            web.CurrentView = View.Error;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// A failed offline attempt sends the user back to the sign-in view.
        /// </summary>
        public bool TryOfflineLoad()
        {
            var goOfflineLoadResult = CanOfflineLoadContinue(Provider.OfflineWebStoreReady, GAEvents.OfflineBannerReason.ClickedTry);
            if (goOfflineLoadResult)
            {
                Tracer.Cloud.Trace("Able to load page offline after clicking try offline mode");
                return goOfflineLoadResult;
            }
            Tracer.Cloud.Error("Could not load page offline after clicking try offline mode");
            HandleAuthCancel();
            return goOfflineLoadResult;
        }

        public void HandleAuthCancel()
        {
            Tracer.Cloud.Trace("Switching View to sign-in page");
            //Switch to signin page on close.
            Controller.SafeWpfDispatcherInvoke(() =>
            {
                web.CurrentView = View.SignIn;
            });
        }

        /// <summary>
        /// Despite its name, a successful attempt marks the provider offline, optionally tells the
        /// page, resets the timer, starts a no-prompt staleness refresh that ends in LoadWebUI and
        /// logs the banner reason. It returns false when leases deny cached access or no cached
        /// resources exist. An already offline provider without a try-offline click just shows the
        /// web view and returns true.
        /// </summary>
        public bool CanOfflineLoadContinue(bool cachedResourcesAvailable, GAEvents.OfflineBannerReason reason = GAEvents.OfflineBannerReason.NotSet, bool updateGoOnline = true)
        {
            var result = false;
            if (Provider.OnlineStatus != StatusStrings.cloudOfflineStatus || Provider.TryOfflineClicked) // Don't try offline if we are already in an offline state or we have tried offline before and came to this page again.
            {
                if (LeaseWorkflowHelper.AllowAccessToCachedResources(Provider) && cachedResourcesAvailable)
                {
                    string provider_status = StatusStrings.cloudOfflineStatus;
                    Tracer.Web.Trace($"CheckCloudOfflineCondition.ConnectionLeasingEnabled={Controller.IsConnectionLeasingEnabled}, status={provider_status}");
                    Provider.OnlineStatus = provider_status;
                    if (updateGoOnline)
                    {
                        web.GoOnlineComplete(provider_status);
                    }
                    web.ResetTimer();
                    EnsureResourcesAreLoaded(true, LoadWebUI);
                    GAEvents.LogOfflineBannerReasonGAEvent(CtxAnalytics.GetAnalytics(), reason);
                    // Since we set the offline status, we need to update our checks below that the offline attempt succeeded so that webui functions
                    // call into CloudWebControl.
                    result = true;
                }
            }
            else
            {
                // We are in an offline state. We need to switch the web view to the correct option after a refresh since the refresh below may throw an exception
                Controller.SafeWpfDispatcherInvoke(() =>
                {
                    web.CurrentView = View.Web;
                });
                Tracer.Cloud.Trace("Cloud is already offline, skipping reloading in offline mode");
                result = true;   
            }
            return result;
        }

        private void AuthenticateAndLoadWebUI(Boolean cachedResourcesAvailable)
        {
            try
            {
                // Zeroed first so GoOnline reports Pending while cookies are fetched.
                Provider.LastLoginTimeForCloud = 0;
                _currentState = WebUiState.Loading;
                Provider.GetWebCookies(true);
                Tracer.UI.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + @": ControlSwitch_AuthToSSP");

                // Stamped only once the cookie fetch has returned, so GoOnline can report Success
                // within five seconds of it.
                Provider.LastLoginTimeForCloud = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
                SetCloudOnlineStatus();
                web.GoOnlineComplete(StatusStrings.Success);
                web.ResetTimer();

                // The cached-resources flag picks the refresh kind: true runs a staleness check,
                // false a full async refresh; LoadWebUI is then called directly, not as the
                // continuation.
                EnsureResourcesAreLoaded(cachedResourcesAvailable, null);
                LoadWebUI();
                _currentState = WebUiState.Loaded;
            }
            catch (CommsError commsError)
            {
                // Any CommsError above leaves the marker at -1, which GoOnline reports as Failure,
                // and unloads so a later login can reload.
                Provider.LastLoginTimeForCloud = -1;
                _currentState = WebUiState.Unloaded;
                HandleCommsError(commsError, cachedResourcesAvailable);
            }
        }

        private void FixAuthDomainChangeAndLoadWebUI(Boolean cachedResourcesAvailable)
        {
            // The reload happens only if the refresh cleared the domain change flag; otherwise
            // nothing more is loaded.
            Controller.Refresh(RefreshMode.UpdateSyncManager, CredUIMode.Silent, () =>
            {
                // if the change in auth domain is not fixed reload the cached resource segregated offline page
                if (!Provider.ChangeInAuthDomainObserved)
                {
                    AuthenticateAndLoadWebUI(cachedResourcesAvailable);
                }
            }, UserIntent.InternalOperation, Provider);
        }

        private void SetCloudOnlineStatus()
        {
            string currentStatus = Provider.OnlineStatus;
            Provider.OnlineStatus = StatusStrings.cloudOnlineStatus;

            //to fire lease workflow if state goes from offline to online in the middle of session
            if (!string.IsNullOrEmpty(currentStatus) && currentStatus.Equals(StatusStrings.cloudOfflineStatus))
            {
                Provider.LastLoginTimeForCloud = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds; // Needs to be updated for leif workflow offline check.
                Controller.TriggerLeaseWorkflow(Provider, false, UserIntent.AppLaunch);
            }
        }

        private void EnsureResourcesAreLoaded(bool offline, Action continueAction)
        {
            using (Tracer.Cloud.Block("EnsureResourcesAreLoaded offline = {0}", offline))
            {
                // Sub-providers whose IsSubProviderOf equals this provider's ServiceRecordId; the
                // main provider is put first.
                List<IProvider> allDaaS = Controller.State.Providers.Where(p => Provider.ServiceRecordId == p.IsSubProviderOf).ToList();
                allDaaS.Insert(0, Provider);
                if (offline)
                {
                    Controller.RefreshSomeProviders(RefreshMode.CheckStaleness, CredUIMode.NoPrompt, continueAction, allDaaS, UserIntent.InternalOperation);
                }
                else
                {
                    Controller.RefreshSomeProvidersAsync(RefreshMode.Full, CredUIMode.Silent, continueAction, allDaaS, UserIntent.AppLaunch);
                }

            }
        }

        private void LoadWebUI()
        {
            try
            {
                // A store address U with branch value b becomes U?branch=b#native=windows, or
                // #native=windows-trnative under verbose tracing.
                PageUri = Provider.GetStoreURL();
                if (!string.IsNullOrWhiteSpace(Config.WSUIFeatureBranch))
                {
                    PageUri = new Uri($"{PageUri}?branch={Config.WSUIFeatureBranch}");
                }
                if(Tracer.Cloud.IsEnabled(TraceKind.Verbose))
                {
                    // We want to be able to set up full versus reduced logging in trace so that we do not ship with full logging by default
                    PageUri = new Uri($"{PageUri}#native=windows-trnative");
                }
                else
                {
                    PageUri = new Uri($"{PageUri}#native=windows");
                }
                web.BrowserNavigate(PageUri);

            }
            catch (Exception e)
            {
                // PageUri may still hold an earlier or half-built address when the failure
                // happens.
                Tracer.Cloud.Error("LoadWebUI {0} {1}", e.ToString(), PageUri?.AbsoluteUri);
                Controller.SafeWpfDispatcherInvoke(() =>
                {
                    web.CurrentView = View.Error;
                });
            }
        }

        private GAEvents.OfflineBannerReason GetOfflineBannerReason(CommsError err)
        {
            if (err.WasCancelled)
            {
                // Reads the controller's current provider rather than Provider when telling a
                // try-offline click from a user cancel.
                return Controller.getCurrentProvider().TryOfflineClicked?GAEvents.OfflineBannerReason.ClickedTry: GAEvents.OfflineBannerReason.UserCancelled;
            }
            else if (err.CredentialsProblem == CredentialsFailure.AnotherSourceAlreadyLoggedOn)
            {
                return GAEvents.OfflineBannerReason.AuthDomainChange;
            }
            else
            {
                return GAEvents.OfflineBannerReason.NotSet;
            }
        }

        private void UserLoggedInEventHandler(object sender, EventArgs e)
        {
            // A null cloud-account answer counts as false; the reload runs fire-and-forget with
            // the cached-store flag as its resources flag.
            if (_currentState == WebUiState.Unloaded && (Controller.State.CurrentProvider.IsCloudAccount() ?? false))
            {
                Tracer.Cloud.Trace("Triggering ReloadWebPage after login");
                Utils.FireAndForget(() => ReloadWebPage(Provider.OfflineWebStoreReady), null);
            }
        }
        enum WebUiState
        {
            Loading, // current state is loading
            Loaded, // current state is loaded
            Unloaded // current state is unloaded
        };
    }
}
