using System;
using System.Threading;
using System.Windows;
using Dazzle.AppMonitor.Control;
using Dazzle.AppMonitor.Helper;
using BrandingHelper;
using Dazzle.Logger;
using Dazzle.Model;
using System.Windows.Threading;
using System.Linq;
using Dazzle.AppMonitor.WpfUi;
using System.Diagnostics;
using System.Collections.Generic;
using System.Xml;
using Dazzle.BaseClassLibrary.Shims;
using Dazzle.Install;
using Dazzle.LaunchUtils;
using System.Threading.Tasks;
using Dazzle.AppMonitor.WpfUi.Web;
using Dazzle.DeliveryServicesClient;
using Dazzle.PNAgent;
using static Dazzle.DeliveryServicesClient.Provider;
using Dazzle.CustomMessageBox;

namespace Dazzle.AppMonitor.Control
{
  public static partial class Controller
  {
    public static void UpdateDiscoveryAndAccountsEndpoints(IProvider provider,bool allowCredUI, UserIntent intent)
    {
      // Read once before discovery; discovery may change the provider, and the branch below must
      // go by the state the store had before.
      bool? oldIsCloudAccount = provider.IsCloudAccount();
      var oldAuthEpURL = provider.GetAuthEndpointUrl();
      Tracer.Controller.Trace($"oldAuthEpURL before discovery {oldAuthEpURL}");

      var oldAuthDomain = provider.GetProperty(Config.propertyAuthDomain);
      Tracer.Controller.Trace($"oldAuthDomain before discovery {oldAuthDomain}");

      if (Config.ConfigAccountFromSelfService && oldIsCloudAccount==true)
      {
        GetEndpointsFromAccountConfig(provider);
      }
      else
      {
        // Accounts.xml is fetched unless the store was added by the user (ConfiguredByAdministator
        // is "false") and the intent is AddAccount; any other value of that string, including
        // empty, counts as administrator configured.
        GetDiscoveryDocAndForwardToReceiver(provider, allowCredUI, !provider.ConfiguredByAdministator.Equals("false",StringComparison.OrdinalIgnoreCase) || intent != UserIntent.AddAccount);
        // This is set after discovery on every non-account-config path, so a store refreshed
        // through discovery is always left NonLaunchable here.
        provider.StoreConfigurationStatus = StoreConfigurationStatus.NonLaunchable;
      }
      // The auth endpoint and domain are captured before the branch so this check compares them
      // with the values after discovery or account config.
      CheckAuthDomainChange(provider, oldAuthEpURL, oldAuthDomain);
    }

    private static void GetDiscoveryDocAndForwardToReceiver(IProvider provider, bool allowCredUI,bool shouldFetchAccountsXML)
    {
      using (Tracer.Controller.Block("GetDiscoveryDocAndForwardToReceiver"))
      {
        // Should not call discovery if it is a resources url (could be a case of a PNA store getting upgraded to a
        // storerfront store)
        if (Dazzle.ResourceProvider.ResourceUtils.IsResourcesURL(new Uri(provider.ConfigURL)))
        {
          Tracer.Controller.Trace($"config url is a resources url, do not get discovery document");
          return;
        }

        String theDiscoveryDoc = "";

        if (CheckIfNetworkCallShouldbeMade(provider))
        {
          provider.CheckForUpdatedDiscoveryDocument(ref theDiscoveryDoc, allowCredUI);
        }

        // An empty document means either no network call was made or the server sent nothing; both
        // are treated as a PNA store in the else branch.
        if (theDiscoveryDoc.Length > 0)
        {
          // Convert store url ends with cloud to its corresponding regional endpoint urls
          if (Config.AuthmanLiteSupported && provider.IsCloudAccount()==true)
          {
            provider.ChangeDeliveryServiceSetForCloudStores();
          }
          

          try
          {
            XmlDocument dd = new XmlDocument();
            // A malformed document is only logged by the catch below; the raw text is still
            // forwarded to the receiver afterwards.
            dd.LoadXml(theDiscoveryDoc);
            var srDocmension=new XmlNamespaceManager(dd.NameTable);
            srDocmension.AddNamespace("sr", "http://www.obrotro.com/ServiceRecord");

            // With several store records, each one overwrites ServiceRecordId and ConfigURL, so
            // the last matching record wins.
            foreach (XmlElement x in dd.SelectNodes("//sr:Service[@type=\"store\"]",srDocmension))
            {
              XmlElement srid = x["SRID"];
              XmlElement dsa = x["Address"];

              String myServiceRecordId = "";
              if (srid != null)
              {
                myServiceRecordId = srid.InnerText;
                provider.ServiceRecordId = myServiceRecordId;
              }

              String myAddress = "";
              if (dsa != null)
              {
                myAddress = dsa.InnerText;
                provider.ConfigURL = myAddress;
              }
            }
          }
          catch (Exception ec)
          {
            Tracer.Controller.Error(ec,"Failed to update local store details with information from discovery document");
          }

          Provider dscp = provider as Dazzle.DeliveryServicesClient.Provider;
          string tokenUrl = dscp?.GetTokenServiceUrl(false);
          //Special handling for AuthManager Lite based providers. Receiver side won't be able to authenticate for this Provider, to get the user name and SID, the logic here as below
          //1. Always check accounts.xml if it is a cloud account and receiver won't be able to authenticate (isLogOnToAuthService false)
          //2. Always check receiver reg if the configURL from accounts.xml doesn't match with Dazzle reg (If the cloud account is recently added and no roaming accounts request sent or capability negotiations happened)
          if (dscp?.IsCloudAccount()==true)
          {
            string authDomainAfterDiscovery;
            string authEPAfterDiscovery = FetchAuthEndpointUrlAfterDiscovery(provider, out authDomainAfterDiscovery);
            // An empty auth endpoint after discovery also forces the accounts.xml fetch, because
            // the receiver registry cannot be relied on without it.
            if (shouldFetchAccountsXML || string.IsNullOrEmpty(authEPAfterDiscovery))
            {
              Tracer.Controller.Trace($"Cloud account- not add account scenario so doing roaming accounts request in ssp {dscp.FriendlyName}");
              dscp.FetchAccountsXMLAndUpdateProperties();
            }
            else
            {
              //This is a add account scenario, during add account auth url will be added and set in receiver, SSP roaming accounts wont be triggered.
              //So for the first time authdomain and oidcConfigURL wont get any values unless SSP gets a call back from receiver. To handle this scenario fetching properties from ReceiverReg.
              Tracer.Controller.Trace($"Cloud account added recently so fetching authdomain and oidcconfig from receiver reg and storing in Dazzle reg {dscp.FriendlyName}");
              dscp.GetPropertiesFromReceiverRegistry();
            }
          }

          // Cloud accounts always count as logged on. For other stores this needs a token URL, and
          // dscp is only dereferenced when tokenUrl is non-empty, which requires dscp to be
          // non-null.
          bool userLoggedInOnAuthManager = dscp?.IsCloudAccount()==true || (!string.IsNullOrEmpty(tokenUrl) && dscp.IsLoggedOnToAuthService(tokenUrl));

          Tracer.Controller.Trace("Send the Discovery Document to Receiver");
          Tracer.Controller.Trace(theDiscoveryDoc);

          AppReceiver.ServiceRecordUpdate(theDiscoveryDoc);

          //SSON Request
          if (userLoggedInOnAuthManager)
          {
          //This will pass a ReceiverForStoreBuilderRequestAccountData request to receiver which triggers an event in receiver to fetch user name and SID
            Uri siteUri = new Uri(provider.ConfigURL);
            string siteUrlPort = siteUri.Port == 80 || siteUri.Port == 443 ? siteUri.Scheme + "://" + siteUri.Host : siteUri.Scheme + "://" + siteUri.Host + ":" + siteUri.Port;
            Tracer.Controller.Trace("Send the request to receiver to request account data for url: {0}", siteUrlPort);
            Receiver.ConfigureCR(siteUrlPort, 4098, 0, "");
          }

          if (provider is Dazzle.DeliveryServicesClient.Provider && provider.IsCloudAccount() != true)
          {
            Tracer.Controller.Trace("Passing validation url to Receiver");
            Provider validationProvider = (Dazzle.DeliveryServicesClient.Provider)provider;
            string validationTokenUrl = validationProvider.GetTokenServiceUrl(false);
            if (!string.IsNullOrEmpty(validationTokenUrl))
            {
              // The job key is derived from the service record id, so a repeated refresh of the
              // same store reorders the queued job instead of adding a second one.
              _backgroundJobList.AddToLowPriorityQueueOrReorder(string.Format("ReceiverTokenUrl_{0}", validationProvider.ServiceRecordId), () =>
              {
                AppReceiver.SetTokenServiceURL(validationProvider.ServiceRecordId, validationTokenUrl);
              });
            }
          }
        }
        else if (theDiscoveryDoc.Length == 0)
        {
          // If the server is PNA then there will be no discovery document. We construct one here
          var uri = new Uri(provider.ConfigURL);
          var providerID = provider.ID;
          // The service record is "PNA" followed by the config URI and the provider id, separated
          // by ';'.
          string serviceRecord = "PNA" + uri + ";" + providerID;

          Trace.WriteLine(@"Adding the PNA store: discovery doc:" + serviceRecord);
          AppReceiver.ServiceRecordUpdate(serviceRecord);
        }
      }
    }

    /// <summary>
    /// Fetches the auth endpoint url and the auth domain of the provider after discovery.
    /// </summary>
    /// <param name="provider">The provider to read from.</param>
    /// <param name="authDomainAfterDiscovery">Receives the auth domain, empty on failure.</param>
    /// <returns>The auth endpoint url, empty on failure.</returns>
    private static string FetchAuthEndpointUrlAfterDiscovery(IProvider provider,out String authDomainAfterDiscovery)
    {
      string authEPAfterDiscovery = string.Empty;
      authDomainAfterDiscovery = string.Empty;
      try
      {
        authEPAfterDiscovery = provider.GetAuthEndpointUrl().ToLower().Trim();
        // ToLower is called on the property value, so a null auth domain throws; the catch then
        // leaves both outputs empty.
        authDomainAfterDiscovery = authDomainAfterDiscovery = provider.GetProperty(Config.propertyAuthDomain).ToLower().Trim();
      }
      catch (Exception e)
      {
        Tracer.Controller.Error($"Error occur while fetching AuthEndpointUrlAfterDiscovery {e}");
      }
      return authEPAfterDiscovery;
    }

    public static void TriggerLeaseWorkflow(IProvider provider, bool allowCredUI, UserIntent intent)
    {
      if(provider == null)
      {
        return;
      }
      var isCloudOffline = IsCloudStatusOffline(provider);
      // The lease workflow runs on a pool thread, so the caller does not wait for it and
      // exceptions do not reach it.
      if (IsConnectionLeasingEnabled && !isCloudOffline)
      {
        Tracer.ConnectionLeasing.Trace("TriggerLeaseWorkflow: Enter provider={0} userIntent={1}", provider.ID, intent);
        Task.Run(() => {
          LeaseWorkflowHelper.TriggerLeaseWorkflow(provider, false, intent, true);
        });
      }
      else
      {
        Tracer.ConnectionLeasing.Trace("TriggerLeaseWorkflow skipped provider={0} userIntent={1} isCloudOffline={2}", provider?.ID, intent, isCloudOffline);
      }
    }

    private static void RefreshProvidersResources(IEnumerable<IResource> localResources, RefreshMode doNetwork, bool allowCredUI, IList<IProvider> providersToRefresh, UserIntent intent)
    {
      using (Tracer.Controller.Block("RefreshProvidersResources"))
      {
        // The provider list is copied so that changes to State.Providers during a refresh do not
        // break the enumeration.
        IList<IProvider> providers = new List<IProvider>(State.Providers);
        var atleastoneproviderrefreshed = false;
        var isCredentialsCancelled = false;
        var isCommError = false;

        foreach (IProvider provider in providers)
        {
          try
          {
            var p = provider;
            
            if (IsProviderMarkedforDeletion(p))
            {
              // Only this provider is skipped; providers after this one are still refreshed and
              // the closing steps (account migration, default FTA entries, demo workflow,
              // no-store prompt) still run.
              continue;
            }

            if (p.ChangeInAuthDomainObserved)
            {
              Tracer.BG.Trace("Change in AuthDomain Detected");
              // An auth domain change forces a foreground network refresh whatever mode the caller
              // requested, and this also applies to every later provider in the loop.
              doNetwork = RefreshMode.ForegroundNetworkSSOPolicyCheck;
              
              //manage account case allowCredUI is true. Need to set the webview as active control so that form submit of username and pwd happens correctly.
              if (State.CurrentProvider == p)
              {
                allowCredUI = true;
              }
            }

            var locals = localResources.Where(r => r.Provider == p).ToList();
            Action enumerateCallback = delegate {
              //UpdateDiscoveryAndAccountsEndpoints should only called for things that are NOT add account case.
              //This method handles the call to discovery to get the ADR and AE of the provider. 
              //AE of the provider needed during the following roaming accounts call that we send
              if (State != null) State.IsRefreshInProgress = RefreshInProgress.InProgress;

              //FTUFlow means add account (both in admin FTU, in-session).
              //Service Record Id should be available in p.Settings which would have been populated from AM in-session
              //If SSP is doing a admin FTU it will do discovery only bootstrap though if customer accidentally making this case in-session too it won't cause much issue as none of our tier-1 stores are on AMLite.
              if (State.IsFTUFlowInProgress && p.IsCloudAccount()==false)
              {
                // No need to call discovery as it would have already been done as we do an add-account
              }
              else
              {
                UpdateDiscoveryAndAccountsEndpoints(p, allowCredUI, intent);
              }

              AMLSetStoreConfiguration();
            };

            // Disabled providers, and providers not in a non-null providersToRefresh, get
            // NoModeSet. Providers that should not make a network call fall back to CacheMode.
            var doNetworkForProvider = provider.Enabled && ((providersToRefresh == null || providersToRefresh.Contains(provider)))
              ? CheckIfNetworkCallShouldbeMade(p) ? doNetwork : RefreshMode.CacheMode
              : RefreshMode.NoModeSet;

              
               SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb(
                   "Entering RefreshProvidersResource, mode : "
                       + doNetworkForProvider.ToString()
                       + ", intent : "
                       + intent.ToString(),
                   "SelfService",
                   SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info
               );
            

            if (doNetworkForProvider == RefreshMode.NetworkSSOPolicyCheck)
            {
              // If it is a AMLite supported cloud store doing a NW and LastRefreshTime is within the min interval then
              if (((provider.IsCloudAccount() == true && (DateTime.Now < provider.LastRefreshTime + Config.MinimumRefreshIntervalForCloud))
                  //Do not hit the network if LastRefreshTime is within MinimumRefreshInterval and it is not a AMLite cloud store ( since if it is a AMLite cloud store then the minimum refresh interval is 1 mins)
                   || ((provider.IsCloudAccount() == false && (DateTime.Now < provider.LastRefreshTime + Config.SuppressRefreshInterval)))))
              {
                doNetworkForProvider = RefreshMode.NoModeSet;
              }
              else
              {
                doNetworkForProvider = RefreshMode.ForegroundNetworkSSOPolicyCheck;
              }
            }

            if (provider.Settings.AutoReinstallModifiedApps && doNetworkForProvider != RefreshMode.NoModeSet)
            {
              RefreshLocalShortcuts(provider, locals);
            }

            // Call-complete reporting is suppressed around the refresh and re-enabled after it
            // with the same condition, so the two checks must stay identical.
            if (intent == UserIntent.PokeToRefresh || intent == UserIntent.AddAccount || !allowCredUI)
            {
              ProblemReporter.SuppressCallComplete();
            }

            using (Tracer.Controller.Block("Refresh Provider mode={0} origMode={1} allowCreds={2} intent={3}", doNetworkForProvider, doNetwork, allowCredUI, intent))
            {
              if (provider.RefreshResources(locals, doNetworkForProvider, allowCredUI, enumerateCallback, intent))
              {
                // Any subsequent network access from now on may show credential UI
                provider.NotifyAboutAuthDomainChange(false);

                // LastRefreshTime is set only on success, so a failed refresh is not throttled by
                // the interval check above.
                provider.LastRefreshTime = DateTime.Now;
                Tracer.Controller.Trace(" => Treat as successful network. LastRefreshTime = {0}", provider.LastRefreshTime);

                provider.OnlineStatus = StatusStrings.cloudOnlineStatus;
              }
              else
              {
                //Note: In case of lazy roaming, if the provider has already been enumerated during the current 
                //network check and we sucessfuly got accounts.xml  - if no chnage in authdomain, no need to log off
                //If the login has changed on receiver and dazzle reports back change in authdomain, sucessfully got new accounts.xml but no resources to launch, in such 
                //case no need to log off the user again - logoff loop issue.
                if (provider.ChangeInAuthDomainObserved)
                {
                  // This is only reached when the refresh failed while an auth domain change was
                  // pending; a successful refresh clears the flag first, which avoids a logoff
                  // loop.
                  InvokeAuthError(provider);
                }
              }
            }

            if (intent == UserIntent.PokeToRefresh || intent == UserIntent.AddAccount || !allowCredUI)
            {
              ProblemReporter.EnableCallComplete();
              ProblemReporter.CallComplete();
            }
            atleastoneproviderrefreshed = true;
            if (provider.LastEnemerationWasPartial && allowCredUI)
            {
              Tracer.Misc.Trace(TraceKind.LaunchUser, "Store {0} returned a partial enumeration", provider.FriendlyName);
            }

            if (!provider.Enabled)
            {
              // Subscriptions of a disabled store are revoked locally and their file type
              // associations are removed.
              var remaining = State.Resources.Where(resource => SubscriptionStateUtils.IsLogicallySubscribed(resource.State) && resource.Provider != null && resource.Provider.ID == provider.ID).ToList();

              if (remaining.Count > 0)
              {
                foreach (IResource resource in remaining)
                {
                  resource.SetFlag(SubscriptionState.LOCALLY_REVOKED);
                  InstallAPI.DisableFTA(resource);
                }
              }
            }
            bool isPNAgentClient = provider is PNAgentClient;
            if (!provider.Settings.TreatAsMandatory && isPNAgentClient)
            {
              provider.Settings.IsMandatory = false;
            }
          }
          catch (CommsError ce)
          {
            Tracer.Controller.NetworkError(ce, "Refresh for {0} threw exception", provider);

            if (!Config.bIsAdmin && Config.LiveInDesktopMode && ce.ShowAsCouldNotContactStore)
            {
              // In locked desktop mode the user is logged off only when no ICA session is active,
              // so a running session is not cut off by an unreachable store.
              if (CCM.GetNumberOfActiveSessions(Config.ObrotroICAPath) == 0)
              {
                Tracer.Misc.Trace("Desktop Lock: Store not reachable: logoff");
                DesktopLockUI.MainWindow.DesktopLockUIInstance.setConnectionStatus(AMResource.DSKLK_ERR_STORE_NOT_REACHABLE, false);
                Thread.Sleep(Config.WaitForErrorScreen);
                WaitForLogoff();
              }
              else
                Tracer.Misc.Trace("Desktop Lock: Although store not reachable, but there is active session, do not logoff.");
            }

            // Any comms error that was not cancelled is treated as a credentials failure here,
            // except MissingDetails, and it also logs off. This can follow the logoff just above.
            if (!Config.bIsAdmin && Config.LiveInDesktopMode && !ce.WasCancelled && ce.CredentialsProblem != CredentialsFailure.MissingDetails)
            {
              Tracer.Misc.Trace("Desktop Lock: CredentialsProblem: logoff");
              DesktopLockUI.MainWindow.DesktopLockUIInstance.setConnectionStatus(AMResource.DSKLK_ERR_CREDENTIALS, false);
              Thread.Sleep(Config.WaitForErrorScreen); 
              WaitForLogoff();
            }


            if (ce.CredentialsProblem == CredentialsFailure.OnPremiseDomainMitmError)
            {
              InvokeAuthError(provider as DeliveryServicesClient.Provider);
            }

            if (!ce.WasCancelled)
            {
              if (State.IsAppPickerOpen && allowCredUI)
              {
                State.SecondaryDialogOpen = true;
                string providerNameFT = "";
                if (ce.Site == null)
                {
                  if (provider != null)
                  {
                    providerNameFT = provider.FriendlyName;
                  }
                }
                else
                {
                  providerNameFT = ce.Site.FriendlyName;
                }

                if (UserIntentUtils.IsForeground(intent))
                {
                  if (ce.WasCertificateError)
                  {
                    UICertificateError(providerNameFT);
                  }
                  else
                  {
                    Tracer.Misc.Trace("Show comms error. intent=" + intent);

                    UICommsError(providerNameFT);
                  }
                }
                State.SecondaryDialogOpen = false;
                // isCommError is only set when a picker was open with credential UI allowed, so
                // silent failures do not stop the no-store prompt below.
                isCommError = true;
              }
            }
            else
            {
              isCredentialsCancelled = true;
            }
          }
          catch (Exception e)
          {
            Tracer.Controller.Error(e, "Refresh for {0} threw unexpected exception", provider);
            if (State.IsAppPickerOpen && allowCredUI)
            {
              Tracer.Misc.Trace("Show comms error @2");
              State.SecondaryDialogOpen = true;
              UICommsError(provider.FriendlyName);
              State.SecondaryDialogOpen = false;
              isCommError = true;
            }
          }
        }

        if (Config.AccountMigrationEnabled && intent == UserIntent.Launch)
        {
          var mainWindow = MainWindow as WpfAppPicker;
          mainWindow?.webModulesController?.AccountConfig?.GetAccountMigrationInstance()?.StartAccountMigrationWorkFlow(providers,getCurrentProvider());
        }
        
        DefaultFTAHelper.CreateDefaultFTAEntries(State);

        if (Config.DemoMode)
        {
          using (Tracer.Misc.Block("DEMOMODE"))
          {
            ApplyDemoWorkflow(Config.DemoWorkflowResources, ServerSubscriptionState.Pending, ServerSubscriptionState.Subscribed, ServerSubscriptionState.Startable, ServerSubscriptionState.Unknown);
            ApplyDemoWorkflow(Config.DemoWorkflowRequired, ServerSubscriptionState.Subscribed, ServerSubscriptionState.Pending, ServerSubscriptionState.Startable, ServerSubscriptionState.Unsubscribed);
            ApplyDemoWorkflow(Config.DemoWorkflowApproved, ServerSubscriptionState.Startable, ServerSubscriptionState.Startable, ServerSubscriptionState.Subscribed, ServerSubscriptionState.Unsubscribed);
            ApplyDemoWorkflow(Config.DemoWorkflowPending, ServerSubscriptionState.Startable, ServerSubscriptionState.Startable, ServerSubscriptionState.Pending, ServerSubscriptionState.Unsubscribed);
          }
        }

        // If an app picker is open, show a prompt
        if (isCommError | atleastoneproviderrefreshed | isCredentialsCancelled)
        {
          if (isCredentialsCancelled && !Config.bIsAdmin && Config.LiveInDesktopMode)
          {
            Tracer.Misc.Trace("Desktop Lock: User cancelled credential dialog: logoff");
            WaitForLogoff();
          }
          return;
        }

        Tracer.Controller.Trace("Did not get credentials for any available store");
        if (State.IsAppPickerOpen && allowCredUI)
        {
          SafeWpfDispatcherInvoke(() => {
            UIWhenNoAvailableProvidersAccessible(atleastoneproviderrefreshed, State.Providers.Count, intent);
          });
        }
      }
    }

    private static void UICertificateError(string providerName)
    {
      if (Config.LiveInDesktopMode && !Config.bIsAdmin)
      {
        Tracer.Misc.Trace(
          $"Desktop Lock: {String.Format(AMResource.Controller_UICertificateError_CertificateError, providerName)}: logoff");
        DesktopLockUI.MainWindow.DesktopLockUIInstance.setConnectionStatus(String.Format(AMResource.Controller_UICertificateError_CertificateError, providerName), false);
        Thread.Sleep(Config.WaitForErrorScreen);
        WaitForLogoff();
      }
      else
      {
        SafeWpfDispatcherInvoke(delegate
        {
          MessageBoxProvider.Show(String.Format(AMResource.Controller_UICertificateError_CertificateError, providerName), MessageBoxButton.OK, MessageBoxImage.Exclamation);
        });
      }
    }

    internal static void UICommsError(string providerName)
    {
      Tracer.Misc.Trace("Show comms error");

      if (Config.LiveInDesktopMode && !Config.bIsAdmin)
      {
        Tracer.Misc.Trace($"Desktop Lock: {String.Format(AMResource.ErrorWhileContactingStore, providerName)}: logoff");
        DesktopLockUI.MainWindow.DesktopLockUIInstance.setConnectionStatus(String.Format(AMResource.ErrorWhileContactingStore, providerName), false);
        Thread.Sleep(Config.WaitForErrorScreen);
        WaitForLogoff();
      }
      else
      {
        Tracer.Launch.Trace("We are trying to decide whether to disable the pop message.");
        // Bit value 8 in SuppressNetworkFailureMessage suppresses this message; connection leasing
        // suppresses it too.
        if ((Config.SuppressNetworkFailureMessage & 8L) == 0 && !IsConnectionLeasingEnabled)
        {
          SafeWpfDispatcherInvoke(delegate
          {
            MessageBoxProvider.Show(String.Format(AMResource.ErrorWhileContactingStore, providerName), MessageBoxButton.OK, MessageBoxImage.Exclamation);
          });
        }
      }
    }

    private static void UIPartialEnumerationWarning(string providerName)
    {
      Tracer.Launch.Trace("We are trying to decide whether to disable the pop message.");
      SafeWpfDispatcherInvoke(delegate
      {
        MessageBoxProvider.Show(String.Format(AMResource.ErrorWhileContactingStorePartialEnumeration, providerName),MessageBoxButton.OK, MessageBoxImage.Exclamation);
      });
    }

    private static void UIWhenNoAvailableProvidersAccessible(bool atleastoneprovideravailable, int numberOfProviders, UserIntent intent)
    {
      if (numberOfProviders == 0)
      {
        if (!Config.ConfiguredByMerchandisingServer)
        {
          // Setting the flag and clearing it at once shows nothing, but the flag is toggled
          // through true.
          State.SecondaryDialogOpen = true;
          State.SecondaryDialogOpen = false;
        }
      }
      else if (!atleastoneprovideravailable)
      {
        State.SecondaryDialogOpen = true;
        MessageBoxProvider.Show(String.Format(AMResource.CannotListAppsNoContactableProviders, BrandingHelper.BrandingHelper.BrandName), MessageBoxButton.OK, MessageBoxImage.Hand);
        State.SecondaryDialogOpen = false;
      }
    }
      
    public static void WaitUntilLoaded()
    {
      // Blocks the calling thread until LoadedEvent is signalled; it must not be called from the
      // thread that signals it.
      LoadedEvent.WaitOne();
    }
    
    public static void QueueLocalSync(Action callback)
    {
      _backgroundJobList.AddToHighPriorityQueue("LocalSync",delegate
      {
        List<IResource> toSync = State.GetSyncableResourcesExceptRevoked().ToList();
        if (toSync.Count == 0)
        {
          Tracer.Sync.Trace("No resource to sync to be like server");
        }
        else
        {
          LocalSubscriptionsSync.SyncLocalResourcesToBeLikeServer(toSync, State);
        }
        // The callback runs whether or not anything was synced.
        callback?.Invoke();
      }, null, true);
    }

    internal static void DumpResources()
    {
      String resourcePath = Config.SelfServiceAppDataFolder + "\\Resources.xml";
      XmlDocument doc = new XmlDocument();
      XmlElement resources = doc.CreateElement("Resources");
      // The time uses the current culture's format, so the attribute text depends on machine
      // locale.
      resources.SetAttribute("time", DateTime.Now.ToString());

      bool atleastOneProviderSucceded = false;
      bool atleastOneProviderFailed = false;
      foreach (IProvider provider in State.Providers)
      {
        if (provider.Enabled)
        {
          if (provider.LastRefreshStatus == LastRefreshStatus.LastOK)
          {
            atleastOneProviderSucceded = true;
          }
          else
          {
            atleastOneProviderFailed = true;
          }
        }
      }

      // No enabled providers yields "ok", the same as all succeeding; "partial" means mixed
      // results and "failed" means every enabled provider failed.
      if ((atleastOneProviderSucceded && !atleastOneProviderFailed) || (!atleastOneProviderSucceded && !atleastOneProviderFailed))
      {
        resources.SetAttribute("status", "ok");
      }
      else if (atleastOneProviderSucceded)
      {
        resources.SetAttribute("status", "partial");
      }
      else
      {
        resources.SetAttribute("status", "failed");
      }

      doc.AppendChild(resources);

      foreach (IResource r in State.Resources)
      {
        var rElement = Utils.AppendChild(resources, "Resource");
        rElement.SetAttribute("id", r.RID);
        if (r.Recommended == RecommendedMode.Featured)
          rElement.SetAttribute("featured", "true");
        else if (r.Recommended == RecommendedMode.Required)
          rElement.SetAttribute("required", "true");
        if (SubscriptionStateUtils.IsLogicallySubscribed(r.State))
        {
          rElement.SetAttribute("subscribed", "true");
        }

        if (r.SupportsOfflineUse)
        {
          if (r.SupportsFallbackFromOffline)
            rElement.SetAttribute("mode", "offline,online");
          else
            rElement.SetAttribute("mode", "offline");
        }
        else
        {
          rElement.SetAttribute("mode", "online");
        }
        if (r.Progress != null)
        {
          if (r.Progress.InProgress && r.Progress.Job != JobType.None)
            rElement.SetAttribute("percentage", ((int) r.Progress.Percentage).ToString());
          else if (r.Progress.ErrorType == ProgressErrorType.Permanent)
            rElement.SetAttribute("error", "permanent");
          else if (r.Progress.ErrorType == ProgressErrorType.Temporary)
            rElement.SetAttribute("error", "temporary");
        }

        Utils.AppendChild(rElement, "Name").InnerText = r.FriendlyName;
        Utils.AppendChild(rElement, "Description").InnerText = r.Description;
      }

      doc.Save(resourcePath);
    }

    public static void DisposeState()
    {
      if (State != null)
      {
        State.Dispose();
        State = null;
      }
    }

    public static void SubscribeOnServer(IResource resource)
    {
      resource.Subscribe(null, true);
    }

    public static void UnsubscribeLocally(IResource resource)
    {
      SubscriptionsController.UnsubscribeLocally(resource);
    }

    public static void UnsubscribeOnServer(IResource resource)
    {
      resource.Unsubscribe(true);
    }

    internal static void SetInitialSearch(string p)
    {
      State.InitialSearch = p;
    }

    internal static void SetStartInStore(bool b)
    {
      State.StartInStore = b;
    }

    internal static void PrepareForCacheResource(bool OverrideIfAlreadyExist)
    {
      using (Tracer.Misc.Block("Prepare for program exit"))
      {
        // When caching is disabled, nothing is written, even with OverrideIfAlreadyExist set.
        if (Config.DisableCacheOfResourceList)
          return;
        try
        {
          //Only cache providers that had a completely sucessful enumeration
          foreach (IProvider current in State.Providers)
          {
            // Only fully successful enumerations are cached, so a partial or failed list never
            // replaces an earlier cache file.
            if (current.LastRefreshStatus == LastRefreshStatus.LastOK)
            {
              WriteToCacheFile(OverrideIfAlreadyExist, current);
            }
          }
        }
        catch (Exception e)
        {
          Tracer.Misc.Error(e, "Exception during preparation for exit");
        }
      }
    }
  }
}
