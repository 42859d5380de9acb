/*
 * Implements the hidden window that Receiver drives through custom window messages and that starts
 * the main program (Config.AppPickerProg) with a command-line switch for each request. On load it
 * subscribes to session and power events and starts two timers. A daily thread-pool timer launches
 * prelaunch, and a UI timer does the periodic app poll, first after a random delay and then at
 * RefreshInterval. It may also start the main program once, depending on startup and first-run
 * settings. DefWndProc maps each message id, and each menu command id carried in LParam, to one
 * launch or to a shutdown path. Receiver registration happens in the bool constructor and again
 * when Receiver restarts.
 */
using Dazzle;
using Dazzle.AppMonitor.Helper;
using Dazzle.Logger;
using PreLaunch;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DazzlePlugin
{
    public class ARForm : Form
    {
        /// <summary>
        /// One day in seconds. It is both the prelaunch period and the fallback delay when no start
        /// time is scheduled.
        /// </summary>
        public const int PRELAUNCH_DAY_INTERVAL = 86400;

        /// <summary>
        /// Window message ids that Receiver sends to this form's handle, all handled in DefWndProc.
        /// </summary>
        private const int WM_REGISTER_MENU = 1124;
        private const int WM_COMMAND_MSG = 1125;
        private const int WM_IGNORED = 1126;
        private const int WM_APP_EXIT = 1127;
        private const int WM_APP_START = 1128;
        private const int WM_EXITAPP = 1129;
        private const int WM_MERCHANDISING_CONFIG_UPDATED = 1130;
        private const int WM_CANCEL_LAUNCH = 1131;
        private const int WM_LOGON = 1133;
        private const int WM_LOGOFF = 1134;
        private const int WM_NETWORK_STATE_CHANGE_LOGOFF = 1135;
        private const int WM_DISCONNECT_SESSIONS = 1136;

        /// <summary>
        /// Menu command ids carried in the LParam of WM_COMMAND_MSG.
        /// </summary>
        private const int COMMAND_CONFIGURE_DAZZLE = 100;
        private const int COMMAND_CONFIGURE_STORE = 102;
        private const int COMMAND_EXIT_APP = 103;
        private const int COMMAND_DELETE_SAVED_PASSWORDS = 106;
        private const int COMMAND_POLL = 107;

        /// <summary>
        /// A Windows Forms timer, so its ticks run on the UI thread.
        /// </summary>
        private System.Windows.Forms.Timer RefreshTimer;

        /// <summary>
        /// A threading timer, so PreLaunchTimerTick runs on a thread-pool thread, not the UI
        /// thread.
        /// </summary>
        private System.Threading.Timer PrelaunchTimer;
        private IContainer components;

        /// <summary>
        /// This constructor does not register with Receiver, so Receiver does not send messages to
        /// this form.
        /// </summary>
        public ARForm()
        {
            InitializeComponent();
        }

        public ARForm(bool ignored)
        {
            InitializeComponent();
            // Reading Handle forces the window handle to be created, so Receiver can be given a
            // valid window before the form is shown. The bool argument is not used.
            Receiver.Register(Handle, false, true, true);
        }

        protected override bool ShowWithoutActivation
        {
            // The form never takes focus from the user's active window when shown.
            get { return true; }
        }

        /// <summary>
        /// Static, so the silent-auth logon launch in DefWndProc happens at most once per process.
        /// </summary>
        private static bool IsLaunched { get; set; }

        private void OnLoad(object sender, EventArgs e)
        {
            try
            {
                // A thread name can only be set once, so it is set only when unset.
                if (Thread.CurrentThread.Name == null)
                    Thread.CurrentThread.Name = "main";
                Tracer.UI.Trace("OnLoad");

                if (WindowState == FormWindowState.Minimized)
                    Hide();

                // Register for the windows session events, e.g. session lock/unlock
                RegisterForSystemEvents();

                // Clears the executed flags before the schedule is computed, so every prelaunch
                // entry is due again in this logon.
                PreLaunchConfig.ResetAllPreLaunchExecutedState();
                // Start timer for Prelaunch
                PrelaunchTimer = new System.Threading.Timer(PreLaunchTimerTick, null, TimeSpan.FromSeconds(32767), TimeSpan.FromSeconds(PRELAUNCH_DAY_INTERVAL));
                // The due time passed to the constructor is replaced at once by this Change. With
                // a start time of 3600 the first tick comes after an hour; without one, after a
                // day.
                double preLaunchStartTime;
                PrelaunchTimer.Change(PreLaunchConfig.ProcessPreLaunchStuff(out preLaunchStartTime)
                    ? TimeSpan.FromSeconds(preLaunchStartTime)
                    : TimeSpan.FromSeconds(PRELAUNCH_DAY_INTERVAL), TimeSpan.FromSeconds(PRELAUNCH_DAY_INTERVAL));

                RefreshTimer = new System.Windows.Forms.Timer();
                int refreshTimeInterval;
                // When both bounds are set, the first poll is spread at random between them. With
                // min 60000 and max 300000 ms, Next(240000) gives a delay from 60000 to 299999 ms.
                if (Config.InitialRefreshIntervalMax.TotalMilliseconds != 0 && Config.InitialRefreshIntervalMin.TotalMilliseconds != 0)
                    refreshTimeInterval = (int)Config.InitialRefreshIntervalMin.TotalMilliseconds + new Random().Next((int)(Config.InitialRefreshIntervalMax.TotalMilliseconds - Config.InitialRefreshIntervalMin.TotalMilliseconds));
                else
                    refreshTimeInterval = (int)Config.RefreshInterval.TotalMilliseconds;

                // An interval below 1 ms makes the setter throw, so a zero RefreshInterval falls
                // back to the default.
                SetRefreshTimerInterval(refreshTimeInterval);
                RefreshTimer.Tick += RefreshTimerTick;

                RefreshTimer.Start();

                // When this is set, nothing is launched here. Otherwise the main program starts,
                // or on first run it is started with -exit only if no store was configured at
                // install.
                if (Config.LaunchSelfServiceOnStartup == false)
                {
                    if (Config.SuppressOpenOnNoApps == false)
                    {
                        RunMainProgram();
                    }
                    else
                    {
                        var record = new DazzleUsageRecord(new Dazzle.BaseClassLibrary.Registry.LiveRegistry());
                        if (record.IsFirstRun)
                        {
                            if (!CheckIfStoreConfiguredAfterInstall())
                                RunMainProgramAndExitIt();
                            else
                                Tracer.Misc.Trace("Store has already been configured, do not exit SelfService so that enumerating procedure can be continued.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.UI.Error(ex, "Exception in OnLoad");
            }
        }

        private void RefreshTimerTick(object sender, EventArgs e)
        {
            // periodic poll whether local apps have changed or not
            TimerPoll();
            // After the first, randomized tick, every later poll uses the plain RefreshInterval.
            SetRefreshTimerInterval((int)Config.RefreshInterval.TotalMilliseconds);
        }

        private void SetRefreshTimerInterval(int refreshTimeInterval)
        {
            try
            {
                RefreshTimer.Interval = refreshTimeInterval;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                Tracer.UI.Error(ex, "Exception during assigning refresh timer interval. Setting default refresh interval for the refresh timer.");
                // Both the timer and the config value are reset, so later ticks do not hit the
                // same error again.
                RefreshTimer.Interval = (int)Config.DefaultRefreshInterval.TotalMilliseconds;
                Config.RefreshInterval = Config.DefaultRefreshInterval;
            }
        }

        private void PreLaunchTimerTick(object sender)
        {
            double preLaunchStartTime = 0.0;
            // Reschedules before launching. A returned start time is counted from one day ahead,
            // so 3600 gives 90000 seconds. The period stays one day.
            PrelaunchTimer.Change(PreLaunchConfig.ProcessPreLaunchStuff(out preLaunchStartTime)
                ? TimeSpan.FromSeconds(preLaunchStartTime+PRELAUNCH_DAY_INTERVAL)
                : TimeSpan.FromSeconds(PRELAUNCH_DAY_INTERVAL), TimeSpan.FromSeconds(PRELAUNCH_DAY_INTERVAL));

            // The schedule still moves on when prelaunch is disabled; only the launch is skipped.
            if (Config.PreLaunchIsEnabled)
            {
                Tracer.Misc.Trace("DazzlePlugin:: SSP Prelaunch key is enabled");
                StartPreLaunchApps();
            }
            else
            {
                Tracer.Misc.Trace("DazzlePlugin:: SSP Prelaunch key is disabled");
            }
        }

        protected override void DefWndProc(ref Message m)
        {
            try
            {
                // Traces only messages in this WM_USER range; other messages are not traced.
                if ((0x400 <= m.Msg) && (m.Msg < 0x432))  // WM_USER <= m.Msg < WM_USER + 50
                    Tracer.Misc.Trace("Got WM {0} {1} {2}", m.Msg, m.LParam, m.WParam);
                if (m.Msg == WM_REGISTER_MENU)
                {
                    Tracer.Misc.Trace("Got Msg from Receiver for registering the menu");
                    // whenever AppReceiver.exe restarts, re-register menu using cached ReceiverMenuOptions.
                    Receiver.RegisterMenu();
                }
                // menu command - LPARAM holds the command id
                else if (m.Msg == WM_COMMAND_MSG)
                {
                    // The command id rides in LParam, not WParam.
                    int command = m.LParam.ToInt32();

                    if (command == COMMAND_CONFIGURE_DAZZLE)
                    {
                        ShowDialogs();
                    }
                    else if (command == COMMAND_CONFIGURE_STORE)
                    {
                        ShowConfigureStoresDialog();
                    }
                    else if (command == COMMAND_DELETE_SAVED_PASSWORDS)
                    {
                        DeletePasswords();
                    }
                    else if (command == COMMAND_EXIT_APP)
                    {
                        Tracer.Misc.Trace("Got WindowMessage Menu->Exit, so close");
                        // Starts the main program with -exit, drops the Receiver link, then closes
                        // this main form, which ends Application.Run in Main.
                        CloseMainProgram();
                        Receiver.UnRegister();
                        Close();
                    }
                    else if (command == COMMAND_POLL)
                    {
                        RefreshApps();
                    }
                    else
                    {
                        Tracer.Controller.Error("Unexpected window message from Receiver param={0}", command);
                    }
                }
                else if (m.Msg == WM_IGNORED)
                {
                    // This message is ignored.
                }
                else if (m.Msg == WM_MERCHANDISING_CONFIG_UPDATED)
                {
                    // LParam is read as a pointer to a Unicode string. A null or empty string is
                    // ignored.
                    string configStr = Marshal.PtrToStringUni(new IntPtr((int)m.LParam));
                    if (!string.IsNullOrEmpty(configStr))
                        ProcessMerchandisingServerConfigUpdate(configStr);
                }
                else if (m.Msg == WM_CANCEL_LAUNCH)
                {
                    UInt32 launchBoxId = (UInt32)(m.LParam.ToInt32());
                    CancelLaunch(launchBoxId);
                }
                else if (m.Msg == WM_APP_EXIT)
                {
                    Tracer.Misc.Trace("Got event - AppReceiver exited");
                    Receiver.UnRegister();
                    TraceModule.Exit();
                    // Ends the process right away, without closing the form, once Receiver has
                    // exited.
                    global::System.Environment.Exit(0);
                }
                else if (m.Msg == WM_APP_START)
                {
                    Tracer.Misc.Trace("Got event - AppReceiver started");
                    // Registers again with the same flags as the bool constructor, since Receiver
                    // has restarted.
                    Receiver.Register(Handle, false, true, true);
                }
                else if (m.Msg == WM_EXITAPP)
                {
                    Tracer.Misc.Trace("Got WindowMessage Recevier.WM_ExitApp, so close");
                    Receiver.UnRegister();
                    Close();
                }
                else if (m.Msg == WM_LOGON)
                {
                    // Receiver has detected a logon event and asked to trigger logon explicitly.
                    LaunchAppPickerWithArg(AppPickerLaunchArg.Logon);
                }
                else if (m.Msg == WM_LOGOFF)
                {
                    // Receiver has detected a logoff event and asked to trigger logoff explicitly.
                    LaunchAppPickerWithArg(AppPickerLaunchArg.Logoff);
                }
                else if (m.Msg == WM_NETWORK_STATE_CHANGE_LOGOFF)
                {
                    // Receiver has detected a network state change and asked to trigger logoff explicitly.
                    LaunchAppPickerWithArg(AppPickerLaunchArg.NetworkLogoff);
                }
                else if (m.Msg == WM_DISCONNECT_SESSIONS)
                {
                    // Receiver has detected a lock or screen saver event and asked to disconnect sessions
                    LaunchAppPickerWithArg(AppPickerLaunchArg.DisconnectSessions);
                }
                else if (Config.EnableSilentAuthForCloudStore &&
                    !Config.SelfServiceMode && !IsLaunched)
                {
                    LaunchAppPickerWithArg(AppPickerLaunchArg.Logon);
                    IsLaunched=true;
                }
            }
            catch (Exception ex)
            {
                Tracer.Misc.Error(ex, "Error procesing window message");
            }

            // Always called, including after a caught exception, so Windows still gets its default
            // handling.
            base.DefWndProc(ref m);
        }

        private void CancelLaunch(uint launchBoxId)
        {
        }

        private void ProcessMerchandisingServerConfigUpdate(string configStr)
        {
        }

        /// <summary>
        /// Static so the static session and power handlers can call it. Like every launcher here,
        /// it starts a new main-program process with one switch.
        /// </summary>
        public static void RequestReconnectSessions()
        {
            String program = Config.AppPickerProg;
            String args = "-reconnectappsatstartup";
            Tracer.Misc.AOLogCriticalInfo("Launch main dazzle to reconnect sessions: {0}, args={1}", program, args);
            Process.Start(program, args);
        }

        public static void RequestDisconnectSessions()
        {
            String program = Config.AppPickerProg;
            String args = "-disconnectapps";
            Tracer.Misc.AOLogCriticalInfo("Launch main dazzle to disconnect sessions: {0}, args={1}", program, args);
            Process.Start(program, args);
        }

        private void ShowConfigureStoresDialog()
        {
            String program = Config.AppPickerProg;
            String args = "-configureStores";
            Tracer.Misc.AOLogCriticalInfo("Launch main dazzle: {0}, args={1}", program, args);
            Process.Start(program, args);
        }

        private void DeletePasswords()
        {
            String program = Config.AppPickerProg;
            String args = "-deletePasswords";
            Tracer.Misc.AOLogCriticalInfo("Launch main dazzle: {0}, args={1}", program, args);
            Process.Start(program, args);
        }

        private void StartPreLaunchApps()
        {
            string program = Config.AppPickerProg;
            string args = "-preLaunch";
            Tracer.Misc.AOLogCriticalInfo("Launch main dazzle: {0}, args={1}", program, args);
            Process.Start(program, args);
        }

        private void RunMainProgram()
        {
            String program = Config.AppPickerProg;
            String args = "";
            Tracer.Misc.AOLogCriticalInfo("Launch main dazzle: {0}, args={1}", program, args);
            Process.Start(program, args);
        }

        /// <summary>
        /// Uses the same -exit switch as CloseMainProgram. Here it runs on first run when no store
        /// is configured yet.
        /// </summary>
        private void RunMainProgramAndExitIt()
        {
            String program = Config.AppPickerProg;
            String args = "-exit";
            Tracer.Misc.AOLogCriticalInfo("Launch main dazzle: {0}, args={1}", program, args);
            Process.Start(program, args);
        }

        private void ShowDialogs()
        {
            String program = Config.AppPickerProg;
            String args = "-showMyApps";
            Tracer.Misc.AOLogCriticalInfo("Launch main dazzle: {0}, args={1}", program, args);
            Process.Start(program, args);
        }

        private void RefreshApps()
        {
            string program = Config.AppPickerProg;
            string args = "-ipoll";
            Tracer.Misc.AOLogCriticalInfo("Launch main dazzle: {0}, args={1}", program, args);
            Process.Start(program, args);
        }

        private void CloseMainProgram()
        {
            string program = Config.AppPickerProg;
            string args = "-exit";
            Tracer.Misc.AOLogCriticalInfo("Launch main dazzle: {0}, args={1}", program, args);
            Process.Start(program, args);
        }

        /// <summary>
        /// Turns a launch reason into the main program's switch. An unknown value starts it with no
        /// arguments, the same as RunMainProgram.
        /// </summary>
        private void LaunchAppPickerWithArg(AppPickerLaunchArg launchArg)
        {
            string program = Config.AppPickerProg;
            string args = String.Empty;
            switch (launchArg)
            {
                case AppPickerLaunchArg.Logoff:
                    args = "-logoff";
                    break;
                case AppPickerLaunchArg.Logon:
                    args = "-logon";
                    break;
                case AppPickerLaunchArg.NetworkLogoff:
                    args = "-networkLogoff";
                    break;
                case AppPickerLaunchArg.DisconnectSessions:
                    args = "-disconnectapps";
                    break;
                default:
                    args = String.Empty;
                    break;
            }
            
            Tracer.Misc.AOLogCriticalInfo("Launch main dazzle: {0}, args={1}", program, args);
            Process.Start(program, args);
        }

        private void TimerPoll()
        {
            string program = Config.AppPickerProg;
            string args = "-periodicpoll";
            Tracer.Misc.AOLogCriticalInfo("Launch main dazzle: {0}, args={1}", program, args);
            Process.Start(program, args);
        }

        /// <summary>
        /// The handlers are static, so registration belongs to the process, not to one form
        /// instance.
        /// </summary>
        public static void RegisterForSystemEvents()
        {
            Microsoft.Win32.SystemEvents.EventsThreadShutdown += OnEventsThreadShutdown;
            Microsoft.Win32.SystemEvents.SessionSwitch += OnSessionSwitch;
            Microsoft.Win32.SystemEvents.PowerModeChanged += OnPowerModeChanged;
        }

        private static void UnregisterFromSystemEvents()
        {
            Microsoft.Win32.SystemEvents.EventsThreadShutdown -= OnEventsThreadShutdown;
            Microsoft.Win32.SystemEvents.SessionSwitch -= OnSessionSwitch;
            Microsoft.Win32.SystemEvents.PowerModeChanged -= OnPowerModeChanged;
        }

        // Thread is shutting down. Not necessarily the primary thread
        // Events are raised only on threads that have created windows.
        private static void OnEventsThreadShutdown(object sender, EventArgs e)
        {
            Tracer.Misc.Trace("System event thread is shutting down, no more notifications.");
            // Unsubscribes so the static SystemEvents no longer hold these handlers once their
            // thread is gone.
            UnregisterFromSystemEvents();
        }

        // Notification of a session change event.
        private static void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            // Only lock and unlock lead to action; every other reason is only traced.
            switch (e.Reason)
            {
                case SessionSwitchReason.ConsoleConnect:
                    Tracer.Misc.Trace("Session connected from the console");
                    break;
                case SessionSwitchReason.ConsoleDisconnect:
                    Tracer.Misc.Trace("Session disconnected from the console");
                    break;
                case SessionSwitchReason.RemoteConnect:
                    Tracer.Misc.Trace("Remote session connected");
                    break;
                case SessionSwitchReason.RemoteDisconnect:
                    Tracer.Misc.Trace("Remote session disconnected");
                    break;
                case SessionSwitchReason.SessionLock:
                    Tracer.Misc.Trace("Session has been locked");
                    // Sessions are disconnected on lock only when that setting is on.
                    if (Config.LiveInDesktopDisconnectOnLock)
                    {
                        RequestDisconnectSessions();
                    }
                    break;
                case SessionSwitchReason.SessionLogoff:
                    Tracer.Misc.Trace("User was logged off from a session");
                    // User logoff events are handled by Receiver
                    break;
                case SessionSwitchReason.SessionLogon:
                    Tracer.Misc.Trace("User has logged on to a session");
                    // User logon events are handled by Receiver
                    break;
                case SessionSwitchReason.SessionRemoteControl:
                    Tracer.Misc.Trace("Session changed to or from remote status");
                    break;
                case SessionSwitchReason.SessionUnlock:
                    Tracer.Misc.Trace("Session has been unlocked");
                    // Reconnects when disconnect-on-lock is on, or when workspace control is
                    // supported and the reconnect-mode flags include the unlock bit. For example,
                    // a mode value without that bit gives zero from the AND, so nothing happens.
                    if (Config.LiveInDesktopDisconnectOnLock ||
                       (Config.SupportWorkspaceControl &&
                        (Config.WorkspaceControlReconnectMode &
                         WhenToReconnectEnum.WhenToReconnectOnWinUnlock) > 0))
                    {
                        RequestReconnectSessions();
                    }
                    break;
            }
        }

        // Notification of a power mode change event.
        private static void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    Tracer.Misc.Trace("PowerMode: OS is resuming from suspended state");
                    // Each resume from suspend asks for a reconnect, with no setting checked.
                    RequestReconnectSessions();
                    break;
                case PowerModes.StatusChange:
                    Tracer.Misc.Trace("PowerMode: There was a change relating to the power supply (weak battery, unplug, etc..)");
                    break;
                case PowerModes.Suspend:
                    Tracer.Misc.Trace("PowerMode: OS is about to be suspended");
                    break;
            }
        }

        private void ARForm_Shown(object sender, EventArgs e)
        {
            // The message loop makes the main form visible when it runs, so it is hidden again as
            // soon as it has been shown.
            Visible = false;
        }

        /// <summary>
        /// Checks three Sites keys in turn: machine, then current user, then machine policy. It
        /// stops at the first one with entries and returns true if any has entries. A missing key
        /// is skipped.
        /// </summary>
        private bool CheckIfStoreConfiguredAfterInstall()
        {
            bool installTimeStoreWasEnumerated = false;

            Tracer.Misc.Trace("Run: CheckIfStoreConfiguredAfterInstall");
            // Opened read-only. A null result means the key does not exist.
            using (RegistryKey hklmStoreKey = Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\Dazzle\Sites", false))
            {
                if (hklmStoreKey != null)
                {
                    var installTimeStoreConfig = Config.ReadInstallTimeStoreConfig(hklmStoreKey);
                    if (installTimeStoreConfig.Count > 0)
                    {
                        Tracer.Misc.Trace("Store has already been configured under HKEY_LOCAL_MACHINE after installation: ");
                        foreach (var storeNameIdKeyValuePair in installTimeStoreConfig.Keys)
                        {
                            Tracer.Misc.Trace("Store Id = {0}, Content = {1}", storeNameIdKeyValuePair, installTimeStoreConfig[storeNameIdKeyValuePair]);
                        }
                        installTimeStoreWasEnumerated = true;
                    }
                }
            }

            // Looks at the next location only when the one before had no entries.
            if (!installTimeStoreWasEnumerated)
            {
                using (RegistryKey hkcuStoreKey = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Dazzle\Sites", false))
                {
                    if (hkcuStoreKey != null)
                    {
                        var installTimeStoreConfig = Config.ReadInstallTimeStoreConfig(hkcuStoreKey);
                        if (installTimeStoreConfig.Count > 0)
                        {
                            Tracer.Misc.Trace("Store has already been configured under HKEY_CURRENT_USER after installation: ");
                            foreach (var storeNameIdKeyValuePair in installTimeStoreConfig.Keys)
                            {
                                Tracer.Misc.Trace("Store Id = {0}, Content = {1}", storeNameIdKeyValuePair, installTimeStoreConfig[storeNameIdKeyValuePair]);
                            }
                            installTimeStoreWasEnumerated = true;
                        }
                    }
                }
            }

            if (!installTimeStoreWasEnumerated)
            {
                using (RegistryKey hklmStoreKeyGpo = Registry.LocalMachine.OpenSubKey(@"Software\Policies\Obrotro\Receiver\Sites", false))
                {
                    if (hklmStoreKeyGpo != null)
                    {
                        var installTimeStoreConfig = Config.ReadInstallTimeStoreConfig(hklmStoreKeyGpo);
                        if (installTimeStoreConfig.Count > 0)
                        {
                            Tracer.Misc.Trace("Store has already been configured through GPO after installation: ");
                            foreach (var storeNameIdKeyValuePair in installTimeStoreConfig.Keys)
                            {
                                Tracer.Misc.Trace("Store Id = {0}, Content = {1}", storeNameIdKeyValuePair, installTimeStoreConfig[storeNameIdKeyValuePair]);
                            }
                            installTimeStoreWasEnumerated = true;
                        }
                    }
                }
            }
            // False when all three keys are missing or empty. The caller then starts the main
            // program with -exit.
            return installTimeStoreWasEnumerated;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only on an explicit dispose, not during
            // finalization.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Sets the form to start minimized and out of the taskbar, and wires up OnLoad and the
        /// Shown handler that hides it.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ARForm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Name = "ARForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Form1";
            this.WindowState = FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.OnLoad);
            this.Shown += new EventHandler(this.ARForm_Shown);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
