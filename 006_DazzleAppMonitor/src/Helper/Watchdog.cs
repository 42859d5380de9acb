using System;
using System.Diagnostics;
using System.Threading;
using Dazzle.Logger;

namespace Dazzle.AppMonitor.Helper
{
    /// <summary>
    /// Terminate and restart the plugin after a period out of use to combat PnaGuiHook
    /// Has the weel of memory management
    /// </summary>
    static class Watchdog
    {
        /// <summary>
        /// Guards Start so a second call never launches a second watchdog thread; it is not reset,
        /// so Start runs its body at most once per process.
        /// </summary>
        static bool started;

        // Set this to prevent the UI doing the UnRegister (otherwise the registeration will
        // get invalidated and nothing will be launchable beyond the session end).
        // Set by watchdog before exit, the Desktop wrapper notices and restarts.
        internal static bool ForcedRestart;   

        /// <summary>
        /// First sanity check is deferred by WatchDogStartupDelay, then pushed forward by one poll
        /// period less a minute each time it runs.
        /// </summary>
        static DateTime NextSanityCheck;

        internal static void Start()
        {
            if (started)
                return;
            started = true;

            // The started flag is already set, so returning here also suppresses any later Start
            // call in desktop mode or with flag bit 8.
            if (Config.LiveInDesktopMode || (Config.SelfServiceFlags & 8) != 0) // we have wrapper instead
                return;

            // Don't do much immediately
            NextSanityCheck = DateTime.Now + Config.WatchDogStartupDelay;

            // Don't start the watchdog in dual mode unless enabled
            if (Config.WatchDogPollPeriod.Ticks > 0 || Config.DualPlugin)
            {
                Tracer.Receiver.Trace("Start Watchdog Thread");
                // Background so the thread never keeps the process alive once the application
                // exits.
                new Thread(RunThread_ThreadStartWrapper)
                {
                    IsBackground = true,
                    Name = "NorsavanWatchdog"
                }.Start();
            }
        }

        /*
         * Exceptions  in threads will crash the app w/o an exception handler, but that makes 
         * an access violation when CR is a COM callback - so we can't handle exceptions on
         * that thread :-S
         * Create a new thread to run the watchdog from.
         */
        private static void RunThread_ThreadStartWrapper()
        {
            // Defend against random exceptions killing plugin
            try
            {
                // The loop in RunThread never returns, so an exception is the only way out; once
                // logged here the watchdog thread ends and no further checks run.
                RunThread();
            }
            catch (Exception e)
            {
                Tracer.Misc.Error(e, "Exception bubbled to thread start (suppressed)");
            }
        }

        private static void RunThread()
        {
            while (true)
            {
                // Re-read every cycle, so a change to DualPlugin or the poll periods takes effect
                // on the next sleep.
                TimeSpan sleepPeriod = GetPeriod();
                Tracer.Receiver.Trace(TraceKind.Insanity, "Watchdog sleep for {0}", sleepPeriod);
                // A zero period makes this a busy loop and a negative one other than -1 throws,
                // which ends the thread through the wrapper.
                Thread.Sleep(sleepPeriod);

                Tracer.Receiver.Trace(TraceKind.Insanity, "Watchdog wake");
                RestartIfNecessary();
            }
            // ReSharper disable once FunctionNeverReturns
        }

        static TimeSpan GetPeriod() 
        {
            if (Config.DualPlugin)
                return Config.DualPluginPollPeriod;
            return Config.WatchDogPollPeriod;
        }

        /*
         * Decide if it's safe to suicide. App should be off/idle.
         */
        static int consideringExit;

        // ReSharper disable once UnusedMember.Global
        // Called from test jig
        public static void RestartIfNecessary()
        {
            try
            {
                // Only checking once at a time
                // (though adding heuristic periods for polling might need to change this)
                if (Interlocked.Exchange(ref consideringExit, 1) == 1)
                    return;

                // The Exchange above returns 1 when another caller (the watchdog thread or the
                // test jig) is already checking; that caller leaves without entering the try
                // body's work.
                Tracer.Receiver.Trace(TraceKind.Insanity, "Perform watchdog checks");

                bool considerExit = true;
                // State may be null before the controller is set up; it is tested for null before
                // every use.
                Tracer.Receiver.Trace(TraceKind.Insanity, "State: {0}. RegisteredWithReceiver: {1}.", Dazzle.AppMonitor.Control.Controller.State == null ? "NULL" : Enum.GetName(typeof(Dazzle.Model.UIState), Dazzle.AppMonitor.Control.Controller.State.CurrentUiState), Config.RegisteredWithReceiver.ToString());
                if (considerExit)
                {
                    // Looks like the app can't always have seen its UI exit if/when PNA UI doesn't reexec 
                    // SSP fast enough :-S ... so this test is redundant until it finds more cases
                    if (!Config.RegisteredWithReceiver || (Dazzle.AppMonitor.Control.Controller.State != null && Dazzle.AppMonitor.Control.Controller.State.CurrentUiState != Dazzle.Model.UIState.Idle))
                    {
                        // Not registered, or the UI is doing something other than Idle: neither
                        // the memory check nor the dual-plugin exit runs this cycle.
                        considerExit = false;
                        Tracer.Receiver.Trace(TraceKind.Insanity, "Don't run watchdog checks - ui not idle");
                    }
                }

                // Memory is only sampled while the UI is idle, so a process that is never idle is
                // never restarted by this check.
                if (considerExit)
                {
                    // Sanity testing / lower frequency evaluators here avoid blocking exit below.
                    // If this happens often it might be better to use a second thread...
                    if (DateTime.Now > NextSanityCheck)
                    {
                        // Decent margin so that it becomes reliable at service process poll period.
                        NextSanityCheck = DateTime.Now + Config.WatchDogPollPeriod - new TimeSpan(0, 1, 0);

                        // Memory leak evaluator
                        long currentPrivateBytes = Process.GetCurrentProcess().PrivateMemorySize64;
                        Tracer.Receiver.Trace(TraceKind.Insanity, "Watchdog: Current process size: {0} max: {1}", currentPrivateBytes, Config.WatchdogMaxPrivateMemory);
                        // WatchdogMaxPrivateMemory is compared as bytes, against
                        // PrivateMemorySize64.
                        if (currentPrivateBytes > Config.WatchdogMaxPrivateMemory)
                        {
                            Log.Write(EventLogEntryType.Warning, CommonResource.LogMsgDazzleWatchdogRestart);
                            Tracer.Receiver.Trace("Watchdog - restart Dazzle");

                            // Really just restart if we're in dual plugin mode, because we are forcing the
                            // memory management, otherwise we can restart and create a new plugin/CR registration
                            // rout - which wouldn't be a great user experience even if it works.
                            ForcedRestart = !Config.DualPlugin;
                            Tracer.Receiver.Trace("Restart= {0}", ForcedRestart);

                            // Call application exit. This will terminate the app. The terminating app will
                            // notice when it's dualplugin and force/prevent it's own UnRegister, thereby
                            // makeing the ARUI still be a plugin, and it will see that memory is still leaked an restart us.
                            System.Windows.Forms.Application.Exit();
                        }
                    }
                    else
                        Tracer.Receiver.Trace(TraceKind.Insanity, "Don't run sanity checks (next @ {0}", NextSanityCheck);
                }


                // Idle exit is only ever considered in dual-plugin mode; otherwise an idle plugin
                // stays running.
                if (considerExit && Config.DualPlugin)
                {
                    // Not in the DualPluginExitMode - stay around to handle any new plugins coming in,
                    // as it's better than terminating all the time

                    // Never exit if in kiosk mode
                    if (Config.KioskMode)
                    {
                        considerExit = false;
                        Tracer.Receiver.Trace(TraceKind.Insanity, "Don't exit - in kiosk mode");
                    }

                    // Credential manager holds onto in-memory creds until things time out. 
                    if (Credentials.CredManager.HasAnyCreds(true))
                    {
                        considerExit = false;
                        Tracer.Receiver.Trace(TraceKind.Insanity, "Don't exit - have in memory creds");
                    }

                    // Background jobs hold til the job+reboot complete
                    if (considerExit && BackgroundJobList.AnyListHasActiveOrPendingJobs)
                    {
                        considerExit = false;
                        Tracer.Receiver.Trace(TraceKind.Insanity, "Don't exit - have background jobs");
                    }

                    // Don't die if we are displaying a dialog, because we would dispose of the dialog
                    if (considerExit && Dazzle.AppMonitor.WpfUi.Windows.EditFarms.ConfigureStores.IsOpen)
                    {
                        considerExit = false;
                        Tracer.Receiver.Trace(TraceKind.Insanity, "Don't exit - have Configure Stores dialog open");
                    }

                    // Might bomb if we're trying to run a plugin 
                    if (considerExit && Launcher.Program.IsLaunching)
                    {
                        considerExit = false;
                        Tracer.Receiver.Trace(TraceKind.Insanity, "Don't exit - launching");
                    }

                    // The WPF Controller notifies C++ when an app launch is complete, but it doesn't tell C++ when the
                    // item is complete, so there is a window when the app launch has completed and Watchdog suicides
                    // before the "item complete" message is sent back
                    if (considerExit && Program.IsReconnectTimerRunning)
                    {
                        // This is a hack and should be removed if we ever fix having AppMonitor able to send
                        // "item launch completed" messages back.
                        considerExit = false;
                        Tracer.Receiver.Trace(TraceKind.Insanity, "Don't exit - reconnect timer running");
                    }

                    if (considerExit)
                    {
                        // There is a possilbity that we destroy Dazzle, and creds, while
                        // the desktop is locked somehow so perhaps emergency stop if creds
                        // window is open. Maybe also with a timeout...
                        
                        Tracer.Receiver.Trace("Force exit without restart (revert to plugin)");
                        // Cleared so the UI does its normal shutdown and no restart is requested,
                        // unlike the memory path.
                        ForcedRestart = false;
                        System.Windows.Forms.Application.Exit();
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Misc.Error(e, "Watchdog test threw exception");
            }
            finally
            {
                // Always released, even after an exception or an Exit call, so the next cycle can
                // run its checks.
                Interlocked.Exchange(ref consideringExit, 0);
            }
        }
    }
}
