/*
 * Tracks the progress boxes of connection-lease launches. Each box is registered in a static table
 * under its id, and each table entry stores a session id. Constructing a handler starts a one-shot
 * timeout timer. The timer, or a caller, calls RaiseCLResolutionEvent, which counts the call,
 * stops the timer on a final state and notifies subscribers. The static methods reach handlers
 * only through the id table under a lock, and an unknown id is ignored or gives 0.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Dazzle.BaseClassLibrary.ConnectionLease
{
    public class CLResolutionEventArgs : EventArgs
    {
        public enum CLResolutionState
        {
            InProgress,
            Success,
            Failure
        }

        public CLResolutionEventArgs(CLResolutionState state)
        {
            this.state = state;
        }

        public readonly CLResolutionState state;
    }

    /// <summary>
    /// The progress box of one connection-lease launch, registered under the box id with the
    /// session the launch started. The box is shown at most the display timeout: then a Failure
    /// resolution is raised.
    /// </summary>
    public class ProgressUIHandler
    {
        /// <summary>
        /// Shared by all threads and guarded by a lock in every static accessor. Add with an
        /// existing id replaces the earlier handler.
        /// </summary>
        private static readonly Dictionary<uint, ProgressUIHandler> _handlers = new Dictionary<uint, ProgressUIHandler>();

        private readonly Timer _timer;

        /// <summary>
        /// Counts every raise, including InProgress ones and the timer's Failure. Two InProgress
        /// calls followed by Success give 3.
        /// </summary>
        private uint _tryCount;

        private long _clSessionId;

        public event EventHandler<CLResolutionEventArgs> OnCLResolutionEvent;

        public ProgressUIHandler(TimeSpan displayTimeout)
        {
            // The timer fires once, because its period is infinite, and it runs on a thread-pool
            // thread. Subscribers to a timeout Failure therefore run off the UI thread. The
            // countdown starts here, before Add registers the handler.
            _timer = new Timer(_ => RaiseCLResolutionEvent(CLResolutionEventArgs.CLResolutionState.Failure), null, displayTimeout, Timeout.InfiniteTimeSpan);
        }

        public uint GetCLResolutionTryCount()
        {
            return _tryCount;
        }

        public void RaiseCLResolutionEvent(CLResolutionEventArgs.CLResolutionState state)
        {
            _tryCount++;
            // InProgress leaves the timer running, so the timeout still limits the total display
            // time. Success or Failure stops it.
            if (state != CLResolutionEventArgs.CLResolutionState.InProgress)
            {
                _timer.Dispose();
            }
            OnCLResolutionEvent?.Invoke(this, new CLResolutionEventArgs(state));
        }

        public static void Add(uint id, ProgressUIHandler handler)
        {
            lock (_handlers)
            {
                // Remove only drops the table entry. A removed handler's timer keeps running until
                // a final state is raised.
                _handlers[id] = handler;
            }
        }

        public static void Remove(uint id)
        {
            lock (_handlers)
            {
                _handlers.Remove(id);
            }
        }

        public static bool Contains(uint id)
        {
            lock (_handlers)
            {
                return _handlers.ContainsKey(id);
            }
        }

        public static void SetCLSessionId(uint id, long sessionId)
        {
            lock (_handlers)
            {
                ProgressUIHandler handler;
                if (_handlers.TryGetValue(id, out handler))
                {
                    // An id that is not registered is ignored without error.
                    handler._clSessionId = sessionId;
                }
            }
        }

        public static long GetCLSessionId(uint id)
        {
            lock (_handlers)
            {
                ProgressUIHandler handler;
                // Returns 0 both for an unknown id and for a handler whose session id was never
                // set.
                return _handlers.TryGetValue(id, out handler) ? handler._clSessionId : 0;
            }
        }
    }
}
