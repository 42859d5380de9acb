using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UpdaterServiceUtility;

namespace RaldaRia.SilentAutoUpdate
{
    /// <summary>
    /// Waits for the client to go idle (none of its session programs running) to install a downloaded update; once the
    /// polling time is over without that, the update is offered to the user instead.
    /// </summary>
    public class SilentAutoUpdateService
    {
        public static readonly string[] ClientProcesses = { "SelfService", "wfica32", "CDViewer" };
        public static int PollIntervalInMs = 60 * 1000;
        public static int TotalPollingTimeInMs = 24 * 60 * 60 * 1000;

        private static SilentAutoUpdateService instance;
        private readonly Action onInactive;
        private readonly Action onTimerElapsed;
        private Timer timer;
        private DateTime startTime;

        private SilentAutoUpdateService(Action onInactive, Action onTimerElapsed)
        {
            this.onInactive = onInactive;
            this.onTimerElapsed = onTimerElapsed;
        }

        public static SilentAutoUpdateService GetInstance(Action onInactive, Action onTimerElapsed, MainPage mainPage)
        {
            return instance ?? (instance = new SilentAutoUpdateService(onInactive, onTimerElapsed));
        }

        public void StartPeriodicPollService()
        {
            startTime = DateTime.Now;
            timer = new Timer(Poll, null, Timeout.Infinite, Timeout.Infinite);
            timer.Change(0, PollIntervalInMs);
        }

        public void StopMonitoring()
        {
            timer?.Dispose();
            timer = null;
        }

        private void Poll(object state)
        {
            if (timer == null)
            {
                return;
            }
            if (!ClientProcesses.Any(name => Process.GetProcessesByName(name).Length > 0))
            {
                NativeUpdaterHelper.WriteUILog("Client is idle, installing the downloaded update.");
                StopMonitoring();
                onInactive();
            }
            else if ((DateTime.Now - startTime).TotalMilliseconds >= TotalPollingTimeInMs)
            {
                StopMonitoring();
                onTimerElapsed();
            }
        }
    }

    /// <summary>
    /// While a silent install runs, the tray is told the status IDLE (no download to offer, as SilentUpdate.GetStatus
    /// reports while installing): at the start and again every few seconds, so tray windows that register meanwhile are
    /// told too, until the install ends.
    /// </summary>
    public static class ProcMonToNotifyAUInProgress
    {
        public static int NotifyIntervalInMs = 2000;
        private static Timer monitor;

        public static void StartProcessMonitor()
        {
            StopProcessMonitor();
            monitor = new Timer(state => Helpers.GlobalObservers.Get().Notify(UpdaterServiceUtility.Models.SilentAuStatus.IDLE), null, 0, NotifyIntervalInMs);
        }

        public static void StopProcessMonitor()
        {
            Interlocked.Exchange(ref monitor, null)?.Dispose();
        }
    }
}
