using System;
using System.Threading;

namespace Dazzle.BaseClassLibrary.IO
{
    /// <summary>
    /// Holds the named mutex from construction until disposal, so `using (new GateKeeper(name))`
    /// runs its block alone among all holders of that name.
    /// </summary>
    public sealed class GateKeeper : IDisposable
    {
        private readonly Mutex _mutex;

        public GateKeeper(string name)
        {
            _mutex = new Mutex(false, name);
            try
            {
                _mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                // The previous holder died; the mutex is now ours.
            }
        }

        public void Dispose()
        {
            _mutex.ReleaseMutex();
            _mutex.Dispose();
        }
    }
}
