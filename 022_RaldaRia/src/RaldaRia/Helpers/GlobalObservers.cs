using System;
using System.Collections.Generic;
using UpdaterServiceUtility;
using UpdaterServiceUtility.Models;

namespace RaldaRia.Helpers
{
    /// <summary>
    /// The tray windows that asked for silent update status; each status change is sent to them as the registered
    /// message "SilentAuStatus" with the status in wParam.
    /// </summary>
    public class GlobalObservers : IObservers
    {
        private static readonly GlobalObservers instance = new GlobalObservers();
        private readonly List<IntPtr> handles = new List<IntPtr>();

        public static IObservers Get()
        {
            return instance;
        }

        public void Register(IntPtr handle)
        {
            lock (handles)
            {
                if (!handles.Contains(handle))
                {
                    handles.Add(handle);
                }
            }
        }

        public void Notify(SilentAuStatus status)
        {
            uint message = WinApi.RegisterWindowMessage("SilentAuStatus");
            lock (handles)
            {
                foreach (IntPtr handle in handles)
                {
                    WinApi.SendMessage(handle, (int)message, (int)status, IntPtr.Zero);
                }
            }
        }
    }
}
