using System.Timers;
using Dazzle.Logger;

namespace Dazzle.AppMonitor.WpfUi
{
    /// <summary>
    /// Traces when the user has been idle for the silent auto-update interval; each Reset (user
    /// activity) starts the interval again. The update itself waits for the client's sessions
    /// (RaldaRia's SilentAutoUpdateService), not for this.
    /// </summary>
    public class AutoUpdateInActivityHandler
    {
        private readonly Timer _timer;

        public AutoUpdateInActivityHandler(int intervalInMs)
        {
            _timer = new Timer(intervalInMs) { AutoReset = false };
            _timer.Elapsed += (s, e) => Tracer.UI.Trace("No user activity for {0} ms", intervalInMs);
            _timer.Start();
        }

        public void Reset()
        {
            _timer.Stop();
            _timer.Start();
        }
    }
}
