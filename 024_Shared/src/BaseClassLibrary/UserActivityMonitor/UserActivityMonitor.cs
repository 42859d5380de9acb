using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Dazzle.BaseClassLibrary.UserActivityMonitor
{
    /// <summary>
    /// Tells when the user touches keyboard or mouse: the system's last-input time is read once a
    /// second, from Start to Stop, and the handler is called whenever it has moved on. A monitor
    /// made inactive never starts.
    /// </summary>
    public class UserActivityMonitor
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        private readonly EventHandler _onActivity;
        private readonly bool _active;
        private Timer _timer;
        private uint _lastInput;

        public UserActivityMonitor(EventHandler onActivity, bool active)
        {
            _onActivity = onActivity;
            _active = active;
        }

        public void Start()
        {
            if (_active && _timer == null)
            {
                _timer = new Timer(Poll, null, 1000, 1000);
            }
        }

        private void Poll(object state)
        {
            var info = new LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf(typeof(LASTINPUTINFO)) };
            if (GetLastInputInfo(ref info) && info.dwTime != _lastInput)
            {
                bool first = _lastInput == 0;
                _lastInput = info.dwTime;
                if (!first)
                {
                    _onActivity(this, EventArgs.Empty);
                }
            }
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
