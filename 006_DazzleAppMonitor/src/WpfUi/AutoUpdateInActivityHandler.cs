using System.Timers;
using Dazzle.Logger;

namespace Dazzle.AppMonitor.WpfUi
{
    /// <summary>
    /// Notes when the user has been idle for the silent auto-update interval; each Reset (user
    /// activity) starts the interval again.
    /// </summary>
    public class AutoUpdateInActivityHandler
    {
        private readonly Timer _timer;

        public AutoUpdateInActivityHandler(int intervalInMs)
        {
            _timer = new Timer(intervalInMs) { AutoReset = false };
            _timer.Elapsed += (s, e) =>
            {
                IsInactive = true;
                Tracer.UI.Trace("No user activity for {0} ms: silent auto-update may proceed", intervalInMs);
            };
            _timer.Start();
        }

        public bool IsInactive { get; private set; }

        public void Reset()
        {
            IsInactive = false;
            _timer.Stop();
            _timer.Start();
        }
    }
}
