using System;
using System.Diagnostics;

namespace Dazzle.Logger
{
    /// <summary>
    /// Writes entries to the Windows application event log, under the program's name, and the same
    /// text to the trace.
    /// </summary>
    public static class Log
    {
        public static void Write(EventLogEntryType type, string format, params object[] args)
        {
            string message = args == null || args.Length == 0 ? format : string.Format(format, args);
            Tracer.Misc.Trace(type == EventLogEntryType.Error ? TraceKind.Error : TraceKind.Event, "Event log: {0}", message);
            try
            {
                EventLog.WriteEntry(TraceModule.AppName ?? "Dazzle", message, type);
            }
            catch (Exception ex)
            {
                Tracer.Misc.UninterestingError(ex, "Event log entry not written");
            }
        }
    }
}
