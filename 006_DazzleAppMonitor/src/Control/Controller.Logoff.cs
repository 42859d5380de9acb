/*
 * Handles the controller's sign-out side and related provider handling. It checks whether active
 * sessions and a running browser allow logoff, queues background jobs that reset providers,
 * credentials and AML state, and clears or unsubscribes the local app list on logoff or exit. Most
 * state-changing work goes onto _backgroundJobList as high-priority jobs, and UI changes such as
 * clearing State.Resources or showing sign-in go back through SafeWpfDispatcherInvoke.
 * DisconnectFromProviders is the shared reset step behind both ClearAuthTokens and
 * SetNetworkLoggedOff. The desktop-lock path launches the first desktop by FriendlyName with
 * retries, waits on a wfica32 process in the same Windows session, and then logs off through
 * WaitForLogoff. Provider switching, cloud-offline checks, account listing and AML store
 * configuration all read the shared State.Providers and State.CurrentProvider.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Windows;
using System.Reflection;
using Dazzle;
using Dazzle.Logger;
using Dazzle.Credentials;
using Dazzle.Launcher;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using Dazzle.BaseClassLibrary;
using Dazzle.LaunchUtils;
using Dazzle.AppMonitor.WpfUi.Windows.EditFarms;
using Dazzle.AppMonitor.Helper;
using System.Windows.Interop;
using Dazzle.BaseClassLibrary.Shims;
using Dazzle.BaseClassLibrary.IWS;
using PreLaunch;
using Shared;
using Microsoft.Toolkit.Uwp.Notifications;
using System.Web;
using Dazzle.DeliveryServicesClient;
using Dazzle.CustomMessageBox;
using System.Collections.ObjectModel;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.InteropServices;
using Dazzle.Browsers;
using SentryCrashReportingHelper;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Web.Configuration;
using Dazzle.BrowserLauncher;
using AccountConfig;
using Dazzle.AppMonitor;

namespace Dazzle.AppMonitor.Control
{
    public static partial class Controller
    {
        /// <summary>
        /// Returns whether or not the user is able to logoff.
        /// If promptUser is true, and there are active sessions remaining, it will
        /// prompt with a yes/no message box.
        /// </summary>
        public static bool CanLogOffActiveSessions( bool promptUser, string callbackId )
        {
            // Stays true unless the browser prompt below is cancelled; the early return for a
            // declined receiver logoff does not use it.
            bool acceptedLogOff = true;
            using( var t = Tracer.Controller.Block( "PerformLogoff promptuser={0}", promptUser ) )
            {
                #region Obrotro Receiver for Web codeblock

                // Only when the receiver reports active sessions is the user asked (promptUser
                // true) or are the sessions forced off (promptUser false); with zero sessions both
                // calls are skipped.
                if( CCM.GetNumberOfActiveSessions( Config.ObrotroICAPath ) > 0 )
                {
                    if( promptUser )
                    {
                        Tracer.Controller.Trace( "Calling AppReceiverLogoff" );
                        // A false result from the receiver prompt ends the method with false
                        // before any provider sessions are removed or the browser is touched, so
                        // declining leaves everything running.
                        if( !AppReceiver.AppReceiverLogoff() )
                        {
                            Tracer.Controller.Trace( "abort logoff" );
                            return false;
                        }
                    }
                    else
                    {
                        Tracer.Controller.Trace( "Calling AppReceiverForceLogoff" );
                        AppReceiver.AppReceiverForceLogoff();
                    }
                }

                // Provider sessions are removed only when apps are not configured to keep running;
                // SupportWorkspaceControl chooses DisconnectProvidersSessions over
                // LogOffProvidersSessions.
                if( !Config.LeaveAppsRuningOnLogoff )
                {
                    Tracer.Controller.Trace( "Remove app sessions" );
                    if( Config.SupportWorkspaceControl )
                    {
                        DisconnectProvidersSessions();
                    }
                    else
                    {
                        LogOffProvidersSessions();
                    }
                }

                #endregion Obrotro Receiver for Web codeblock

                Tracer.Controller.Trace( "post remove app sessions" );

                #region Local App Access codeblock

                // The browser warning appears whatever promptUser is. Provider sessions have
                // already been removed by this point, so Cancel returns false without bringing
                // them back, while OK exits the browser and returns true.
                if( CtxBrowserHelper.IsBrowserRunning() )
                {
                    acceptedLogOff = MessageBoxProvider.Show( AMResource.BrowserCloseOnLogoffWarningTitle,
                                                              AMResource.BrowserCloseOnLogoffWarningMessage,
                                                              MessageBoxButton.OKCancel,
                                                              MessageBoxImage.Warning ) == MessageBoxResult.OK;
                    if( acceptedLogOff )
                        CtxBrowserHelper.ExitBrowser();
                }
                #endregion Local App Access codeblock
            }

            return acceptedLogOff;
        }

        /// <summary>
        /// Calls the pending-job reset directly, then only enqueues the token clearing job, so the
        /// caller returns before credentials are actually cleared.
        /// </summary>
        public static void ClearJobsAndAuthTokens()
        {
            ClearPendingJobsAndResetResourceState();
            ClearAuthTokens();
        }

        public static void ClearAuthTokens()
        {
            // All clearing runs as one high-priority background job in a fixed order: provider
            // reset and credential flush, local app removal with logOff true, stored token
            // deletion, toast and push teardown, and the sign-in UI last.
            _backgroundJobList.AddToHighPriorityQueue( "ClearAuthTokens",
                                                       () =>
                                                       {
                                                           DisconnectFromProviders();

                                                           RemoveAppsOnLogoffOrExit( true );

                                                           //fix work item 374414: clear stay signed in
                                                           analyticsService.DeleteToken( State.Providers );

                                                           // Notification failures are only logged, so the
                                                           // sign-in UI below is still shown after a toast or
                                                           // push error.
                                                           try
                                                           {
                                                               ToastNotificationManagerCompat.History.Clear();
                                                               GALRIZOPushNotificationCommunication.Disconnect();
                                                           }
                                                           catch( Exception ex )
                                                           {
                                                               Tracer.Controller.Error( "exception occured while clearing Toast Notification history " + ex.ToString() + " " );
                                                           }

                                                           // Changed from UpdateStatus("NoUserName") to ShowSignIn() within the worker queue.
                                                           // By doing so, we ensure not to show the UI until this has been removed from the
                                                           // queue, that is, states are properly cleared.
                                                           SafeWpfDispatcherInvoke( () => ShowSignIn?.Invoke() );
                                                       } );
        }

        public static void ClearAuthTokensForProvider( string configUrl )
        {
            // Resets only the providers whose ConfigURL matches configUrl, then clears AML state
            // for that one store and refreshes connection status; other providers keep their
            // state.
            _backgroundJobList.AddToHighPriorityQueue( "ClearAuthTokensForProvider",
                                                       () =>
                                                       {
                                                           // This match is ordinal and case-sensitive, while
                                                           // the lookup further down in this job uses
                                                           // CurrentCultureIgnoreCase.
                                                           var providersWithConfigUrl = State.Providers.Where( providerConfigUrl => providerConfigUrl.ConfigURL.Equals( configUrl ) );

                                                           foreach( var prov in providersWithConfigUrl )
                                                           {
                                                               // An Unknown refresh status is turned into Failed
                                                               // before the reset, the same rule
                                                               // DisconnectFromProviders applies to every provider;
                                                               // other statuses are left as they are.
                                                               if( prov.LastRefreshStatus == LastRefreshStatus.Unknown )
                                                               {
                                                                    prov.LastRefreshStatus = LastRefreshStatus.Failed;
                                                               }

                                                               prov.Reset( false );
                                                           }

                                                           // fix for #595335
                                                           AuthmanLite.AuthmanLiteController.GetInstance()?.ClearStateForStore( configUrl );

                                                           _connStatusMonitor.RefreshConnectionStatus( null );

                                                           // The as cast yields null for any other IProvider
                                                           // type, so the inactivity callback fires only for
                                                           // the first concrete DeliveryServicesClient.Provider
                                                           // whose URL matches ignoring case, and only when
                                                           // InactivityLogOffOnStartCompleted is set.
                                                           Dazzle.DeliveryServicesClient.Provider seamlessConnectOnStartProvider = State.Providers.FirstOrDefault( pp =>
                                                               pp.ConfigURL.Equals( configUrl , StringComparison.CurrentCultureIgnoreCase ) ) as Dazzle.DeliveryServicesClient.Provider;
                                                           if( seamlessConnectOnStartProvider != null )
                                                           {
                                                               if( seamlessConnectOnStartProvider.InactivityLogOffOnStartCompleted != null )
                                                               {
                                                                   seamlessConnectOnStartProvider.OnInActivityLogOffOnStartCompleted( new InActivityLogOffStoreArgs { ConfigUrl = configUrl } );
                                                               }
                                                           }

                                                       } );
        }

        private static void PerformLogoffSessions( bool promptUser )
        {
            // promptUser only appears in the trace block; CCM.LogoffAllSessions is called the same
            // way in both cases.
            using( var t = Tracer.Controller.Block( "PerformLogoffSessions promptuser={0}", promptUser ) )
            {
                CCM.LogoffAllSessions( Config.ObrotroICAPath );
            }
        }

        /// <summary>
        /// logOff selects which pair of settings applies: the Logoff settings when true, the Exit
        /// settings when false. The ClearAuthTokens job calls this with true.
        /// </summary>
        public static void RemoveAppsOnLogoffOrExit( bool logOff )
        {
            // A failure to close browser windows is only traced; app removal and list clearing
            // still go ahead.
            if( !Cleanup.closeBrowserWindows() )
            {
                Tracer.Controller.Trace( "Failed to close browser windows" );
            }

            // && binds tighter than ||, so this reads (logOff && RemoveAppsOnLogoff) || (!logOff
            // && RemoveAppsOnExit); logOff false with RemoveAppsOnLogoff true and RemoveAppsOnExit
            // false skips removal.
            if( logOff && Config.RemoveAppsOnLogoff || !logOff && Config.RemoveAppsOnExit )
            {
                Tracer.Controller.Trace( "Remove apps on Logoff/exit" );
                RefreshInCurrentThread( RefreshMode.Offline, false, UserIntent.OfflineApps );
                foreach( var res in State.Resources )
                {
                    // Resources that are not logically subscribed are left untouched.
                    if( res.State.IsLogicallySubscribed() )
                    {
                        // Unsubscribe only locally without sync
                        SubscriptionsController.UnsubscribeLocally( res );
                    }
                }
            }

            // Same logOff/exit pairing with the ClearAppList settings; both blocks can run in one
            // call, removal first.
            if( logOff && Config.ClearAppListOnLogoff || !logOff && Config.ClearAppListOnExit )
            {
                Tracer.Controller.Trace( "Clear app list" );
                SafeWpfDispatcherInvoke( () =>
                {
                    // Removing from the last index down keeps every remaining index valid; with 3
                    // items it removes index 2, then 1, then 0, leaving Count at 0.
                    var i = State.Resources.Count;
                    while( i > 0 )
                    {
                        --i;
                        State.Resources.RemoveAt( i );
                    }
                    Tracer.Misc.Trace("RJH === check");
                   
                    // Every provider is then reset with true, unlike the Reset(false) used by
                    // DisconnectFromProviders and ClearAuthTokensForProvider.
                    foreach( IProvider provider in State.Providers )
                    {
                        provider.Reset(true);
                    }

                    // The app picker window is reset only when the hard-reset setting is on and
                    // Program.mainForm exists.
                    if ( Config.HardResetWhenClearingAppList )
                    {
                        if ((Program.mainForm != null))
                        {
                            Program.mainForm.ResetAppPickerWindow();
                        }
                    }

                    // Diagnostic only: when the main window is a WpfAppPicker with a
                    // RuntimeViewModel, the remaining counts are traced and nothing is changed.
                    if( MainWindow is Dazzle.AppMonitor.WpfUi.WpfAppPicker )
                    {
                        Dazzle.AppMonitor.WpfUi.RuntimeViewModel vm = MainWindow.DataContext as Dazzle.AppMonitor.WpfUi.RuntimeViewModel;
                        if( vm != null )
                        {
                            Tracer.Controller.Trace( "Clear app list done {0} {1} {2}", State.Resources.Count, vm.StoreResources.Count, vm.MyResources.Count );
                        }
                    }
                } );
            }
        }

        private static void DisconnectFromProviders()
        {
            // Same Unknown-to-Failed rule as ClearAuthTokensForProvider, applied to every provider
            // before each Reset(false).
            foreach (IProvider provider in State.Providers)
            {
                if (provider.LastRefreshStatus == LastRefreshStatus.Unknown)
                {
                    provider.LastRefreshStatus = LastRefreshStatus.Failed;
                }

                provider.Reset(false);
            }

            // After the providers are reset, the VPN logoff, credential flush and AML clear run,
            // and the connection status refresh comes last, after all of this state has been
            // cleared.
            AppReceiver.AppReceiverLogoffVPN();
            CredManager.FlushAllCreds();

            // Flush all entries in AML StateManager.
            AuthmanLite.AuthmanLiteController.GetInstance()?.ClearState();

            _connStatusMonitor.RefreshConnectionStatus( null );
        }

        internal static void AddSignalToQueue()
        {
            // Wraps Signal so it runs as a job on the high-priority background queue instead of on
            // the caller's thread.
            Action signalAus = () =>
            {
                Signal();
            };
            _backgroundJobList.AddToHighPriorityQueue( "Signal", signalAus, null, true );

        }

        internal static void Signal()
        {
            // The Local\ prefix places the named event in the current session's kernel object
            // namespace, so only processes in the same logon session share it.
            var eventName = @"Local\CTX_SSP_SIGNAL";
            bool operationStatus = false;
            string accountName = Environment.UserDomainName + @"\" + Environment.UserName;
            EventWaitHandleSecurity security = new EventWaitHandleSecurity();
            EventWaitHandleAccessRule rule = new EventWaitHandleAccessRule( accountName, EventWaitHandleRights.Synchronize, AccessControlType.Allow );
            security.AddAccessRule( rule );
            // The constructor opens the event if it exists or creates it unsignalled; Set then
            // signals it, and as a manual-reset event it stays signalled for every waiter until
            // reset.
            var e = new EventWaitHandle( false, EventResetMode.ManualReset, eventName, out operationStatus );

            e.Set();
            operationStatus = true;

            // With fast connect API support on, connection status is refreshed after signalling,
            // for no single provider.
            if( Config.FastConnectAPISupportEnabled )
            {
                _connStatusMonitor.RefreshConnectionStatus( null );
            }
        }

        internal static void SetNetworkLoggedOff()
        {
            // Runs the shared provider reset on the high-priority queue; unlike ClearAuthTokens it
            // does not remove apps, delete tokens or show sign-in.
            _backgroundJobList.AddToHighPriorityQueue( "DisconnectFromProviders", () =>
            {
                DisconnectFromProviders();
            } );
         }

        internal static void FastConnectTransitionalLogon()
        {
            Dazzle.Credentials.CredManager.ResetUseOfSSO();
        }

        /// <summary>
        /// Raised from LogOn's refresh action with a null sender and EventArgs.Empty.
        /// </summary>
        public static event EventHandler NoteExplicitLogon;
        internal static void LogOn( bool isInternalRequest, bool skipInvokingNoteExplicitLogon = false )
        {
            #region create Obrotro Receiver for Web providers code segment with 
            // Provider objects are built into State before the primary store is looked up below.
            ResourceUtils.GetProviders( State, false );
            #endregion
            Dazzle.Credentials.CredManager.ResetUseOfSSO();

            // Picks the SourceProvider of the first store flagged IsPrimary; with no primary
            // store, primaryStore stays null and PerformProviderRefresh receives that null.
            var configUiStore = getAllStores( false ).Where( x => x.IsPrimary ).Select( x => x.SourceProvider ).FirstOrDefault();
            IList<IProvider> primaryStore = configUiStore == null ? null : new[] { configUiStore };


            // The action is handed to PerformProviderRefresh rather than run here;
            // isInternalRequest adds the receiver logon menu call, and
            // skipInvokingNoteExplicitLogon suppresses the NoteExplicitLogon event.
            Action action = () =>
            {
                if( isInternalRequest )
                {
                    AppReceiver.AppReceiverLogonMenu( true );
                }

                if( NoteExplicitLogon != null && !skipInvokingNoteExplicitLogon )
                {
                    NoteExplicitLogon( null, EventArgs.Empty );
                }
            };

            PerformProviderRefresh( primaryStore, action );
        }

        internal static void LaunchLiveInDesktop()
        {
            // Collects every Desktop resource; the one launched is the first after sorting by
            // FriendlyName, so desktops named Office and Lab give Lab.
            List<IResource> desktopOnlyResources = new List<IResource>();
            Tracer.Misc.Trace( "Desktop Lock: Launching liveindesktop" );
            foreach( IResource res in State.Resources )
            {
                if( res.ResourceType == Dazzle.Model.ResourceType.Desktop )
                {
                    desktopOnlyResources.Add( res );
                }
            }

            // With no published desktop there is nothing to launch, so the error is shown for
            // WaitForErrorScreen before the session is logged off.
            if( desktopOnlyResources.Count == 0 )
            {
                Tracer.Misc.Trace("Desktop Lock: No Desktop Available: logoff");

                // This is an exceptional case where there are no published desktops
                // and we have to logoff.
                DesktopLockUI.MainWindow.DesktopLockUIInstance.setConnectionStatus( AMResource.DSKLK_ERR_NO_DESKTOP, false );
                Thread.Sleep( Config.WaitForErrorScreen );

                WaitForLogoff();
                return;
            }
            else if( desktopOnlyResources.Count > 1 )
            {
                // CompareTo is culture-sensitive, and because List.Sort is unstable, desktops with
                // equal names may be picked in either order.
                desktopOnlyResources.Sort( ( a, b ) => { return a.FriendlyName.CompareTo( b.FriendlyName ); } );
            }
            IResource resourceToLaunch = desktopOnlyResources[ 0 ];

            Tracer.Misc.Trace("Desktop Lock: Desktop available {0}", resourceToLaunch.FriendlyName);
            // The command line is tokenized once and reused for every retry.
            IList<string> tokenized = Utils.Tokenize( resourceToLaunch.LaunchCommandLine );

            Dazzle.Launcher.Program.LaunchStatus status = Dazzle.Launcher.Program.LaunchStatus.Succeeded;
            int retryCount = 0;
            // At least one launch is made, and the loop repeats only on Failed while retryCount
            // stays below LiveInLaunchFailureRetries. With 3 configured, attempts run at
            // retryCount 0, 1 and 2, with a 10 s pause before the second and third. A setting of 0
            // or 1 still gives one attempt.
            do
            {
                if( retryCount > 0 )
                {
                    Tracer.Misc.Trace("Desktop Lock: Launch failed!!! retrying...{0}", retryCount);
                    Thread.Sleep( 10000 );
                }
                // Each attempt gets a fresh transaction id, so retries appear separately in the
                // trace.
                string tranasctionId = Guid.NewGuid().ToString();
                Tracer.Misc.Trace( "TransactionId: {0}", tranasctionId );

                status = Dazzle.Launcher.Program.Launch( State,
                                         tokenized,
                                         true,
                                         resourceToLaunch,
                                         null,
                                         null,
                                         null,
                                         tranasctionId, "",false );
                ++retryCount;
            } while( status == Dazzle.Launcher.Program.LaunchStatus.Failed && retryCount < Config.LiveInLaunchFailureRetries );

            // Only Succeeded leads to the session wait; Failed after the last retry, or any other
            // status, falls to the error screen and logoff at the end.
            if( status == Dazzle.Launcher.Program.LaunchStatus.Succeeded )
            {
                Tracer.Misc.Trace("Desktop Lock: launch succeeded");
                // Opens or creates the named manual-reset event DesktopLockWaitForEngine and
                // blocks until it is set or the timeout passes.
                using( EventWaitHandle signalEvent = new EventWaitHandle( false, EventResetMode.ManualReset, "DesktopLockWaitForEngine" ) )
                {
                    // WaitForSession is with Session Launch timeout
                    // it begins once we receive Start Vm, this value varies which depends
                    // on observation of VM start, VM restart, Session available and also
                    // session launch
                    Boolean iseventSignalled = signalEvent.WaitOne( Config.WaitForSession > 10000 ? Config.WaitForSession : 10000 );
                    
                    // The wait uses the larger of WaitForSession and 10000 ms: 5000 configured
                    // gives 10000, and 30000 gives 30000. A timeout is only traced, and the
                    // process check follows either way.
                    Tracer.Misc.Trace("Desktop Lock: Event[Name: DesktopLockWaitForEngine] Signalled[By wfica32] {0}", iseventSignalled ? "Yes" : "No");
                    if (!iseventSignalled)
                        Tracer.Misc.Trace("Desktop Lock: Event timeout Value={0}", Config.WaitForSession);
                }
                
                #region check and wait for wfica32
                // Only wfica32 processes in this process's own Windows session count; the first
                // one found is waited on until it exits, which blocks this thread for the whole
                // session.
                Process[] pname = Process.GetProcessesByName( "wfica32" );
                int mySessionId = Process.GetCurrentProcess().SessionId;

                // If wfica32 processes exist but none is in this session, nothing is waited on and
                // the flow goes straight to the logoff decision below.
                if( pname.Length != 0 )
                {
                    foreach( Process pr in pname )
                    {
                        if( mySessionId == pr.SessionId )
                        {
                            // This where we wait for the session to get fullscreen.
                            // Once wfica32 ends, we continue to logoff.
                            Tracer.Misc.Trace("Desktop Lock: Waiting for wfica32 to terminate PID:{0} SessionId:{1}. Change and hide the screen.", pr.Id, pr.SessionId);

                            DesktopLockUI.MainWindow.DesktopLockUIInstance.setConnectionStatus( AMResource.DSKLK_CONNECTED_MSG, true );
                            pr.WaitForExit();
                            break;
                        }
                    }
                }
                else
                {
                    // NOTE: This is an erroneous path, precaution for NO engine ICA for DesktopLock
                    //       Message user that destop cannot be connected, Show error and Logoff!
                    Tracer.Misc.Trace("Desktop Lock: Can't find wfica32 for session launch: logoff");
                    string sMessage = "HDX engine is not running. Contact Administrator.";
                    DesktopLockUI.MainWindow.DesktopLockUIInstance.setConnectionStatus( sMessage, false );
                    Thread.Sleep( Config.WaitForErrorScreen );
                    WaitForLogoff();
                }
                #endregion

                // IsDisconnectedCalled lets a session disconnect or lock end wfica32 without a
                // logoff; it is cleared afterwards, so the next ended session logs off again.
                if( !IsDisconnectedCalled )
                {
                    Tracer.Misc.Trace("Desktop Lock: wfica32 is terminated, logoff");
                    WaitForLogoff();
                }
                else
                {
                    Tracer.Misc.Trace("Desktop Lock: Session disconnect/lock called, don't logoff");
                    IsDisconnectedCalled = false;
                }
            }
            else
            {
                // This is an exceptional path from Launch after the launch retries are exhausted,
                // this is a blind logoff.
                Tracer.Misc.Trace("Desktop Lock: Session Launch failed!!! logoff");
                DesktopLockUI.MainWindow.DesktopLockUIInstance.setConnectionStatus( AMResource.DSKLK_ERR_MSG, false );
                Thread.Sleep( Config.WaitForErrorScreen );
                WaitForLogoff();
            }
        }

        /// <summary>
        /// Reached from each desktop-lock end path: no desktop, launch failure, missing engine, or
        /// an ended session.
        /// </summary>
        internal static void WaitForLogoff()
        {
           DesktopLockUI.MainWindow.DesktopLockUIInstance.setConnectionStatus( AMResource.DSKLK_LOGGING_OFF, false );
            // setConnectionStatus function calls Invoke for label.text assignment.
            // Thats the reason we are logging below lines outside the Idle time hook to avoid dead lock.
            Tracer.Misc.Trace("Desktop Lock: Logoff in progress...");

            NativeMethods.ExitWindowsEx( 0x00000004, 0x00000000 );//EWX_LOGOFF

            Thread.Sleep( 5000 ); // Cleanup

            DesktopLockUI.MainWindow.DesktopLockUIInstance.Close();
            Program.mainForm.Close();
            Program.CleanExit();
        }

        internal static void ClearAuthState()
        {
            // The clear runs later as a high-priority background job: each provider's credentials
            // are flushed with false, auth and AML state are cleared, then connection status is
            // refreshed for no single provider.
            Action action = () =>
            {
                foreach( IProvider provider in State.Providers )
                {
                    provider.FlushCredentials( false );
                }

                ClearAuthAndAMLState();

                RefreshUserName( null );
            };
            _backgroundJobList.AddToHighPriorityQueue( "AuthManagerClearState", action );
        }

        internal static void DisconnectUserSessions( string username, string domain )
        {
            DisconnectProvidersUserSessions( username, domain );
        }

        public static void ChangeProvider(IProvider provider)
        {
            Tracer.Sync.Trace("ChangeProvider Enter");
            // Log attempt to switch provider.
            Tracer.Controller.Trace("Attempting to switch provider to : " + provider);

            // A provider counts as an account when it has an NGS policy URL; a null provider gives
            // false, and the StoreSwitch event is still sent.
            bool isAccount = provider?.GetNgsPolicyURL() != null;

            Shared.EventManager.SendEvent(
                "StoreSwitch", null,
                new StoreSwitchEventArgs(isAccount, DateTime.Now));

            (MainWindow as Dazzle.AppMonitor.WpfUi.WpfAppPicker)?.OnProviderChanged();

            // A null provider is accepted and sets CurrentProvider to null, which
            // GetAccountDetails reports as the all-stores selection. A disabled provider leaves
            // CurrentProvider unchanged, yet the event, picker notification, OnlineStatus reset
            // and status refresh around this still run.
            if (provider == null || provider.Enabled)
            {
                Tracer.Sync.Trace("Changing current provider");
                // with this change, we are delaying the change of activeline on AppPicker. and change of activeline on AppPicker through StoreResources change instead.
                // this should help in avoiding the debouncing effect of switch store.
                // In case of error, the error message is shown on the AppPicker first and then the AppPicker is switched.
                // NOTE: NGS - sets 'StoreResources' and 'State', thus triggering debounce'd refresh and currentprovider + webpage switch
                State.CurrentProvider = provider;
            }

            // The migration analytics event is sent only when WSMigrationStatus is Success, and
            // each ?. stops quietly if the picker, controller or account config is missing.
            if (provider != null && provider.WSMigrationStatus == Dazzle.Model.WSMigrationState.Success)
            {
                (MainWindow as Dazzle.AppMonitor.WpfUi.WpfAppPicker)?.webModulesController?.AccountConfig?.GetAccountMigrationInstance()?.SendGAEventForSwitchStore(provider.ConfigURL);
            }

            #region Sentry reporting

            SentryCrashReporting.AddBreadCrumb(
                $"Switched to provider : {provider?.FriendlyName} ConfigUrl : {provider?.ConfigURL} isCloudAccount : {provider?.IsCloudAccount()} ConfigAccountFromSelfService : {Config.ConfigAccountFromSelfService} ConfiguredByAdmin : {provider?.ConfiguredByAdministator} enabledByAdmin : {provider?.EnabledByAdmin}",
                "SelfService");

            #endregion

            // If the provider is not null,
            // reset cachedAggregationProviders in Provider.cs to reset to Default Cache State.
            // This will make sure, OnlineStatus of last Hash/Store will not come
            // when Aggregation Store is changed and vice versa
            if (provider != null)
            {
                provider.OnlineStatus = null;
            }

            if (_connStatusMonitor != null)
            {
                // The refresh is queued at low priority with reordering, captures the provider
                // passed in, and is skipped entirely while no connection status monitor exists.
                _backgroundJobList.AddToLowPriorityQueueOrReorder( "ChangeProvider RefreshUserName", () =>
                {
                    _connStatusMonitor.RefreshConnectionStatus( provider );  //Refresh the signon and submenu
                } );
            }
        }

        internal static void EditStoreDlgClosed()
        {
            // Flipping the value guarantees a change on every call, false to true then true to
            // false, so listeners are notified on each dialog close.
            State.EditStoreDialogClosed = !State.EditStoreDialogClosed; // Forcing INPC just for dialog exit
        }

        internal static void RefreshUserName( IProvider provider )
        {
            // Does nothing until _connStatusMonitor is set; a null provider is passed through as
            // is.
            if( _connStatusMonitor != null )
            {
                _connStatusMonitor.RefreshConnectionStatus( provider );
            }
        }

        /// <summary>
        /// Checks if provider is marked as Cloud-Offline or not
        /// </summary>
        /// <returns>True if provider is cloud-offline, false otherwise</returns>
        public static bool IsCloudOffline()
        {
            // With no current provider the result is false without reading any status.
            IProvider provider = getCurrentProvider();
            bool cloudOffline = false;
            if (provider != null)
            {
                cloudOffline = IsCloudStatusOffline(provider);
            }
            return cloudOffline;
        }

        /// <summary>
        /// Checks if provider is marked as Cloud-Offline or not
        /// </summary>
        /// <param name="provider">Provider from which to extract OnlineStatus value</param>
        /// <returns>True if provider OnlineStatus is marked as offline, false otherwise</returns>
        private static bool IsCloudStatusOffline(IProvider provider)
        {
            // A null or empty OnlineStatus counts as online. Even with the offline status string,
            // the result is true only when IsConnectionLeasingEnabled, which reads the current
            // provider's settings rather than those of the provider passed in.
            bool cloudOffline = string.IsNullOrEmpty(provider.OnlineStatus) ? false : provider.OnlineStatus.Equals(Dazzle.AppMonitor.WpfUi.Web.StatusStrings.cloudOfflineStatus);
            Tracer.ConnectionLeasing.Trace($"IsCloudStatusOffline: ConnectionLeasingEnabled={IsConnectionLeasingEnabled} " +
                                 $"IsCloudOffline={cloudOffline}");
            return IsConnectionLeasingEnabled && cloudOffline;
        }
        /// <summary>
        /// This function checks the ConnectionLeasing flag and it's value per provider from cgp config.
        /// Default value will be set true, cgp will update the client config file with the setting it receives.
        /// </summary>
        public static bool IsConnectionLeasingEnabled
        {
            get
            {
                // False when there is no current provider or it has no Settings;
                // getCurrentProvider is called twice, once for the null check and once for the
                // flag.
                return getCurrentProvider()?.Settings != null && getCurrentProvider().Settings.ConnectionLeasingEnabled;
            }
        }
        /// <summary>
        /// Callback slots that only code in this assembly can assign; other code can read and
        /// invoke them.
        /// </summary>
        public static EventHandler GetAllProvidersCallback
        {
            get; internal set;
        }

        public static EventHandler AddNewCloudProviderFromWebModulesCallback
        {
            get; internal set;
        }

        public static EventHandler AddNewCustomPortalProviderFromWebModulesCallback
        {
            get; internal set;
        }
        /// <summary>
        /// Invoked at the end of the ClearAuthTokens job through the dispatcher, where a null value
        /// is skipped.
        /// </summary>
        public static Action ShowSignIn
        {
            get; internal set;
        }


        public static IntPtr MainWindowHandle
        {
            get;
            private set;
        }

        /// <summary>
        /// Invokes authentication error event so that AML can navigate the error page.
        /// </summary>
        /// <param name="provider"></param>
        public static void InvokeAuthError(IProvider provider)
        {
            // A null provider throws on the first property read and lands in the catch, so nothing
            // is raised.
            try
            {
                // Send change in AuthDomainServiceUrl as error event if not observed.
                if (!provider.ChangeInAuthDomainObserved)
                {
                    provider.NotifyAboutAuthDomainChange(true);
                }

                // Reference comparison: the error page event fires only when this exact object is
                // the current provider, not merely one with the same URL.
                if (provider == State.CurrentProvider)
                {
                    OnAuthProtocolError?.Invoke();
                }
            }
            catch (Exception e)
            {
                Tracer.AML.Trace("Exception occur while invoking error page " + e.ToString());
            }
        }
        /// <summary>
        /// Sending Store Configuration in String json format from SelfService to AML.
        /// Currently we are sending TokenServiceUrl, OidcConfiguration, AuthDomain, AcrValues & PromptLoginEnabled flag.
        /// </summary>
        public static void AMLSetStoreConfiguration()
        {
            try
            {
                Tracer.AML.Trace("Calling SetStoreConfig and passing store info");
                var listOfCloudIProviders = getCurrentProviders();
                // Keyed by the absolute URI of each cloud provider's ConfigURL, so spellings that
                // Uri normalizes, such as an upper-case scheme or host, map to one key.
                Dictionary<string, AuthmanLite.StoreConfigurationModel> listOfStoreConfigs = new Dictionary<string, AuthmanLite.StoreConfigurationModel>();

                // Filter All Cloud Store from list of IProviders
                foreach( var provider in listOfCloudIProviders.Where( m => m.IsCloudAccount().Equals( true ) ).ToList() )
                {
                    try
                    {
                        // Any failure for one provider, including an invalid ConfigURL or a
                        // duplicate key rejected by Dictionary.Add, skips only that provider; for
                        // duplicates the first in list order is kept.
                        var tokenServiceURL = provider.GetTokenServiceUrl();
                        // Properties are read only through IDeliveryServicesProvider; other
                        // provider types give null for these values.
                        var oidcConfiguration = (provider as IDeliveryServicesProvider)?.GetProperty( Config.propertyOidcConfiguration );
                        var authDomain = ( provider as IDeliveryServicesProvider )?.GetProperty( Config.propertyAuthDomain );
                        var acrValues = ( provider as IDeliveryServicesProvider )?.GetProperty( Config.propertyAcrValues );
                        bool promptLoginEnabled = false;
                        // A missing or non-boolean property leaves promptLoginEnabled false,
                        // because TryParse sets it to false on failure.
                        Boolean.TryParse( ( provider as IDeliveryServicesProvider )?.GetProperty( Config.propertyPromptLoginEnabled ), out promptLoginEnabled );
                        AuthmanLite.StoreConfigurationModel storeConfig = new AuthmanLite.StoreConfigurationModel
                        {
                            tokenServiceURL = tokenServiceURL,
                            oidcConfiguration = oidcConfiguration,
                            authDomain = authDomain,
                            acrValues = acrValues,
                            promptLoginEnabled = promptLoginEnabled
                        };
                        listOfStoreConfigs.Add( new Uri( provider.ConfigURL ).AbsoluteUri , storeConfig );
                    }
                    catch ( Exception ex )
                    {
                        Tracer.Controller.Trace( "Exception occured while adding storeconfig for " + provider.FriendlyName + " to list of storeconfigs", ex );
                        //Ignore this protocolhandler its configuration is not sent to AML.
                        //Allowing other protohandlers config to be sent to AML
                        continue;
                    }
                }

                // Sending SetStoreConfiguration info to AML.
                AuthmanLite.AuthmanLiteController.GetInstance().SetStoreConfiguration( Newtonsoft.Json.JsonConvert.SerializeObject( listOfStoreConfigs, Newtonsoft.Json.Formatting.Indented ).ToString() );
            }
            catch( Exception ex )
            {
                Tracer.AML.Trace( String.Format( "Exception occur while sending information to AML {0}." , ex ) );
            }
        }

        /// <summary>
        /// Gets details about all the accounts added
        /// </summary>
        /// <returns></returns>
        public static AccountConfigCallbackResponse GetAccountDetails()
        {
            // Lookup consulted by ServiceRecordId when a provider has no store GUID property.
            var ctxAccountIds = AccountDetails.GetCtxAccountIds();
            ObservableCollection<IProvider> _providers = State.Providers;
            List<AccountDetails> accounts = new List<AccountDetails>();
            AccountConfigCallbackResponse callbackResponse;
            bool containsPrimaryCloudAccount = false;
            try
            {
                // Providers marked for deletion get no entry, but the all-stores check below
                // counts enabled providers over the full list.
                foreach( IProvider provider in _providers.Where( p => !IsProviderMarkedforDeletion( p ) ) )
                {
                    // Once any cloud account is seen, the flag stays true; it blocks the
                    // all-stores entry.
                    if( containsPrimaryCloudAccount == false )
                        containsPrimaryCloudAccount = (bool)( provider.IsCloudAccount() == true );

                    // #729123 : Retrieving AccountId from config.xml (ctxStoreGuid) which is Gov Info rather than ServiceId (Content of security token - DefaultAudience)
                    // This key is used as a primary key to filter base provider from CGP provider.
                    var ctxAccountId = ( provider as IDeliveryServicesProvider )?.GetProperty( Config.propertyStoreGuid );
                    // Stays empty when ServiceRecordId is blank, otherwise takes whatever the
                    // lookup yields; a non-null store GUID property takes precedence over it.
                    string accountId = string.Empty;
                    if( !string.IsNullOrWhiteSpace( provider.ServiceRecordId ) )
                    {
                        ctxAccountIds.TryGetValue( provider.ServiceRecordId, out accountId );
                    }

                    // isCurrentStore needs both a case-insensitive ConfigURL match and an equal
                    // ServiceRecordId with State.CurrentProvider; with no current provider it is
                    // false for every store.
                    AccountDetails account = new AccountDetails
                    {
                        storeName = provider.FriendlyName,
                        storeID = provider.ServiceRecordId,
                        storeURL = provider.ConfigURL,
                        ctxAccountId = ctxAccountId ?? accountId,
                        enabled = provider.Enabled,
                        isCurrentStore = ( provider.ConfigURL.Equals( State.CurrentProvider?.ConfigURL, StringComparison.OrdinalIgnoreCase ) && provider.ServiceRecordId == State?.CurrentProvider?.ServiceRecordId )
                    };
                    accounts.Add( account );
                }

                // Add "Select all stores" as the first entry if multiple stores are present.
                // But we dont want to show #Select ALL stores# for single store. So not shifting it to outside fo the foreach loop.
                if( _providers.Where( q => q.Enabled ).Count() > 1 && containsPrimaryCloudAccount == false )
                {
                    // Marked current exactly when State.CurrentProvider is null, which is what
                    // ChangeProvider(null) sets.
                    AccountDetails account = new AccountDetails
                    {
                        storeName = Dazzle.AppMonitor.WpfUi.WpfAppPickerRes.Resource.Menu_SelectAllStores,
                        storeID = "all",
                        storeURL = string.Empty,
                        ctxAccountId = "all",
                        enabled = true,
                        isCurrentStore = ( State?.CurrentProvider != null ? false : true ),
                        allAccounts = true
                    };
                    accounts.Add( account );
                }

                callbackResponse = AccountConfigCallbackResponse.GenerateSuccessCallbackPayload( new GetAccountsCallbackPayload { accounts = accounts } );
            }
            catch( Exception e )
            {
                Tracer.AccountConfig.Trace( "GetAccountDetails function failed " + e.Message );
                // Any exception replaces the whole list with failure code 103, so no partial
                // account list is returned.
                callbackResponse = AccountConfigCallbackResponse.GenerateFailureCallbackPayload( 103 , "Exception while getting account details : " + e.Message , "" );
            }

            return callbackResponse;
        }

        /// <summary>
        /// Check if the network call has to be made for these scenarios
        /// </summary>
        /// <param name="p"></param>
        private static bool CheckIfNetworkCallShouldbeMade( IProvider p )
        {
            // Defaults to true; only a cloud-offline provider whose auth domain change has not
            // been observed skips the network call.
            bool shouldMakeNetworkCall = true;

            // Cloud-offline scenario
            // Make sure to take care of marking provider OnlineStatus to NULL for onpremise store when switched
            if ( IsCloudStatusOffline( p ) && !p.ChangeInAuthDomainObserved )
            {
                shouldMakeNetworkCall = false;
            }

            Tracer.Controller.Trace("CheckIfNetworkCallShouldbeMade for provider - " + p.ID + " returning - " + shouldMakeNetworkCall.ToString());
            return shouldMakeNetworkCall;
        }

        /// <summary>
        /// Get the Provider if the Active endpoint is migrated
        /// Preference if given to the active endpoint in the same session, instead of switching to new endpoint
        /// </summary>
        /// <param name="curProvider"></param>
        /// <returns></returns>
        public static IProvider GetProviderToSwitchForMigrationStore( IProvider curProvider )
        {
            IProvider toSwitchProvider = null;

            // curProvider must not be null, because its WSMigrationUrl is read outside the try
            // block.
            string wsMigrationUrl = curProvider.WSMigrationUrl;
            if ( !string.IsNullOrWhiteSpace( wsMigrationUrl ) )
            {
                // A malformed migration URL throws inside the try, is logged, and leaves
                // curProvider as the result.
                try
                {
                    Uri wsMigrationUri = new Uri( wsMigrationUrl );

                    // FirstOrDefault is to pick either of the Html5App WS or Apps module from the list available store list
                    toSwitchProvider = State.Providers.FirstOrDefault( p =>
                        p.GetStoreURL().Host == wsMigrationUri.Host );
                }
                catch ( Exception ex )
                {
                    Tracer.Controller.Error( "Exception in getting the Provider to Switch - {0}", ex.Message );
                }
            }

            // Falls back to curProvider when the URL is blank, invalid or matches no provider's
            // host.
            return toSwitchProvider == null ? curProvider : toSwitchProvider;
        }

    }
}
