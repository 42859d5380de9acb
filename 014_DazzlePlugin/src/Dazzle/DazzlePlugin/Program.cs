/*
 * Runs a single-instance background process per Windows session that hosts a hidden window for
 * Receiver messages and ends when that window closes. The static constructor installs an assembly
 * resolver and, if enabled, crash reporting before Main runs. Main installs crash handlers,
 * initialises shared config, culture and tracing, takes a named mutex, returns early for the
 * SYSTEM account, starts AoLog and runs the ARForm message loop. Unhandled exceptions are logged
 * and reported, then end the process with exit code 1. AoLog is stopped in a finally block once
 * the message loop returns or throws.
 */
using Dazzle.Logger;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using SentryCrashReportingHelper;

namespace Dazzle.DazzlePlugin
{
    static class Program
    {
        /// <summary>
        /// Created in the static constructor, but only its static CaptureExceptionWithScope is used
        /// later, from the crash paths.
        /// </summary>
        private static SentryCrashReporting sentryCrashReporting;

        static Program()
        {
            try
            {
                // Hooked up first so that assemblies which the later settings and crash-reporting
                // calls need can be resolved.
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ConfigUtils.Resolver);
                sentryCrashReporting = new SentryCrashReporting();
                Settings.CtxSettings.GetSettings().Init("", 1u);
                // Crash reporting is switched on only when the analytics setting allows it. Any
                // failure here is only traced, so Main still runs.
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

        /// <summary>
        /// This app is designed to be run when a user logs on.
        /// Only a single instance of this app is allowed per user.
        /// Most interaction is to kick off the main menu program.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:UsedLocaleAwareOverloads")]
        [STAThread]
        private static void Main(string[] args)
        {
            Application.ThreadException += OnThreadException;
            // Must run before any window is created. It sends UI-thread exceptions to
            // OnThreadException instead of the default error dialog.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            // Catches exceptions from non-UI threads, which the ThreadException handler does not
            // see.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            ConfigUtils.GALRIZOShareConfigSdkInit("");

            Utils.SetThreadCulture();

            // Only one instance may run: if the mutex is already held, exit.
            Mutex mutex = new Mutex(false, "ObrotroSelfServicePluginStartupMutex");
            // WaitOne(0) does not block. A name without a Global prefix is scoped to the session,
            // so a second copy in the same session exits here.
            if (!mutex.WaitOne(0))
            {
                Trace.WriteLine("Self Service Plugin already running - exiting");
                mutex.Close();
                return;
            }

            try
            {
                // Under the SYSTEM account no form or AoLog is started. If the identity check
                // throws, it is ignored and startup goes on.
                if (WindowsIdentity.GetCurrent().IsSystem)
                {
                    return;
                }
            }
            catch (Exception)
            {
            }

            // With AutoTrace the default tracing configuration is passed; otherwise null leaves
            // the choice to TraceModule.
            string tracingConfiguration = (Config.AutoTrace ? Config.DefaultTracingConfiguration : null);
            TraceModule.Init(Config.AnthemTraceDirectory, "plugin.conf", "SelfServicePlugin", args, tracingConfiguration);

            try
            {
                #region "Start AO Logs"

                int ret = Dazzle.BaseClassLibrary.AoLogProxy.AoLog.CtxAoLogStart();
                // Zero means success. The provider is enabled only after a successful start, and
                // each failure code is traced as eight hex digits, so 5 becomes 00000005.
                if (ret == 0)
                {
                    ret = Dazzle.BaseClassLibrary.AoLogProxy.AoLog.CtxAoLogEnableProvider(Dazzle.Logger.TraceModule.AOLTraceProviderGuid);
                    if (ret != 0)
                    {
                        Tracer.Misc.Trace("AoLog.CtxAoLogEnableProvider() failed with Error {0,8:X8}", ret);
                    }
                    else
                    {
                        Tracer.Misc.AOLogCriticalInfo("SelfService Plugin: AoLog Started");
                    }
                }
                else
                {
                    Tracer.Misc.Trace("AoLog.CtxAoLogStart() failed with Error {0,8:X8}", ret);
                }

                #endregion

                Tracer.Misc.Trace("Create mainform");

                global::DazzlePlugin.ARForm arForm = new global::DazzlePlugin.ARForm(false);
                arForm.WindowState = FormWindowState.Minimized;
                // Starts hidden. ShowWithoutActivation, the OnLoad hide and the Shown handler keep
                // it from appearing.
                arForm.Visible = false;

                Tracer.Misc.Trace("Call Application.Run");
                Application.Run(arForm);

                // Keeps the mutex reachable until the message loop ends, so it cannot be finalized
                // and release its name while the form runs.
                GC.KeepAlive(mutex);

                Tracer.Misc.Trace("Application.Run returned");
            }
            catch (Exception ex)
            {
                Tracer.Misc.CallCompletedWithError(ex, "SelfServicePlugin exiting with exception");
                SentryCrashReporting.CaptureExceptionWithScope(ex, ex.ToString());
                // Rethrown after tracing and reporting. The finally block still stops AoLog first.
                throw;
            }
            finally
            {
                Tracer.Misc.AOLogCriticalStartEnd("SelfServicePlugin exiting");
                // Called even if CtxAoLogStart failed. A non-zero result is only traced.
                int ret = Dazzle.BaseClassLibrary.AoLogProxy.AoLog.CtxAoLogStop();
                if (ret != 0)
                {
                    Tracer.Misc.Trace("AoLog.CtxAoLogStop() failed with Error {0,8:X8}", ret);
                }

            }
        }

        private static void OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            HandleUnhandledException(e.Exception);
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject can be a non-Exception object; then null is passed and nothing is
            // logged before exit.
            HandleUnhandledException(e.ExceptionObject as Exception);
        }

        private static void HandleUnhandledException(Exception exception)
        {
            try
            {
                if (exception != null)
                {
                    Log.Write(
                        EventLogEntryType.Error,
                        CommonResource.LogMsgUnexpectedExit,
                        exception.Message,
                        exception.StackTrace);
                    Tracer.Misc.CallCompletedWithError(exception, "Crash");
                    SentryCrashReporting.CaptureExceptionWithScope(exception, exception.ToString());
                }
            }
            finally
            {
                // In finally, so the process ends with code 1 even when logging or reporting
                // throws.
                Environment.Exit(1);
            }
        }
    }
}
