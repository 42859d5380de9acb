/*
 * Captures everything IncidentLog writes through System.Diagnostics.Trace and checks that the
 * configured level filters the entries. The header line and the level tags must still appear.
 */
using System.Diagnostics;
using System.Text;
using Logging;
using Xunit;

namespace Tests.Logging
{
    public class IncidentLogTests
    {
        /// <summary>
        /// Collects every string routed through Trace; the lock guards the StringBuilder, which is
        /// not thread-safe, against writes from another thread.
        /// </summary>
        private class CaptureListener : TraceListener
        {
            public readonly StringBuilder Text = new StringBuilder();
            public override void Write(string message) { lock (Text) Text.Append(message); }
            public override void WriteLine(string message) { lock (Text) Text.AppendLine(message); }
        }

        [Fact]
        public void EntriesBelowTheConfiguredLevelAreDropped()
        {
            // Tests.dll.config sets the LogLevel switch to Warning.
            var listener = new CaptureListener();
            // Trace.Listeners is process-wide, so the listener is removed in finally; otherwise it
            // would keep collecting other tests' output.
            Trace.Listeners.Add(listener);
            try
            {
                IncidentLog.Start("header line");
                IncidentLog.AddInfo(this, "info {0}", 1);
                IncidentLog.AddWarning(this, "warning {0}", 2);
                IncidentLog.AddError(this, "error");
                // Stop runs before the listener is removed so anything written at shutdown is
                // still captured.
                IncidentLog.Stop();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            string log = listener.Text.ToString();
            Assert.Contains("header line", log);
            Assert.DoesNotContain("info 1", log);
            Assert.Contains("|WARN|", log);
            Assert.Contains("warning 2", log);
            Assert.Contains("|ERRO|", log);
        }
    }
}
