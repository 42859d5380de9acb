/*
 * Runs a connection-lease sync inside a local web page. Initialize loads that page into a browser
 * view, exposes a CLSyncBridge to its script as "external", and subscribes to store load and close
 * events. A sync starts only once both the page (CLSyncReady) and the workspace (OnWorkspaceReady)
 * are ready. Either signal can arrive first, so both paths end in StartSyncViaBridge, which passes
 * the current task context to the bridge as JSON. StartSync called before the workspace loads arms
 * a one-shot 30-second timer that retries the start. Store close events, StopSync and
 * DeleteLeasesOnLogoff stop the bridge, stop the timer and remove lease files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Dazzle.AppMonitor.Control;
using Dazzle.AppMonitor.WpfUi.Web;
using Dazzle.BaseClassLibrary;
using Dazzle.Browsers;
using Dazzle.BaseClassLibrary.Shims;
using Dazzle.DeliveryServicesClient;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using Dazzle.Logger;
using global::Browsers;
using Newtonsoft.Json;
using Shared;
using Timer = System.Timers.Timer;

namespace Dazzle.AppMonitor.CLSync
{
    public partial class CLSyncController : ICLSyncController
    {
        // to track load status of clSyncWebView
        private bool clSyncReady;
        // to track load status of workspace
        private bool workspaceReady;
        // to track event hit status on first start
        private bool ignoreWorkspaceReady;
        /// <summary>
        /// Starts as about:blank and is replaced in Initialize by a file path under the install
        /// directory.
        /// </summary>
        private string url;
        /// <summary>
        /// Static, so every controller instance shares one timer. EnableTimer sets AutoReset to
        /// false, so it fires once per arming.
        /// </summary>
        private static Timer clSyncTimer = new Timer();
        private CLSyncBridge clSyncBridge;
        public IFileStorage fileStorage;
        private readonly IHostIndexControls hostIndexControl;
        private readonly WebControl web;

        /// <summary>
        /// Holds the store guid of the sync passed to the bridge. StopSync clears it, and
        /// SetClSyncCallStatus uses it to find the provider whose status it writes.
        /// </summary>
        public string ActiveClSyncStore;

        public void SetClSyncCallStatus(string status)
        {
            // With no active store (no sync started yet, or StopSync already ran), provider stays
            // null and only the error is logged.
            var provider = (ActiveClSyncStore != null) ? Controller.State.GetProviderByGuid(ActiveClSyncStore) : null;
            if (provider != null)
            {
                provider.Lease_LastLeaseSyncStatus = status;
            }
            else
            {
                Tracer.ConnectionLeasing.Error($"CLSyncController.SetClSyncCallStatus. Could not find Provider for {ActiveClSyncStore}");
            }
        }

        // Keeps locks to avoid race conditions
        private readonly object LockObject = new object();
        /// <summary>
        /// StartSync, StopSync and DeleteLeasesOnLogoff lock LockObject, while StartSyncViaBridge
        /// locks SyncLock. StartSync calls StartSyncViaBridge while holding LockObject, so the
        /// order is always LockObject then SyncLock.
        /// </summary>
        private readonly object SyncLock = new object();

        public EventHandler OnCLSyncReady;
        public CLSyncTaskContext userTaskContext; // this will present for the current store

        public CLSyncController(IHostIndexControls wpfRoot, WebControl webcontrol)
        {
            this.hostIndexControl = wpfRoot;
            this.web = webcontrol;
            url = "about:blank";
        }

        /// <summary>
        /// Only arms the timer when it is not already running. A second call within the 30 seconds
        /// neither restarts the countdown nor attaches a second handler.
        /// </summary>
        private void EnableTimer()
        {
            if (!clSyncTimer.Enabled)
            {
                clSyncTimer.AutoReset = false;
                clSyncTimer.Interval = 30 * 1000; // set interval to 30 seconds
                clSyncTimer.Elapsed += OnClSyncTimerEvent;
                clSyncTimer.Enabled = true;
                Tracer.ConnectionLeasing.Trace("CL Sync timer event enabled");
            }
        }

        private void DisableTimer()
        {
            // Detaches the handler on disable so the next EnableTimer can attach it again without
            // doubling. A one-shot timer that has fired is already disabled but still holds it.
            if (clSyncTimer.Enabled)
            {
                clSyncTimer.Enabled = false;
            }
            clSyncTimer.Elapsed -= OnClSyncTimerEvent;
        }

        /// <summary>
        /// Entry point for every sync start. If the page is not ready it only reloads the page; the
        /// page's later CLSyncReady call sees ignoreWorkspaceReady set and comes back here. If the
        /// page is ready, it refreshes an invalid or missing task context and starts the bridge
        /// with it. All exceptions are logged and swallowed.
        /// </summary>
        private void StartSyncViaBridge()
        {
            try
            {
                lock (SyncLock)
                {
                    // enable flag to handle out of order events
                    // eg: workspace ready event is being fired after start sync call
                    ignoreWorkspaceReady = true;


                    if (clSyncReady == false)
                    {
                        Tracer.ConnectionLeasing.Trace("Couldn't start lease sync as CLsync page isn't ready, triggering a page reload");
                        ReloadClsyncWebView();
                        Tracer.ConnectionLeasing.Trace("CLsync page reload complete");
                    }
                    else
                    {
                        // The stored context is refetched only when absent or invalid. A valid
                        // context kept from StartSync is reused as is.
                        if (userTaskContext == null || !userTaskContext.IsValid())
                        {
                            Tracer.ConnectionLeasing.Trace("Updating CLsync task context as its invalid");
                            userTaskContext = LeaseWorkflowHelper.GetTaskContext();
                        }

                        if (userTaskContext == null)
                        {
                            Tracer.ConnectionLeasing.Error("Failed to update task context, it is still null");
                            return;
                        }

                        var jsonTaskContext = JsonConvert.SerializeObject(userTaskContext);
                        // The refetched context can still be invalid. It is serialized before this
                        // check so the error message can show what was rejected.
                        if (userTaskContext.IsValid())
                        {
                            Tracer.ConnectionLeasing.Trace("Adding task for CLsync " + jsonTaskContext);
                            // Recorded before StartSync so that status reports sent back during
                            // this sync resolve to this store's provider.
                            ActiveClSyncStore = userTaskContext.storeGuid;
                            clSyncBridge.StartSync(jsonTaskContext);
                        }
                        else
                        {
                            Tracer.ConnectionLeasing.Error("Couldn't start CLsync as task context is invalid: " + jsonTaskContext);
                        }
                    }
                }
            }
            catch(Exception e) {
                Tracer.ConnectionLeasing.Error(e, $"StartSyncViaBridge failed");
            }
        }

        public void OnWorkspaceReady(object sender, EventArgs args)
        {
            // Runs on the thread pool so the event raiser is not blocked by the lock or the bridge
            // call.
            Task.Run(() =>
            {
                workspaceReady = true;
                // enable flag to handle out of order events
                // eg: workspace ready event is being fired after start sync call
                ignoreWorkspaceReady = true;
                StartSyncViaBridge();
            });
        }

        public void OnWorkspaceClose(object sender, EventArgs args)
        {
            // Clearing both flags means a later page reload that calls CLSyncReady does not start
            // a sync until a workspace load event arrives again.
            Task.Run(() =>
            {
                workspaceReady = false;
                ignoreWorkspaceReady = false;
                StopSync();
            });
        }

        public void CLSyncReady()
        {
            // Covers the case where the page finishes loading after the workspace: the sync starts
            // only if a workspace-ready event or an earlier start attempt already set
            // ignoreWorkspaceReady.
            Task.Run(() =>
            {
                Tracer.ConnectionLeasing.Trace("CLSyncController::CLSyncReady Received cl sync ready");
                clSyncReady = true;
                if (ignoreWorkspaceReady)
                {
                    StartSyncViaBridge();
                }
            });
        }

        /// <summary>
        /// Runs on a timer thread. Disabling first detaches the handler so the next EnableTimer can
        /// re-arm cleanly. The sync is then attempted without checking workspaceReady.
        /// </summary>
        private void OnClSyncTimerEvent(object sender, EventArgs e)
        {
            Tracer.ConnectionLeasing.Trace("CL Sync timer event hit, stopping timer");
            DisableTimer();
            Tracer.ConnectionLeasing.Trace("Timer stopped and proceeding to start sync");
            StartSyncViaBridge();
        }

        /// <summary>
        /// Order matters here: the bridge must exist before it is registered as the page's
        /// "external" object, and fileStorage is created here for DumpMetadata and
        /// DeleteLeasesOnLogoff. If anything throws, the error is logged and later fields stay
        /// unset, so StopSync's bridge call throws inside its own catch.
        /// </summary>
        public void Initialize(IBrowserEnvironment browserEnvironment)
        {
            try
            {
                GALRETIABrowserFactory factory = new GALRETIABrowserFactory();
                url = GetCLSyncUrl();
                clSyncWebView = factory.GetBrowser(browserEnvironment, "clSyncWebView", null);
                CallsToJavascript callsToJavascript = new CallsToJavascript(clSyncWebView);
                fileStorage = new CLStorageHelperShim(ConfigUtils.GetConnectionLeaseRootFolder(), CLStorageNativeHelper.SingletonInstance);
                clSyncBridge = new CLSyncBridge(this,callsToJavascript);

                // CL Sync page
                hostIndexControl.InitialiseViewProperties(clSyncWebView.GetUIElement, System.Windows.Visibility.Visible, true);
                hostIndexControl.AddElementToGrid(clSyncWebView.GetUIElement, Grids.Webview);
                clSyncWebView.LoadURL(url);
                clSyncWebView.SetJavaScriptObjectRepository(clSyncBridge, "external", true);

                // register for store events
                List<string> workspaceLoadEvents = new List<string>() { "WSUI_loaded", "WorkspaceLoaded" };
                List<string> workspaceCloseEvents = new List<string>();

                workspaceCloseEvents.Add("StoreLogOff");
                workspaceCloseEvents.Add("StoreDeletion");
                workspaceCloseEvents.Add("StoreSwitch");

                EventManager.Register(workspaceLoadEvents, OnWorkspaceReady);
                EventManager.Register(workspaceCloseEvents, OnWorkspaceClose);
            }
            catch(Exception e) {
                Tracer.ConnectionLeasing.Error(e, $"CLSyncController::Initialize failed to initialize CLSync");
            }
        }

        /// <summary>
        /// The web view is a WPF element, so the refresh is marshalled onto the UI dispatcher.
        /// Callers on thread-pool or timer threads can use this directly.
        /// </summary>
        public void ReloadClsyncWebView() {
            Controller.SafeWpfDispatcherInvoke(RefreshClsyncWebView);
        }

        private void RefreshClsyncWebView() {
            clSyncWebView?.Refresh();
        }

        /// <summary>
        /// Skipped silently when there is no context or its user id or store guid is blank.
        /// </summary>
        public void DumpMetadata()
        {
            if (userTaskContext != null && !string.IsNullOrWhiteSpace(userTaskContext.userId) &&
                !string.IsNullOrWhiteSpace(userTaskContext.storeGuid))
            {
                fileStorage.DumpMetadata(userTaskContext.userId, userTaskContext.storeGuid);
            }
        }

        /// <summary>
        /// Start lease sync process
        /// </summary>
        public void StartSync()
        {
            try
            {
                lock (LockObject)
                {
                    // fetch latest context
                    var disposableContext = LeaseWorkflowHelper.GetTaskContext();
                    // A fresh context replaces the stored one only when it is valid; otherwise the
                    // earlier context is kept.
                    userTaskContext = (disposableContext != null && disposableContext.IsValid()) ? disposableContext : userTaskContext;

                    // start timer if worksapce isn't ready
                    if (workspaceReady == false)
                    {
                        Tracer.ConnectionLeasing.Trace("workspace isn't loaded yet, starting timer");
                        EnableTimer();
                        return;
                    }

                    DisableTimer();
                    Tracer.ConnectionLeasing.Trace("Disabled clsync timer and Starting sync via bridge");
                    // directly start if workspace is ready
                    StartSyncViaBridge();
                }
            }
            catch (Exception e)
            {
                Tracer.ConnectionLeasing.Error(e, "CLSyncController::StartSync failed to start a task");
            }
        }

        /// <summary>
        /// Stop active sync if any
        /// </summary>
        public void StopSync(bool disposeWebview = false)
        {
            try
            {
                // Stops the bridge and the timer together so a pending timer cannot restart the
                // sync afterwards. Closing the browser is optional because StopSync also runs on
                // store switch, where the page is kept.
                lock (LockObject)
                {
                    clSyncBridge.StopSync();
                    DisableTimer();
                    if (disposeWebview)
                    {
                        clSyncWebView?.CloseBrowser();
                    }
                    ActiveClSyncStore = null;
                }
            }
            catch (Exception e)
            {
                Tracer.ConnectionLeasing.Error(e, "CLSyncController::StopSync failed to stop a task");
            }
        }

        /// <summary>
        /// Remove all leases on cloud accounts
        /// </summary>
        public void DeleteLeasesOnLogoff(IEnumerable<Provider> providers)
        {
            try
            {
                lock (LockObject)
                {
                    // Only cloud-account providers are cleared. Each needs both a store guid and a
                    // user id from its own current task context; otherwise an error is logged and
                    // the loop continues. A null providers sequence throws inside the try and is
                    // only logged.
                    foreach (var provider in providers)
                    {
                        if (true == provider.IsCloudAccount())
                        {
                            var currentTaskContext = provider.GetCurrentTaskContext();
                            var storeGuid = currentTaskContext?.storeGuid;
                            var userId = currentTaskContext?.userId;
                            if (!string.IsNullOrEmpty(storeGuid) && !string.IsNullOrEmpty(userId))
                            {
                                fileStorage.ClearAllFiles(storeGuid, userId);
                            }
                            else
                            {
                                Tracer.ConnectionLeasing.Error("CLSyncController::DeleteLeasesOnLogoff failed to remove leases");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.ConnectionLeasing.Error(e, "CLSyncController::DeleteLeasesOnLogoff failed to remove leases");
            }
        }

        /// <summary>
        /// Get clsync url path
        /// </summary>
        /// <returns></returns>
        private string GetCLSyncUrl()
        {
            // Returns a local file path, not an http URL, and LoadURL is given this path directly.
            return Path.Combine(Config.AnthemInstallDirectory, @"WebModules\CLSyncEngine\clsync.html");
        }

        public WebControl GetWebControl => web;
    }
}
