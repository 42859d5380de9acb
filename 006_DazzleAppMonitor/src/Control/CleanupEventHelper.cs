using System.Threading;

namespace Dazzle.AppMonitor.Control
{
    /// <summary>
    /// The session's clean-up event (the one Helper.Cleanup signals to close browser windows when
    /// user data is reset): SSO clients are logged off when it is set.
    /// </summary>
    public class CleanupEventHelper
    {
        private const string EventName = "Local\\ReceiverExitEvent-B767-DF18E1E5244E";
        private static readonly object sync = new object();
        private static CleanupEventHelper instance;
        private EventWaitHandle cleanupEvent = new EventWaitHandle(false, EventResetMode.ManualReset, EventName);

        public static CleanupEventHelper GetInstance()
        {
            lock (sync)
            {
                return instance ?? (instance = new CleanupEventHelper());
            }
        }

        /// <summary>
        /// Blocks until the event is set; false when it has been closed.
        /// </summary>
        public bool Wait()
        {
            EventWaitHandle handle = cleanupEvent;
            return handle != null && handle.WaitOne();
        }

        /// <summary>
        /// Closes the event; the next GetInstance opens it again.
        /// </summary>
        public void Close()
        {
            lock (sync)
            {
                cleanupEvent?.Dispose();
                cleanupEvent = null;
                instance = null;
            }
        }
    }
}
