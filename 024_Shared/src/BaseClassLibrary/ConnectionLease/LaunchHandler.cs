using System;
using System.Collections.Generic;

namespace Dazzle.BaseClassLibrary.ConnectionLease
{
    /// <summary>
    /// Callbacks of a connection-lease launch, registered under the resource id, for what the
    /// lease launcher reports back: go on with a launch-file launch, the lease expired, or how a
    /// telemetry launch ended.
    /// </summary>
    public class LaunchHandler
    {
        private static readonly Dictionary<string, LaunchHandler> _handlers = new Dictionary<string, LaunchHandler>(StringComparer.OrdinalIgnoreCase);

        public event EventHandler OnRaiseResumeIcaLaunch;

        public event EventHandler OnRaiseCLExpired;

        public event EventHandler OnSuccessfulTelemetryLaunch;

        public event EventHandler OnFailedTelemetryLaunch;

        /// <summary>
        /// A later registration for the same resource replaces the earlier one.
        /// </summary>
        public static void Add(string resourceId, LaunchHandler handler)
        {
            lock (_handlers)
            {
                _handlers[resourceId] = handler;
            }
        }

        public static LaunchHandler Get(string resourceId)
        {
            lock (_handlers)
            {
                LaunchHandler handler;
                return _handlers.TryGetValue(resourceId, out handler) ? handler : null;
            }
        }

        public void RaiseResumeIcaLaunch()
        {
            OnRaiseResumeIcaLaunch?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseCLExpired()
        {
            OnRaiseCLExpired?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseTelemetryLaunchResult(bool succeeded)
        {
            (succeeded ? OnSuccessfulTelemetryLaunch : OnFailedTelemetryLaunch)?.Invoke(this, EventArgs.Empty);
        }
    }
}
