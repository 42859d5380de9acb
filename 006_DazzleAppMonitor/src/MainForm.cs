/*
 * Runs a hidden WinForms window that receives window messages for the process and owns the WPF app
 * picker window and the configure-stores dialog. At startup the form either registers its handle
 * with the receiver or falls back to its own tray icon. When it loads it processes the startup
 * command line, and it handles further command lines that arrive over WM_COPYDATA. After each
 * refresh, DeleteOrUpdateLocalResources compares the current resources with the Informed* sets
 * kept in Controller.State, then shows the removed, approved, denied and updated dialogs through
 * ShowDialogs, or a balloon when the UI is idle. Controller's UI state, the Suppress timestamp and
 * the ShowingDialogAfterRefresh guard are shared by these paths and decide whether a dialog, a
 * balloon or nothing appears.
 */
using AccountConfig;
using AuthmanLite;
using BrandingHelper;
using BrandingHelperUI;
using Dazzle.AppMonitor.Control;
using Dazzle.AppMonitor.Helper;
using Dazzle.AppMonitor.Helper.EventListener;
using Dazzle.AppMonitor.WpfUi;
using Dazzle.AppMonitor.WpfUi.Web;
using Dazzle.AppMonitor.WpfUi.Windows.EditFarms;
using Dazzle.Install;
using Dazzle.Launcher;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using Newtonsoft.Json.Linq;
using Shared;
using SentryCrashReportingHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using IGlobalState = Dazzle.Model.IGlobalState;
using MessageBox = Dazzle.CustomMessageBox.MessageBoxProvider;
using Timer = System.Windows.Forms.Timer;

namespace Dazzle.AppMonitor
{
    /// <summary>
    /// The form is never shown to the user: the designer starts it minimized, OnLoad hides it,
    /// MainForm_Shown makes it invisible and ShowWithoutActivation keeps it from taking focus. Its
    /// handle is the target for receiver messages and for IPC, so it must stay alive for the whole
    /// process.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Set to true only by the SilentLaunch command. While it is true, ShowAppPickerWindow
        /// loads the picker UI but keeps it off screen, even for a Hidden request.
        /// ProcessCommandLine clears it when LaunchSelfServiceOnStartup is on and a non-silent
        /// command arrives.
        /// </summary>
        private bool isSilentLaunch;
      
        /// <summary>
        /// Tells ShowDialogs and ShowAppPickerWindow what the caller asked for. None means a
        /// background trigger such as a refresh, so dialogs may appear and the state returns to
        /// Idle afterwards. Store also sets start-in-store on the controller. Hidden creates the
        /// picker off screen.
        /// </summary>
        public enum UserRequestedWindow
        {
            None,
            MyApps,
            Store,
            Hidden
        };
        /// <summary>
        /// Created only when StartmenuActionsSupport is on and otherwise left null, so any new use
        /// has to check for null.
        /// </summary>
        public StartMenuActions startMenuActions;
        /// <summary>
        /// Order matters: InitializeComponent creates notifyIcon1 before the icon is set, and
        /// reading this.Handle in RegisterReceiver forces the native window to be created before
        /// the form is ever shown, so the receiver gets a valid handle.
        /// </summary>
        public MainForm(CommandLine action)
        {
            PushNotificationController.GALRIZORegisterPushNotificationOnDazzleStartup.Register();
            InitializeComponent();
            if (Config.StartmenuActionsSupport)
            {
                startMenuActions = new StartMenuActions();
                // Both handlers stay subscribed on the static EventBus for the life of the
                // process. The form is not unsubscribed when it closes.
                EventBus.updateAllActions += startMenuActions.PopulateActions;
                EventBus.closeAction += CloseWidgetMode;
            }
            else
            {
                // With support off, the static Clear is called instead of creating an instance.
                StartMenuActions.Clear();
            }
            // Kept for OnLoad. Command processing waits until the form has loaded, because dialogs
            // and the picker need the form's message loop.
            _statup = action;
            BrandingHelperUI.BrandingHelperUI brandingService = BrandingHelperUI.BrandingHelperUI.GetBrandingHelperUI();
            // Init has to run before GetImage, so the tray icon is drawn with the branding
            // resources already loaded.
            brandingService.Init("");
            notifyIcon1.Icon = brandingService.GetImage(BrandingHelperUI.BrandingHelperUI.GALRIZO_CoreBrandingIcon, 128, 128);
            RegisterReceiver(this.Handle, this);
            //Register account info receiver handles
            accountInfo = new AccountInfo();
            // Forwards the controller's sign-in request. ShowSignInIfRequired does nothing unless
            // the picker is on screen.
            Controller.ShowSignIn += () => { ShowSignInIfRequired(); };
        }

        /// <summary>
        /// Static so it can run against any MainForm handle. If receiver registration succeeds,
        /// receiver mode is switched on, which hides the tray icon, and the tray menu is kept in
        /// sync with store switches. On failure the form uses its own tray icon. After that it may
        /// pop the AG-store balloon, and in live-in-desktop mode it sends the handle to the
        /// cascader window.
        /// </summary>
        public static void RegisterReceiver(IntPtr handle, MainForm mainForm)
        {
            Tracer.Misc.Trace("Registering SSP in main thread");

            if (Helper.Receiver.Register(handle))
            {
                mainForm.UIModeIsAppReceiver = true;

                //Subscribe to updates from receiver plugin
                Shared.EventManager.Register(new List<string>() { "StoreSwitch" }, SysTrayMenuUpdater.SysTrayMenuUpdate);

                //Proactively update systray menu
                SysTrayMenuUpdater.UpdateMenuForCurrentStore();
            }
            else
            {
                mainForm.UIModeIsAppReceiver = false;
            }

            // Both null and empty AG URL lists skip the balloon. It is shown only when nothing is
            // waiting on waitForSRfromReceiver.
            if ((Program.agURL != null) && (Program.agURL.Count > 0))
            {
                if ((Program.waitForSRfromReceiver == null))
                {
                    // inform user with ballon that ag feature - AG legacy code came here only if(connMgr==null)
                    string popupMessage = string.Format(AMResource.AG_STORE_MSG, BrandingHelper.BrandingHelper.BrandName);
                    // The balloon is always sent through the receiver helper, even when
                    // registration above failed and the form is in tray-icon mode.
                    Helper.Receiver.PopupNewAppsBubble(handle, popupMessage);
                }
            }

            if (Config.LiveInDesktopMode)
            {
                //Send the SSP window handle to cascader to enable kill if the cascader quits
                IntPtr hwndCascader = BaseClassLibrary.Shims.AppReceiver.SafeWindow_FindWindow("ObrotroLiveInCascader", "");
                // A zero handle means the cascader window class was not found. Only a trace is
                // written and nothing is retried.
                if (hwndCascader != IntPtr.Zero)
                {
                    // RegisterWindowMessage returns the same id for the same string in every
                    // process of the session, so the cascader and this form agree on the message
                    // id without sharing a constant. The call returns a uint, so unchecked keeps
                    // values above int.MaxValue from throwing.
                    int sspWindowHandleMsg = unchecked((int)NativeMethods.RegisterWindowMessage("SSPWindowHandleMsg"));
                    // Our handle goes in wParam with a zero lParam. PostMessage is asynchronous
                    // and nothing here waits for the cascader to handle it.
                    NativeMethods.PostMessage(hwndCascader, sspWindowHandleMsg, handle, IntPtr.Zero);
                    Tracer.Misc.Trace("Desktop Lock: Send the SSP window handle to cascader MessageId = {0}", sspWindowHandleMsg);
                }
                else
                {
                    Tracer.Misc.Trace("Desktop Lock: Can't find cascader window");
                }
            }
        }

        /// <summary>
        /// There is no separate backing field: tray-icon visibility is the mode. True means the
        /// icon is hidden and the receiver shows menus and bubbles, false means the icon is shown
        /// and balloons go through notifyIcon1.
        /// </summary>
        private bool UIModeIsAppReceiver
        {
            get
            {
                return !notifyIcon1.Visible;
            }
            set
            {
                Tracer.UI.Trace("set UIModeIsAppReceiver to {0}", value);
                notifyIcon1.Visible = !value;
            }
        }

        /// <summary>
        /// Set only at the end of ProcessCommandLineAndInvokeOnloadReadyEvent. DefWndProc reads it
        /// to decide whether an incoming WM_COPYDATA command runs now or is deferred to
        /// OnloadReadyEvent.
        /// </summary>
        public bool IsOnloadReady { get; set; }
        /// <summary>
        /// Raised once, after the startup command has been processed. DefWndProc adds handlers for
        /// commands that arrive before then, and they are never removed.
        /// </summary>
        public event EventHandler OnloadReadyEvent;

        /// <summary>
        /// Reads Controller.State on every access instead of caching it, so it follows the
        /// controller if the state object is replaced. PickerClosed shows that Controller.State can
        /// be null.
        /// </summary>
        private static global::Dazzle.Model.IGlobalState MainState
        {
            get { return Controller.State; }
        }

        /// <summary>
        /// Runs once from the Load event. It sets up the poll timer and the refresh-finished hook
        /// first, then processes the startup command line, possibly later if providers must log off
        /// first.
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {

            // A thread's Name can be set only once in .NET, and setting it again throws, so the
            // name is set only when it is still unset.
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = "main";

            // The timer is always created but started only outside dual-plugin mode.
            // RefreshTimerTick checks DualPlugin again as well.
            RefreshTimer = new Timer();
            if (!Config.DualPlugin)
            {
                // TotalMilliseconds is truncated to int. For example, a 30 minute RefreshInterval
                // gives 1,800,000 ms.
                RefreshTimer.Interval = (int)Config.RefreshInterval.TotalMilliseconds;
                RefreshTimer.Tick += RefreshTimerTick;
                RefreshTimer.Start();
            }

            // The designer sets WindowState to Minimized, so in practice the form is hidden here
            // every time it loads.
            if (FormWindowState.Minimized == this.WindowState)
            {
                this.Hide();
            }

            // Subscribed before any command runs, so refreshes started by the startup command also
            // reach OnNetworkOrLocalRefreshFinished.
            Controller.OnRefreshComplete += OnNetworkOrLocalRefreshFinished;
            //set initial search string for resource search if given in launch param  
            if (!string.IsNullOrEmpty(_statup.InitialSearch))
            {
                Controller.SetInitialSearch(_statup.InitialSearch);
            }

            if (Config.AuthmanLiteSupported)
            {
                // With AuthmanLite, a hidden picker is created whenever the picker will not be
                // opened for the user. That happens when SSP launch is hidden or the action is
                // anything other than ShowAppPicker, so the web UI exists for sign-in flows.
                if (Config.HideSSPLaunch || _statup.Action != CommandLineAction.ShowAppPicker)
                {
                    ShowAppPickerWindow(UserRequestedWindow.Hidden);
                }
            }

            if ((_statup.Action != CommandLineAction.ShowAppPicker) || (Config.HideSSPLaunch))
            {
                // When providers must be logged off first, command processing is postponed until
                // ProvidersLogOffOnStartCompleted fires. The early return keeps it from also
                // running immediately.
                if (Controller.ProvidersToLogOffOnStart.Count > 0)
                {
                    Controller.ProvidersLogOffOnStartCompleted += (s, eventargs) =>
                    {
                        Action action = () =>
                        {
                            ProcessCommandLineAndInvokeOnloadReadyEvent(_statup);
                        };
                        // The completion event may be raised off the UI thread. BeginInvoke queues
                        // the processing on the form's thread without blocking the raiser.
                        BeginInvoke(action);
                    };
                    return;
                }
            }
            ProcessCommandLineAndInvokeOnloadReadyEvent(_statup);
        }

        /// <summary>
        /// The parameter shadows the _statup field, so callers decide which command line runs.
        /// Whatever ProcessCommandLine does, IsOnloadReady is set and queued OnloadReadyEvent
        /// handlers run at the end.
        /// </summary>
        private void ProcessCommandLineAndInvokeOnloadReadyEvent(CommandLine _statup)
        {
            // ProcessCommandLine returns false when no action put up UI. Only then is opening the
            // store window considered.
            if (!ProcessCommandLine(_statup))
            {
                // No app picker or log off requested 
                if (!Config.SuppressOpenOnNoApps)
                {
                    // Only launch the picker if we know that it was not launched by 
                    // ConfigMgr, as we don't really know how many user facing applications
                    // there are.
                    if ((InstallAPI.InstalledApps.All(InstallAPI.IsInstalledOnlyByConfigMgr)))
                    {
                        ShowDialogs(UserRequestedWindow.Store);
                    }
                    else
                    {
                        // In this case SSP will not be launched, so we supress
                        // any attempts to do so in future.
                        using (var RegistryKeyCurrentUser = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Dazzle", true))
                        {
                            // Writes "true" under the current user's key, so later launches skip
                            // this auto-open. Config.SuppressOpenOnNoApps is checked above before
                            // any of this runs.
                            ConfigUtils.SetConfigValue(RegistryKeyCurrentUser, "SuppressOpenOnNoApps", "true");
                        }
                    }
                }
            }
            // The flag is set before the event is raised, so a WM_COPYDATA command that arrives
            // during the handlers runs directly instead of being queued behind an event that has
            // already fired.
            IsOnloadReady = true;
            if (OnloadReadyEvent != null)
            {
                OnloadReadyEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// True only when the change notification is for IsRefreshInProgress and the state's
        /// current value equals the requested one. Any other property name gives false.
        /// </summary>
        private static bool RefreshPropertyChangedTo(RefreshInProgress value, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            return propertyChangedEventArgs.PropertyName == "IsRefreshInProgress" && MainState.IsRefreshInProgress == value;
        }

        private Timer RefreshTimer;
        private Timer OpenWithNoStoresTimer;
        /// <summary>
        /// The balloon stays hidden while DateTime.Now is at or before this time. DateTime.MinValue
        /// means no suppression. Dismiss paths push it forward by BubbleSuppressPeriod, and each
        /// balloon shown pushes it forward by RefreshInterval.
        /// </summary>
        private DateTime Suppress = DateTime.MinValue;

        /// <summary>
        /// Runs after each refresh. Refreshes tagged RefreshUpdateGALRIZO are ignored. The first
        /// qualifying refresh always runs the resource check. After that, a refresh runs it only if
        /// at least one provider refreshed with LastOK status, so failed refreshes don't raise
        /// dialogs.
        /// </summary>
        private void OnNetworkOrLocalRefreshFinished(IList<IProvider> providersRefreshed, RefreshMode mode, UserIntent intent)
        {
            // Ignore Update GALRIZO requested refreshes as these dont refresh the App Picker model
            if (intent != UserIntent.RefreshUpdateGALRIZO)
            {
                // A null providersRefreshed falls back to every provider in the state. haveRunSync
                // is set right after, so the unconditional path is taken once.
                if (!haveRunSync || (providersRefreshed ?? Controller.State.Providers).Any(p => p.LastRefreshStatus == LastRefreshStatus.LastOK))
                {
                    // Do a sync check for any resources available for update to be backward compatible...
                    haveRunSync = true;
                    // Dialogs and balloons are handled first. The local sync is then queued with
                    // PostSync as its callback, which redraws My Apps once it finishes.
                    DeleteOrUpdateLocalResources();
                    Controller.QueueLocalSync(PostSync);
                }
            }
        }

        /// <summary>
        /// Computes what the user has not been told about yet. For each category, the current
        /// resources minus the matching Informed* set. For example, updates {A,B} with
        /// InformedUpdates {A} gives [B]. Depending on the UI state, it then shows dialogs, shows a
        /// balloon or silently uninstalls.
        /// </summary>
        public void DeleteOrUpdateLocalResources()
        {
            var deleted = MainState.GetResourcesSubscribedButRemovedFromProvider();
            var updatesAvail = MainState.GetResourcesWithUpdatesAvailable().Except(MainState.InformedUpdates).ToList();
            var approveAvail = MainState.GetApprovedResources().Except(MainState.InformedApprovals).ToList();
            var denyAvail = MainState.GetDeniedResources().Except(MainState.InformedDenied).ToList();
            var revoked = MainState.GetRevokedResources();

            // Removed is the union of deleted and revoked, sorted by name, minus those already
            // reported. The raw deleted and revoked lists are still traced below.
            var removed = Combine(deleted, revoked).Except(MainState.InformedDeletedOrRevoked).ToList();
            var hasDeletedResrouces = removed.Any();
            var hasUpdatedResrouces = updatesAvail.Count > 0;
            var hasApprovedResrouces = approveAvail.Any();

            // Returns when there is nothing new. Note that revoked is tested before the informed
            // filter, so any revoked resource keeps this method going even if it has already been
            // reported.
            if (!hasDeletedResrouces && !hasUpdatedResrouces && !hasApprovedResrouces && !denyAvail.Any() && !revoked.Any())
                return;

            using (Tracer.Controller.Block("OnRefreshFinished - have info for user"))
            {
                // The five lists are only formatted when trace level is on, so DumpList costs
                // nothing otherwise.
                if (Tracer.Controller.IsEnabled(TraceKind.Trace))
                {
                    Tracer.Controller.Trace("Deleted  {0}", Utils.DumpList(deleted));
                    Tracer.Controller.Trace("Updates  {0}", Utils.DumpList(updatesAvail));
                    Tracer.Controller.Trace("Approved {0}", Utils.DumpList(approveAvail));
                    Tracer.Controller.Trace("Denied   {0}", Utils.DumpList(denyAvail));
                    Tracer.Controller.Trace("Revoked  {0}", Utils.DumpList(revoked));
                }
            }

            // Reentrancy guard. Showing a dialog can lead to another refresh-finished callback,
            // and that nested call must not stack a second set of dialogs.
            if (ShowingDialogAfterRefresh)
                return;

            try
            {
                // Make sure we can see the dialog, and aren't triggered again from any circularity
                ShowingDialogAfterRefresh = true;
                // Workspace and ConfigLiveInDesktop both mean the picker is up, so the information
                // goes straight into modal dialogs instead of a balloon.
                if (MainState.CurrentUiState == UIState.StateShowingWorkspace || MainState.CurrentUiState == UIState.ConfigLiveInDesktop)
                {
                    //if the widgets action to open a specific action triggered this then no need to show AppPicker loaded message when the resources are remove (e.g: Uninstalling app/desktop).
                    var showNoInfoMessage = hasDeletedResrouces || hasUpdatedResrouces || hasApprovedResrouces
                        || denyAvail.Any() || revoked.Any() ? true : false;

                    // If the picker is up we always show a dialog.
                    if ((Config.SelfServiceFlags & 8) == 0 || isResourcePickerActive() || showNoInfoMessage)
                    {
                        // Passes the already-filtered lists, so ShowDialogs does not query the
                        // state again for this path.
                        ShowDialogs(UserRequestedWindow.None, removed, updatesAvail, approveAvail, denyAvail);
                    }
                }
                else if (MainState.CurrentUiState == UIState.Idle)
                {
                    // Otherwise put up the bubble if appropriate
                    if (!Config.DontWarnOfRemovedResources)
                    {
                        // Inside the snooze window only a trace is written. The resources stay out
                        // of the Informed* sets, so the next refresh after Suppress passes raises
                        // the balloon again.
                        if (DateTime.Now <= Suppress)
                        {
                            Tracer.Controller.Trace("Suppress info until at least {0}", Suppress);
                        }
                        else
                        {
                            Action func = new Action(() =>
                            {
                                // Pushes Suppress one refresh interval ahead and marks the bubble
                                // state. Later clicks, closes or receiver bubble messages check
                                // for this state.
                                Suppress = DateTime.Now + Config.RefreshInterval; // don't put up a bubble until at least the next refresh cycle
                                Controller.SetUIState(UIState.StateShowingBubble);
                                // The text only tells deletes from everything else: any removed
                                // resource gives the deletes text, otherwise updates, approvals or
                                // denials all give the updates text.
                                string bubble = hasDeletedResrouces ? AMResource.BubbleDeletes : AMResource.BubbleUpdates;
                                if (UIModeIsAppReceiver)
                                {
                                    Helper.Receiver.PopupNewAppsBubble(this.Handle, bubble);
                                }
                                else
                                {
                                    notifyIcon1.BalloonTipText = bubble;
                                    // The balloon timeout is 10000 ms. Clicking or closing it goes
                                    // to notifyIcon1_BalloonTipClicked or
                                    // notifyIcon1_BalloonTipClosed.
                                    notifyIcon1.ShowBalloonTip(10000);
                                }
                            });

                            // Refresh callbacks usually arrive on a worker thread. Invoke runs the
                            // bubble on the form's thread and blocks until it has been shown.
                            if (InvokeRequired)
                            {
                                Invoke(func);
                            }
                            else // In console mode, for example
                            {
                                func();
                            }
                        }
                    }
                    // Else silently force uninstall.
                    else if (Config.SilentlyUninstallRemovedResources)
                    {
                        // With warnings off but silent uninstall on, ShowDialogs recomputes the
                        // lists. ShowRemoveDeletedOrRevokedApps then unsubscribes or drops each
                        // removed resource according to its provider settings.
                        Controller.SetUIState(UIState.OpenAppPicker);
                        ShowDialogs(UserRequestedWindow.None);
                    }
                }
            }
            finally
            {
                // Cleared in finally, so an exception from a dialog does not leave later refreshes
                // blocked by the guard.
                ShowingDialogAfterRefresh = false;
            }
        }

        /// <summary>
        /// Callback for Controller.QueueLocalSync. With no picker created there is nothing to
        /// redraw.
        /// </summary>
        public void PostSync()
        {
            if (ResourcePicker != null)
            {
                ResourcePicker.RefreshMyAppsView();
            }
        }

        /// <summary>
        /// Poll tick. It only refreshes when the UI is Idle, so a tick that lands while a dialog,
        /// bubble or picker state is active is skipped, with no catch-up. DisablePoll reduces every
        /// tick to a trace.
        /// </summary>
        private void RefreshTimerTick(object sender, EventArgs e)
        {
            if (!Config.DualPlugin && MainState.CurrentUiState == UIState.Idle)
            {
                if (Config.DisablePoll)
                {
                    Tracer.Misc.Trace("Poll timer fired but suppresed by config");
                }
                else
                {
                    // Do a sync check for any resources available
                    Controller.RefreshStart();
                }
            }
        }

        /// <summary>
        /// Acts only while the bubble state is current. It moves to OpenAppPicker before calling
        /// ShowDialogs and snoozes further balloons by BubbleSuppressPeriod.
        /// </summary>
        private void notifyIcon1_BalloonTipClicked(object sender, EventArgs e)
        {
            // If clicked on updates bubble, take the user's response as indicating interest in upgrading, so open the updates dialog
            if (MainState.CurrentUiState == UIState.StateShowingBubble)
            {
                Controller.SetUIState(UIState.OpenAppPicker);
                Suppress = DateTime.Now + Config.BubbleSuppressPeriod;
                ShowDialogs(UserRequestedWindow.None);
            }
        }

        /// <summary>
        /// Sign-in is only shown in a picker that is on screen. A hidden or missing picker ignores
        /// the request.
        /// </summary>
        public void ShowSignInIfRequired()
        {
            if (isResourcePickerActive())
                ResourcePicker.ShowSignIn();
        }

        /// <summary>
        /// True only if the picker exists and its visibility state says it is on screen. A picker
        /// created Hidden counts as inactive.
        /// </summary>
        private bool isResourcePickerActive()
        {
            return ((ResourcePicker != null) && (ResourcePicker.WindowVisibilityState.IsOnScreen));
        }


        /// <summary>
        /// Computes the same filtered lists as DeleteOrUpdateLocalResources and forwards them with
        /// the requested window. Used by the tray menu, receiver messages, balloon clicks and
        /// commands that have no lists of their own.
        /// </summary>
        private void ShowDialogs(UserRequestedWindow userRequestedAppPicker)
        {
            var deleted = MainState.GetResourcesSubscribedButRemovedFromProvider();
            var updatesAvail = MainState.GetResourcesWithUpdatesAvailable().Except(MainState.InformedUpdates).ToList();
            var approveAvail = MainState.GetApprovedResources().Except(MainState.InformedApprovals).ToList();
            var denyAvail = MainState.GetDeniedResources().Except(MainState.InformedDenied).ToList();
            var revoked = MainState.GetRevokedResources();

            var removed = Combine(deleted, revoked).Except(MainState.InformedDeletedOrRevoked).ToList();

            ShowDialogs(userRequestedAppPicker, removed, updatesAvail.ToList(), approveAvail, denyAvail);
        }


        /// <summary>
        /// Enumerable.Union drops resources found in both lists under default equality, so a
        /// resource that is both deleted and revoked is listed once. The result is ordered by
        /// FriendlyName, for example [Zed, Alpha] with [Alpha] gives [Alpha, Zed].
        /// </summary>
        private static IList<IResource> Combine(IList<IResource> deleted, IList<IResource> revoked)
        {
            return (from n in Enumerable.Union(deleted, revoked) orderby n.FriendlyName select n).ToList();
        }

        /// <summary>
        /// Central dialog sequence. It returns at once if the configure-stores dialog is open. It
        /// marshals to the form thread, runs any store migration and stops if the UI is closing. It
        /// then shows the no-stores, removed, approved, denied and updated dialogs in that order,
        /// stopping at the first that returns true, and finally opens the requested picker or drops
        /// back to Idle.
        /// </summary>
        private void ShowDialogs(UserRequestedWindow userRequestedAppPicker, IList<IResource> deletedOrRevokedResources, IList<IResource> updatedResources, IList<IResource> newlyApproved, IList<IResource> newlyDenied)
        {
            // While the configure-stores dialog is open, nothing is shown and the UI state is left
            // as it is.
            if (ConfigureStores.IsOpen)
            {
                return;
            }
            // Invoke re-enters this method on the form thread and blocks the caller until every
            // dialog has been dealt with.
            if (InvokeRequired)
            {
                Action a = () =>
                {
                    ShowDialogs(userRequestedAppPicker, deletedOrRevokedResources, updatedResources, newlyApproved, newlyDenied);
                };
                Invoke(a);
                return;
            }

            ///
            /// Migration gesture
            /// 
            if (!string.IsNullOrEmpty(Config.MigrateToNewStores))
            {
                // Because we know we'll put up the Edit Stores dialog, we suppress anything else
                Controller.State.DialogsVisible++;
                // The last argument says whether the user asked for a window or the picker is
                // already open.
                deletedOrRevokedResources = Migrate.MigrateToNewStores(deletedOrRevokedResources, Config.MigrateToNewStores, userRequestedAppPicker != UserRequestedWindow.None || Controller.State.IsAppPickerOpen);
                Controller.State.DialogsVisible--;
            }

            // This can change any time a timer-based refresh completes, so we need to check it every time
            // Importantly, if the user initiated refresh by switching farms, we need to know that we shouldn't put up any dialeogs, because 
            // we want to show the app picker window
            if (MainState.CurrentUiState == UIState.Closing)
                return;

            // Any state other than the two picker states becomes OpenAppPicker. Each early return
            // below resets it to Idle only if it is still OpenAppPicker, so a state changed by a
            // dialog is not overwritten.
            if (MainState.CurrentUiState != UIState.StateShowingWorkspace && MainState.CurrentUiState != UIState.ConfigLiveInDesktop)
            {
               Controller.SetUIState(UIState.OpenAppPicker);
            }

            try
            {
                try
                {
                    Controller.State.DialogsVisible++;
                    // Use try to guarantee that we always eventually drop out of StateShowingApps
                    bool noStores = ShowNoStoresMessage(userRequestedAppPicker, true);
                    if (noStores)
                    {
                        if (MainState.CurrentUiState == UIState.OpenAppPicker)
                            Controller.SetUIState(UIState.Idle);
                        return;
                    }
                    // Resource dialogs appear for background triggers or when the picker is
                    // already in use. A user request made from Idle skips them and goes straight
                    // to opening the picker.
                    if ((MainState.CurrentUiState == UIState.StateShowingWorkspace || userRequestedAppPicker == UserRequestedWindow.None || MainState.CurrentUiState == UIState.ConfigLiveInDesktop))
                    {
                        // The removed-apps dialog comes first. Returning true means the user dealt
                        // with it in a way that ends this pass.
                        if (ShowRemoveDeletedOrRevokedApps(deletedOrRevokedResources))
                        {
                            if (MainState.CurrentUiState == UIState.OpenAppPicker)
                                Controller.SetUIState(UIState.Idle);
                            return;
                        }
                        // Approved and denied dialogs also depend on their config switches. A
                        // disabled switch just moves on to the next check.
                        if (Config.ShowApprovedAppDialog && ShowApprovedApps(userRequestedAppPicker, newlyApproved))
                        {
                            if (MainState.CurrentUiState == UIState.OpenAppPicker)
                                Controller.SetUIState(UIState.Idle);
                            return;
                        }
                        if (Config.ShowDeniedAppDialog && ShowDeniedApps(userRequestedAppPicker, newlyDenied))
                        {
                            if (MainState.CurrentUiState == UIState.OpenAppPicker)
                                Controller.SetUIState(UIState.Idle);
                            return;
                        }
                        // The updated dialog is last. ShowUpdatedApps returns false for a user
                        // request, so the picker can still open after the update prompt.
                        if (Config.ShowUpdatedAppDialog && ShowUpdatedApps(userRequestedAppPicker, updatedResources))
                        {
                            // If updates being stashed, we need to restore the state at this point
                            if (MainState.CurrentUiState == UIState.OpenAppPicker)
                                Controller.SetUIState(UIState.Idle);
                            return;
                        }
                    }
                }
                finally
                {
                    // Decremented before the picker opens, so an open picker is not counted as a
                    // dialog that blocks polls.
                    Controller.State.DialogsVisible--;
                }

                // Normal mode opens the requested window. With no request, the temporary
                // OpenAppPicker state goes back to Idle.
                if(!Config.HideSSPLaunch)
                {
                    if (userRequestedAppPicker != UserRequestedWindow.None)
                    {
                        // Do the right thing if the user asks for the app picker, and don't close until the user tells us to
                        ShowAppPickerWindow(userRequestedAppPicker);
                    }
                    else if (MainState.CurrentUiState == UIState.OpenAppPicker && userRequestedAppPicker == UserRequestedWindow.None)
                    {
                        // If we're doing this for no user request, we should now get out of the showing apps state
                        // Note that the only time the state would be showing apps is if we didn't open the picker.
                        Controller.SetUIState(UIState.Idle);
                    }
                }
                else
                {
                    // Hidden-launch mode never opens the picker. It switches to
                    // ConfigLiveInDesktop and runs a local-only refresh whose callback starts one
                    // network load with non-critical credential prompts allowed.
                    Controller.SetUIState(UIState.ConfigLiveInDesktop);
                    Controller.Refresh(RefreshMode.LocalOnly, CredUIMode.Disallow, () => Controller.Refresh(RefreshMode.OneNetworkLoad, CredUIMode.AllowNonCritical, null, UserIntent.RefreshPoll, null), UserIntent.RefreshPoll, null);
                }
                // Reached only when the dialog sequence ran through without an early return.
                Program.isShowAppPickerCommandInProgress = false;
            }
            catch (Exception e)
            {
                // The failure is logged as fatal, and throw rethrows it with the original stack so
                // the caller still sees it.
                Tracer.UI.FatalError(e, "Exception in ShowAppPicker ");
                throw;
            }
        }

        /// <summary>
        /// Returns true when the caller must stop because there are no stores, and false when
        /// stores exist or the merchandising server configures them. With adding stores forbidden,
        /// an information box appears. Otherwise, when showConfigWindow is true, the add-account
        /// flow starts, except in web mode without a pending My Apps command.
        /// </summary>
        private bool ShowNoStoresMessage(UserRequestedWindow showAppPicker, bool showConfigWindow)
        {
            if (Config.ConfiguredByMerchandisingServer)
            {
                return false;
            }
            if (ResourceUtils.GetProviders(MainState, true).Count == 0)
            {
                if (Config.AllowAddStore == AllowAddStore.Never)
                {
                    bool isCreatedNew = false;
                    Mutex mutex = null;
                    // The Local\ prefix makes the mutex per session. The caller that creates it
                    // shows the box, and one that finds it already present skips the message.
                    mutex = new Mutex(true, "Local\\AllowAddStoreNSingleInstMutex", out isCreatedNew);
                    if (mutex != null)
                    {
                        if (isCreatedNew)
                        {
                            MessageBox.Show(AMResource.AllowAddStoreNText, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                        }
                        if (mutex.WaitOne())
                        {
                            mutex.ReleaseMutex();
                        }
                        // The handle is closed before returning, so the mutex disappears once no
                        // caller holds it and a later no-store check can show the box again.
                        mutex.Close();
                    }
                    return true;
                }
                if (showConfigWindow)
                {
                    // In web mode the flow only starts if a My Apps command is pending. Otherwise
                    // true is returned with no UI.
                    if(Config.IsRxWeb)
                    {
                        if (Program.bIsCmdShowMyApps)
                        {
                            StartAddAccountFlow("HideCheckbox", showAppPicker);
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        StartAddAccountFlow("HideCheckbox", showAppPicker);
                    }
                    
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Two routes. With ConfigAccountFromSelfService, the add-account page loads in the
        /// picker's web UI, and the picker is then shown unless showAppPicker is false, provided
        /// adding stores is allowed. Otherwise the external config wizard is started with param,
        /// and the pending My Apps flag is cleared.
        /// </summary>
        public void StartAddAccountFlow(string param,UserRequestedWindow userreqWindow ,bool showAppPicker = true)
        {
            //if ConfigAccountFromSelfService is enabled set the flag to show add provider window and not start configwizard
            if(Config.ConfigAccountFromSelfService)
            {
                if(Config.AllowAddStore != AllowAddStore.Never)
                { 
                    Tracer.Misc.Trace("ConfigAccountFromSelfService is enabled. Loading the page inside SelfService window");
                    // The null-conditional chain skips the call when the picker or its web
                    // controllers don't exist yet.
                    ResourcePicker?.webModulesController?.AccountConfig.StartAddAccountFlow();
                    if(showAppPicker)
                        ShowAppPickerWindow(userreqWindow);
                }
                else
                {
                    Tracer.Misc.Trace("ConfigAccountFromSelfService is enabled.AllowAddStore set to Never, so not invoking addaccountflow");
                    return;
                }
            }
            else
            {
                Tracer.Misc.Trace("ConfigAccountFromSelfService is disabled. Starting configwizard with param " + param);
                string configWizardPath = ConfigUtils.GetConfigWizardDirectory();
                // Only a trace when the wizard directory is unknown, with no message to the user.
                if (configWizardPath != null)
                {
                    // Process.Start passes param as the wizard's argument string, for example
                    // "HideCheckbox" from the no-stores path or "StartedBySSP" from the AddAccount
                    // command.
                    System.Diagnostics.Process.Start(configWizardPath, param);
                }
                else
                {
                    Tracer.Misc.Trace("Could not find Configwizardpath");
                }
                Program.bIsCmdShowMyApps = false;
            }
        }
        /// <summary>
        /// Changes the caller's list in place. Resources set for silent uninstall are unsubscribed
        /// and dropped, and those set not to warn are dropped. A resource with no provider uses the
        /// global Config switches, otherwise its provider's settings. For example, [A silent, B
        /// no-warn, C] unsubscribes A and shows a dialog for C only.
        /// </summary>
        private bool ShowRemoveDeletedOrRevokedApps(IList<IResource> removed)
        {
            // The index only moves on when nothing was removed, because RemoveAt shifts the next
            // item into position i.
            for (var i = 0; i < removed.Count; )
            {
                var res = removed[i];
                if (((res.Provider == null) && Config.SilentlyUninstallResourceWithNoStore) || ((res.Provider != null) && res.Provider.Settings.SilentlyUninstallRemovedResources))
                {
                    Controller.Unsubscribe(res);
                    removed.RemoveAt(i);
                }
                else if (((res.Provider == null) && Config.DontWarnOfRemovedResources) || ((res.Provider != null) && res.Provider.Settings.DontWarnOfRemovedResources))
                {
                    removed.RemoveAt(i);
                }
                else
                {
                    ++i;
                }
            }
            // Returning false when nothing is left lets ShowDialogs go on to the approved, denied
            // and updated checks.
            if (removed.Count <= 0)
                return false;

            if (Tracer.UI.IsEnabled(TraceKind.Trace))
                Tracer.UI.Trace("Show 'deleted apps' dialog apps={0}", Utils.DumpList(removed));

            // The "don't remind me" checkbox is disabled when the picker triggered this or the UI
            // is closing.
            bool disableCheckBox = MainState.CurrentUiState == UIState.StateShowingWorkspace || MainState.CurrentUiState == UIState.Closing;
            var deleteApps = WpfUi.Windows.ResourceMessageBox.ResourceMessageBox.MakeRemoved(ResourcePicker, removed, !disableCheckBox);
            deleteApps.ShowDialog();

            // DialogResult is bool?. Only an explicit Yes counts, and a closed dialog (null) is
            // treated like No.
            if (deleteApps.DialogResult == true)
            {
                foreach (var app in removed)
                {
                    Controller.Unsubscribe(app);
                }
                    
                // After Yes, returning false lets the sequence continue when the checkbox was
                // disabled or ticked. With an enabled but unticked checkbox, true ends the pass.
                if (disableCheckBox || deleteApps.CheckBoxChecked == true)
                {
                    return false;     // Indicate to the caller that it can continue looking for other things to display
                }
            }
            else
            {
                foreach (var r in removed)
                {
                    // On No or close, the resources are marked as reported, so the filter in
                    // DeleteOrUpdateLocalResources and ShowDialogs hides them from later passes
                    // until the state forgets them.
                    MainState.InformedDeletedOrRevoked.Add(r);
                }

                // If the user dismisses the dialog while the picker is up, snooze for a while so they don't get a bubble right away
                Suppress = DateTime.Now + Config.BubbleSuppressPeriod;
            }
            return true;
        }

        /// <summary>
        /// Returns false on an empty list. For non-empty lists, every path returns false when the
        /// user requested a window, so ShowDialogs can still open it, and true when triggered in
        /// the background, which ends the sequence. With DontShowDialog, updates start without
        /// asking.
        /// </summary>
        private bool ShowUpdatedApps(UserRequestedWindow userRequestedAppPicker, IList<IResource> updated)
        {
            if (updated.Count <= 0)
                return false;

            if (Config.DontShowDialog)
            {
                Tracer.UI.Trace("Suppressed update dialog, silently upgrading apps");
                // Marking and resuming run on the thread pool, so the UI thread is not held up by
                // controller work. ResumeDownloads runs once, after all are marked.
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    foreach (var app in updated)
                    {
                        Controller.MarkForUpdate(app);
                    }
                    Controller.ResumeDownloads();
                });
                if (userRequestedAppPicker != UserRequestedWindow.None)
                {
                    return false;
                }
                return true;
            }
            using (Tracer.UI.Block("Show Update dialog"))
            {
                if (Tracer.UI.IsEnabled(TraceKind.Trace))
                {
                    Tracer.UI.Trace("Show 'updated apps' dialog apps={0}", Utils.DumpList(updated));
                }

                foreach (var r in updated)
                {
                    // Marked as reported before the dialog shows, so closing it without an answer
                    // still keeps these updates from being offered again.
                    MainState.InformedUpdates.Add(r);
                }
                var updateApps = WpfUi.Windows.ResourceMessageBox.ResourceMessageBox.MakeUpdates(ResourcePicker, updated);
                updateApps.ShowDialog();
                // Yes starts the updates in the background, the same way the silent path above
                // does.
                if (updateApps.DialogResult == true) // Triggers on clicking 'yes'
                {
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        foreach (var app in updated)
                        {
                            Controller.MarkForUpdate(app);
                        }
                        Controller.ResumeDownloads();
                    });
                    if (userRequestedAppPicker != UserRequestedWindow.None)
                    {
                        return false;
                    }
                    return true;
                }
                else if (updateApps.DialogResult == false) // Triggered on clicking 'no'
                {
                    // If the user dismisses the dialog while the picker is up, snooze for a while so they don't get a bubble right away
                    Suppress = DateTime.Now + Config.BubbleSuppressPeriod;
                    if (userRequestedAppPicker != UserRequestedWindow.None)
                    {
                        return false;
                    }
                    return true;
                }
                return true;
            }
        }

        /// <summary>
        /// Yes subscribes every approved resource in the background. Any other result marks them as
        /// reported. Returns true, which ends the dialog sequence, only when the checkbox was
        /// enabled and left unticked. With the picker open the checkbox is disabled, so false is
        /// returned and the picker can still open.
        /// </summary>
        private bool ShowApprovedApps(UserRequestedWindow userRequestedAppPicker, IList<IResource> newlyApproved)
        {
            if (newlyApproved.Count <= 0)
                return false;       // Indicate to the caller that it can continue looking for other things to display


            if (newlyApproved.Count <= 0)
                return false;

            if (Tracer.UI.IsEnabled(TraceKind.Trace))
                Tracer.UI.Trace("Show 'approved apps' dialog apps={0}", Utils.DumpList(newlyApproved));

            // Disable the 'don't remind me' option if triggered by user interaction with the picker
            bool disableCheckBox = MainState.CurrentUiState == UIState.StateShowingWorkspace || MainState.CurrentUiState == UIState.Closing;
            using (Tracer.UI.Block("Show Approved dialog"))
            {
                var approvedApps = WpfUi.Windows.ResourceMessageBox.ResourceMessageBox.MakeApproved(ResourcePicker, newlyApproved, !disableCheckBox);
                approvedApps.ShowDialog();

                if (approvedApps.DialogResult == true)   // Triggers on clicking 'yes'
                {
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        foreach (var app in newlyApproved)
                        {
                            Controller.Subscribe(app);
                        }
                        Controller.ResumeDownloads();
                    });
                }
				else
                {
                    foreach (var r in newlyApproved)
                    {
                        MainState.InformedApprovals.Add(r);
                    }
                }

                // For example, background trigger, Yes, checkbox unticked gives true. Picker open
                // gives false whatever was chosen.
                return !disableCheckBox && approvedApps.CheckBoxChecked != true;

            }
        }

        /// <summary>
        /// Mirrors ShowApprovedApps: Yes cancels the request for each denied resource in the
        /// background, anything else marks them as reported, and the return rule is the same
        /// checkbox rule.
        /// </summary>
        private bool ShowDeniedApps(UserRequestedWindow userRequestedAppPicker, IList<IResource> newlyDenied)
        {
            if (newlyDenied.Count <= 0)
                return false;       // Indicate to the caller that it can continue looking for other things to display


            if (newlyDenied.Count <= 0)
                return false;

            if (Tracer.UI.IsEnabled(TraceKind.Trace))
                Tracer.UI.Trace("Show 'denied apps' dialog apps={0}", Utils.DumpList(newlyDenied));

            // Disable the 'don't remind me' option if triggered by user interaction with the picker
            bool disableCheckBox = MainState.CurrentUiState == UIState.StateShowingWorkspace || MainState.CurrentUiState == UIState.Closing;
            using (Tracer.UI.Block("Show Denied dialog"))
            {
                var deniedApps = WpfUi.Windows.ResourceMessageBox.ResourceMessageBox.MakeDenied(ResourcePicker, newlyDenied, !disableCheckBox);
                deniedApps.ShowDialog();

                if (deniedApps.DialogResult == true)   // Triggers on clicking 'yes'
                {
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        foreach (var app in newlyDenied)
                        {
                            Controller.CancelRequest(app);
                        }
                        Controller.ResumeDownloads();
                    });
                }
                else
                {
                    foreach (var r in newlyDenied)
                    {
                        MainState.InformedDenied.Add(r);
                    }
                }

                return !disableCheckBox && deniedApps.CheckBoxChecked != true;

            }
        }

        /// <summary>
        /// Creates the picker if needed, and for a visible request or a silent launch, shows and
        /// loads it. A Hidden request only creates it. In self-service configure mode a Hidden
        /// request also configures pending stores. Any open configure-stores dialog is then brought
        /// back in front.
        /// </summary>
        private void ShowAppPickerWindow(UserRequestedWindow userRequestedWindow)
        {
            using (Tracer.UI.Block($"Show app picker window, UserrequestedWindow : {userRequestedWindow}"))
            {
                SentryCrashReporting.AddBreadCrumb("Show app picker window called with windowmode:" + userRequestedWindow.ToString(), "SelfService");
                // Only a Store request sets start-in-store. Every other value clears it.
                Controller.SetStartInStore(userRequestedWindow == UserRequestedWindow.Store);
                if (ResourcePicker == null)
                {
                    // A new picker is on screen unless Hidden and never activated here. Activation
                    // happens below for visible requests.
                    CreateAppPickerWindow(new BaseClassLibrary.WindowVisibilityState
                    {
                        IsOnScreen = userRequestedWindow != UserRequestedWindow.Hidden,
                        ShouldActivate = false
                    });
                }
                if (userRequestedWindow != UserRequestedWindow.Hidden || this.isSilentLaunch)
                {
                    // Closing makes ShowDialogs return early, which keeps refresh dialogs from
                    // appearing while the picker loads. CreateAppPickerWindow sets Idle before
                    // this, so the order matters.
                    Controller.SetUIState(UIState.Closing);
                    // A silent launch loads the UI off screen. Every other case here shows and
                    // activates it.
                    ResourcePicker.SetWindowVisibility(new BaseClassLibrary.WindowVisibilityState
                    {
                        IsOnScreen = !this.isSilentLaunch,
                        ShouldActivate = true
                    });
                    ResourcePicker.LoadUI();
                }
                else if (Config.ConfigAccountFromSelfService && !Config.SelfServiceMode)
                {
                    // Runs only for Hidden, non-silent requests with in-app account configuration
                    // outside self-service mode.
                    ResourcePicker.ConfigureAllPendingStores(); //configure stores in configuring mode
                }
                SentryCrashReporting.AddBreadCrumb("Show app picker window called with windowmode:" + userRequestedWindow.ToString() + " completed successfully.", "SelfService");
                if (ConfigureStores.IsOpen && configureStoresDialog != null)
                {
                    // Restored from minimized and activated so the configure-stores dialog is not
                    // left behind the picker just shown.
                    if (configureStoresDialog.WindowState == System.Windows.WindowState.Minimized)
                        configureStoresDialog.WindowState = System.Windows.WindowState.Normal;
                    configureStoresDialog.Activate();
                }
            }
        }

        /// <summary>
        /// Builds a new WpfAppPicker with ShowConfigureStoresDialog as its store-editing callback.
        /// It wires Closed to PickerClosed and records the picker as Controller's main window. A
        /// visible picker is fitted to the screen and centred, and the state is set to Idle before
        /// Show.
        /// </summary>
        private void CreateAppPickerWindow(BaseClassLibrary.WindowVisibilityState windowState)
        {
            Tracer.UI.Trace($"CreateNewApppicker is called: Windowstate isOnscreen = {windowState?.IsOnScreen}");
            SentryCrashReporting.AddBreadCrumb("Create app picker window called with WindowState IsOnScreen:" + windowState?.IsOnScreen, "SelfService");
            ResourcePicker = new WpfAppPicker(MainState, () => ShowConfigureStoresDialog(), windowState);
            // A WPF window run from a WinForms message loop needs this call for its keyboard
            // input, such as Tab and accelerators, to work.
            ElementHost.EnableModelessKeyboardInterop(ResourcePicker);
            ResourcePicker.Closed += PickerClosed;
            Controller.State.MainWindow = ResourcePicker;
            if (Config.MaximiseWorkspaceWindow)
            {
                ResourcePicker.WindowState = System.Windows.WindowState.Maximized;
            }
            if (windowState.IsOnScreen)
            {
                WpfUi.WpfUtils.WPFWindowsUtilHelper.ResizeToFitOnScreen(ResourcePicker, true);
                ResourcePicker.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            // Idle is set before Show. Callers that want other states, such as ShowAppPickerWindow
            // and ResetAppPickerWindow, set them after this returns.
            Controller.SetUIState(UIState.Idle);
            ResourcePicker.SetWindowVisibility(windowState);
            ResourcePicker.Show();
        }

        /// <summary>
        /// CleanExit is called and the field cleared, so a second call does nothing.
        /// </summary>
        public void DisposeResourcePicker()
        {
            if (ResourcePicker != null)
            {
                ResourcePicker.CleanExit();
                ResourcePicker = null;
            }
        }

        /// <summary>
        /// Rebuilds the picker on the WPF dispatcher. A window that is not minimized is replaced by
        /// a new one with the same on-screen flag, bounds and window state. A minimized one is only
        /// disposed, so the next show creates a fresh picker.
        /// </summary>
        public void ResetAppPickerWindow()
        {
            using (Tracer.UI.Block("Reset app picker window"))
            {
                Controller.SafeWpfDispatcherInvoke(() =>
                {
                    if (ResourcePicker != null)
                    {

                        WindowState oldState = ResourcePicker.WindowState;
                        if (oldState != System.Windows.WindowState.Minimized)
                        {
                            // Workaround to avoid jitter when moving
                            if (oldState == System.Windows.WindowState.Maximized)
                            {
                                // The window is taken out of Maximized before its bounds are read.
                                // The original state is put back on the new window at the end.
                                ResourcePicker.WindowState = System.Windows.WindowState.Normal;
                            }

                            double width = ResourcePicker.Width;
                            double height = ResourcePicker.Height;
                            double left = ResourcePicker.Left;
                            double top = ResourcePicker.Top;

                            // Only IsOnScreen is carried over. ShouldActivate keeps its default on
                            // the new window.
                            BaseClassLibrary.WindowVisibilityState windowState = new BaseClassLibrary.WindowVisibilityState { IsOnScreen = ResourcePicker.WindowVisibilityState.IsOnScreen };

                            ResourcePicker.Hide();

                            DisposeResourcePicker();

                            // Flip back to 'not open' state
                            Controller.SetUIState(UIState.Closing);
                            CreateAppPickerWindow(windowState);

                            // Match the incoming window geometry
                            ResourcePicker.Left = left;
                            ResourcePicker.Top = top;
                            ResourcePicker.Width = width;
                            ResourcePicker.Height = height;
                            // The original Maximized or Normal state is set last, after the saved
                            // bounds.
                            ResourcePicker.WindowState = oldState;
                        }
                        else
                        {
                            //Without this change after RefreshAppPicker..signout was not working as expected after a few connects and disconnects.
                            DisposeResourcePicker();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Closed handler for the picker. It clears the main-window reference, returns to Idle when
        /// the state exists, disposes the picker and forces a collection. It may restart the
        /// process when EncourageExitOnWindowClose is set.
        /// </summary>
        private void PickerClosed(object sender, EventArgs e)
        {
            SentryCrashReporting.AddBreadCrumb($"PickerClosed Controller State - {Controller.State} , ResourcePicker - {ResourcePicker}", "SelfService");
            Tracer.Misc.Trace($"PickerClosed Controller State - {Controller.State} , ResourcePicker - {ResourcePicker}");
            //Controller.State can be null if settings is in progress and app related operation are done. 
            if (Controller.State != null)
            {
                Controller.State.MainWindow = null;
                Controller.SetUIState(UIState.Idle);                                     
            }
                  
            DisposeResourcePicker();
           
            GC.Collect(); // Needed to get rid of the webkit process
            if (Config.EncourageExitOnWindowClose)
            {
                // Need to quit and restart self service, to avoid things like webkit leaking memory in this process
                Watchdog.RestartIfNecessary();
            }
        }

        /// <summary>
        /// Only acts if the bubble state is still current. If a click has already moved it to
        /// OpenAppPicker, closing the balloon changes nothing.
        /// </summary>
        private void notifyIcon1_BalloonTipClosed(object sender, EventArgs e)
        {
            if (MainState.CurrentUiState == UIState.StateShowingBubble)
            {
                Controller.SetUIState(UIState.Idle);
                Suppress = DateTime.Now + Config.BubbleSuppressPeriod; // Ensure we don't open it up again straight away
            }
        }

        /// <summary>
        /// The tray menu's refresh item runs the full dialog sequence with My Apps requested, so
        /// the picker opens afterwards.
        /// </summary>
        private void refreshToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowDialogs(UserRequestedWindow.MyApps);
        }

        private void quitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Close runs before CleanExit, so the form's own close handling happens first.
            Close();
            Program.CleanExit();
        }

        /// <summary>
        /// The first call runs a local refresh with sync on a background task, then creates the
        /// modal configure-stores dialog on the WPF dispatcher. Later calls, while it exists,
        /// restore, update and focus the existing dialog instead.
        /// </summary>
        private void ShowConfigureStoresDialog()
        {
            if (configureStoresDialog == null)
            {
                Task.Run(() =>
                {
                    Controller.RefreshInCurrentThread(RefreshMode.LocalWithSync, Controller.State.IsAppPickerOpen, UserIntent.ConfigStoreSelfService);
                }).ContinueWith(task =>
                {
                    // IsCompleted is also true for faulted or cancelled tasks, so the dialog opens
                    // even if the refresh throws.
                    if(task.IsCompleted)
                    {
                        Controller.SafeWpfDispatcherInvoke(() =>
                        {   
                            // The static flag is set before the dialog is built. ShowDialogs and
                            // poll commands check it and stay out while it is set.
                            ConfigureStores.IsOpen = true;
                            configureStoresDialog = new ConfigureStores(this);
                            // On close, the flag and the field are reset and a low-priority job
                            // refreshes the user name for the current provider. The job is keyed
                            // "RefreshConnStatus", which allows the queue to reorder a pending
                            // duplicate.
                            configureStoresDialog.Closed += (sender, args) =>
                            {
                                ConfigureStores.IsOpen = false;
                                configureStoresDialog = null;
                                BackgroundJobList.Instance.AddToLowPriorityQueueOrReorder("RefreshConnStatus", () => Controller.RefreshUserName(Controller.State.CurrentProvider));
                            };
                            ElementHost.EnableModelessKeyboardInterop(configureStoresDialog);
                            // Owned by the main window handle, so the dialog stays above the
                            // picker and is treated as its child.
                            new WindowInteropHelper(configureStoresDialog).Owner = Controller.MainWindowHandle;
                            // ShowDialog blocks inside the dispatcher call until the user closes
                            // the dialog.
                            configureStoresDialog.ShowDialog();
                        });
                    }
                });
                return;
            }

            Controller.SafeWpfDispatcherInvoke(() =>
            {
                if (configureStoresDialog.WindowState == System.Windows.WindowState.Minimized)
                    configureStoresDialog.WindowState = System.Windows.WindowState.Normal;
                configureStoresDialog.UpdateContents();
                configureStoresDialog.Activate();
                configureStoresDialog.Focus();
            });
            return;
        }


        /// <summary>
        /// Hands a store-config update string from the receiver to StoreConfig. When processing
        /// finishes, the open configure-stores dialog is refreshed and removed stores are cleared,
        /// both on the WPF dispatcher.
        /// </summary>
        private void updateConfigureStoreDialog(string storeconfig)
        {
            Action finishConfigStore = () =>
            {
                Controller.SafeWpfDispatcherInvoke(() =>
                {
                    if (configureStoresDialog != null && ConfigureStores.IsOpen)
                    {
                        configureStoresDialog.UpdateContents();
                    }
                    Controller.ClearRemovedStores();
                });
            };
            StoreConfig.ProcessConfigUpdate(storeconfig, finishConfigStore);
        }

        /// <summary>
        /// Configures only the first provider without UI and marks it InProgress. When discovery
        /// succeeds, all providers are reloaded from the network and the live-in-desktop launch is
        /// then queued on the thread pool.
        /// </summary>
        public void ConfigureStoreThenProcessLiveInDesktop()
        {
            Tracer.Misc.Trace("Desktop Lock: All providers have storeconfig pending; Configuring the first provider");
            AccountConfigController.ConfigureNewAccountWithoutUI(MainState.Providers[0].ConfigURL, false, "", "false");
            MainState.Providers[0].StoreConfigurationStatus = StoreConfigurationStatus.InProgress;
            // The handler is attached to that one provider. Discovery on any other provider does
            // not trigger the launch.
            MainState.Providers[0].OnSuccessfulStoreDiscovery += (s, e) =>
            {
                Tracer.Misc.Trace("Desktop Lock: Store configured successfully now refreshing providers");
                Controller.RefreshSomeProviders(RefreshMode.NetworkReloadProviders, CredUIMode.AllowNonCritical, () =>
                {
                    Tracer.Misc.Trace("Desktop Lock: Queueing launchliveindesktop");
                    // Call worker thread
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        Controller.LaunchLiveInDesktop();
                    });
                }, MainState.Providers, UserIntent.RefreshAfterLaunch);
            };
        }

        /// <summary>
        /// Every message that reaches default processing is checked against the ids below. The
        /// handling is wrapped so an exception is logged rather than escaping the message loop, and
        /// base.DefWndProc still runs for every message, handled or not.
        /// </summary>
        protected override void DefWndProc(ref Message m)
        {
            try
            {
                // Looked up on each message. RegisterWindowMessage returns the same id for
                // "WorkStationLocked" each time within the session, so the comparison further down
                // stays stable.
                var Receiver_WM_Notification_FilesAvailable_2 = NativeMethods.RegisterWindowMessage("WorkStationLocked");

                // Traces ids 1024 through 1073. For example WM_MENUACTION (1125) and WM_BUBBLE
                // (1126) fall outside this range and are not traced here.
                if (m.Msg >= 0x0400 && m.Msg < 0x0400 + 50) // WM_USER <= n < WM_USER+50, as per https://msdn.microsoft.com/en-us/library/windows/desktop/dn623368(v=vs.85).aspx
                {
                    Tracer.Misc.Trace("Got WM {0} {1} {2}", m.Msg, m.LParam, m.WParam);
                }
                // A command line sent by another instance. If the form has not finished loading,
                // the command is queued on OnloadReadyEvent and runs when the startup command
                // finishes.
                if (m.Msg == WM_CopyData)
                {
                    CommandLine commandLine;
                    if (IPC.ProcessMessage(m, out commandLine))
                    {
                        if (IsOnloadReady)
                        {
                            ProcessCommandLine(commandLine);
                        }
                        else
                        {
                            OnloadReadyEvent += (sender, args) => ProcessCommandLine(commandLine);
                        }
                    }
                }
                else if (m.Msg == WM_REGISTERMENU)
                {
                    Tracer.Misc.Trace("Got Msg from Receiver for registering the menu");
                    Receiver.RegisterMenu();
                }
                else if (m.Msg == WM_MENUACTION)
                {
                    // LParam holds a param_* value from the menu the receiver shows. param_show is
                    // accepted and ignored. Unknown values are logged as errors.
                    switch (m.LParam.ToInt32())
                    {
                        case param_refresh:
                            ShowDialogs(UserRequestedWindow.MyApps);
                            break;

                        case param_show:
                            break;

                        case param_edit:
                            // With HideEditStoresDialog set, the edit request is dropped silently.
                            if (!Config.HideEditStoresDialog)
                            {
                                ShowConfigureStoresDialog();
                            }
                            break;

                        case param_exit:
                            Close();
                            // this will exit the SSP process
                            Program.CleanExit();
                            break;

                        case param_pause:
                            Controller.PauseDownloads();
                            break;

                        case param_resume:
                            Controller.ResumeDownloads();
                            break;

                        case param_relaunch:
                            // Receiver relaunch clears the controller state, passing true.
                            Controller.ClearState(true);
                            break;

                        default:
                            Tracer.Controller.Error("Unexpected window message from Receiver param={0}", m.LParam.ToInt32());
                            break;
                    }
                }
                else if (m.Msg == WM_BUBBLE)
                {
                    // Bubble replies from the receiver. param_open removes the snooze and, if the
                    // bubble is still current, runs the dialog sequence. param_suppress snoozes
                    // and returns to Idle.
                    switch (m.LParam.ToInt32())
                    {
                        case param_open:
                            Suppress = DateTime.MinValue;       // Remove the suppression flag since we want to display the message immediately
                            if (MainState.CurrentUiState == UIState.StateShowingBubble)
                            {
                                Controller.SetUIState(UIState.OpenAppPicker);
                                ShowDialogs(UserRequestedWindow.None);
                            }
                            break;

                        case param_suppress:
                            Suppress = DateTime.Now + Config.BubbleSuppressPeriod;
                            // Change the state variable now it's safe to do so
                            Controller.SetUIState(UIState.Idle);
                            break;

                        default:
                            Tracer.Controller.Error("Unexpected bubble message from Receiver param={0}", m.LParam.ToInt32());
                            break;
                    }
                }
                else if (m.Msg == WM_SSPUITYPE_APPRECEIVER)
                {
                    // The receiver process exited. The tray icon comes back and the registration
                    // is dropped.
                    Tracer.Misc.Trace("Got event - AppReceiver exited");
                    // This message gets sent when the underlying receiver.exe has exited
                    UIModeIsAppReceiver = false;
                    // We also need to unregister, to leave things clean
                    Receiver.UnRegister();
                }
                else if (m.Msg == WM_SSPUITYPE_QUICKLAUNCH)
                {
                    // The receiver asks for quick-launch mode. The tray icon is hidden and the
                    // handle registered again, and the registration result is not checked.
                    UIModeIsAppReceiver = true;
                    Receiver.Register(this.Handle);
                }
                else if (m.Msg == WM_ExitApp)
                {
                    Tracer.Misc.Trace("Got event - Exit APP");
                    SentryCrashReporting.AddBreadCrumb("Received command WM_ExitApp closing app", "SelfService");

                    // Apps are removed first, then the form closes and the process exits.
                    Controller.RemoveAppsOnLogoffOrExit(false);
                    Close();
                    Program.CleanExit();
                }
                else if(m.Msg == WM_UpdateConfig)
                {
                  
                    Tracer.Misc.Trace("Got event - WM_UpdateConfig");
                    // Only acted on while registered with the receiver. LParam must point to a
                    // null-terminated UTF-16 string readable in this process. An empty string is
                    // ignored.
                    if (Config.RegisteredWithReceiver)
                    {
                        IntPtr ptrStoreUpdateData = m.LParam;
                        string storeData = Marshal.PtrToStringUni(ptrStoreUpdateData);
                        if (!String.IsNullOrEmpty(storeData))
                        {
                            updateConfigureStoreDialog(storeData);
                        }
                    }
                }
                else if (m.Msg == WM_CANCEL_LAUNCH)
                {
                    // LParam carries the process id of the launch to cancel. The current provider
                    // is null when all stores are shown, and the null-conditionals then pass null
                    // store details.
                    int pid = m.LParam.ToInt32();
                    // With all stores shown there is no current provider; the launch is still cancelled.
                    var p = Controller.getCurrentProvider();
                    Dazzle.Launcher.Program.CancelLaunch((uint)pid, p?.ServiceRecordId, p?.ConfigURL, p?.UserName);
                }
                else if (m.Msg == (long)Receiver_WM_Notification_FilesAvailable_2)
                {
                    Tracer.Misc.Trace("Desktop Lock: Received the message WorkStationLocked from cascader.");
                    if (Config.LiveInDesktopDisconnectOnLock)
                    {
                        // Only records the disconnect request when the config asks for it. Nothing
                        // else happens on a lock message.
                        Controller.IsDisconnectedCalled = true;
                    }
                }
                else if (m.Msg == WM_ConfigCRStatus)
                {
                    // LParam must point to a ConfigCRStatusParams struct in this process's memory.
                    // The result and request id are passed to the web account-config handler, if a
                    // picker exists.
                    ConfigCRStatusParams p = (ConfigCRStatusParams)Marshal.PtrToStructure(m.LParam, typeof(ConfigCRStatusParams));
                    int result = p.result;
                    string preservedID = p.preservedRequestID;
                    Tracer.Misc.Trace($"Got WindowMessage Receiver.WM_ConfigCRStatus - {result} {preservedID}");
                    ResourcePicker?.webModulesController?.AccountConfig?.HandleConfigCRResponse(result, preservedID);
                }
                else if (m.Msg == WM_AccountInfo)
                {
                    Tracer.Misc.Trace($"Got WindowMessage Receiver.WM_AccountInfo");
                    IntPtr ptraccinfo = m.LParam;
                    string accinfo = Marshal.PtrToStringUni(ptraccinfo);
                    // Account info goes either to the in-app account-config web page or, in wizard
                    // mode, to ProcessAccountInfoAndTrust on a background task, so the message
                    // loop is not blocked.
                    if (Config.ConfigAccountFromSelfService) //send account info to configwizard front end to process
                    {
                        ResourcePicker?.webModulesController?.AccountConfig?.ProcessAccountInfoFromReceiver(accinfo);
                    }
                    else //handle the account selection and trust it
                    {
                        Task.Run(() => ProcessAccountInfoAndTrust(accinfo));
                    }

                }
                else if (m.Msg == WM_CertCommonName)
                {
                    Tracer.Misc.Trace($"Got WindowMessage Receiver.WM_CertCommonName - {m.LParam}");
                    // Stored in a static on AccountConfigController for later account
                    // configuration. Any earlier name is overwritten.
                    AccountConfigController.certCommonName = Marshal.PtrToStringUni(m.LParam);
                    Tracer.Misc.Trace("Certificate name= ", AccountConfigController.certCommonName);
                }
                else if (m.Msg == WM_DESTROY)
                {
                    Tracer.Misc.Trace("Received WM_DESTROY");
                    // On WM_DESTROY the process is shut down straight away.
                    Program.CleanExit();
                }
            }
            catch (Exception e)
            {
                Tracer.Misc.Error(e, "Error procesing window message");
            }

            base.DefWndProc(ref m);
        }

        /// <summary>
        /// Showing the form never takes focus, so its brief Show at startup does not take focus
        /// from the user's window.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        /// <summary>
        /// Processes the command line's current action and, while nextResult stays true, moves on
        /// with Next() to further actions in the same line. Returns true when an action put up or
        /// handled UI. Many actions return straight away and leave any later actions unprocessed.
        /// Poll actions stop the loop and continue the rest from the refresh callback.
        /// </summary>
        private bool ProcessCommandLine(CommandLine commandLine)
        {
            bool nextResult = true;
            bool refreshedTheUI = false;

            // Any non-silent command while LaunchSelfServiceOnStartup is on ends silent mode and
            // the silent login flag.
            if(Config.LaunchSelfServiceOnStartup && commandLine.Action != CommandLineAction.SilentLaunch) { 
                isSilentLaunch = false;
                AuthmanLiteController.GetInstance().IsSilentLoginInProgress = false;
            }
            do
            {
                using (Tracer.Misc.Block("Process Command Line Action={0}", commandLine.Action))
                {
                    SentryCrashReporting.AddBreadCrumb("Command Line Action being processed = " + commandLine.Action.ToString(), "SelfService");
                    if (commandLine.ExplicitExit)
                    {
                        Tracer.Misc.Trace("Told to exit. do so");
                        // this will exit the SSP process
                        Program.CleanExit();
                    }

                    //set initial search string for resource search if given in launch param  
                    if (!string.IsNullOrEmpty(commandLine.InitialSearch))
                    {
                        // SetInitialSearch runs before the action so the search applies whether
                        // the picker is open already or opened below.
                        Controller.SetInitialSearch(commandLine.InitialSearch);
                    }

                    // NB: SetInitialSearch method should be called to load widget search immediately if a store is open,
                    // or wait until app picker is loaded to load widget search
                    if (commandLine.Action == CommandLineAction.AddAccount)
                    {
                        Tracer.Misc.Trace("Received the command addAccount");
                        // Adds an account and shows the picker in store mode, then ends processing
                        // with true.
                        StartAddAccountFlow("StartedBySSP", UserRequestedWindow.Store, true);
                        return true;
                    }
                    else if (commandLine.Action == CommandLineAction.ConfigureStoreThenProcessLiveInDesktop)
                    {
                        Tracer.Misc.Trace("configureStoreThenProcessLiveInDesktop commandline being processed");
                        ConfigureStoreThenProcessLiveInDesktop();
                        return true;
                    }
                    else if (commandLine.Action == CommandLineAction.OpenRecentAction)
                    {
                        // OpenRecentAction : Lauched from breadcrumb widget to open App picker in widget mode and open Recent action page
                        MakeWebUIReady();
                        // Saves the picker's size and narrows it to its minimum width on the
                        // dispatcher, because WPF window properties must be set on that thread.
                        Controller.SafeWpfDispatcherInvoke(() =>
                        {
                            ResourcePicker._PreviousHeight = ResourcePicker.Height;
                            ResourcePicker._PreviousWidth = ResourcePicker.Width;
                            ResourcePicker.Width = ResourcePicker.MinWidth;                     
                        });
                        // Set from the calling thread after the dispatcher call. The recent-action
                        // page then opens on a background task.
                        ResourcePicker.WidgetModeInProgress = true;
                        Task.Run(()=> ResourcePicker?.OpenRecentAction(commandLine.moreArgs));
                        return true;
                    }
                    else if (commandLine.Action == CommandLineAction.OpenRecentFile)
                    {
                        // OpenRecentFile:Quick Action Double Click -> Open App picker and Recent Files page
                        MakeWebUIReady();
                        Task.Run(()=> ResourcePicker?.OpenRecentFile(commandLine.moreArgs));
                        return true;
                    }
                    else if (commandLine.Action == CommandLineAction.ViewAllResources)
                    {
                        // ViewAllResources:Quick Action View All Resources -> Open App picker and My Apps page
                        MakeWebUIReady();
                        Task.Run(() => ResourcePicker?.ViewAllResources(commandLine.moreArgs));
                        return true;
                    }
                    else if (commandLine.Action == CommandLineAction.ShowAppPicker || commandLine.Action == CommandLineAction.ToastActivated)
                    {
                        // Fast path for an already loaded cloud picker: it is just shown and its
                        // web content refreshed, with no page reload. The configure-stores dialog
                        // must be closed and widget mode off. refreshedTheUI stays false on this
                        // path.
                        if (Config.SkipReloadOnWindowOpen && ResourcePicker != null && ResourcePicker.WebRoot != null && ResourcePicker.WebRoot.IsLoaded
                            && ResourcePicker.WebRoot.isCloudAccount() && !ConfigureStores.IsOpen && ResourcePicker.WidgetModeInProgress==false)
                        {
                            Tracer.Misc.Trace("Dont reload web page when Opening GALRIZO after Systray exit or through Startmenu"); // Edge case as we will have RECOLegacy in GALRIZO always
                            ResourcePicker.SetWindowVisibility(
                                  new BaseClassLibrary.WindowVisibilityState
                                  {
                                      IsOnScreen = true
                                  });
                            SentryCrashReporting.AddBreadCrumb("Skip ReloadWebPage and Invoke Refresh when WebControl is loaded", "SelfService");
                            ResourcePicker.WebRoot.InvokeRefresh(true);
                            Program.isShowAppPickerCommandInProgress = false;

                        }
                        else
                        {
                            // ShowAppPicker (most common), meaning, go open a window to show resources
                            ShowDialogs(UserRequestedWindow.Store);
                            refreshedTheUI = true;
                        }
                    }
                    else if (commandLine.Action == CommandLineAction.ShowAppPicker_AppsTab)
                    {
                        // ShowAppPicker (most common), meaning, go open a window to show resources
                        ShowDialogs(UserRequestedWindow.Store);
                        refreshedTheUI = true;
                    }
                    else if (commandLine.Action == CommandLineAction.ShowConfigStores)
                    {
                        // Homecoming gesture -- got a duplicate instance invocation while already in edit state
                        if (!Config.HideEditStoresDialog)
                        {
                            ShowConfigureStoresDialog();
                        }
                        refreshedTheUI = true;
                    }
                    else if (commandLine.Action == CommandLineAction.DesktopLockWaitforSR)
                    {
                        Tracer.Misc.Trace("Executing Command Line Action DesktopLockWaitForSR");

                        // Create a command line that emulates "-ipoll -lindesktop"
                        var p = Program.ProcessCommandLine(new string [] { "-ipoll", "-launchDefaultDesktop" });

                        // Run that command
                        ProcessCommandLine(p);
                        
                        // NB: don't wait for result since we don't want to lock up the message pump.
                        refreshedTheUI = true;
                    }
                    else if (commandLine.Action == CommandLineAction.LaunchedFromBrowser)
                    {
                        Tracer.Launch.Trace("StandAloneBrowser:Initializing IPC for stand alone browser launch as command line action to SSP");
                        // Browser IPC setup runs on a background task.
                        Task.Run(()=> { Controller.InitializeIPCForBrowser(); });
                        refreshedTheUI = true;
                    }
                    else if (commandLine.Action == CommandLineAction.Poll ||
                        commandLine.Action == CommandLineAction.PeriodicPoll ||
                        commandLine.Action == CommandLineAction.LoadFromCacheOrInteractivePoll ||
                        commandLine.Action == CommandLineAction.InteractivePoll ||
                        commandLine.Action == CommandLineAction.StartedByCF)
                    {
                        // We only want to do a poll if no store edit dialog is open,
                        // no other dialogs are open, and we are not already doing a 
                        // poll - e.g. if Receiver tells us it is relaunching several 
                        // times in quick succession.
                        if (!ConfigureStores.IsOpen &&
                            Controller.State.DialogsVisible == 0 &&
                            !MainState.SecondaryDialogOpen &&
                            !AuthmanLite.AuthmanLiteController.IsAMLWindowOpen &&
                            (Controller.State.CurrentUiState == UIState.Idle ||
                            Controller.State.CurrentUiState == UIState.StateShowingWorkspace) || Controller.State.CurrentUiState == UIState.ConfigLiveInDesktop)
                        {
                            if (Config.DisablePoll)
                            {
                                Tracer.Misc.Trace("Poll requested but suppresed by config");
                            }
                            else
                            {
                                // The refresh continues with the remaining commands itself
                                nextResult = false;

                                // Trigger a poll AND display any resource messages, e.g. updates
                                CredUIMode mode;
                                UserIntent intent;
                                // Poll and PeriodicPoll refresh with no credential prompts as
                                // RefreshPoll. The interactive variants allow non-critical prompts
                                // as RefreshAfterLaunch. StartedByCF then overrides to the
                                // non-prompting poll settings.
                                if (commandLine.Action == CommandLineAction.Poll ||
                                    commandLine.Action == CommandLineAction.PeriodicPoll)
                                {
                                    mode = CredUIMode.Disallow;
                                    intent = UserIntent.RefreshPoll;

                                }
                                else
                                {
                                    mode = CredUIMode.AllowNonCritical;
                                    intent = UserIntent.RefreshAfterLaunch;
                                }
                                if (commandLine.Action == CommandLineAction.StartedByCF)
                                {
                                    mode = CredUIMode.Disallow;
                                    intent = UserIntent.RefreshPoll;
                                }

                                RefreshMode network;
                                // LoadFromCacheOrInteractivePoll does one network load,
                                // PeriodicPoll does two network loads in random order, and all
                                // others reload providers from the network.
                                if (commandLine.Action == CommandLineAction.LoadFromCacheOrInteractivePoll)
                                {
                                    network = RefreshMode.OneNetworkLoad;
                                }
                                else if (commandLine.Action == CommandLineAction.PeriodicPoll)
                                {
                                    network = RefreshMode.TwoNetworkLoadsRandomOrder;
                                }
                                else
                                {
                                    network = RefreshMode.NetworkReloadProviders;
                                }

                                Action nextCommand = () =>
                                    {
                                        // Next() moves the command line on to its next action. The
                                        // recursive call then processes it with a fresh loop.
                                        commandLine.Next();        // Go through next iteration of the loop - Some installations pass multiple commands at once
                                        ProcessCommandLine(commandLine);
                                    };

                                // Configure any configurable stores before doing refresh
                                // If stores are Pending, these are first time stores. 
                                if (Controller.State.Providers.Where(p => p.StoreConfigurationStatus == StoreConfigurationStatus.Pending && p.Enabled).Count() > 0)
                                {
                                    foreach (var p in Controller.State.Providers)
                                    {
                                        // In no-prompt mode, providers with an AG URL are skipped
                                        // entirely, because refreshing them would ask for
                                        // credentials.
                                        if (!((mode == CredUIMode.Disallow) && RegistryProviderConfig.IsAGUrl(p.ConfigURL)))
                                        {
                                            if (p.StoreConfigurationStatus == StoreConfigurationStatus.Pending && p.Enabled == true)
                                            {
                                                Tracer.Misc.Trace("Configuring the store before doing requested refresh");
                                                AccountConfigController.ConfigureNewAccountWithoutUI(p.ConfigURL, false, "", "false");
                                                p.StoreConfigurationStatus = StoreConfigurationStatus.InProgress;
                                                p.OnSuccessfulStoreDiscovery += (s, e) =>
                                                {
                                                    Tracer.Misc.Trace("Post configuring the store : doing requested refresh");
                                                    RefreshConfiguredStore(commandLine, mode, network, intent, nextCommand, p);
                                                };
                                            }
                                            else
                                            {
                                                RefreshConfiguredStore(commandLine, mode, network, intent, nextCommand, p);
                                            }
                                        }
                                        else
                                        {
                                            Tracer.Misc.Trace("cred ui mode:disallow and isAgUrl true, skipping refresh of AG store as it will prompt for auth ");
                                        }
                                    }
                                }
                                else
                                {
                                    // With no pending stores, a single refresh covers all
                                    // providers, because providerToRefresh is left null.
                                    RefreshConfiguredStore(commandLine, mode, network, intent, nextCommand);
                                }
                            }
                        }
                    }
                    else if (commandLine.Action == CommandLineAction.ReconnectAtLogon)
                    {
                        // Nothing to do at reconnect-at-logon. The loop simply moves on to the
                        // next action.
                        refreshedTheUI = false;
                    }
                    else if (commandLine.Action == CommandLineAction.EnumerateConfigMgrApplications)
                    {
                        Controller.QueueConfigMgrApplicationEnumeration();
                        refreshedTheUI = true;
                    }
                    else if (commandLine.Action == CommandLineAction.InstallConfigMgrApplications)
                    {
                        Controller.QueueConfigMgrApplicationsInstall();
                        refreshedTheUI = true;
                    }
                    else if (commandLine.Action == CommandLineAction.UninstallConfigMgrApplications)
                    {
                        Controller.QueueConfigMgrApplicationsUninstall();
                        refreshedTheUI = true;
                    }
                    else if (commandLine.Action == CommandLineAction.Logon)
                    {
                        StringBuilder currentStoreServiceRecord = new StringBuilder(256);
                        // Fills a 256-character buffer with the receiver's primary store service
                        // record. If it matches the current provider and the picker shows a cloud
                        // account, the logon is treated as coming from the cloud flow and only the
                        // UI switches.
                        Helper.Receiver.GetPrimaryStore(currentStoreServiceRecord, 256);
                        if (ResourcePicker != null && ResourcePicker.WebRoot != null && ResourcePicker.WebRoot.isCloudAccount() &&
                            currentStoreServiceRecord.ToString() == Controller.State.CurrentProvider.ServiceRecordId)
                        {
                            // In this case, a CloudFlow is trigerred/completed from the Catalog Presentation page itself and
                            // Receiver plugin sends "SRStateChange-Connecting" and "Logon" commands 
                            // We should not initiate a CRED UI requested login again.
                            ResourcePicker.switchToUIForCloud();
                        }
                        else
                        {
                            // The user has logged on: launch any outstanding jobs, including those applying to non-preloaded applications
                            Controller.LogOn(false, false);
                        }
                        return true;
                    }
                    else if (commandLine.Action == CommandLineAction.FastConnectLogon)
                    {
                        if (Config.EnableFastConnectTransitionAPI)
                        {
                            Tracer.Controller.Trace("Abbreviated login (fast connect transitional API)");
                            Controller.FastConnectTransitionalLogon();
                        }
                        else
                        {
                            StringBuilder currentStoreServiceRecord = new StringBuilder(256);
                            Helper.Receiver.GetPrimaryStore(currentStoreServiceRecord, 256);
                            if (ResourcePicker != null && ResourcePicker.WebRoot != null && ResourcePicker.WebRoot.isCloudAccount() &&
                                currentStoreServiceRecord.ToString() == Controller.State.CurrentProvider.ServiceRecordId)
                            {
                                // In this case, a CloudFlow is trigerred/completed from the Catalog Presentation page itself and
                                // Receiver plugin sends "SRStateChange-Connecting" and "Logon" commands 
                                // We should not initiate a CRED UI requested login again.
                                ResourcePicker.switchToUIForCloud();
                            }
                            else
                            {
                                // The picker counts as waiting for sign-in only when its web view
                                // shows the signed-out or error view.
                                bool isAppPickerActive = ResourcePicker != null && ResourcePicker.WebRoot != null 
                                    && (ResourcePicker.WebRoot.CurrentView == BaseClassLibrary.View.SignedOutView 
                                    || ResourcePicker.WebRoot.CurrentView == BaseClassLibrary.View.ErrorView);

                                if (Config.ShowSignInPageOnLogOff && isAppPickerActive && (Controller.State.CurrentProvider != null)
                                    && (currentStoreServiceRecord != null) && ((currentStoreServiceRecord.ToString() == Controller.State.CurrentProvider.ServiceRecordId))
                                    && !ResourcePicker.WebRoot.isCloudAccount())
                                {
                                    // If signInMessage is wrongpassword-no-refubtns , it lands SignInRefreshButtons.hdml page irrespective of the config setting.
                                    // Showing SignInPageView if signout was called once we come back from locked state.
                                    ResourcePicker.WebRoot.SwitchtoUIOnFastConnectLogin = true;
                                    // Before invokingLogon need sure that lastrefresh status is not set to Failure, otherwise webpage loads SignInRefreshButtons.hdml
                                    Controller.State.CurrentProvider.LastRefreshStatus = LastRefreshStatus.Preserved;
                                    Controller.SafeWpfDispatcherInvoke(() =>
                                    {
                                        ResourcePicker.WebRoot.CurrentView = BaseClassLibrary.View.SignInPageView;
                                    });
                                    Tracer.Controller.Trace("Invoking flow for fastconnect login when config ShowSignInPageforLogOff is true and current view is signinpage or error");
                                    // The second argument is true only on this sign-in-page path.
                                    // Every other logon here passes false.
                                    Controller.LogOn(false, true);
                                }
                                else
                                {
                                    Controller.LogOn(false, false);
                                }
                            }
                        }
                        return true;
                    }
                    else if (commandLine.Action == CommandLineAction.Logoff)
                    {
                        using (Tracer.Controller.Block("Do Logoff"))
                        {
                            // When the same command line also carries -logoffSessions, one
                            // combined call logs off both. Setting logoffSessionsExecuted marks
                            // that half as done, and both flags are reset when the loop ends
                            // normally.
                            if (commandLine.moreArgs.Contains("-logoffSessions"))
                            {
                                // if both logoff & logoffSessions was sent by receiver means new receiver is there , use new method with flags
                                Program.logoffSessionsExecuted = true;
                                Tracer.Controller.Trace("Both logoff and logoffSessions found inside logoffcheck. Calling LogoffsessionsAndLogoff, setting logoffSessionsExecuted also = true");
                                Action onLoggedOff = () =>
                                {
                                    // Show the 'are you signed out' page
                                    ShowSignInIfRequired();
                                };
                                Controller.LogoffSessionsAndLogoff(onLoggedOff);
                            }
                            else
                                Controller.InitiateLogOff(false, Guid.NewGuid().ToString());
                        }
                    }
                    else if (commandLine.Action == CommandLineAction.LogoffSessions)
                    {
                        using (Tracer.Controller.Block("Do LogoffSessions"))
                        {
                            // The mirror case for LogoffSessions carrying -logoff. logoffExecuted
                            // records that the logoff half has been done.
                            if (commandLine.moreArgs.Contains("-logoff"))
                            {
                                Program.logoffExecuted = true; // so that when we invoke logoff again from commandline in the code, block will be executed
                                Action onLoggedOff = () =>
                                {
                                    // Show the 'are you signed out' page
                                    ShowSignInIfRequired();
                                };
                                Controller.LogoffSessionsAndLogoff(onLoggedOff);
                                Tracer.Controller.Trace("Both logoff and logoffSessions found inside logoffSessionscheck. Calling LogoffsessionsAndLogoff, setting logoffExecuted also = true");
                            }
                            else
                                // Remove all external sessions when this call comes runtime 
                                Controller.LogOffSessions(false);
                        }
                    }
                    else if (commandLine.Action == CommandLineAction.ClearAuthState) // Should be double logoff
                    {
                        // Credentials are flushed on every provider, passing false, before the
                        // controller clears its own auth state.
                        Tracer.Misc.Trace("Clearing AuthManager and AML state.");
                        // Avoid using self service AuthManager API, because we need to address the call to the authtoken specific store, and accept currently invalid tokens 
                        foreach (var storeconfg in ResourceUtils.GetProviders(MainState, false))
                        {
                            storeconfg.FlushCredentials(false);
                        }
                        Controller.ClearAuthState();
                        refreshedTheUI = true;
                    }
                    else if (commandLine.Action == CommandLineAction.Signal)
                    {
                        Controller.AddSignalToQueue();
                    }
                    else
                    {
                        if (commandLine.Action == CommandLineAction.LogoffNetwork) // Should be double logoff
                        {
                            Controller.SetNetworkLoggedOff();
                            return true;
                        }
                        if (commandLine.Action == CommandLineAction.Launch)
                        {
                            // LaunchApp blocks until the controller has loaded, so it runs on the
                            // thread pool and the message loop is not held up.
                            ThreadPool.QueueUserWorkItem(_ =>
                            {
                                LaunchApp(commandLine.moreArgs);
                            });
                            return true;
                        }
                        if (commandLine.Action == CommandLineAction.LaunchResource)
                        {
                            ThreadPool.QueueUserWorkItem(_ =>
                            {
                                LaunchResource(commandLine.moreArgs);
                            });
                            return true;
                        }
                        if (commandLine.Action == CommandLineAction.RefreshAndLaunch)
                        {
                            // Needs at least one argument: moreArgs[0] names the resource, and an
                            // empty array throws here. The launch waits for a network reload of
                            // commandLine.providersToRefresh on the high-priority job queue.
                            var resourceLaunchCmd = new string[] { "-launch", "-name", commandLine.moreArgs[0] };

                            Action resourceLaunchAction = () =>
                            {
                                ThreadPool.QueueUserWorkItem(_ =>
                                {
                                    LaunchApp(resourceLaunchCmd);
                                });
                            };

                            // The job key includes the resource name, for example
                            // "RefreshResourcesForProviderAndLaunchApp-Notepad".
                            BackgroundJobList.Instance.AddToHighPriorityQueue("RefreshResourcesForProviderAndLaunchApp-" + commandLine.moreArgs[0], () =>
                                {
                                    Controller.RefreshInCurrentThread(
                                        RefreshMode.NetworkReloadProviders,
                                        true,
                                        resourceLaunchAction,
                                        commandLine.providersToRefresh,
                                        UserIntent.RefreshAfterLaunch);
                                });
                            return true;
                        }
                        else if (commandLine.Action == CommandLineAction.LaunchEdgeInspect)
                        {
                            // LaunchEdgeInspect:Launched from breadcrumb widget to open App picker and edge://inspect page
                            MakeWebUIReady();
                            Task.Run(()=> ResourcePicker?.OpenWindow("edge://inspect", "{height:800, width:800}", "1"));
                            return true;
                        }
                        else if (commandLine.Action == CommandLineAction.SilentLaunch && Config.LaunchSelfServiceOnStartup)
                        {
                            // SilentLaunch : Lauched In order to login silently when No store exists and No cloud accounts as part of Fast Connect logon
                            if (Controller.IsNoStorePresent() || (Controller.State.CurrentProvider == null) || Controller.State.CurrentProvider.IsCloudAccount().GetValueOrDefault())
                            {
                                isSilentLaunch = true;
                                AuthmanLiteController.GetInstance().IsSilentLoginInProgress = true;
                                ShowAppPickerWindow(UserRequestedWindow.Hidden);
                            }
                            return true;
                        }
                    }
                    // Advances only when no poll took over the continuation. Next() returning
                    // false ends the loop.
                    if (nextResult)
                        nextResult = commandLine.Next();
                }
            } while (nextResult);
            // Reached only when the loop ends normally. The early returns above leave both flags
            // unchanged.
            Tracer.Misc.Trace("Resetting logoffExecuted and logoffSessionsExecuted flags");
            Program.logoffSessionsExecuted = false;
            Program.logoffExecuted = false;

            return refreshedTheUI;
        }

        /// <summary>
        /// For an InteractivePoll with no stores, the store window opens and no refresh starts, so
        /// nextCommand is not called and later actions don't run. Otherwise an interactive poll
        /// outside live-in-desktop mode uses the user-requested refresh, and everything else uses
        /// Refresh with the computed settings.
        /// </summary>
        private void  RefreshConfiguredStore(CommandLine commandLine, CredUIMode mode, RefreshMode network, UserIntent intent, Action nextCommand, IProvider providerToRefresh = null)
        {
            Tracer.Misc.Trace($"RefreshConfiguredStores : cmdline {commandLine} ; mode : {mode} ; network : {network} ; intent : {intent} : providerToRefresh : {providerToRefresh}");
            bool noStores = false;
            // showConfigWindow is false here, so the no-stores check itself starts no account
            // flow. ShowDialogs then repeats the check with the flow enabled.
            if (commandLine.Action == CommandLineAction.InteractivePoll && ShowNoStoresMessage(UserRequestedWindow.Store, false))
            {
                noStores = true;
                ShowDialogs(UserRequestedWindow.Store);
            }
            if (!noStores)
            {
                if (commandLine.Action == CommandLineAction.InteractivePoll && !Config.LiveInDesktopMode)
                {
                    // During the duplicate launch scenario we do the whole shebang: local load,
                    // background sync (cached) and polling, etc.  Otherwise the silent launch
                    // during logon only does the (local) bit.
                    Controller.UserRequestedRefreshStart(providerToRefresh, nextCommand);
                }
                else
                {
                    Controller.Refresh(network, mode, nextCommand, intent, providerToRefresh);
                }
            }
        }

        /// <summary>
        /// Restores the picker to a visible, activated window when the start-menu action closes.
        /// Without a picker nothing happens.
        /// </summary>
        private void CloseWidgetMode(JObject jObject)
        {
            Tracer.Misc.Trace("Closing Widget mode window opened for startmenu action");
            if (ResourcePicker != null)
            {
                ResourcePicker.SetWindowVisibility(
                                new BaseClassLibrary.WindowVisibilityState
                                {
                                    IsOnScreen = true,
                                    ShouldActivate = true
                                });
            }
        }

        // Used to make app picker web UI ready prior to coding a task to render a view 
        private void MakeWebUIReady()
        {
            // Closing keeps ShowDialogs quiet while the view is prepared. A loaded web UI is just
            // shown and marked as workspace, otherwise the picker is opened on My Apps, which sets
            // Closing again.
            Controller.SetUIState(UIState.Closing);
            if (ResourcePicker != null && ResourcePicker.WebRoot != null && ResourcePicker.WebRoot.IsLoaded)
            {
                ResourcePicker.SetWindowVisibility(
                                new BaseClassLibrary.WindowVisibilityState
                                {
                                    IsOnScreen = true
                                });
                Controller.SetUIState(UIState.StateShowingWorkspace);
            }
            else
            {
                ShowAppPickerWindow(UserRequestedWindow.MyApps);
            }
        }

        /// <summary>
        /// Hides the form again right after the Shown event.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            // This Avoid showing the SSP as above task bar ,when it gets cliked by mistake
            this.Visible = false;
        }

        public void LogOff()
        {
            // Unlike the Logoff command path, which passes false, this asks the user first. Each
            // call gets a new GUID as its callback id.
            Controller.InitiateLogOff(promptUser: true, callbackId: Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Waits for the controller to finish loading. If no resources are known and "-reg" is not
        /// among the args, it refreshes once from the network and launches from the refresh
        /// callback. Otherwise it launches straight away. Exceptions are logged, not rethrown,
        /// because this runs on the thread pool.
        /// </summary>
        private static void LaunchApp(string[] args)
        {
            try
            {
                Controller.WaitUntilLoaded();
                if (!Array.Exists(args, arg => arg == "-reg" ))
                {

                    if (Controller.State.Resources.Count == 0)
                    {
                        Tracer.Launch.Trace("Resources not populated,call refresh and launch app");

                        Controller.Refresh(RefreshMode.OneNetworkLoad, CredUIMode.AllowNonCritical, () =>
                        {
                            Controller.Launch(args);
                        }, UserIntent.RefreshPoll, null);
                        return;
                    }
                }
                Controller.Launch(args);
            }
            catch (Exception e)
            {
                Tracer.Launch.Error(e, "Exception while launching applications using command line");
            }
        }

        /// <summary>
        /// Expects args[1] to be the store id and the rest after the first two to be the launch
        /// arguments, with the resource id third. For example ["x","s1","a","b","r9"] targets store
        /// s1 and launches ["a","b","r9"] with RID "r9".
        /// </summary>
        private static void LaunchResource(string[] args)
        {
            try
            {
                // Find the store that is being targeted for the launch: arg[1] should always specify this
                var storeconfg = Controller.State.Providers.FirstOrDefault(p => p.ID == args[1]);
                Tracer.Launch.Trace("Launching Resource for store: " + args[1]);
                Controller.WaitUntilLoaded();
                var newargs = args.Skip(2).Take(args.Length - 2).ToArray();
                // First check that the app exists: this check targets system restart cases, where store was cached but not resource
                if (Controller.State.Resources.FirstOrDefault(r => r.RID == newargs[2]) == null)
                {
                    // If not, force load store resources, then launch
                    Tracer.Launch.Trace("Resources not populated,call refresh and launch app");

                    Controller.Refresh(RefreshMode.OneNetworkLoad, CredUIMode.AllowNonCritical, () =>
                    {
                        Controller.Launch(newargs);
                    },
                    UserIntent.RefreshPoll,
                    storeconfg);
                    return;
                }
                else
                    Controller.Launch(newargs);
            }
            catch (Exception e)
            {
                Tracer.Launch.Error(e, "Exception while launching applications using command line");
            }
        }

        /// <summary>
        /// Runs on a background task from WM_AccountInfo. Earlier account info is cleared before
        /// the new string is parsed. A blank or missing selected account id means nothing is
        /// trusted and no notification is sent.
        /// </summary>
        private void ProcessAccountInfoAndTrust(string accinfo)
        {
            accountInfo.ClearAccountInfo();
            accountInfo.HandleAccountInfo(accinfo);
            //trust the account when auth is successful
            string selectedaccountid = accountInfo.GetSelectedAccountId();
            if (!String.IsNullOrWhiteSpace(selectedaccountid))
            {
                Helper.Receiver.TrustAccount(selectedaccountid, true);
                Helper.Receiver.SendNotificationToClients();
            }
        }

        /// <summary>
        /// Disposes the designer container, which owns the tray icon and its menu, then the form
        /// itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup. It creates the tray icon with its two-item menu, wires the balloon and
        /// menu handlers, starts the form minimized and hooks Load and Shown, which drive OnLoad
        /// and the hide on show.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.quitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            resources.ApplyResources(this.button2, "button2");
            this.button2.Name = "button2";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // notifyIcon1
            // 
            resources.ApplyResources(this.notifyIcon1, "notifyIcon1");
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.BalloonTipClicked += new System.EventHandler(this.notifyIcon1_BalloonTipClicked);
            this.notifyIcon1.BalloonTipClosed += new System.EventHandler(this.notifyIcon1_BalloonTipClosed);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.refreshToolStripMenuItem,
            this.quitToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
            // 
            // refreshToolStripMenuItem
            // 
            this.refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
            resources.ApplyResources(this.refreshToolStripMenuItem, "refreshToolStripMenuItem");
            this.refreshToolStripMenuItem.Click += new System.EventHandler(this.refreshToolStripMenuItem_Click);
            // 
            // quitToolStripMenuItem
            // 
            this.quitToolStripMenuItem.Name = "quitToolStripMenuItem";
            resources.ApplyResources(this.quitToolStripMenuItem, "quitToolStripMenuItem");
            this.quitToolStripMenuItem.Click += new System.EventHandler(this.quitToolStripMenuItem_Click);
            // 
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "MainForm";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.OnLoad);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #region Fields

        // Window messages
        private const int WM_DESTROY = 2;
        /// <summary>
        /// 74 is the standard WM_COPYDATA id, which carries command lines from other instances for
        /// IPC.ProcessMessage.
        /// </summary>
        private const int WM_CopyData = 74;
        /// <summary>
        /// Ids shared with the receiver. Each must match the value the sender posts, or DefWndProc
        /// will not recognise the message.
        /// </summary>
        private const int WM_REGISTERMENU = 1124;
        private const int WM_MENUACTION = 1125;
        private const int WM_BUBBLE = 1126;
        private const int WM_SSPUITYPE_APPRECEIVER = 1127;
        private const int WM_SSPUITYPE_QUICKLAUNCH = 1128;
        private const int WM_ExitApp = 1129;
        private const int WM_UpdateConfig = 1130;
        private const int WM_CANCEL_LAUNCH = 1131;
        private const int WM_ConfigCRStatus = 1137;
        private const int WM_AccountInfo = 1138;
        private const int WM_CertCommonName = 1139;

        // Menu action parameters sent by the Receiver
        private const int param_refresh = 100;
        /// <summary>
        /// Values carried in LParam of WM_MENUACTION, matched by the switch in DefWndProc.
        /// </summary>
        private const int param_show = 101;
        private const int param_edit = 102;
        private const int param_exit = 103;
        private const int param_pause = 104;
        private const int param_resume = 105;
        private const int param_relaunch = 106;

        // Bubble parameters sent by the Receiver
        private const int param_suppress = 0;
        private const int param_open = 1;

        private CommandLine _statup; // the arguments the process was started with
        /// <summary>
        /// False until the first qualifying refresh has triggered the resource check and local
        /// sync. After that, only successful refreshes trigger them.
        /// </summary>
        private bool haveRunSync;
        /// <summary>
        /// Null until CreateAppPickerWindow runs, and set back to null by DisposeResourcePicker, so
        /// most uses check it first or use ?.
        /// </summary>
        private WpfAppPicker ResourcePicker;

        /// <summary>
        /// Reused for every WM_AccountInfo message. ProcessAccountInfoAndTrust clears it before
        /// each parse.
        /// </summary>
        private AccountInfo accountInfo;
        /// <summary>
        /// True only while DeleteOrUpdateLocalResources is showing its dialogs or balloon.
        /// </summary>
        private bool ShowingDialogAfterRefresh;
        private Button button1;
        private Button button2;

        /// <summary>
        /// Non-null while the configure-stores dialog exists. The static ConfigureStores.IsOpen
        /// flag is set and cleared alongside it.
        /// </summary>
        private ConfigureStores configureStoresDialog;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Its Visible flag is the UI-mode state read by UIModeIsAppReceiver.
        /// </summary>
        private NotifyIcon notifyIcon1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem refreshToolStripMenuItem;
        private ToolStripMenuItem quitToolStripMenuItem;
        #endregion

    }
}
