/*
 * Decides at construction whether this process is the first instance. If IPC.FindDazzleWindows
 * finds any windows it gives up at once; otherwise it tries to take a session-local named mutex
 * without waiting. Dispose releases the mutex only if it was taken, and must run on the acquiring
 * thread.
 */
using System;
using System.Threading;
using System.Windows;

using Dazzle.Logger;
using Dazzle.AppMonitor.Control;
using Dazzle.CustomMessageBox;
using Dazzle.AppMonitor.WpfUi.Windows;

namespace Dazzle.AppMonitor.Helper
{
    /// <summary>
    /// Singleton app instance 
    /// </summary>
    public class SingleInstanceController : IDisposable
    {
        private readonly bool hasMutex;
        private static readonly Mutex appMutex = new Mutex(false, "Local\\{544D55D9-E274-4cd4-AEFA-5822D3F20BF8}");

        public bool IsFirstInstance
        {
            get { return hasMutex; }
        }

        public SingleInstanceController()
        {
            try
            {
                if (IPC.FindDazzleWindows().Count > 0)
                {
                    hasMutex = false;
                    return;
                }

                // A zero timeout makes this a single immediate attempt; an abandoned mutex raises
                // an exception, which is caught below and counts as not first.
                hasMutex = appMutex.WaitOne(TimeSpan.Zero, true);
            }
            catch (Exception ex)
            {
                Tracer.Misc.Error(ex, "IsFirstInstance");
                hasMutex = false;
            }
        }


        public void Dispose()
        {
            if (hasMutex) { appMutex.ReleaseMutex(); }
        }

    }
}
