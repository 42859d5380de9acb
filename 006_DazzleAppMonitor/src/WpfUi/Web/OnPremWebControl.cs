namespace Dazzle.AppMonitor.WpfUi.Web
{
    using Dazzle.AppMonitor.Control;
    using Dazzle.AppMonitor.Helper.EventListener;
    using Dazzle.BaseClassLibrary;
    using static Dazzle.BaseClassLibrary.Analytics.GAEvents;
    using Dazzle.Logger;
    using Dazzle.Model;
    using Dazzle.ResourceProvider;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Configuration;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Singleton web control for an on-premises store: it loads the store page from an
    /// OfflineWebCache and maps comms errors and refresh results onto the web view state.
    /// </summary>
    public class OnPremWebControl : IProviderWebControl
    {
        private IProvider _provider;
        private OfflineWebCache _offlineCache;

        private static IProviderWebControl _instance;

        /// <summary>
        /// Gets or sets provider.
        /// </summary>
        public IProvider Provider
        {
            get
            {
                return this._provider;
            }

            set
            {
                this._provider = value;
                // Each assignment adds another handler, so setting the provider twice makes
                // OnCommsErrorReceived run twice per error, and a replaced provider keeps its
                // subscription.
                this._provider.CommsErrorReceived += this.OnCommsErrorReceived;
            }
        }

        /// <summary>
        /// Gets or sets web.
        /// </summary>
        public IWebControl web { get; set; }

        /// <summary>
        /// Gets or sets the PageUri for offline
        /// </summary>
        public Uri PageUri { get; set; }

        public OfflineWebCache OfflineCache
        {
            get
            {
                return this._offlineCache;
            }

            set
            {
                this._offlineCache = value;
                // Pushes the cache to the web control as well, so web must be set before
                // OfflineCache is assigned or this throws.
                this.web.OfflineCache = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OnPremWebControl"/> class.
        /// </summary>
        private OnPremWebControl()
        {
        }

        /// <summary>
        /// Lazy and not locked: two threads calling this at the same time on first use could each
        /// create an instance.
        /// </summary>
        public static IProviderWebControl GetInstance()
        {
            if (_instance == null)
            {
                _instance = new OnPremWebControl();
            }

            return _instance;
        }

        /// <summary>
        /// The reload web page.
        /// </summary>
        /// <param name="cachedResourcesAvailable">
        /// The cached resources available.
        /// </param>
        public void ReloadWebPage(bool cachedResourcesAvailable)
        {
            // we are going to blow away the current cached site and get a new one :) 
            this.Provider.GetWebCookies(!cachedResourcesAvailable);

            // With cached resources available the refresh runs offline (no credential UI);
            // otherwise it refreshes online, and LoadWebUI runs as the continuation once that
            // finishes.
            this.EnsureResourcesAreLoaded(
                cachedResourcesAvailable,
                () =>
                {
                    this.LoadWebUI();
                });
        }

        public string GoOnline()
        {
            this.Provider.GetWebCookies(true);
            SysTrayMenuUpdater.UpdateMenuForCurrentStore();
            Controller.RefreshUserName(this.Provider);
            // Queued under a fixed key, so repeated GoOnline calls reorder one pending job instead
            // of stacking refreshes.
            BackgroundJobList.Instance.AddToLowPriorityQueueOrReorder(
               "webrefresh",
                () =>
                {
                    // The site URI from the current cache is compared with the one after a
                    // manifest check; the page reloads only when the manifest produced a different
                    // site.
                    Uri curUri = this.OfflineCache.LoadWebSite(OfflineWebCache.CacheMode.Cached, true);
                    if (this.OfflineCache.LoadWebSite(OfflineWebCache.CacheMode.CheckManifest, true) != curUri)
                    {
                        this.web.ReloadWebPage();
                    }
                });
            return StatusStrings.Success;
        }

        public void pageReady()
        {
            this.web.InvokeNoteUsernameAction(Controller.State.LoggedOnUser);
        }

        /// <param name="err">Comms Error </param>
        /// <param name="cachedResourcesAvailable">Is cached Resources Available </param>
        public string HandleCommsError(CommsError err, bool cachedResourcesAvailable = false)
        {
            // Assumes err is not null; a null error throws here, unlike OnCommsErrorReceived,
            // which checks for null.
            Tracer.OnPrem.Trace("Exception occured : " + err.Message + " , " + err.StackTrace);          

            if (err.ShowAsCouldNotContactStore)
            {
                Controller.UICommsError(err.Site.FriendlyName);
            }

            // With a cached store still showing, the view is left alone and only the status string
            // reports the failure.
            if (!cachedResourcesAvailable)
            {
                // Cancellation and an invalid SecureID PIN get the SomethingWrong view; every
                // other error gets Failure.
                if (err.WasCancelled || err.CredentialsProblem == CredentialsFailure.InvalidSecureIdPin) // 1st time launch and invalid pin is not handled in MA
                {
                    Controller.SafeWpfDispatcherInvoke(() => { this.web.CurrentView = View.SomethingWrong; });
                }
                else
                {
                    Controller.SafeWpfDispatcherInvoke(() => { this.web.CurrentView = View.Failure; });
                }
            }

            if (err.WasCancelled)
            {
                return StatusStrings.Cancelled;
            }
            else
            {
                return StatusStrings.Failure;
            }
        }

        /// <summary>
        /// Handles general/unknown exceptions, instead of from Controller.HandleException
        /// </summary>
        public string HandleGeneralException(Exception e)
        {
            Tracer.OnPrem.Trace("Exception occured : " + e.Message + " , " + e.StackTrace);           

            // The failure view is shown only while no offline store is ready, so a usable cached
            // store stays on screen.
            if (!Provider.OfflineWebStoreReady)
            {
                // Bug 111305 - We should not go to manual screen if the app is launched from a deeplink, because the deeplink metadata will be lost when he clicks the button
                Controller.SafeWpfDispatcherInvoke(() => { this.web.CurrentView = View.Failure; });
            }

            return StatusStrings.Failure;
        }

        /// <summary>
        /// Verifies the refresh state and updates the cache file if required. 
        /// </summary>
        /// <param name="providersRefreshed">List of updated providers</param>
        /// <param name="webWindowReady">web window ready</param>
        /// <param name="webUIOutOfSync">Is web ui out of sync</param>
        /// <param name="explicitRefresh">Is explicit refresh</param>
        public void VerifyRefreshStateAndUpdateCacheFile(IList<IProvider> providersRefreshed, RefreshMode mode, bool webWindowReady, bool webUIOutOfSync, bool explicitRefresh)
        {
            // if the refresh succeeded and we aren't up to date, reload the UI
            if (webWindowReady
            && Provider.LastRefreshStatus == LastRefreshStatus.LastOK
            && ((webUIOutOfSync) || explicitRefresh))
            {
                // A null list counts as every provider refreshed.
                if (providersRefreshed == null || providersRefreshed.Contains(Provider))
                {
                    if (webUIOutOfSync)
                    {
                        Tracer.DServices.Trace("OnRefreshComplete : Setting DoBackgroundRefresh true");
                        Config.DoBackgroundRefresh = true;
                    }
                    // Clearing explicitRefresh here changes only the local copy, and the method
                    // returns straight after, so it has no effect on the caller.
                    explicitRefresh = false;
                    Tracer.Web.Trace("invoke_Refresh");
                    this.web.InvokeRefresh();
                    return;
                }
            }
            // After any successful non-offline refresh, the native resources are written back into
            // the offline cache so the web UI matches them.
            if (Provider.LastRefreshStatus == LastRefreshStatus.LastOK && mode != RefreshMode.Offline)
            {
                // we write to the local web offline cache as the resources can be changed by the native refresh 
                this.web.NoteWebUIInSyncWithNativeRefresh();
                AppMonitor.Control.Controller.CacheCurrentProviderResource(true);
                Tracer.DServices.Trace("Completed caching the resource for provider {0}.", Provider.ID.ToString());
            }
            else if (!explicitRefresh)
            {
                // This branch is only reached when the first condition failed, so status Success
                // here implies an Offline refresh; with mode == ProviderOnly also required, the
                // branch cannot run.
                if (webUIOutOfSync && Provider.LastRefreshStatus == LastRefreshStatus.LastOK && mode == RefreshMode.ProviderOnly)
                {
                    // we write to the local web offline cache as the resources can be changed by the native refresh 
                    this.web.NoteWebUIInSyncWithNativeRefresh();
                    AppMonitor.Control.Controller.CacheCurrentProviderResource(true);
                    Tracer.DServices.Trace("Completed caching the resource for provider {0}.", Provider.ID.ToString());
                }
            }
        }

        /// <summary>
        /// Refresh the UI when the machine goes offline
        /// </summary>
        public void EnsureResourcesLoadOnOffline()
        {
            this.EnsureResourcesAreLoaded(true, () =>
            {
                this.LoadWebUI();
            });
        }

        /// <summary>
        /// Watchdog for a stuck loading screen: when it fires while still on Loading, downloads
        /// stop and the view switches to Failure, unless a secondary dialog or the AuthmanLite
        /// window is open, since the user may be busy there.
        /// </summary>
        public void WatchDogloadScreenTimerHandler(object sender, System.Timers.ElapsedEventArgs e)
        {
            using (Tracer.Web.Block("WatchDogloadScreenTimerHandler"))
            {
                Controller.SafeWpfDispatcherInvoke(() =>
                {
                    if (this.web.CurrentView == View.Loading
                        && !Controller.State.SecondaryDialogOpen
                        && !AuthmanLite.AuthmanLiteController.IsAMLWindowOpen)
                    {
                        Tracer.Web.Trace("tranistioning error screen, loading screen is there for {0}", Config.WebUILoadingWatchDogTimeout);
                        AsyncDownloader.bStopThreads = true;
                        this.web.CurrentView = View.Failure;
                    }
                });
            }
        }

        /// <summary>
        /// This has to be started only after ReloadWebPage() is called
        /// </summary>
        /// <returns>Operation failed or not</returns>
        public bool TryOfflineLoad()
        {
            return false;
        }

        /// <summary>
        /// This function will be called when the user presses Cancel AuthMan Window
        /// </summary>
        public void HandleAuthCancel()
        {
            Controller.SafeWpfDispatcherInvoke(() => { this.web.CurrentView = View.SomethingWrong; });
        }

        /// <summary>
        /// Can Load Continue in offline mode
        /// </summary>
        public bool CanOfflineLoadContinue(bool cachedResourcesAvailable, OfflineBannerReason reason = OfflineBannerReason.Disconnected, bool updateGoOnline = true)
        {
            return false;
        }

        /// <summary>
        /// Whether the store page and its browser can be set up for a quick launch of this store.
        /// </summary>
        public bool CanLoadAnthemdAndDazzlingMod(IProvider provider)
        {
            return provider != null;
        }

        /// <summary>
        /// Unload all deffered resources before launching the store.
        /// </summary>
        public void OnUnloadWebPage()
        {
        }

        private void EnsureResourcesAreLoaded(bool offline, Action continueAction)
        {
            using (Tracer.OnPrem.Block("EnsureResourcesAreLoaded offline = {0}", offline))
            {
                ObservableCollection<IProvider> providers = Controller.State.Providers;
                // The provider list is this provider followed by its sub-providers; if Providers
                // is null the list stays null and is passed on as null.
                List<IProvider> listOfProvidersToRefresh = providers?.Where(p => Provider.ServiceRecordId == p.IsSubProviderOf).ToList();
                listOfProvidersToRefresh?.Insert(0, Provider);
                RefreshMode refreshMode;
                CredUIMode credUIMode;
                UserIntent userIntent;
                // Offline reuses cached data with no credential prompt; ShowSignInPageOnLogOff
                // forces a full refresh through the logon screen; otherwise only the provider is
                // refreshed, prompting when needed.
                if (offline)
                {
                    refreshMode = RefreshMode.Offline;
                    credUIMode = CredUIMode.NoPrompt;
                    userIntent = UserIntent.ExplicitShowUI;
                }
                else if (Config.ShowSignInPageOnLogOff)
                {
                    refreshMode = RefreshMode.FullRefreshWithUI;
                    credUIMode = CredUIMode.AlwaysPrompt;
                    userIntent = UserIntent.LogOnScreen;
                }
                else
                {
                    refreshMode = RefreshMode.ProviderOnly;
                    credUIMode = CredUIMode.AlwaysPrompt;
                    userIntent = UserIntent.ExplicitShowUI;
                }
                Controller.RefreshSomeProviders(refreshMode, credUIMode, continueAction, listOfProvidersToRefresh, userIntent);
            }
        }

        /// <summary>
        /// The load web ui.
        /// </summary>
        private void LoadWebUI()
        {
            try
            {
                using (Tracer.OnPrem.Block("Setup file based store"))
                {
                    Uri providerStoreURL = this.Provider.GetStoreURL();

                    // A new cache is built only when none exists or the store URL has changed, so
                    // the ignore sections below are set up once per store URL.
                    if (this.OfflineCache == null || !this.OfflineCache.Uri.Equals(providerStoreURL))
                    {
                        this.OfflineCache = new OfflineWebCache(this.Provider.ID, providerStoreURL, this.Provider);

                        this.OfflineCache.AddIgnoreSection("PHONE");

                        double screenScale = 0;
                        try
                        {
                            screenScale = Dazzle.BaseClassLibrary.DeviceProperties.DeviceHelper.GetScreenScalingFactor();
                        }
                        catch (Exception)
                        {
                            Tracer.OnPrem.Trace("Failed to calculate screen Scaling Factor");
                            // ignore
                        }

                        // Zero means the scaling lookup failed, so no DPI section is dropped.
                        // Example: 1.5 drops LDPI, 1.0 drops HDPI, and 1.1 keeps both.
                        if (screenScale != 0) // skip in case of failure
                        {
                            if (screenScale >= 1.25)
                            {
                                this.OfflineCache.AddIgnoreSection("LDPI");
                            }
                            else if (screenScale <= 1.00)
                            {
                                this.OfflineCache.AddIgnoreSection("HDPI");
                            }
                        }
                    }

                    // can trigger CacheWebSite (borks UI if something goes wrong!)
                    this.PageUri = this.OfflineCache.LoadWebSite(OfflineWebCache.CacheMode.Cached, false);
                }

                // The fragment tells the page it is hosted natively; the trnative variant is used
                // only while info tracing is on.
                if (Tracer.OnPrem.IsEnabled(TraceKind.Info))
                {
                    // If PageUri is null this becomes a bare fragment, which is not an absolute
                    // URI, so the constructor throws and the catch below shows Failure.
                    this.PageUri = new Uri(this.PageUri?.ToString() + "#native=windows-trnative");
                }
                else
                {
                    this.PageUri = new Uri(this.PageUri?.ToString() + "#native=windows");
                }
                Controller.SafeWpfDispatcherInvoke(() =>
                {
                    Tracer.OnPrem.Trace("Navigate to {0}", this.PageUri);

                    // this should navigate to "this.web.BrowserNavigate(new Uri("http://localhost:1025/Dazzle/wpfui/web/index.html#native=windows")); "
                    this.web.BrowserNavigate(this.PageUri);
                
                    // web.ReloadWebPage can take more then default timeout value (15s) on classic Native store (notable in case there are more then one store, passed tests for 6 stores)
                    // so it could lead to incorrect failure screen , so reseting watchdog here.
                    this.web.ResetTimer();
                });
            }
            catch (Exception e)
            {
                Tracer.OnPrem.Trace("ReloadWebPage {0}", e.ToString());

                // something went very wrong! Putting up an error?? should this be transtitioned to the manual launch - Bug 105045
               Controller.SafeWpfDispatcherInvoke(() => { this.web.CurrentView = View.Failure; });
            }
        }

        /// <summary>
        /// This function displays the error message if error is not silent
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="error"></param>
        private void OnCommsErrorReceived(object sender, CommsError error)
        {
            // Bug 115686 - Adding a null check for error parameter
            if (error != null && error.ShowAsCouldNotContactStore)
            {
                Tracer.OnPrem.Trace(string.Format("Comms error received. Error: {0}, {1}, {2}", error.ErrorId, error.Message, error.ShowAsCouldNotContactStore));
                Controller.UICommsError(error.Site.FriendlyName);
            }
        }
    }
}
