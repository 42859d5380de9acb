using System;
using System.DirectoryServices.AccountManagement;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Policy;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using Obrotro.DeliveryServices.Clients.AuthManager;
using Obrotro.Receiver.SelfService.ConfigMgr.Communication;
using Dazzle.AppMonitor;
using Dazzle.AppMonitor.Helper;
using Dazzle.AppMonitor.WpfUi.Windows.EditFarms;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Shims;
using Dazzle.BaseClassLibrary.IWS;
using Dazzle.BrowserLauncher;
using Dazzle.Credentials;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using System.Security.Cryptography.X509Certificates;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.Model.Authentication;
using Dazzle.ResourceProvider;
using System.Linq;
using AuthmanLite;
using Newtonsoft.Json.Linq;
using System.Security;
using System.Runtime.InteropServices;
using Microsoft.Toolkit.Uwp.Notifications;

namespace Dazzle.AppMonitor.Control
{
 using Microsoft.Win32;
 using System.Diagnostics;
 using System.Linq;
 using System.Text;
 using Dazzle.Model;

 public static partial class Controller
 {
  //Event fired when Controller and GlobalState are populated
  public static event RefreshCompletionHandler OnRefreshComplete;

  public static void GetAllStoreNames(ref List<string> StoreNameList)
  {
   try
   {
    Tracer.Controller.Trace("Entering GetAllStoreNames");
    using (RegistryKey sitesKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Obrotro\\Dazzle\\Sites"))
    {
     if (sitesKey != null)
     {
      foreach (string siteName in sitesKey.GetSubKeyNames())
      {
       using (RegistryKey siteKey = sitesKey.OpenSubKey(siteName))
       {
        if (siteKey != null)
        {
         foreach (string valueName in siteKey.GetValueNames())
         {
          if (string.Compare(valueName, RegStoreName, true) == 0 && siteKey.GetValueKind(valueName) == RegistryValueKind.String)
          {
           string storeName = (string)siteKey.GetValue(valueName);
           Tracer.Controller.Trace("Adding name {0} to list", storeName);
           StoreNameList.Add(storeName);
          }
         }
        }
       }
      }
     }
    }
   }
   catch (Exception ex)
   {
    Tracer.Controller.Trace("Exception {0}", ex);
   }
   Tracer.Controller.Trace("Exiting GetAllStoreNames");
  }

  public static void DeleteProvider(IProvider p, Action postProviderDeletion = null)
  {
   using (Tracer.Controller.Block("DeleteProvider({0})", p))
   {
    SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb(
     $"Deleting Provider : {p?.ConfigURL} postProviderDeletion action present? : {postProviderDeletion != null}",
     "SelfService");

    // The service record id is read before Delete so the queued job can still remove the service
    // record afterwards.
    string srIdOfProvider = p.ServiceRecordId;
    Shared.EventManager.SendEvent("StoreDeletion", null, new Shared.StoreDeletionEventArgs(DateTime.Now));
    analyticsService.DeleteToken(p);

    // Web stores also keep a per-store directory and leases. A failure to delete the directory is
    // only traced, so lease cleanup still runs.
    if (p.StoreType == StoreType.Web)
    {
     try
     {
      Directory.Delete(Path.Combine(Config.WebStoreDirectory, p.ID), true);
     }
     catch (Exception ex)
     {
      Tracer.Controller.Trace("Exception {0}", ex);
     }
     LeaseWorkflowHelper.DeleteLeasesForStore(p, false);
    }

    string configURL = p.ConfigURL;
    // IsCloudAccount returns a nullable bool, so comparing to true treats an unknown value as not
    // cloud.
    bool isCloudAccount = p.IsCloudAccount() == true;
    p.Delete();

    // Everything after p.Delete() runs later on the low-priority background queue, so the provider
    // is already deleted when these steps execute. ConfigURL, cloud status and service record id
    // are captured beforehand so the queued work does not depend on reading them from a deleted
    // provider.
    _backgroundJobList.AddToLowPriorityQueueOrReorder("Flushcreds " + p?.FriendlyName + " " + p?.ServiceRecordId + ", clear Authman and AML state and then switch provider", () =>
    {
     try
     {
      // Pending background jobs are dropped first so queued refreshes for the deleted store do not
      // run after its credentials are flushed.
      _backgroundJobList.ClearPendingJobs();
      // The non-short-circuit & evaluates both operands, but both are plain bools here, so the
      // result matches &&. Cloud accounts under AuthmanLite clear only this store's AML state.
      // Every other case flushes credentials for all remaining providers and clears the whole
      // AuthManager state.
      if (Config.AuthmanLiteSupported & isCloudAccount)
      {
       AMLClearState(configURL);
       // The login page is closed only when it is showing the store being deleted, so sign-in to
       // other stores is not interrupted.
       if (configURL == AuthmanLiteController.GetInstance().referenceUri)
       {
        AuthmanLiteController.GetInstance().ExitLoginPage("ERROR_CANCEL_LOGIN", LoginPageAction.None);
       }
       AMLSetStoreConfiguration();
      }
      else
      {
       foreach (IProvider provider in State.Providers)
       {
        provider.FlushCredentials(false);
       }
       AuthManagerClearState();
      }

      ConfigureStartupProcess();
      ConfigureReconnectAtWindowsLogon();

      if (!string.IsNullOrEmpty(srIdOfProvider))
      {
       ServiceRecordRemove(srIdOfProvider);
      }

      // The caller's continuation replaces the default step of choosing a new current provider. It
      // does not run in addition to it.
      if (postProviderDeletion != null)
      {
       postProviderDeletion.Invoke();
      }
      else
      {
       SetCurrentProvider(false);
      }
     }
     catch (Exception ex)
     {
      // If the job throws, TrySetException completes the task source. The TrySetResult after the
      // catch then has no effect because the task is already completed.
      Tracer.Controller.Error("Exception in Flushcreds");
      deleteProviderTaskCompletionSource?.TrySetException(ex);
     }
     deleteProviderTaskCompletionSource?.TrySetResult(true);
    });
   }
  }

  internal static void PauseDownloads()
  {
  }

  internal static void ResumeDownloads()
  {
  }

  private static void HookUpAuthManagerEvents()
  {
   authManagerConnection.StatusChanged += OnAuthManagerUiStatusChanged;
  }

  private static void UnhookAuthManagerWindowEvents()
  {
   authManagerConnection.StatusChanged -= OnAuthManagerUiStatusChanged;
  }

  #region Event Handlers

  private static void OnAuthManagerUiStatusChanged(object sender, UIStatusEventArgs eventArgs)
  {
   SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb(
    $"OnAuthManagerUiStatusChanged: SecondaryDialogOpen = {State.SecondaryDialogOpen} args.isShown : {eventArgs.Status}",
    "SelfService");

   // This is set true while the dialog is shown, but it is reset to false once the window has been
   // brought forward. In effect the flag is true only in the brief window before that reset.
   State.SecondaryDialogOpen = (eventArgs.Status == WindowStatus.SHOWN);

   if (eventArgs.Status == WindowStatus.SHOWN)
   {
    TrySetForegroundWindow(eventArgs.WindowHandle);
    State.SecondaryDialogOpen = false;
   }
  }

  private static void TrySetForegroundWindow(IntPtr authManagerWindowHandle)
  {
   // A zero handle means there is no window to activate, so the method returns early.
   if (authManagerWindowHandle == IntPtr.Zero)
   {
    return;
   }

   try
   {
    NativeWindow window = NativeWindow.FromHandle(authManagerWindowHandle);
    if (!window.SetForeground())
    {
     Tracer.Controller.Trace("Couldn't make the Auth Manager logon dialog the foreground window.");
    }
   }
   catch (Exception e)
   {
    Tracer.Controller.Error(e, "Couldn't make the Auth Manager logon dialog the foreground window.");
   }
  }

  #endregion

  #region Public Functions


  /// <summary>
  /// Load assumes that Initialize has been completed...
  /// </summary>
  public static void Load(IAuthManagerConnection authManagerConnection)
  {
   // The statics have to be populated before anything below uses State, the downloader or the job
   // list.
   PopulateController(
    new MainState(),
    CurrentDispatcherWrapper.Instance,
    PackageDownloaderStatic.New_PackageDownloader(),
    BackgroundJobList.Instance);

   Controller.authManagerConnection = authManagerConnection;
   HookUpAuthManagerEvents();
   // The monitor is created only once, even if Load is called again.
   if (_connStatusMonitor == null)
   {
    _connStatusMonitor = new ConnectionStatusMonitor(authManagerConnection, State);
   }

   _downloader.Register(State);

   // Refresh to get the list of stores
   RefreshProviderList();
   //
   // Load up the store
   SetCurrentProvider(true);

   // this event is fired when State and Controller are populated, so that other UI components
   // such as Websites get to know when they need to refresh

   LoadedEvent.Set();
   BasicAMLDeliveryWebService.mainThreadContext = State.Dispatcher.Thread;
   // Re-configure Windows to run Receiver on startup if any of the providers have
   // reconnect at startup enabled.  This is particularly important when we migrate
   // state from a previous release, since most users will have the reconnect at
   // startup registry entry set to 1, but we don't reconfigure Windows if
   // Opt.Exe is not run.
   ConfigureStartupProcess();
  }

  /// <summary>
  /// Perform any cleanup operations that must run on Receiver's main thread.
  /// </summary>
  public static void UnLoad()
  {
   try
   {
    GALRIZOPushNotificationCommunication.Disconnect();
    ToastNotificationManagerCompat.History.Clear();
    UnhookAuthManagerWindowEvents();
    // Pending sign-in requests are aborted at shutdown.
    AuthmanLiteController.GetInstance()?.CleanExit();
   }
   catch(Exception ex)
   {
    Tracer.Controller.Error("exception occur while calling unload  "+ex.ToString()+" ");
   }
  }

  /// <summary>
  /// Populate all of the statics
  /// </summary>
  public static void PopulateController(IWritableGlobalState state, IDispatcher dispatcher,
      IPackageDownloader packageDownloader, IBackgroundJobList jobList)
  {
   // The job list and State are assigned before the ConfigMgr and SubscriptionsController are
   // built, because those constructors receive them.
   _backgroundJobList = jobList;
   State = state;
   _ConfigMgr = new ConfigMgr(ConfigMgrFactory.Create(Environment.UserName, Environment.UserDomainName), State);
   State.Dispatcher = dispatcher;
   _downloader = packageDownloader;
   var workflowInterface = new WorkflowUserInterface(state);
   var workflowProcessor = new WorkflowProcessor(workflowInterface);
   SubscriptionsController.Populate(state, dispatcher, packageDownloader, jobList, workflowProcessor);
   // The busy flag on State follows the background job list from here on.
   jobList.IsBusy += BackgroundJobBusy;
  }

  private static void BackgroundJobBusy(bool busy)
  {
   State.Busy = busy;
  }

  /// <summary>
  /// Return the current UI state - may be useful for testing
  /// IWS specific code can migrate into the appropriate engine instance
  /// </summary>
  /// <returns></returns>
  public static UIState GetUIState()
  {
   using (Tracer.Controller.Block("UIState({0})", Enum.GetName(typeof(UIState), State.CurrentUiState)))
   {
    return State.CurrentUiState;
   }
  }

  /// <summary>
  /// Directly sets the UI state - bypasses all events
  /// </summary>
  /// <param name="state"></param>
  public static void SetUIState(UIState state)
  {
   using (Tracer.Controller.Block("SetUIState({0})", Enum.GetName(typeof(UIState), state)))
   {
    State.CurrentUiState = state;
   }
  }

  #region Refresh

  /// <summary>
  /// RefreshStart
  /// Starts the chain running to refresh all resources
  /// </summary>

  public static void RefreshStart()
  {
   // The final true argument is passed on to the queue; a queued background refresh with the same
   // name is reordered rather than added again. Credentials are prompted for only if the app
   // picker is open.
   _backgroundJobList.AddToLowPriorityQueueOrReorder("BackgroundRefresh", () => Thread_DoRefresh(RefreshMode.All, CredUIMode.IfAppPickerIsOpen, null, null, UserIntent.Background), true);
  }

  public static void UserRequestedRefreshStart(IProvider providerToRefresh, Action onComplete = null)
  {
   // The message id comes from RegisterWindowMessage with a fixed string, so every process that
   // registers the same string gets the same id. The message is posted only if that receiver
   // window exists.
   if (Config.ReEvaluateNetwork)
   {
    //Get PreNetworkMessage
    int networkReevaluationMessage = (int)NativeMethods.RegisterWindowMessage("ReEvaluateNetworkMsg");
    //Post network Evaluation message on Windows Receivers, if Running
    IntPtr receiverMessageWindow =
     AppReceiver.SafeWindow_FindWindow("ReceiverMessageClass",
      "ReceiverMessageWindow");
    if (receiverMessageWindow != IntPtr.Zero)
    {
     Tracer.Controller.Trace("ReevaluateNetwork PostMessage to app receiver");
     SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("Re-evaluateNetwork PostMessage to app receiver", "SelfService");
     NativeMethods.PostMessage(receiverMessageWindow, networkReevaluationMessage, IntPtr.Zero, IntPtr.Zero);
    }
   }


   // Get the current provider as a list of the being one provider to refresh
   var providers = providerToRefresh == null ? null : new List<IProvider> { providerToRefresh };

   // Note: The 'provider' parameter and not null, indicates that the user has specifically requested a refresh on the selected provider
   PerformProviderRefresh(providers, onComplete);
  }

  private static void PerformProviderRefresh(IList<IProvider> providersToRefresh, Action onComplete)
  {
   ClearInformedAppLists();

   // Reconnect-on-refresh is used only when workspace control is supported, the OnStoreRefresh
   // flag is set, and background refresh is off. In that case the job jumps the high-priority
   // queue and refreshes through the reconnect path instead of a plain refresh.
   if (Config.SupportWorkspaceControl && ((Config.WorkspaceControlReconnectMode & WhenToReconnectEnum.WhenToReconnectOnRefresh) == WhenToReconnectEnum.WhenToReconnectOnRefresh) && !Config.DoBackgroundRefresh)
   {
    Action reconnectAndRefreshAction = () =>
    {
     // It is a manual refresh attempt if providersToRefresh is null. In such a scenario connect across all stores, errors across all stores and check connection status for each store.
     ReconnectProvidersSessions(true, true, DumpToLog, UserIntent.Manual, providersToRefresh);
     // onComplete runs on the background job thread, not on the caller's thread.
     onComplete?.Invoke();
    };
    _backgroundJobList.AddToHighPriorityQueue("ReconnectAndRefresh", reconnectAndRefreshAction, jumpQueue:true);
   }
   else
   {
    Action action = () =>
    {
     Thread_DoRefresh(RefreshMode.All, CredUIMode.Prompt, DumpToLog, providersToRefresh, UserIntent.Manual);
     onComplete?.Invoke();
    };
    _backgroundJobList.AddToHighPriorityQueue("ExplicitRefresh", action);

    // When background refresh is taking place, explicit refresh mark the flag as false, so that when any notification
    // is received, it can still check if there is a pending Disconnect Action and take action during the explicit refresh
    if (Config.DoBackgroundRefresh)
    {
     Tracer.DServices.Trace("PerformProviderRefresh: Setting DoBackgroundRefresh false");
     Config.DoBackgroundRefresh = false;
    }
   }
  }

  public static void ClearInformedAppLists()
  {
   State.InformedApprovals.Clear();
   State.InformedDeletedOrRevoked.Clear();
   State.InformedDenied.Clear();
   State.InformedUpdates.Clear();
  }

  #endregion
  public static void InitializeIPCForBrowser()
  {
   // GetPrimaryStore fills a buffer of at most 256 characters. The result is currently unused
   // below.
   StringBuilder currPrimaryStore = new StringBuilder(256);
   AppReceiver.GetPrimaryStore(currPrimaryStore, 256);
   string primaryStoreAddr = currPrimaryStore.ToString();

   IProvider currentActiveProvider = State.CurrentProvider;
   string sharedAccountDomain = null;
   string customCertificateSubjectName = null;
   Tracer.Controller.Trace("StandAloneBrowser: Initializating IPC for standalone browser launch");
   // Without a service record id no IPC is set up, and the standalone browser gets no settings.
   if (!string.IsNullOrEmpty(currentActiveProvider.ServiceRecordId))
   {
    if (currentActiveProvider.IsCloudAccount() == true)
    {
     // Domain value used by Browser for SSO.
     sharedAccountDomain = currentActiveProvider.GetProperty(Config.propertyAuthDomain);
     Tracer.Controller.Trace("StandAloneBrowser: Parameters to browser will be fetched from current store {0}", currentActiveProvider.ConfigURL);
    }

    customCertificateSubjectName = currentActiveProvider.GetProperty(Config.propertyCustomerId);
    
    // Initialize IPC for launching browser in standalone mode. Need to ensure StandAloneBrowser receiver has
    // same parameters as active Receiver. Without this some website
    // might not work in standalone browser mode.
    CtxBrowserHelper.IPCForStandAloneBrowserLaunch(currentActiveProvider, State, sharedAccountDomain, customCertificateSubjectName);
   }
   else
   {
    Tracer.Controller.Error("StandAloneBrowser: service record id of current store is empty");
   }
  }




  public static void InitializeIDPSSOController()
  {
   idpSSOController = new IdentityProviderSSOController(AuthmanLiteController.GetInstance()?.AuthmanliteLoginView);
   Tracer.Controller.Trace("Performed InitializeIDPSSOController");
  }

  #region Refresh

  public static void Refresh(RefreshMode mode, CredUIMode allowCredUI, Action onComplete, UserIntent intent, IProvider provider = null)
  {
   IList<IProvider> providers = provider == null ? null : new List<IProvider>() { provider };
   _backgroundJobList.AddToHighPriorityQueue("ExtendedRefresh", () => Thread_DoRefresh(mode, allowCredUI, onComplete, providers, intent));
  }

  public static void RefreshSomeProviders(RefreshMode mode, CredUIMode allowCredUI, Action onComplete, IList<IProvider> providers, UserIntent intent)
  {
   _backgroundJobList.AddToHighPriorityQueue("ExtendedRefresh", () => Thread_DoRefresh(mode, allowCredUI, onComplete, providers, intent));
  }

  public static void RefreshSomeProvidersAsync(RefreshMode mode, CredUIMode allowCredUI, Action onComplete, IList<IProvider> providers, UserIntent intent)
  {
   _backgroundJobList.StartAsyncAction("ExtendedRefreshAsync", () => Thread_DoRefresh(mode, allowCredUI, onComplete, providers, intent));
  }

  #endregion

  internal static void QueueRefreshIfStale(IResource resource, UserIntent intent)
  {
   if (DataFromProviderIsStale(resource))
   {
    Action action = () =>
    {
     // Staleness is checked again when the job runs, because an earlier queued refresh may already
     // have succeeded.
     if (DataFromProviderIsStale(resource))
     {
      Thread_DoRefresh(RefreshMode.All, CredUIMode.Prompt, null, new[] { resource.Provider }, intent);
     }
    };
    _backgroundJobList.AddToHighPriorityQueue("RefreshIfStale", action);
   }
  }

  internal static bool DataFromProviderIsStale(IResource resource)
  {
   // A resource counts as stale only if it has a provider that is enabled and whose last refresh
   // did not end in Success. This includes NotStarted.
   return resource.Provider != null && resource.Provider.Enabled && resource.Provider.LastRefreshStatus != LastRefreshStatus.LastOK;
  }

  private static void Thread_DoReconnectSessions(CredUIMode credUI)
  {
   using (Tracer.Controller.Block("Thread_DoReconnectSessions"))
   {
    try
    {
     ReconnectProvidersSessions(credUI == CredUIMode.Prompt || ((credUI == CredUIMode.IfAppPickerIsOpen) && State.IsAppPickerOpen), UserIntent.Logon);
    }
    catch (Exception ex)
    {
     Tracer.Controller.Error(ex, "During Thread_DoReconnectSessions");
    }
   }
  }

  private static void Thread_DoRefresh(RefreshMode mode, CredUIMode credUI, Action onComplete, IList<IProvider> providersToRefresh, UserIntent intent)
  {
   // With IfAppPickerIsOpen, the user is prompted only if the picker is open and the Configure
   // Stores dialog is not.
   bool promptForCreds = credUI == CredUIMode.Prompt || ((credUI == CredUIMode.IfAppPickerIsOpen) && State.IsAppPickerOpen && !ConfigureStores.IsOpen);
   RefreshInCurrentThread(mode, promptForCreds, onComplete, providersToRefresh, intent);

   // Handling Connectivity Check Start.
   if (providersToRefresh != null && providersToRefresh.Count > 0)
   {
    bool? isCloudAccount = providersToRefresh[0].IsCloudAccount();
    // The connectivity check is skipped only for confirmed cloud accounts on a Prefs-only refresh.
    // An unknown cloud status still runs the check.
    if (!isCloudAccount.HasValue || !isCloudAccount.Value || mode != RefreshMode.Prefs)
    {
     _connStatusMonitor.RefreshConnectionStatus(providersToRefresh[0]);
    }
   }
   else
   {
    _connStatusMonitor.RefreshConnectionStatus(null);
   }
   Tracer.Controller.Trace(TraceKind.Perf, "Done refresh. state={0}", State.CurrentUiState);
   // After the first completed refresh, the state is no longer marked as initializing.
   State.Initializing = false;
  }
  #endregion

  /// <summary>
  /// Tell AuthManager to cancel all active requests.
  /// </summary>
  public static void CancelAuthManagerRequest()
  {
   authManagerConnection.CancelAllCalls();
  }

  private static void ClearAuthAndAMLState()
  {
   Tracer.Controller.Trace("Clearing the Credentials of AuthManager and tokens of AML");
   // Pending jobs are cleared before the credentials are cleared, so queued work cannot use
   // credentials that are about to be removed.
   _backgroundJobList.ClearPendingJobs();
   AuthManagerClearState();
   AMLClearState();
  }

  private static void AuthManagerClearState()
  {
   using (Tracer.Controller.Block("Calling AuthManagerClearState()"))
   {
    try
    {
     if (authManagerConnection != null)
     {
      Tracer.Controller.Trace("Call authManager.ClearAllCredentials");
      if (Config.FastConnectAPISupportEnabled)
      {
       // if FastConnect feature is enabled then authManagerConnection is always IFastConnectClient
       // this is to reset the authManagerState maintained by FastConnectClient
       AddSignalToQueue();
      }
      authManagerConnection.ClearAllCredentials();
     }
     else
     {
      Tracer.Controller.Trace("No auth manager connection - skip");
     }
    }
    catch
    {
     // If clearing fails, a logoff is tried as a fallback. A failure of that logoff is ignored.
     Tracer.Controller.Trace("AuthManager clear credentials threw exception. Try logoff");
     try
     {
      authManagerConnection.LogOff();
     }
     catch
     {
      Tracer.Controller.Trace("Ignoring AuthManager logoff  exception");
     }
    }
   }
  }

  private static void AMLClearState(string configUrl = "")
  {
   using (Tracer.Controller.Block("Calling AML ClearState"))
   {
    try
    {
     // A non-blank configUrl clears only that store. The default empty value clears state for all
     // stores.
     if (!string.IsNullOrWhiteSpace(configUrl))
     {
      AuthmanLiteController.GetInstance()?.ClearStateForStore(configUrl);
     }
     else
     {
      AuthmanLiteController.GetInstance()?.ClearState();
     }

    }
    catch (Exception e)
    {
     Tracer.AML.Trace("Error clearing state : " + e.Message);
    }
   }
  }

  /// <summary>
  /// This method should be called when the logon dialog's parent window changes.
  /// </summary>
  public static void SetClientWindow()
  {
   authManagerConnection.SetClientWindow(MainWindowHandle);
  }

  #region Internal helpers

  public static void ClearState(bool leaveSubscribedApps)
  {
   // _ClearState changes UI-bound collections, so it runs through the WPF dispatcher.
   SafeWpfDispatcherInvoke(() => {
       _ClearState(leaveSubscribedApps);
   });
   
  }

  public static void ServePreLaunchRequest()
  {
   // Pre-launch is queued only after a groups-only refresh with no prompt completes. Each
   // pre-launch resource then runs on its own thread-pool item.
   Refresh(RefreshMode.GroupsOnly, CredUIMode.NoPrompt, () =>
   {
    foreach (IResource iResource in State.Resources)
    {
     if (!iResource.IsPreLaunchResource)
     {
      continue;
     }
     QueuePreLaunch(iResource);
    }
   }, UserIntent.Background);
  }

  private static void _ClearState(bool leaveSubscribedApps)
  {
   using (Tracer.Misc.Block("Clear State leaveSubscribedApps={0}", leaveSubscribedApps))
   {
    // Clear (flush) all the credentials
    CredManager.FlushAllCreds();
    // Forget any user name and password stored across appls
    CredentialStorage.ScrubAllStoredCredentials();

    if (State != null)
    {
     // Mark all providers as needing to be refreshed again
     foreach (IProvider thisProvider in State.Providers)
     {
      if (thisProvider != null && thisProvider is ProviderBase)
      {
       ((ProviderBase)thisProvider).InvalidateCacheFile();
      }
     }
    }

    Thread thdAuthAndAMLStateClear;
    // AuthManager and AML state are cleared on a separate thread, so the dispatcher thread doesn't
    // wait on those calls.
    thdAuthAndAMLStateClear = new Thread(ClearAuthAndAMLState);
    thdAuthAndAMLStateClear.Start();

    // A copy is iterated because items are removed from State.Resources inside the loop.
    List<IResource> resources = new List<IResource>(State.Resources);

    // Remove them all and clear out the enabled state
    if (State.Resources is IBatchedCollection)
    {
     (State.Resources as IBatchedCollection).Start();
    }
    foreach (IResource res in resources)
    {
     // With leaveSubscribedApps, subscribed resources stay but lose their categories, which hides
     // them from the UI. All other resources are removed.
     if (leaveSubscribedApps)
     {
      if (SubscriptionStateUtils.IsLogicallySubscribed(res.State))
      {
       // removing Categories gets the app removed from the UI
       List<string> categories = new List<string>(res.PublishedCategories);
       foreach (string cat in categories)
       {
        res.PublishedCategories.Remove(cat);
       }
      }
      else
      {
       State.Resources.Remove(res);
      }
     }
     else
     {
      State.Resources.Remove(res);
     }
    }
    if (State.Resources is IBatchedCollection)
    {
     (State.Resources as IBatchedCollection).End();
    }
    
    // finishing by resetting all the provider's gui states
    foreach (IProvider thisProvider in State.Providers)
    {
     thisProvider.LastRefreshStatus = LastRefreshStatus.Unknown;

     if (thisProvider is ProviderBase)
     {
      ((ProviderBase)thisProvider).InvalidateCacheFile();
     }

     // The categories are copied before removal for the same reason. Start and End bracket the
     // batch so the collection can group its change notices.
     List<string> categories = new List<string>(thisProvider.Categories);
     if (thisProvider.Categories is IBatchedCollection)
     {
      (thisProvider.Categories as IBatchedCollection).Start();
     }

     foreach (string cat in categories)
     {
      thisProvider.Categories.Remove(cat);
     }

     if (thisProvider.Categories is IBatchedCollection)
     {
      (thisProvider.Categories as IBatchedCollection).End();
     }
    }
   }
  }

  private static void RemoveProviderFromState(IProvider p)
  {
   using (Tracer.Misc.Block("Clear State"))
   {
    using (Tracer.Misc.Block("Clear State - remove resources"))
    {
     // remove from the State.Resources
     List<IResource> resources = new List<IResource>(State.Resources);

     // Batching is used only when the collection supports it. Otherwise each removal raises its
     // own change.
     IBatchedCollection resourcesAsBatched = State.Resources as IBatchedCollection;
     if (resourcesAsBatched != null)
     {
      resourcesAsBatched.Start();
     }
     foreach (IResource resource in resources)
     {
      if (resource.Provider == p)
      {
       using (Tracer.Misc.Block("Remove resource {0}", resource.RID))
       {
        State.Resources.Remove(resource);
       }
      }
     }
     if (resourcesAsBatched != null)
     {
      resourcesAsBatched.End();
     }
    }
    using (Tracer.Misc.Block("Clear State - remove catagories"))
    {
     p.LastRefreshStatus = LastRefreshStatus.Unknown;
     // removing Categories gets the app removed from the UI
     List<string> categories = new List<string>(p.Categories);
     foreach (string cat in categories)
     {
      p.Categories.Remove(cat);
     }
    }
    // The provider is disposed only after its resources and categories have been detached, and
    // then it is removed from the list.
    p.Dispose();
    State.Providers.Remove(p);
   }
  }

  /// <summary>
  /// Accounts can be removed via the portal. If removed, clear the state of that store account.
  /// This method needs to be called frequently in a background to clear stale accounts.
  /// </summary>
  public static void ClearRemovedStores()
  {
   // lockObject keeps concurrent calls to this cleanup from running together.
   lock (lockObject)
   {
    using (Tracer.Misc.Block("ClearDisabledAndRemovedStores"))
    {
     // The second argument to GetProviders is passed as true. Providers are matched to this list
     // by ID.
     IList<IProvider> allProvides = ResourceUtils.GetProviders(State, true);
     if (State != null)
     {
      // A copy is iterated because RemoveProviderFromState removes entries from State.Providers.
      foreach (IProvider p in new List<IProvider>(State.Providers))
      {
       // Find this provider in the ProviderList - if not there, then it has been removed from the
       // registry (and will need to be removed from the State.
       IProvider match = allProvides.FirstOrDefault(x => x.ID == p.ID);
       if (match == null) // if p is not found then we've lost it and need to remove it from the State
       {
        RemoveProviderFromState(p);

        // The service record is removed only when the provider had a non-empty id.
        if (!string.IsNullOrEmpty(p.ServiceRecordId))
        {
         ServiceRecordRemove(p.ServiceRecordId); // Remove svc record before removing its entry from Store's HKCU cfg 
        }
       }
       else
       {
        // Update the provider's 'enabled status' - because this could have been changed in the portal
        p.EnabledByAdmin = match.EnabledByAdmin;
        p.EnabledUserOverride = match.EnabledUserOverride;
       }
      }
     }
     else
     {
      Tracer.Controller.Trace("In ClearRemovedStores() : Controller.State is null");
     }
    }
   }
  }

  public static void ServiceRecordRemove(string recordID)
  {
   AppReceiver.ServiceRecordRemove(recordID);
  }

  public static List<IProvider> getCurrentProviders()
  {
   // This returns a copy, so callers can enumerate it while the real list changes.
   return new List<IProvider>(State.Providers);
  }

  public static IProvider getCurrentProvider()
  {
   // This returns null if State has not been populated yet.
   return State?.CurrentProvider;
  }

  public static void SetExplicitLogout()
  {
   foreach (IProvider p in State.Providers)
   {
    p.IsPreviousLogoutExplicit = true;
   }
  }

  /// <summary>
  /// Refresh everything without committing a new thread or
  /// actually showing anything.  You shouldn't even be
  /// talking to this guy unless you really know what you're doing.
  /// </summary>
  public static void RefreshInCurrentThread(RefreshMode incNetwork, bool allowCredUI, UserIntent intent)
  {
   RefreshInCurrentThread(incNetwork, allowCredUI, null, null, intent);
  }

  #endregion
 }
}
