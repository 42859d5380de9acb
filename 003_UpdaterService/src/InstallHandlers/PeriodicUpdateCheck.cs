/*
 * Runs an update check once when the service starts, then again on a timer whose interval comes
 * from the registry for the selected update channel. Each check reads the auto-update state and
 * asks ClientInfo whether an updater process is already running. It then cleans up leftover
 * binaries and registry data. It launches the updater only when no update is running, auto update
 * is Platform_Default or Unset, and the machine is online. CheckForUpdatesPeriodically moves the
 * start onto a thread-pool task, and StopPeriodicUpdateCheck stops and disposes the timer that
 * StartPeriodicUpdateCheck created.
 */
using log4net;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Timers;
using UpdaterService.Helpers;
using UpdaterService.NamedPipe;
using UpdaterService.Validation;
using UpdaterServiceUtility;
using UpdaterServiceUtility.Models;

namespace UpdaterService.InstallHandlers
{
    public class PeriodicUpdateCheck
    {
        private readonly static ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Null until StartPeriodicUpdateCheck builds it; IsUpdateCheckTimerEnabled and
        /// StopPeriodicUpdateCheck both treat null as no timer running.
        /// </summary>
        private System.Timers.Timer updateCheckTimer;
        private readonly IUpdateInstallHandler updateInstallHandler;
        private readonly IRegistryValues registryValues;
        private readonly IUpdateValidator updateValidator;
        private readonly ICleanUp cleanUp;
        private readonly IClientInfo clientInfo;

        public PeriodicUpdateCheck(IUpdateInstallHandler updateInstallHandler,
            IRegistryValues registryValues,
            IUpdateValidator updateValidator,
            IClientInfo clientInfo, 
            ICleanUp cleanUp)
        {
            // Every dependency is checked before any field is set, so a null argument throws
            // ArgumentNullException and no half-built instance exists.
            Validator.ValidateObject(updateInstallHandler, nameof(updateInstallHandler));
            Validator.ValidateObject(registryValues, nameof(registryValues));
            Validator.ValidateObject(updateValidator, nameof(updateValidator));
            Validator.ValidateObject(clientInfo, nameof(clientInfo));
            Validator.ValidateObject(cleanUp, nameof(cleanUp));

            this.updateInstallHandler = updateInstallHandler;
            this.registryValues = registryValues;
            this.updateValidator = updateValidator;
            this.cleanUp = cleanUp;
            this.clientInfo = clientInfo;
        }
        /// <summary>
        /// Starts periodic check for updates using a new task thread
        /// </summary>
        public bool CheckForUpdatesPeriodically()
        {
            try
            {
                // The task is not awaited, so the true returned here only means the start was
                // queued. Failures inside StartPeriodicUpdateCheck are logged there and never
                // reach this catch.
                Task.Run(() => StartPeriodicUpdateCheck());
                Log.Info("Periodic check for updates started successfully.");
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Error occurred while starting periodic check for updates.", ex);
                return false;
            }
        }

        /// <summary>
        /// Starts periodic Update Check timer using the interval configured for the selected updater channel
        /// </summary>
        public bool StartPeriodicUpdateCheck()
        {
            try
            {
                // Runs the first check on the calling thread before the timer exists, so the first
                // check does not wait a full interval. UpdateCheck catches its own errors, so a
                // failing first check still lets the timer start.
                UpdateCheck(null, null); // invoke once on service up.
                // The channel comes back as a pointer to an ANSI string and is converted here. The
                // channel name then selects the interval read from the registry.
                string channelName = Marshal.PtrToStringAnsi(updateValidator.GetSelectedUpdaterChannel());

                double checkForUpdateInterval = registryValues.GetPeriodicUpdateCheckIntervalInMS(channelName);
                // System.Timers.Timer rejects an interval of zero, a negative one or one above
                // Int32.MaxValue with an exception. That lands in the catch below and returns
                // false with no timer running.
                updateCheckTimer = new System.Timers.Timer(checkForUpdateInterval);
                // Elapsed handlers run on thread-pool threads and the timer repeats by default, so
                // a check that takes longer than the interval can overlap the next one.
                updateCheckTimer.Elapsed += UpdateCheck;
                updateCheckTimer.Start();
                Log.Info($"Timer for periodic check for updates started successfully with interval (in milli seconds): {checkForUpdateInterval}. for Channel : {channelName}");
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Error occurred while starting timer for periodic check for updates.", ex);
                return false;
            }
        }

        /// <summary>
        /// Stops periodic Update Check timer
        /// </summary>
        public bool StopPeriodicUpdateCheck()
        {
            try
            {
                // False when the timer was never created, for example when
                // StartPeriodicUpdateCheck failed before building it.
                if (updateCheckTimer == null)
                {
                    return false;
                }
                updateCheckTimer.Stop();
                updateCheckTimer.Dispose();
                Log.Info("Timer for periodic check for updates stopped successfully.");
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Error occurred while stopping timer for periodic check for updates.", ex);
                return false;
            }
        }

        public bool IsUpdateCheckTimerEnabled()
        {
            return updateCheckTimer != null && updateCheckTimer.Enabled;
        }

        /// <summary>
        /// Method to check for updates on elapsed time and launch the updater when allowed.
        /// </summary>
        /// <param name="source">Timer which raised the event</param>
        /// <param name="e">Elapsed event data</param>
        public void UpdateCheck(object source, ElapsedEventArgs e)
        {

            try
            {
                // IntPtr.Zero is passed as the argument; only the returned state is used to decide
                // on the launch.
                AUTOUPDATE_STATE currentAutoUpdateState = updateValidator.GetAutoUpdateState(IntPtr.Zero);
                bool isUpdateInProgress = clientInfo.IsUpdaterProcessesRunning();
                // Cleanup runs on every tick before the launch decision and receives the running
                // flag computed just above, so both steps use the same process snapshot.
                cleanUp.CleanupUpdateBinariesAndRegistry(isUpdateInProgress);
                // Launch updater for checking for updates
                bool isConnectedToInternet = clientInfo.IsConnectedToInternet();
                // Example: with no updater running, state Unset and an internet connection, the
                // updater is launched. A state other than Platform_Default or Unset, a running
                // updater or no connection all go to the else branch.
                if (!isUpdateInProgress && (currentAutoUpdateState == AUTOUPDATE_STATE.Platform_Default || currentAutoUpdateState == AUTOUPDATE_STATE.Unset) && isConnectedToInternet) // updater will be launched if there is no upadte in progress.
                {
                    // Blocks this timer thread until the launch call returns its exit code, which
                    // is only logged.
                    uint updaterExitCode = updateInstallHandler.LaunchUpdaterForCheckingUpdates();
                    Log.Info($"Updater launched with exit code: {updaterExitCode}");
                }
                else
                {
                    Log.Info($"Auto Update Setting state is {currentAutoUpdateState}, so skipping checking for updates");
                }
            }
            catch (Exception exception)
            {
                Log.Error("Eror occurred while launching Updater and check for updates", exception);
            }
        }
    }
}
