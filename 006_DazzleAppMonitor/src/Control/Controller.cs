/*
 * Decides how a resource is started and then starts it. It first turns away resources that are
 * unsubscribed, revoked or not allowed for connection. It hands resources whose package is not
 * installed or needs sync to the download continuation. It then takes the first argument as the
 * launch action. When Config.VpreferSwitch is on and the cloud is online, it tries a local start
 * of the resource's path, or of a launcher found through IsAppvPackagePublished and
 * GetAppLauncherPath, with the command line built by CmdLineArgSubstitute and every path checked
 * by PathValidation before StartProcess. Otherwise "-launch" goes to the launcher program or the
 * standalone browser, and an existing file path is started directly. Exceptions raised inside the
 * try block are logged rather than passed to the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Runtime.InteropServices;

using System.Security.Principal;

using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Security.Cryptography;
using Dazzle.Logger;
using Microsoft.Win32;
using PreLaunch;


namespace Dazzle.AppMonitor.Control {
    public static partial class Controller
    {
        #region Private control static methods

        /// <summary>
        /// args[0] is the launch action, either "-launch" or a file path, and the remaining entries
        /// are passed on. checkForDownload turns on the install-status check. strJasonLaunchParam
        /// is only forwarded to Launcher.Program.Launch, and iconUrl is only used to fetch the icon
        /// for the new launch experience.
        /// </summary>
        private static void Launch(IList<string> args, Dazzle.Model.IResource resource, bool checkForDownload, string strJasonLaunchParam = "", string iconUrl = null)
        {
            // A new id is made on every call and handed to Launcher.Program.Launch, so this trace
            // line can be matched with that launcher's records for the same launch.
            var strTransactionIdForLaunch = Guid.NewGuid().ToString();
            Tracer.Misc.Trace("TransactionId for resource launch: {0}", strTransactionIdForLaunch);

            try
            {
                // Only a DeliveryServicesClient provider has its inactivity timer reset. For any
                // other provider type the cast yields null and the reset is skipped.
                Dazzle.DeliveryServicesClient.Provider wp = resource.Provider as Dazzle.DeliveryServicesClient.Provider;
                if (wp != null)
                {
                    wp.ResetInactivityTimer();
                }

            if (wp != null && wp.GetTokenServiceUrl(false) != null) { }


                    // Unless the config allows unsubscribed launches, a non-prelaunch resource
                    // that is not logically subscribed is dropped with only an error trace. No
                    // dialog is shown, and IsLaunching is left as it was.
                    if (!Config.SupportUnsubscribedICALaunch && resource != null && !Dazzle.Model.SubscriptionStateUtils.IsLogicallySubscribed(resource.State) && !resource.IsPreLaunchResource)
                    {
                        Tracer.Launch.Error("Suppress attempt to launch unsubscribed app {0}", resource.FriendlyName);
                        return;
                    }

                    if (resource != null && !resource.IsPreLaunchResource)
                    {
                        Tracer.Launch.AOLogImportantStartEnd("Launch: Launch request is for a normal resource: {0}", Dazzle.Logger.TraceModule.MaskData(resource.FriendlyName));
                    // IsLaunching is cleared before the dialog appears. Pressing OK unsubscribes
                    // the resource. Either answer ends the launch, so a revoked resource is never
                    // started.
                    if (resource.ServerState == Dazzle.Model.ServerSubscriptionState.Revoked)
                        {
                            resource.IsLaunching = false;
                            bool clickedOK = false;
                            // clickedOK is assigned inside the dispatcher lambda and read once
                            // this call has returned.
                            SafeWpfDispatcherInvoke(() =>
                                                        {
                                                            clickedOK = (Dazzle.CustomMessageBox.MessageBoxProvider.Show(string.Format(CommonResource.Launch_AppIsRevoked_WillRemove, resource.FriendlyName), System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation) == MessageBoxResult.OK);
                                                        });
                            if (clickedOK)
                            {
                                Unsubscribe(resource);
                            }

                            return;
                        }

                        // A connection the PassthroughHelper does not allow gets a warning box.
                        // IsLaunching is reset inside the same dispatcher call, after the box is
                        // closed.
                        if (!State.PassthroughHelper.IsConnectionToResourceAllowed(resource))
                        {
                            SafeWpfDispatcherInvoke(() =>
                            {
                                Dazzle.CustomMessageBox.MessageBoxProvider.Show(
                                    String.Format(CommonResource.LaunchCurrentDesktop, resource.FriendlyName),
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                                resource.IsLaunching = false;
                            }
                            );
                            return;
                        }
                        // IsLaunching is set only after both refusal paths above, so a refused
                        // launch never marks the resource as launching.
                        resource.IsLaunching = true;

                        // errorType stays UNKNOWN_ERROR unless the registry holds a download error
                        // whose text names a ProgressErrorType member, in any letter case. Text
                        // that does not parse is traced and also leaves the default.
                        Dazzle.Model.ProgressErrorType errorType = Dazzle.Model.ProgressErrorType.UNKNOWN_ERROR;
                        if (resource.LocalRegistryKey != null)
                        {
                            string errorTypeString = Dazzle.Install.Env.Installer.GetDownloadError_ByReg(resource.LocalRegistryKey);
                            if (!String.IsNullOrEmpty(errorTypeString))
                            {
                                try
                                {
                                    errorType = (Dazzle.Model.ProgressErrorType)Enum.Parse(typeof(Dazzle.Model.ProgressErrorType), errorTypeString, true);
                                    Tracer.Rade.Trace("ErrorType = '{0}'", errorTypeString);
                                }
                                catch (Exception)
                                {
                                    Tracer.Rade.Trace("Failed to load error type from string '{0}'", errorTypeString);
                                }
                            }
                        }

                        // The download check runs only when no earlier download error was parsed.
                        // NotInstalled or NeedsSync sends the launch to
                        // ContinueLaunchAfterDownload and returns here. Any other package status
                        // falls through to the normal launch below.
                        if (checkForDownload && errorType == Dazzle.Model.ProgressErrorType.UNKNOWN_ERROR)
                        {
                            Dazzle.Model.PackageStatus packageOperationStatusForLaunch =
                                _downloader.GetPackageStatusForLaunch(resource);
                            if (packageOperationStatusForLaunch == Dazzle.Model.PackageStatus.NotInstalled
                                || packageOperationStatusForLaunch
                                == Dazzle.Model.PackageStatus.NeedsSync)
                            {
                                State.StartOverrideAllowUIPrompts();

                                // Known problem: (see CACXR-11810) User subscribes an app during which XD server busy and is slow to return product list XML
                                // But now the user launches the app before subscription has completed. The app is gracefully handled by the subscription
                                // logic. But we want to handle it gracefully, a bit better. So do refresh.
                                // 
                                // However, a refresh can have a long wait-time. So, we do it only for the special scenario above
                                // ie launch happened before subscription has completed only.
                                // If we initiate a refresh AFTER download and then initiate a purge, we'd have a circular path - Download->Refresh->Purge->Download->Refresh->...
                                if (resource is Dazzle.ResourceProvider.LocalResource)
                                {
                                    // Only the RID is captured. After the refresh, the callback
                                    // uses whatever resource State holds for that RID rather than
                                    // the object passed in.
                                    var strResourceRid = resource.RID;

                                    Action onAfterRefresh = () =>
                                    {
                                        ContinueLaunchAfterDownload(State.GetResourceById(strResourceRid), args, packageOperationStatusForLaunch);
                                    };

                                    // This refreshes just this resource's provider, with quiet
                                    // credential UI, and the launch continues in the callback.
                                    RefreshSomeProviders(Dazzle.Model.RefreshMode.SingleSoft, Dazzle.Model.CredUIMode.Quiet, onAfterRefresh,
                                        new List<Dazzle.Model.IProvider> { resource.Provider },
                                        Dazzle.Model.UserIntent.DirectUserInteracted);
                                }
                                else
                                {
                                    // Resources that are not LocalResource skip the refresh and go
                                    // on to the download continuation at once.
                                    ContinueLaunchAfterDownload(resource, args, packageOperationStatusForLaunch);
                                }
                                return;
                            }
                        }
                    }
                    else if (resource != null && resource.IsPreLaunchResource)
                    {
                        Tracer.Launch.Trace("Launch: Launch request is for a prelaunch resource: {0}", resource.FriendlyName);
                    }

                    // A read-only list is copied before RemoveAt, so the caller's list is never
                    // changed. Example: ["-launch","-cmdline","C:\\d\\f.txt"] gives launchAction
                    // "-launch" and args ["-cmdline","C:\\d\\f.txt"]. A null or empty list falls
                    // straight to the critical "no method" trace.
                    if (args != null && args.Count > 0)
                    {
                        string launchAction = args[0];
                        bool launchSuccess = false;
                        if (args.IsReadOnly)
                            args = new List<string>(args);
                        args.RemoveAt(0);

                        // launchSuccess becomes true only when StartProcess returns without
                        // throwing on the local path. A false value lets a "-launch" action fall
                        // back to the normal launcher further down.
                        if (Config.VpreferSwitch)
                        {
                            if (!IsCloudOffline())
                            {
                                Tracer.Launch.Trace("Launch: vPrefer data for resoruce {0}:, applimit: {1}, path: {2}, commandLine: {3}, workingDirectory: {4}, vprefer: {5}", resource.FriendlyName, resource.AppLimit, resource.Path, resource.CommandLineArgument, resource.WorkingDirectory, resource.VPrefer);

                                // Missing user info ends the launch here. Only a delayed clear of
                                // the launch state is scheduled, and neither the normal launcher
                                // nor a file start is tried.
                                if (resource.Provider.GetUserInfo(true) == null)
                                {
                                    Tracer.Web.Trace("Launch: Vprefer User Info is null");
                                    Dazzle.ResourceProvider.ResourceUtils.ClearLaunchAfterDelay(resource, State.Dispatcher.DispatcherObject, TimeSpan.FromSeconds(2));
                                    return;
                                }
                                Tracer.Web.Trace("Launch: Vprefer User Info is not null");
                                // A vPrefer resource with no path gets a full, blocking refresh of
                                // its provider and a user-name refresh. The resource is then
                                // fetched again by RID from State.Resources. The delayed clear is
                                // scheduled on the object from before the refresh.
                                if (resource.VPrefer)
                                {
                                    if (resource.Path == null || resource.Path.Length <= 0)
                                    {
                                        Tracer.Web.Trace("Launch: App is having Vprefer as : {0} and Path is empty", resource.VPrefer);
                                        List<Dazzle.Model.IProvider> providers = new List<Dazzle.Model.IProvider>();
                                        providers.Add(resource.Provider);
                                        var resourceRid = resource.RID;
                                        if (providers != null)
                                        {
                                            RefreshInCurrentThread(Dazzle.Model.RefreshMode.Full, true, null, providers,
                                             Dazzle.Model.UserIntent.Background);
                                            RefreshUserName(resource.Provider);
                                            Dazzle.ResourceProvider.ResourceUtils.ClearLaunchAfterDelay(resource, State.Dispatcher.DispatcherObject, TimeSpan.FromSeconds(2));
                                            resource = State.Resources.FirstOrDefault(r => r.RID == resourceRid);
                                        }
                                    }
                                }

                                // VPrefer is checked again because resource may now be the
                                // refreshed object.
                                if (resource.VPrefer)
                                {
                                    bool isAppvPublished = false;
                                    // Slot 0 is the main candidate path. Slot 1 is an alternative
                                    // that only ResolvePathForVprefer fills; otherwise it stays
                                    // null and fails PathValidation.
                                    string[] filePath = new string[2];
                                    Tracer.Launch.Trace("Resource path: {0}", resource.Path);
                                    if (resource.CommandLineArgument != null && resource.CommandLineArgument.Length > 0)
                                    {
                                        // When IsAppvPackagePublished matches the command line,
                                        // the path is swapped for the file GetAppLauncherPath
                                        // finds. That method may also return the unchanged path,
                                        // or null after a registry exception.
                                        isAppvPublished = IsAppvPackagePublished(resource.CommandLineArgument);
                                    }
                                    if (isAppvPublished)
                                    {
                                        Tracer.Launch.Trace("This app has been published from this VDA");
                                        filePath[0] = GetAppLauncherPath(resource.Path);
                                    }
                                    else
                                    {
                                        Tracer.Launch.Trace("This app is not published from this VDA");
                                        filePath[0] = resource.Path;
                                    }
                                    Tracer.Launch.Trace("Final path: {0}", filePath[0]);
                                    // A path beginning with '%' is handed to
                                    // ResolvePathForVprefer, whose array replaces both slots.
                                    if (filePath[0] != null && filePath[0].Length > 0 && filePath[0].StartsWith("%"))
                                    {
                                        Tracer.Launch.Trace("UnResolved path {0}", resource.Path);
                                        filePath = ResolvePathForVprefer(resource.Path);
                                        Tracer.Launch.Trace("Resolved path {0}", filePath);
                                    }
                                    // Example: "\"C:\\Apps\\x.exe\"" becomes C:\Apps\x.exe once
                                    // the quotes are trimmed and the path is made full.
                                    if (filePath[0] != null && filePath[0].Length > 0)
                                    {
                                        filePath[0] = filePath[0].Trim(new char[] { '"' }); //Trim double quotes                                       
                                        filePath[0] = Path.GetFullPath(filePath[0]); //Normalize Path
                                    }

                                    if (filePath[1] != null && filePath[1].Length > 0)
                                    {
                                        filePath[1] = filePath[1].Trim(new char[] { '"' }); //Trim double quotes                                       
                                        filePath[1] = Path.GetFullPath(filePath[1]); //Normalize Path
                                    }

                                    bool fileExist = false;
                                    bool ispackageExist = false;
                                    string appPath = "";
                                    //Validate Path (check variables and rootpath. does .exe exists)
                                    if (PathValidation(filePath[0]) && File.Exists(filePath[0]))
                                    {
                                        fileExist = true;
                                        appPath = filePath[0];
                                    }
                                    else if (PathValidation(filePath[1]) && File.Exists(filePath[1]))
                                    {
                                        ispackageExist = true;
                                        appPath = filePath[1];
                                    }

                                    // A passing PathValidation rules out an empty string, so
                                    // appPath is non-empty whenever either flag is set.
                                    if ((fileExist || ispackageExist) && appPath.Length > 0)
                                    {
                                        try
                                        {

                                            string appCommandLine = resource.CommandLineArgument;
                                            bool isFtaArgs = false;
                                            // For a template containing %*, the entry after
                                            // "-cmdline" is the file to insert. Example: args
                                            // ["-cmdline","C:\\d\\f.txt"] gives cmdLineArg
                                            // "C:\\d\\f.txt". When "-cmdline" is the last entry
                                            // the loop stops, nothing is inserted, and isFtaArgs
                                            // stays false.
                                            if (resource.CommandLineArgument != null && resource.CommandLineArgument.Contains("%*"))
                                            {
                                                Tracer.Launch.Trace("FTA Enabled Command line arguments are coming");
                                                for (int i = 0; i < args.Count; i++)
                                                {
                                                    if (args[i] == "-cmdline")
                                                    {
                                                        Tracer.Launch.Trace("Found -cmdline parameter");
                                                        if ((i + 1) >= args.Count)
                                                        {
                                                            break;
                                                        }
                                                        string cmdLineArg = args[i + 1];
                                                        isFtaArgs = true;
                                                        CmdLineArgSubstitute(resource.CommandLineArgument, cmdLineArg, ref appCommandLine);
                                                        break;
                                                    }
                                                }
                                            }
                                            // The flag is set before the start and is reset only
                                            // by the Win32Exception handler below. Any other
                                            // exception type leaves Launch through the outer
                                            // catch.
                                            resource.IsLocalLaunchSuccessfull = true;
                                            //vPrefer support

                                            if (resource.AppLimit != null && resource.AppLimit.ToLower().Equals("true"))
                                            {
                                                Tracer.Launch.Trace("Launch: AppLimit is true");
                                            }
                                            else
                                            {
                                                Tracer.Launch.Trace("Launch: AppLimit is false");
                                            }
                                            Tracer.Launch.Trace("Launch: launching resource from location : {0}, with command line argument: {1}", resource.Path, appCommandLine);
                                            // With no FTA insertion, the placeholder is stripped
                                            // instead. Example: template "/x %*" finds '%' at
                                            // index 3, takes Substring(0, 2), and leaves "/x".
                                            if (resource.CommandLineArgument != null && resource.CommandLineArgument.Length > 0 && !isFtaArgs)
                                            {
                                                CmdLineArgSubstitute(resource.CommandLineArgument, null, ref appCommandLine);
                                            }
                                            StartProcess(appPath, appCommandLine, resource.WorkingDirectory);
                                            launchSuccess = true;
                                        }
                                        catch (Win32Exception win32Ex)
                                        {
                                            resource.IsLocalLaunchSuccessfull = false;
                                            Tracer.Launch.Error("The application launch failed with an error code: {0} which we cannot handle, error message:: {1}",
                                                win32Ex.NativeErrorCode, win32Ex.Message);
                                        }
                                        // These steps run whether StartProcess succeeded or threw
                                        // a Win32Exception. The method then returns without trying
                                        // the normal launcher.
                                        Dazzle.ResourceProvider.ResourceUtils.ClearLaunchAfterDelay(resource, State.Dispatcher.DispatcherObject, TimeSpan.FromSeconds(2.0));

                                        if (resource != null && resource.IsPreLaunchResource)
                                        {
                                            Tracer.Launch.Trace("Controller::Launch The resource has been launched successfully");
                                            PreLaunchConfig.SetPreLaunchExecutedState("Prelaunch_" + resource.RID);
                                        }
                                        return;
                                    }
                                    else
                                    {
                                        // The flag is cleared, and because launchSuccess stays
                                        // false, a "-launch" action goes on to the normal launch
                                        // below.
                                        resource.IsLocalLaunchSuccessfull = false;
                                        Tracer.Launch.Trace("Launch: unable locate the file for  launch: {0}", resource.Path);
                                    }
                                }
                                else
                                {
                                    Tracer.Launch.Trace("Launch: VPrefer is disabled for this resource");
                                }
                            }
                            else
                            {
                                Tracer.Launch.Trace("Launch: Ignoring VPrefer settings as Cloud is in offline mode");
                            }
                        }

                        // This path is reached when vPrefer is off, the cloud is offline, vPrefer
                        // is disabled for the resource, or the local start failed.
                        if (launchAction.Equals("-launch") && !launchSuccess)
                        {
                            Tracer.Controller.Trace("Launch: Vprefer is not enabled , launching normally");

                            Dazzle.Launcher.Program.ReconnectAction reconnectAction = null;
                            Action afterRelaunchAction = null;
                            Action<Dazzle.Model.IProvider> logOffAction = null;
                            // Reconnect handling needs workspace control support, the
                            // WhenToReconnectOnLaunch bit set in the mode flags (tested by
                            // masking), and a resource that did not come from the web cache.
                            if (Config.SupportWorkspaceControl && (Config.WorkspaceControlReconnectMode & WhenToReconnectEnum.WhenToReconnectOnLaunch) == WhenToReconnectEnum.WhenToReconnectOnLaunch && !resource.IsFromWebCache)
                            {
                                Dazzle.Model.IProvider reconnectedProvider = null;

                                // workspace control should ignore file type association launches (CAWS-14462)
                                if ((new ListCheck(input => {
                                    // A launch counts as an FTA launch when the second-to-last
                                    // argument is "-cmdline" or any argument is "-file". Example:
                                    // ["-cmdline","C:\\f.txt"] has Count 2 and input[0] is
                                    // "-cmdline", so it returns true and no reconnect or log-off
                                    // action is built.
                                    if (input.Count >= 2 && input[input.Count - 2] == "-cmdline") {
                                        return true;
                                    }
                                    foreach (var obj in input) {
                                        if (obj == "-file") {
                                            return true;
                                        }
                                    }
                                    return false; })
                                ).Invoke(args))
                                {
                                    Tracer.Controller.Trace("FTA launch, no need WSC reconnect procedure, {0}, {1}", args.Count, string.Join(",", args.ToArray()));
                                }
                                else
                                {
                                    // The lambda stores the provider it is given in
                                    // reconnectedProvider, which is shared with
                                    // afterRelaunchAction. The later reconnect therefore targets
                                    // the provider used here.
                                    reconnectAction = (store, internalName, Show, UpdateLaunchBox) =>
                                    {
                                        reconnectedProvider = store;
                                        return ReconnectProvidersSessionsPriorToLaunch(store, internalName, Show, UpdateLaunchBox);
                                    };
                                    // The provider passed in is ignored, and a log-off starts with
                                    // a fresh id.
                                    logOffAction = store => InitiateLogOff(true, Guid.NewGuid().ToString());
                                }
                                // afterRelaunchAction is built even for FTA launches. In that case
                                // no reconnect lambda exists, so reconnectedProvider stays null
                                // when it runs.
                                if (Config.ReconnectAllProvidersOnLaunch)
                                {
                                    afterRelaunchAction = () =>
                                    {
                                        ReconnectProvidersSessionsAfterLaunch(reconnectedProvider);
                                    };
                                }
                            }

                            // The icon is fetched only for the new launch experience. A given
                            // iconUrl is fetched as a .png; otherwise the icon comes from the
                            // resource. Any error leaves an empty string and the launch goes on.
                            var icon = string.Empty;
                            if (Config.IsNewLaunchExpEnabled)
                            {
                                try
                                {
                                    icon = (iconUrl!=null)?IconUtility.GetIcon(iconUrl, ".png"):IconUtility.GetIconFromResource(resource, false);
                                }
                                catch (Exception e)
                                {
                                    icon = string.Empty;
                                    Tracer.Controller.Error("Exception in Fetching the Icon- " + e.ToString());
                                }
                            }

                            var isPrelaunchResource_Temp = resource != null && resource.IsPreLaunchResource;
                            var storebrowseUrl = string.Empty;
                            // The match is case-insensitive and can be anywhere in the remaining
                            // args. launchAction is then passed as storebrowseUrl.
                            if (args.Contains("storebrowse", StringComparer.OrdinalIgnoreCase))
                            {
                                storebrowseUrl = launchAction;
                            }

                            // Succeeded is the default. The browser branch changes it only when
                            // the browser reports Failure.
                            var launchStatus = Dazzle.Launcher.Program.LaunchStatus.Succeeded;

                            // start CEB if ICA file is for it
                            if (resource.RID != null && resource.RID.Contains("00000000-0000-0000-0000-9.Workspace.Browser"))
                            {
                                Tracer.Launch.Trace("Launching CEB - launched from start menu shortcuts");

                                // launch CEB standalone
                                Dazzle.BrowserLauncher.LaunchStatus ceb_launchStatus = Dazzle.BrowserLauncher.CtxBrowserHelper.LaunchBrowserInStandaloneMode();

                                // record ceb launch status to server
                                if (ceb_launchStatus == Dazzle.BrowserLauncher.LaunchStatus.LaunchedWithEnterpriseBrowser
                                    || ceb_launchStatus == Dazzle.BrowserLauncher.LaunchStatus.LaunchedWithAlreadyRunningEnterpriseBrowser)
                                {
                                    // The record call runs on a thread-pool thread, so the launch
                                    // path does not wait for the server.
                                    System.Threading.ThreadPool.QueueUserWorkItem(_ =>
                                    {
                                        SendRecordLaunchUrlToServer(resource);
                                    });
                                }

                                // report the launch as failed when the identity no longer validates
                                if (ceb_launchStatus == Dazzle.BrowserLauncher.LaunchStatus.Failure)
                                {
                                    launchStatus = Dazzle.Launcher.Program.LaunchStatus.Failed;
                                }
                            }
                            else
                            {
                                launchStatus = Dazzle.Launcher.Program.Launch(State, args, isPrelaunchResource_Temp,
                                                            resource, reconnectAction, afterRelaunchAction, logOffAction,
                                                            strTransactionIdForLaunch, strJasonLaunchParam, IsCloudOffline(), icon, storebrowseUrl);
                            }

                            // The resource is removed locally and processing continues with the
                            // checks below.
                            if (launchStatus == Dazzle.Launcher.Program.LaunchStatus.FailedRemoveResource)
                            {
                                UnsubscribeLocally(resource);
                            }

                            // An auth protocol error notifies the current provider and raises
                            // OnAuthProtocolError. The return skips the connection-status refresh
                            // and the prelaunch record.
                            if (launchStatus == Dazzle.Launcher.Program.LaunchStatus.AuthProtocolError)
                            {
                                Tracer.Launch.Trace("Auth Protocol occur. Switching to error view.");
                                getCurrentProvider().NotifyAboutAuthDomainChange(true);
                                OnAuthProtocolError?.Invoke();
                                return;
                            }

                            // A successful launch of a disabled or removed resource triggers a
                            // provider refresh. Every other outcome queues a connection-status
                            // refresh under the shared "ConnectionStatusAfterLaunch" key in the
                            // low-priority queue.
                            if (launchStatus == Dazzle.Launcher.Program.LaunchStatus.Succeeded && resource != null
                                && (Dazzle.Model.SubscriptionStateUtils.IsDisabled(resource.State)
                                    || Dazzle.Model.SubscriptionStateUtils.IsRemovedFromProvider(resource.State)))
                            {
                                PerformProviderRefresh(new List<Dazzle.Model.IProvider> { resource.Provider }, null);
                            }
                            else
                            {
                                _backgroundJobList.AddToLowPriorityQueueOrReorder("ConnectionStatusAfterLaunch",
                                    () => _connStatusMonitor.RefreshConnectionStatus(resource.Provider));
                            }

                            // The prelaunch executed state is recorded here only on Succeeded,
                            // keyed as "Prelaunch_" plus the RID.
                            if (launchStatus == Dazzle.Launcher.Program.LaunchStatus.Succeeded && resource != null && resource.IsPreLaunchResource)
                            {
                                //setPrelaunchresource state as true when white listed app is launched
                                Tracer.Launch.Trace("Controller::The prelaunch resource has been launched successfully");
                                PreLaunchConfig.SetPreLaunchExecutedState("Prelaunch_" + resource.RID);
                            }
                            return;
                        }
                        // Start Process
                        if (File.Exists(launchAction))
                        {
                            // extraArgs is built from every remaining argument, starting at index
                            // 0.
                            var extraArgs = Utils.ToArgList(args, 0);
                         
                            string AppArgs = null;
                            try
                            {

                                // ResolveFinalPath gives the target to run and, through AppArgs,
                                // any arguments stored with it. Stored arguments replace extraArgs
                                // rather than adding to them.
                                var resolvedPath = ResolveFinalPath(launchAction, out AppArgs);
                                Tracer.Launch.Trace("The resolved path of the shortcut is: {0},otherargs : {1},appargs:{2}", resolvedPath, extraArgs, AppArgs);

                                if (AppArgs == null)
                                {
                                    Tracer.Launch.Trace("appargs:null");
                                    // appargs not specified in shortcut so take extraargs
                                    StartProcess(resolvedPath, extraArgs, null);
                                }else
                                {
                                    Tracer.Launch.Trace("appargs:{0}", AppArgs);
                                    // appargs specified in shortcut so take appargs discard extraargs
                                    StartProcess(resolvedPath, AppArgs, null);
                                }
                            }
                            catch (FileNotFoundException)
                            {
                                // When the target cannot be resolved, launchAction itself is
                                // started with extraArgs.
                                StartProcess(launchAction, extraArgs, null);
                            }
                            catch (Win32Exception ex)
                            {
                                if (ex.NativeErrorCode == 193)//win32 error code for a file that is not a valid Win32 application.
                                {
                                    StartProcess(launchAction, extraArgs, null);
                                }
                                else
                                {
                                    Tracer.Launch.Error("The application launch failed with an error code: {0} which we cannot handle, error message: {1}",
                                                        ex.NativeErrorCode, ex.Message);
                                    // Other Win32 errors are rethrown and end up in the outer
                                    // catch of Launch.
                                    throw;
                                }
                            }
                 

                            // This path waits 5 seconds before clearing the launch state, against
                            // 2 seconds on the vPrefer path.
                            Dazzle.ResourceProvider.ResourceUtils.ClearLaunchAfterDelay(resource, State.Dispatcher.DispatcherObject, TimeSpan.FromSeconds(5.0));

                            if (resource != null && resource.IsPreLaunchResource)
                            {
                                Tracer.Launch.Trace("Controller::Launch The resource has been launched successfully");
                                PreLaunchConfig.SetPreLaunchExecutedState("Prelaunch_" + resource.RID);
                            }
                            return;
                        }
                    }
                    // This is reached when args is empty, or when the action is neither "-launch"
                    // nor an existing file.
                    Tracer.Launch.AOLogCriticalError("Unable to launch (no method) {0}", resource);
          
            }
            catch (Exception ex)
            {
                // Exceptions stop here, so callers always see a normal return. IsLaunching is not
                // reset on this path.
                Tracer.Launch.Error(ex, "Error during launch of {0}", resource);
            }
        }
        /// <summary>
        /// A command line containing %* is cut to the text before its first space. Example: "pkg-id
        /// \"%*\"" becomes "pkg-id". The result is true when any entry of the
        /// ApplicationStartDetails multi-string value, under the policy key in the 64-bit HKLM
        /// view, contains that text. A missing key gives false. A missing or non-array value throws
        /// inside the try and also gives false.
        /// </summary>
        public static bool IsAppvPackagePublished(string appCommandlineArg)
        {
            if (appCommandlineArg.Contains("\"%*\"") || appCommandlineArg.Contains("%*"))
            {
                Tracer.Launch.Trace("FTA arguements are there in cmd line");
                var arr = appCommandlineArg.Split(' ');
                appCommandlineArg = arr[0].TrimEnd();
            }
            try
            {
                RegistryKey pKeyAppV5Mode = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                pKeyAppV5Mode = pKeyAppV5Mode.OpenSubKey("SOFTWARE\\Policies\\Obrotro\\AppLibrary");

                if (pKeyAppV5Mode != null)
                {
                    string[] ApplicationStartDetails = (string[])pKeyAppV5Mode.GetValue("ApplicationStartDetails");
                    // The subkey is closed after its value is read, because the search below only
                    // needs the array.
                    pKeyAppV5Mode.Close();
                    if (Array.Exists(ApplicationStartDetails, element => element.Contains(appCommandlineArg)))
                    {
                        return true;
                    }
                }
                else
                {
                    Tracer.Launch.Trace("Application is not published from this VDA");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Tracer.Launch.Trace("ApplicationStartDetails key not exist: {0} ", ex);
                return false;
            }
            return false;
        }


        /// <summary>
        /// InstallDir is read from the agent key in the 64-bit HKLM view, or from the default
        /// LocalMachine view when that key is absent. A registry exception returns null. Example:
        /// appvPath "tool.exe" returns the first matching file under the install folder, and no
        /// match returns "tool.exe" unchanged.
        /// </summary>
        public static string GetAppLauncherPath(string appvPath)
        {
            Tracer.Launch.Trace("Get path for CtxAppVLauncher.exe");

            string appLauncherPath = string.Empty;
            RegistryKey rkey = null;
            try
            {
                rkey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                rkey = rkey.OpenSubKey("SOFTWARE\\Obrotro\\Obrotro Virtual Desktop Agent");
                if (rkey != null)
                {
                    appLauncherPath = rkey.GetValue("InstallDir")?.ToString();
                    Tracer.Launch.Trace("Key is not null in HKLM for 64 bit app: {0}", appLauncherPath);
                    rkey.Close();
                }
                else
                {
                    RegistryKey rkey64 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Obrotro\\Obrotro Virtual Desktop Agent");
                    if (rkey64 != null)
                    {
                        appLauncherPath = rkey64.GetValue("InstallDir")?.ToString();
                        Tracer.Launch.Trace("Key is not null in HKLM: {0}", appLauncherPath);
                        rkey64.Close();
                    }

                }
            }
            catch (Exception ex)
            {
                Tracer.Launch.Trace("Exception : {0}", ex);
                return null;
            }
            
            try
            {
                // When no InstallDir was found, the value is empty or null, so the search root is
                // only the appended folder name, rooted on the current drive.
                appLauncherPath += "\\Virtual Desktop Agent";
                // appvPath is used as a file-name search pattern across every subfolder. A missing
                // folder throws and returns appvPath.
                string[] files = Directory.GetFiles(appLauncherPath, appvPath, SearchOption.AllDirectories);
                if (files.Length > 0)
                {
                    Tracer.Launch.Trace("APP-V launcher installpath - {0}", files[0]);
                    return files[0];
                }
                else
                {
                    return appvPath;
                }
            }
            catch (Exception ex)
            {
                Tracer.Launch.Trace("ctxAppVLauncher installpath not found- {0}", ex);
                return appvPath;
            }
        }

        /// <summary>
        /// The placeholder is the first '%' and the run of '*' after it. Example with cmdLineArg
        /// "C:\\d\\f.txt" and template "\"%*\"": '%' is at index 1 and next stops at 3. The text
        /// before index 0 is empty, so the result is " \"C:\\d\\f.txt" followed by the trailing
        /// "\"". With no '%', or with '%' at index 0, appCommandLine keeps its incoming value.
        /// </summary>
        public static void CmdLineArgSubstitute(string commandLineArgument,string cmdLineArg, ref string appCommandLine)
        {
            int percentSign = commandLineArgument.IndexOf("%");
            if (percentSign > 0)
            {
                int next = percentSign + 1;
                while ((next < commandLineArgument.Length) && (commandLineArgument[next] == '*'))
                {
                    next++;
                }
                string first = commandLineArgument.Substring(percentSign, (next - percentSign));
                bool isValid = true;
                // ValidateFTA runs only for a placeholder that is exactly %*. It may rewrite
                // cmdLineArg to a full path. A %** placeholder takes the argument as given.
                if (first.Equals("%*") && cmdLineArg != null)
                {
                    isValid = ValidateFTA(ref cmdLineArg);
                }
                if (isValid || first.Equals("%**"))
                {
                    // The character right before '%' is dropped along with the placeholder. In "/x
                    // %*" that is the space, leaving "/x".
                    appCommandLine = commandLineArgument.Substring(0, (percentSign - 1));
                    if (cmdLineArg != null)
                    {
                        appCommandLine += " \"" + cmdLineArg;
                        if (next < commandLineArgument.Length)
                            appCommandLine += commandLineArgument.Substring(next);
                    }
                }
            }
            // A command line that is only the placeholder is cleared. Example: template "%*" has
            // '%' at index 0, so it skips substitution and is emptied here.
            if(appCommandLine.Equals("%*") || appCommandLine.Equals("\"%*\""))
            {
                appCommandLine = "";
            }
            Tracer.Launch.Trace("Final appCommandLine arg is:: {0} ", appCommandLine);
        }

        /// <summary>
        /// The ref argument is replaced with its full path even when validation then fails. A name
        /// is rejected when it has no extension or an empty base name, or when the part before the
        /// first dot equals a ReservedFilenames entry (case-sensitive). Example: "a.b.txt" has base
        /// name "a.b", and "a" is the part compared.
        /// </summary>
        private static bool ValidateFTA(ref string ftaArg)
        {
            //Make sure We use Absolute Path instead of Relative Path.
            try
            {
                ftaArg = Path.GetFullPath(ftaArg);

                string ftaFilename = Path.GetFileNameWithoutExtension(ftaArg);
                if (!Path.HasExtension(ftaArg) || String.IsNullOrEmpty(ftaFilename))
                {
                    Tracer.Launch.Error("Controller::ValidateFTA file name is not valid {0}", ftaFilename);
                    return false;
                }
                int length = ftaFilename.Contains(".") ? ftaFilename.IndexOf(".") : ftaFilename.Length;
                foreach (string reserved in ReservedFilenames)
                {
                    if (ftaFilename.Substring(0, length).Equals(reserved))
                    {
                        Tracer.Launch.Error("Controller::ValidateFTA file name is not valid {0}", ftaFilename);
                        return false;
                    }
                }

            }
            catch (Exception ex)
            {
                Tracer.Launch.Error("Controller::ValidateFTA file path/name: {0} validation exception : {1}", ftaArg, ex.Message);
                return false;
            }

            return true;
        }
        /// <summary>
        /// The working directory comes from the argument only when it passes PathValidation;
        /// otherwise the folder of path is used. Example: "C:\\Apps\\x.exe" runs in "C:\\Apps". A
        /// path without a backslash makes Substring throw, and that exception is logged and
        /// rethrown like any start failure.
        /// </summary>
        private static void StartProcess(string path, string args, string workingDirectory)
        {
            // validate workingDirectory before launch, if the customer mis-configured it, 
            // we can use app's own directory as workingDirectory
            try
            {
                ProcessStartInfo pstrInfo = new ProcessStartInfo(path, args);

                if (PathValidation(workingDirectory))
                {
                    pstrInfo.WorkingDirectory = workingDirectory;
                }
                else
                {
                    string filepath = path.Substring(0, path.LastIndexOf('\\'));
                    pstrInfo.WorkingDirectory = filepath;
                    Tracer.Launch.Trace("Working Directory is {0}", filepath);
                }

                Process.Start(pstrInfo);

            }catch(Exception ex)
            {
                Tracer.Launch.Error(ex ,"startprocess Error is {0}", ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Null or empty input gives false. The invalid-character, rooted, network and install-path
        /// checks each only clear bIsValid, so every applicable check runs, except that a Uri parse
        /// failure returns at once. An exception from IsPathRooted is only traced.
        /// </summary>
        private static bool PathValidation(string strPath)
        {
            bool bIsValid = true;
            Tracer.Launch.Trace("validating launch path {0}", strPath);
            if (strPath != null && strPath.Length > 0)
            {
                // Check for Invalid chars
                Tracer.Launch.Trace("Checking for invalid character");
                char[] invalidChars = Path.GetInvalidPathChars();
                for (int i = 0; i < invalidChars.Length; i++)
                {
                    if (strPath.Contains(invalidChars[i]))
                    {
                        bIsValid = false;
                    }
                }

                

                // Check for root path
                try
                {
                    Tracer.Launch.Trace("Checking Path is rooted or not");
                    if (!Path.IsPathRooted(strPath))
                    {
                        Tracer.Launch.Trace("Path is not rooted");
                        bIsValid = false;
                    }
                }
                catch (Exception e)
                {
                    Tracer.Launch.Trace("Invalid string for checking Root Path. {0}", e.Message);
                }

                //Check for Netwrok Path
                if (Config.AllowApps == 2)
                {
                    Tracer.Launch.Trace("Checking for Network Path");
                    try
                    {
                        Uri path = new Uri(strPath);
                        if (String.IsNullOrEmpty(path.Host))
                        {
                            Tracer.Launch.Trace("This is not a netwrok path");
                            bIsValid = false;
                        }

                    }
                    catch (Exception exception)
                    {
                        Tracer.Launch.Trace("Inavalid string for checking network path: {0}", exception.Message);
                        bIsValid = false;
                        return bIsValid;
                    }
                }
                //Security: Do not allow launch outside the path
                if (Config.AllowApps == 0)
                {
                    Tracer.Launch.Trace("Checking Path is installation path or not");
                    if (!ValidateProcessPath(strPath))
                    {
                        Tracer.Launch.Trace("Path is not installation path");
                        bIsValid = false;
                    }
                }

            }
            else
            {
                Tracer.Launch.Trace("Path string in null or invalid");
                bIsValid = false;
            }
            return bIsValid;
        }
        #endregion
    }
}
