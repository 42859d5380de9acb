using System;

namespace RaldaRia.SilentAutoUpdate
{
    /// <summary>
    /// Fallback polling that takes over when the usual notifier is not running.
    /// </summary>
    public interface IPeriodicPollToNotifySilentAU
    {
        /// <summary>
        /// Backup polling if IC crashes
        /// </summary>
        void CheckAndInvokeIfGALRIZOIsInactive();

        /// <summary>
        /// Stops monitoring the GALRIZO
        /// </summary>
        void StopMonitoring();
    }

    /// <summary>
    /// Timing values here are in milliseconds throughout; GetPollingRemainingTime reports through
    /// its out parameter and returns whether the value is valid.
    /// </summary>
    public interface ISilentAutoUpdateHelper
    {
        /// <summary>
        /// Returns the PeriodicPollService Interval
        /// </summary>
        /// <returns>Value in milliseconds</returns>
        int GetPeriodicPollServiceInterval();

        /// <summary>
        /// Gets the remaining time to criss-crosscheck if
        /// the process has been started
        /// </summary>
        /// <param name="intervalInMs"></param>
        /// <param name="remainingTimeInMs"></param>
        /// <returns></returns>
        bool GetPollingRemainingTime(int intervalInMs, out int remainingTimeInMs);

        /// <summary>
        /// Sets the Polling Time
        /// </summary>
        /// <param name="startTime"></param>
        void SetTotalPollingTime(DateTime startTime);

        /// <summary>
        /// Cleans up the entries in the registry
        /// </summary>
        void Cleanup();

        /// <summary>
        /// Writes silent AU logs prefixed by W4W_UI_ :::
        /// </summary>
        /// <param name="log"></param>
        void WriteUILog(string log);
    }
}
