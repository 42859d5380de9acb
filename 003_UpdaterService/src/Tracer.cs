/*
 * Static wrapper around one CdfTrace instance, created once in the static constructor with a fixed
 * provider GUID and name. Every message is written at Warning severity whatever its category, and
 * Enabled reports the tracer's own state.
 */
using System;

namespace UpdaterService
{
    /// <summary>
    /// Wrapper for CDF Tracing from the updater service
    /// </summary>
    public static class Tracer
    {
        private static readonly Guid UpdSrvGuid;
        private static readonly CdfTrace Cdf;
        public static bool Enabled
        {
            get
            {
                return Cdf.Enabled;
            }
        }

        static Tracer()
        {
            UpdSrvGuid = new Guid("4DB27329-CCEB-4BFD-A184-D101EDB60835");
            Cdf = new CdfTrace(UpdSrvGuid, "AppReceiver_UpdaterService");
        }

        public static void WriteLine(CdfTrace.Category errType, string message)
        {
            Cdf.Trace(errType, CdfTrace.SeverityLevel.Warning, message);
        }
    }
}
