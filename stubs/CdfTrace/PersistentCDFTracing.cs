// Stands in for the persistent CDF (ETW) trace session "Obrotro-Receiver-Log" and its collector: while it runs, the
// process's trace output is written to the trace file RcvrLogs.etl (text lines, not ETW records) in its folder.
using System;
using System.Diagnostics;
using System.IO;

namespace Rem.BusinessLogic
{
    /// <summary>
    /// Trace levels, in the order of the diagnostic tool's level list.
    /// </summary>
    public enum CdfTraceLevel
    {
        Low,
        Medium,
        Verbose
    }

    [Flags]
    public enum ReceiverTraceCategory
    {
        None = 0,
        All = -1
    }

    public class PersistentCDFTracing
    {
        private readonly CdfTraceLevel m_level;
        private readonly int m_maxLogSizeMB;
        private TextWriterTraceListener m_listener;

        public PersistentCDFTracing(string tracePath, CdfTraceLevel level, int maxLogSizeMB)
        {
            TraceFilePath = Path.Combine(tracePath, "RcvrLogs.etl");
            m_level = level;
            m_maxLogSizeMB = maxLogSizeMB;
        }

        public string TraceFilePath { get; private set; }

        public bool IsRunning
        {
            get { return m_listener != null; }
        }

        /// <summary>
        /// Categories are read as flag names ("All" or none); anything else gives All.
        /// </summary>
        public static ReceiverTraceCategory GetTraceCategoryFromString(string categories)
        {
            ReceiverTraceCategory result;
            return Enum.TryParse(categories, true, out result) ? result : ReceiverTraceCategory.All;
        }

        public bool Start(ReceiverTraceCategory categories)
        {
            if (IsRunning)
            {
                return true;
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(TraceFilePath));
                m_listener = new TextWriterTraceListener(new StreamWriter(TraceFilePath, false) { AutoFlush = true }, "Obrotro-Receiver-Log");
                m_listener.WriteLine(string.Format("{0:s} session Obrotro-Receiver-Log level {1} categories {2} max {3} MB", DateTime.Now, m_level, categories, m_maxLogSizeMB));
                Trace.Listeners.Add(m_listener);
                return true;
            }
            catch (Exception)
            {
                m_listener = null;
                return false;
            }
        }

        public bool Stop()
        {
            if (m_listener != null)
            {
                Trace.Listeners.Remove(m_listener);
                m_listener.Close();
                m_listener = null;
            }
            return true;
        }
    }
}
