/*
 * Entry point of the store client, running on one STA thread. The static constructor installs the
 * assembly resolver and crash reporting before Main runs. Main wires up crash handlers and
 * tracing, then lets a second instance forward its arguments and quit. The first instance sets up
 * the stores, turns its arguments into a CommandLine for MainForm, and runs the message loop until
 * the form closes. Switches that need the loaded stores are queued through WhenLoaded on pool
 * threads. The public static flags are shared with other code, and Unload is guarded so that
 * CleanExit and the end of Main run it at most once between them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Dazzle.AppMonitor.Control;
using Dazzle.AppMonitor.Helper;
using Dazzle.AppMonitor.PluginInstall;
using Dazzle.DeliveryServicesClient;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using Obrotro.DeliveryServices.Clients.AuthManager;
using SentryCrashReportingHelper;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace Dazzle.AppMonitor
{
    /// <summary>
    /// SelfService.exe: the per-user store client. One instance runs per session; a second start
    /// hands its command line to the running one and ends.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Assigned in Main just before Application.Run, so it is null while the command line is
        /// parsed and during the plug-in updater wait.
        /// </summary>
        public static MainForm mainForm;
        /// <summary>Gateway store URLs the receiver configured; null when there are none.</summary>
        public static List<string> agURL;
        public static ManualResetEvent waitForSRfromReceiver;
        /// <summary>Set by -periodicpoll and -preLaunch: the refreshes they start prompt for no credentials.</summary>
        public static bool AgIgnoreCmdLine;
        /// <summary>
        /// This class only ever sets this flag and isShowAppPickerCommandInProgress to true, when
        /// ProcessCommandLine reads -showmyapps or -showapppicker/-movetocurrentdisplay.
        /// </summary>
        public static bool bIsCmdShowMyApps;
        public static bool isShowAppPickerCommandInProgress;
        /// <summary>
        /// While this or logoffSessionsExecuted is true, ProcessCommandLine passes over -logoff or
        /// -logoffsessions and keeps scanning the later arguments.
        /// </summary>
        public static bool logoffExecuted;
        public static bool logoffSessionsExecuted;
        /// <summary>
        /// True from the moment a reconnect switch is read until the queued reconnect ends,
        /// including when it throws.
        /// </summary>
        public static bool IsReconnectTimerRunning;

        private static SentryCrashReporting sentryCrashReporting;
        /// <summary>
        /// Kept by the first instance for the life of the process and disposed last in Unload.
        /// </summary>
        private static SingleInstanceController singleInstance;
        /// <summary>
        /// 0 until Unload first runs, then 1; it is changed only through Interlocked.Exchange.
        /// </summary>
        private static int unloaded;

        /// <summary>
        /// The assembly resolver and crash reporting are set up before anything else runs (as in
        /// the plug-in).
        /// </summary>
        static Program()
        {
            // Any failure is only traced, so the static constructor can't throw a
            // TypeInitializationException that would make every later use of Program fail.
            try
            {
                // Hooked before the settings calls below, so the assemblies those calls load can
                // already be found through the resolver.
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ConfigUtils.Resolver);
                sentryCrashReporting = new SentryCrashReporting();
                Settings.CtxSettings.GetSettings().Init("", 1u);
                // The reporter object always exists, but it is initialized only when the
                // crash-reporting analytics setting allows it.
                if (Settings.CtxSettings.GetSettings().IsAnalyticsEnabled(Settings.GalretiaSettingsConst.Analytics.CRASH_REPORTING))
                {
                    sentryCrashReporting.InitCrashReporting();
                }
            }
            catch (Exception ex)
            {
                Tracer.Misc.Error("Error occurred during sentry crash reporting initialization: " + ex.ToString());
            }
        }

        [STAThread]
        private static void Main(string[] args)
        {
            // With CatchException mode, UI-thread exceptions reach ThreadException, and other
            // threads reach UnhandledException; both paths end in HandleUnhandledException. The
            // mode must be set before any window is created.
            Application.ThreadException += (s, e) => HandleUnhandledException(e.Exception);
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            AppDomain.CurrentDomain.UnhandledException += (s, e) => HandleUnhandledException(e.ExceptionObject as Exception);

            ConfigUtils.GALRIZOShareConfigSdkInit("");
            Utils.SetThreadCulture();
            TraceModule.Init(Config.AnthemTraceDirectory, "selfservice.conf", "SelfService", args, Config.AutoTrace ? Config.DefaultTracingConfiguration : null);
            Tracer.Misc.Trace("SelfService starting: {0}", string.Join(" ", args));
            // The provider is enabled only when the start returned 0. A nonzero code from either
            // call is traced in hex, and start-up continues either way.
            int aoLog = Dazzle.BaseClassLibrary.AoLogProxy.AoLog.CtxAoLogStart();
            if (aoLog == 0)
            {
                aoLog = Dazzle.BaseClassLibrary.AoLogProxy.AoLog.CtxAoLogEnableProvider(TraceModule.AOLTraceProviderGuid);
            }
            if (aoLog != 0)
            {
                Tracer.Misc.Trace("AoLog start failed with Error {0,8:X8}", aoLog);
            }

            singleInstance = new SingleInstanceController();
            // A later start returns here before any store setup, so it never runs Unload or
            // touches the shared state.
            if (!singleInstance.IsFirstInstance)
            {
                Tracer.Misc.Trace("Another instance runs: hand it the command line");
                IPC.SendMessage(args);
                return;
            }

            FirstRun.OnFirstRun();
            Watchdog.Start();

            // The store client's connection; the provider factories read stores from the registry.
            IAuthManagerConnection authManagerConnection = AuthManager.CreateConnection();
            // The same connection object is given to the provider factory and to Controller.Load,
            // and both factories are registered for ResourceUtils.
            ProviderFactory.InitStaticReference(authManagerConnection);
            CustomPortalProviderFactory.InitStaticReference();
            ResourceUtils.ProviderFactories.Add(ProviderFactory.Static);
            ResourceUtils.ProviderFactories.Add(CustomPortalProviderFactory.Static);
            // Installed before Controller.Load, so continuations that capture the current context
            // come back to this UI thread.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Controller.Load(authManagerConnection);

            // A null result means no known switch was found. For example, a lone "-prelaunch"
            // queues its work and returns null, and CommandLineWithoutSwitch then treats
            // "-prelaunch" as a file with no extension, giving the action None.
            CommandLine commandLine = ProcessCommandLine(args) ?? CommandLineWithoutSwitch(args);

            SSOController.StartSSOPipeListner();
            SSOController.SubscribeToLogoff(new WebControlShareFileLogoffEventListener());
            new CemEnrollmentController(new CemEnrollmentValidator(), new MdmAutoEnrollHelper(), new CemEnrollmentConfirmationDialogProvider()).StartEnrollmentThread();
            // When the update is blocking, this can hold start-up here before MainForm exists.
            WaitForPluginUpdater();

            mainForm = new MainForm(commandLine);
            // Blocks until the main form closes.
            Application.Run(mainForm);
            Tracer.Misc.Trace("Application.Run returned");

            Unload();
            Dazzle.BaseClassLibrary.AoLogProxy.AoLog.CtxAoLogStop();
            // Each argument is quoted again, so ["-ipoll", "a b"] restarts with "-ipoll" "a b".
            // This runs after Unload has disposed the single-instance controller.
            if (Watchdog.ForcedRestart)
            {
                Tracer.Misc.Trace("Restarting after the watchdog stopped the program");
                Process.Start(Application.ExecutablePath, string.Join(" ", args.Select(a => "\"" + a + "\"")));
            }
        }

        /// <summary>
        /// Reads the first switch the program knows and gives its action, with the arguments after
        /// it in moreArgs (for a launch, the arguments from the switch on). Store-browse switches
        /// are carried out here. Null when there is no switch it knows.
        /// </summary>
        public static CommandLine ProcessCommandLine(string[] args)
        {
            // A null args array becomes an empty list. The list is passed by ref to StoreBrowser,
            // which may change it.
            IList<string> list = new List<string>(args ?? new string[0]);
            bool storeBrowse = false;
            // The first switch that returns ends the scan, and unknown arguments are skipped. For
            // ["-prelaunch", "-ipoll"], pre-launch is queued and InteractivePoll is returned.
            for (int i = 0; i < list.Count; i++)
            {
                string arg = list[i];
                // Taken before the switch runs, so it reflects the list and i as they were before
                // StoreBrowser could change them.
                string[] rest = list.Skip(i + 1).ToArray();
                // Matching ignores case, so "-LAUNCH" is treated like "-launch".
                switch (arg.ToLowerInvariant())
                {
                    case "-a":
                    case "-d":
                    case "-q":
                    case "-e":
                    case "-liststore":
                        storeBrowse = true;
                        // StoreBrowser may consume arguments and move i. When it returns None, the
                        // loop goes on from the i it left.
                        CommandLine browse = StoreBrowser.ProcessStoreBrowseCommandLine(ref list, ref i);
                        if (browse.Action != CommandLineAction.None)
                        {
                            return browse;
                        }
                        break;
                    case "-launch":
                        // -q appends "-init -launch -name <app>": a quick launch, not the store-browse save.
                        if (storeBrowse && list[i - 1] != "-init")
                        {
                            return StoreBrowser.ProcessStoreBrowseCommandLine(ref list, ref i);
                        }
                        // Unlike most switches, the switch itself stays in moreArgs: ["-launch",
                        // "-name", "Word"] is passed on whole.
                        return new CommandLine(CommandLineAction.Launch, list.Skip(i).ToArray());
                    case "-jumplistapplaunch":
                    case "-jumplistdesktoplaunch":
                        return new CommandLine(CommandLineAction.LaunchResource, list.Skip(i).ToArray());
                    case "-qlaunch":
                        return new CommandLine(CommandLineAction.RefreshAndLaunch, rest);
                    case "-showapppicker":
                    case "-movetocurrentdisplay":
                        isShowAppPickerCommandInProgress = true;
                        return new CommandLine(CommandLineAction.ShowAppPicker, rest);
                    case "-showmyapps":
                        bIsCmdShowMyApps = true;
                        return new CommandLine(CommandLineAction.ShowAppPicker_AppsTab, rest);
                    case "-toastactivated":
                        return new CommandLine(CommandLineAction.ToastActivated, rest);
                    case "-configurestores":
                        return new CommandLine(CommandLineAction.ShowConfigStores, rest);
                    case "-deletepasswords":
                        return new CommandLine(CommandLineAction.ClearAuthState, rest);
                    case "-exit":
                        return new CommandLine(CommandLineAction.None, rest) { ExplicitExit = true };
                    case "-ipoll":
                        return new CommandLine(CommandLineAction.InteractivePoll, rest);
                    case "-periodicpoll":
                        AgIgnoreCmdLine = true;
                        return new CommandLine(CommandLineAction.PeriodicPoll, rest);
                    case "-logon":
                        return new CommandLine(CommandLineAction.Logon, rest);
                    case "-logoff":
                        // Once logoffExecuted is set, the switch falls through to break and
                        // scanning continues.
                        if (!logoffExecuted)
                        {
                            return new CommandLine(CommandLineAction.Logoff, rest);
                        }
                        break;
                    case "-logoffsessions":
                        if (!logoffSessionsExecuted)
                        {
                            return new CommandLine(CommandLineAction.LogoffSessions, rest);
                        }
                        break;
                    case "-networklogoff":
                        return new CommandLine(CommandLineAction.LogoffNetwork, rest);
                    case "-silent":
                        return new CommandLine(CommandLineAction.SilentLaunch, rest);
                    case "-logonreconnectapps":
                    case "-reconnectappsatstartup":
                        // The reconnect is queued before the command is returned, so it runs
                        // alongside whatever MainForm does with ReconnectAtLogon.
                        StartReconnectTimer();
                        return new CommandLine(CommandLineAction.ReconnectAtLogon, rest);
                    case "-disconnectapps":
                        // These queued switches break instead of returning, so a later switch can
                        // still pick the command, and with no other switch the result is null.
                        WhenLoaded(Controller.QueueDisconnectProvidersSessions);
                        break;
                    case "-prelaunch":
                        AgIgnoreCmdLine = true;
                        WhenLoaded(Controller.ServePreLaunchRequest);
                        break;
                    case "-viewallresources":
                        return new CommandLine(CommandLineAction.ViewAllResources, rest);
                    case "-openrecentfile":
                        return new CommandLine(CommandLineAction.OpenRecentFile, rest);
                    case "-openrecentaction":
                        return new CommandLine(CommandLineAction.OpenRecentAction, rest);
                    case "-edgeinspect":
                        return new CommandLine(CommandLineAction.LaunchEdgeInspect, rest);
                    case "-addaccount":
                        return new CommandLine(CommandLineAction.AddAccount, rest);
                    case "-configurestorethenprocessliveindesktop":
                        return new CommandLine(CommandLineAction.ConfigureStoreThenProcessLiveInDesktop, rest);
                    case "-desktoplockwaitforsr":
                        return new CommandLine(CommandLineAction.DesktopLockWaitforSR, rest);
                    case "-launchdefaultdesktop":
                        WhenLoaded(Controller.LaunchLiveInDesktop);
                        break;
                    case "-launchedfrombrowser":
                        return new CommandLine(CommandLineAction.LaunchedFromBrowser, rest);
                    case "-poll":
                        return new CommandLine(CommandLineAction.Poll, rest);
                    case "-loadfromcacheoripoll":
                        return new CommandLine(CommandLineAction.LoadFromCacheOrInteractivePoll, rest);
                    case "-startedbycf":
                        return new CommandLine(CommandLineAction.StartedByCF, rest);
                    case "-enumerateconfigmgrapps":
                        return new CommandLine(CommandLineAction.EnumerateConfigMgrApplications, rest);
                    case "-installconfigmgrapps":
                        return new CommandLine(CommandLineAction.InstallConfigMgrApplications, rest);
                    case "-uninstallconfigmgrapps":
                        return new CommandLine(CommandLineAction.UninstallConfigMgrApplications, rest);
                    case "-fastconnectlogon":
                        return new CommandLine(CommandLineAction.FastConnectLogon, rest);
                    case "-signal":
                        return new CommandLine(CommandLineAction.Signal, rest);
                }
            }
            // Reached when no switch returned, including when only queued switches were present.
            return null;
        }

        /// <summary>
        /// The command of a start with no switch (first or second instance): none opens the picker; a
        /// file (the client's default file type runs SelfService.exe "%1") opens it searching for the
        /// file's type when DefaultFTAHelper.UseDefaultFTA says the store is to find the app.
        /// </summary>
        public static CommandLine CommandLineWithoutSwitch(string[] args)
        {
            // Only null and empty strings are skipped, so a whitespace-only argument counts as the
            // file.
            string file = (args ?? new string[0]).FirstOrDefault(a => !string.IsNullOrEmpty(a));
            if (file == null)
            {
                return new CommandLine(CommandLineAction.ShowAppPicker);
            }
            string ext = Path.GetExtension(file);
            // UseDefaultFTA is asked only for an existing file with an extension. For example, an
            // existing "C:\\d\\r.pdf" with UseDefaultFTA true opens the picker searching ".pdf";
            // any other case gives None.
            if (File.Exists(file) && ext.Length > 0 && DefaultFTAHelper.UseDefaultFTA(ext, file))
            {
                return new CommandLine(CommandLineAction.ShowAppPicker) { InitialSearch = ext };
            }
            return new CommandLine(CommandLineAction.None);
        }

        /// <summary>
        /// Store-browse -a: the store named args[Count-2] with the URL args[Count-1] (as
        /// StoreBrowser leaves them) is added, configured from the command line.
        /// </summary>
        public static void CreateProvider(IList<string> args, int i)
        {
            // The store is read from the end of the list whatever i is, so fewer than two entries
            // throws ArgumentOutOfRangeException.
            string name = args[args.Count - 2];
            string url = args[args.Count - 1];
            IProvider provider = Controller.AddNewProvider(name, url, null, true, "SSPCLI", "", "", false, false);
            Tracer.StoreBrowse.Trace("StoreBrowse: added {0} {1}: {2}", name, url, provider != null);
            // A null provider means the store wasn't added: the trace then shows False and no
            // refresh is started.
            if (provider != null)
            {
                // Only the new store is refreshed, over the network and without prompting for
                // credentials.
                Controller.RefreshSomeProviders(RefreshMode.Network, CredUIMode.Disallow, null, new List<IProvider> { provider }, UserIntent.ResourceRefreshAfterProviderAdd);
            }
        }

        /// <summary>
        /// Ends the process after the unload steps.
        /// </summary>
        public static void CleanExit()
        {
            Tracer.Misc.Trace("CleanExit");
            // Environment.Exit ends the process, so the steps after Application.Run in Main don't
            // run as well. Exit code 0 separates this path from the crash exit code 1.
            Unload();
            Dazzle.BaseClassLibrary.AoLogProxy.AoLog.CtxAoLogStop();
            Environment.Exit(0);
        }

        /// <summary>
        /// Runs once: the controller's main-thread clean-up, the resource cache, the SSO pipe, the
        /// receiver registration, the state, and the single-instance lock.
        /// </summary>
        private static void Unload()
        {
            // Exchange returns the old value, so only the first caller sees 0 and goes on; a
            // concurrent or later call returns at once.
            if (Interlocked.Exchange(ref unloaded, 1) != 0)
            {
                return;
            }
            Controller.UnLoad();
            Controller.PrepareForCacheResource(false);
            SSOController.StopSSOPipeListner();
            Receiver.UnRegister();
            Controller.DisposeState();
            // Null-conditional because CleanExit may run Unload before Main assigns the
            // controller. It is disposed last, after the controller and state are gone.
            singleInstance?.Dispose();
        }

        /// <summary>
        /// Reconnects the sessions of the stores once the program has loaded them (Windows logon
        /// or start-up); the watchdog does not stop the program meanwhile.
        /// </summary>
        private static void StartReconnectTimer()
        {
            // Set before queuing, so the flag is already true while the store load is still
            // pending.
            IsReconnectTimerRunning = true;
            WhenLoaded(() =>
            {
                try
                {
                    Controller.ReconnectProvidersSessions(false, UserIntent.Logon);
                }
                finally
                {
                    // In finally so the flag is cleared even when the reconnect throws.
                    IsReconnectTimerRunning = false;
                }
            });
        }

        /// <summary>
        /// Each call takes a pool thread that blocks until the controller has loaded, and the
        /// action then runs on that thread, not the UI thread. An exception stays in the task
        /// nobody awaits and doesn't reach HandleUnhandledException.
        /// </summary>
        private static void WhenLoaded(Action action)
        {
            Task.Run(() =>
            {
                Controller.WaitUntilLoaded();
                action();
            });
        }

        /// <summary>
        /// When the plug-in update runs at start-up, the program waits (or, when it does not block,
        /// listens in the background) for the updater to connect.
        /// </summary>
        private static void WaitForPluginUpdater()
        {
            try
            {
                bool blocking;
                // Nothing happens unless an auto-update is needed. The blocking flag decides
                // whether this thread or a pool thread waits.
                if (new AppConfigSettings(new Settings.CtxSettingsStub()).NecessaryToRunAutoUpdate(out blocking))
                {
                    var ipc = new HangOnUIIpc();
                    if (blocking)
                    {
                        ipc.WaitForUpdaterToConnect();
                    }
                    else
                    {
                        Task.Run(() => ipc.WaitForUpdaterToConnect());
                    }
                }
            }
            catch (Exception e)
            {
                // A failed check is only traced, and start-up goes on to create MainForm.
                Tracer.Misc.Error(e, "Plug-in update check failed");
            }
        }

        /// <summary>
        /// Logs the exception and ends the process with exit code 1.
        /// </summary>
        private static void HandleUnhandledException(Exception exception)
        {
            try
            {
                // ExceptionObject may not be an Exception, so the cast above can give null.
                // Logging is then skipped, but the process still exits.
                if (exception != null)
                {
                    Log.Write(EventLogEntryType.Error, CommonResource.LogMsgUnexpectedExit, exception.Message, exception.StackTrace);
                    Tracer.Misc.CallCompletedWithError(exception, "Crash");
                    SentryCrashReporting.CaptureExceptionWithScope(exception, exception.ToString());
                }
            }
            finally
            {
                // In finally, so the process ends with code 1 even when logging or crash capture
                // throws.
                Environment.Exit(1);
            }
        }
    }
}
