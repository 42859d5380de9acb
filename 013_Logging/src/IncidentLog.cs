using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;

namespace Logging
{
    /// <summary>
    /// Interface class for adding incidents (errors) to a system log and arbitrary text output file
    /// </summary>
    public static class IncidentLog
    {
        public static void AddVerbose(object theSource, string theFormattedDescription, params object[] theParameters)
        {
            // Formatting happens on the caller's thread with the invariant culture. A malformed
            // format string throws here, and nothing is queued.
            AddEntry(theSource, TraceLevel.Verbose,
                string.Format(CultureInfo.InvariantCulture, theFormattedDescription, theParameters));
        }

        public static void AddVerbose(object theSource, string theDescription)
        {
            AddEntry(theSource, TraceLevel.Verbose, theDescription);
        }

        public static void AddInfo(object theSource, string theFormattedDescription, params object[] theParameters)
        {
            AddEntry(theSource, TraceLevel.Info,
                string.Format(CultureInfo.InvariantCulture, theFormattedDescription, theParameters));
        }

        public static void AddInfo(object theSource, string theDescription)
        {
            AddEntry(theSource, TraceLevel.Info, theDescription);
        }

        public static void AddWarning(object theSource, string theFormattedDescription, params object[] theParameters)
        {
            AddEntry(theSource, TraceLevel.Warning,
                string.Format(CultureInfo.InvariantCulture, theFormattedDescription, theParameters));
        }

        public static void AddWarning(object theSource, string theDescription)
        {
            AddEntry(theSource, TraceLevel.Warning, theDescription);
        }

        public static void AddError(object theSource, string theFormattedDescription, params object[] theParameters)
        {
            AddEntry(theSource, TraceLevel.Error,
                string.Format(CultureInfo.InvariantCulture, theFormattedDescription, theParameters));
        }

        public static void AddError(object theSource, string theDescription)
        {
            AddEntry(theSource, TraceLevel.Error, theDescription);
        }

        public static void AddException(object theSource, Exception theException)
        {
            if (theException != null)
            {
                // The message comes first, then the exception type, then the stack trace when the
                // exception has one.
                StringBuilder entry = new StringBuilder(theException.Message);
                entry.Append("\r\nEXCEPTION: ");
                entry.Append(theException.GetType().FullName);
                if (!string.IsNullOrEmpty(theException.StackTrace))
                {
                    entry.Append("\r\n");
                    entry.Append(theException.StackTrace);
                }
                AddEntry(theSource, TraceLevel.Error, entry.ToString());
                // Each inner exception is logged as a separate entry after its outer one, from
                // outermost to innermost.
                if (theException.InnerException != null)
                    AddException(theSource, theException.InnerException);
            }
        }

        /// <summary>
        /// Start running the incident log processor.
        /// </summary>
        /// <param name="header">A header label signifies beginning of the log</param>
        public static void Start(string header = null)
        {
            // Listeners flush after every write, so entries reach the outputs even if the process
            // ends abruptly.
            Trace.AutoFlush = true;

            // In case the log was already running stop it (will clean up thread references) 
            Stop();

            // The stopwatch is not reset, so after a restart the timestamps keep counting from the
            // first start.
            mStopWatch.Start();

            mIncidentLogState = IncidentLogState.Running;

            // Create the Incident Processing Thread and mark it as running
            mIncidentProcessor = new Thread(new ThreadStart(IncidentProcessing));
            // As a background thread, it does not keep the process alive if Stop is never called.
            mIncidentProcessor.IsBackground = true;
            mIncidentProcessor.Name = "Incident Processor";
            mIncidentProcessor.Priority = ThreadPriority.Normal;

            if (!string.IsNullOrEmpty(header))
            {
                // The header is queued before the thread starts. The auto-reset event stays set,
                // so the first wait returns at once and the header follows the BEGIN line.
                AddEntry(header);
            }

            mIncidentProcessor.Start();
        }

        /// <summary>
        /// Stop and end the incident log processor if it is currently running
        /// </summary>
        /// <remarks>
        /// This method blocks while Incident Processing completes on the Incident Log Thread
        /// </remarks>
        public static void Stop()
        {
            if (mIncidentProcessor != null && mIncidentProcessor.IsAlive)
            {
                // This entry is queued before the state changes, so the processor's final drain
                // still writes it.
                AddEntry(typeof(IncidentLog).FullName, TraceLevel.Info, "Stopping Incident Log ...");

                // The processor drains the queue before it tests this state, so entries already
                // queued are written before the END line.
                mIncidentLogState = IncidentLogState.Stopped;

                // THE INCIDENT LOG IS NOW STOPPED AND WILL BE ENDED
                // --> Log will not trace any incidents until Start() is successfully called again 

                // Signal (trigger) the incident processor 
                // so it can quickly stop processing incidents and end
                mIncidentAdded.Set();

                // This blocks until the processor has written the END line and closed the trace
                // listeners.
                mIncidentProcessor.Join();
            }

            mIncidentProcessor = null;
        }

        private static void AddEntry(object theSource, TraceLevel theSeverity, string theDescription)
        {
            // TraceLevel orders Off < Error < Warning < Info < Verbose, so an entry more detailed
            // than the configured level is dropped here. The default level is Verbose, so
            // everything is kept.
            if(mLevelSwitch.Level < theSeverity)
            {
                return;
            }

            // theSource must be non-null because ToString is called on it. The timestamp is the
            // time of day when the type was initialised, to whole seconds, plus the stopwatch
            // time. For example, 14:05:09 plus 2.5 s gives 14:05:11.5, and a run longer than a day
            // shows a day part, such as 1.00:00:01.
            IncidentEntry entry = new IncidentEntry(theSource.ToString(), theDescription, theSeverity, mStartingTime + mStopWatch.Elapsed);

            // Add entry to Incident Queue
            lock (mIncidentQueue)
            {
                mIncidentQueue.Enqueue(entry);
            }

            // Set the incident added event to trigger the incident processing
            mIncidentAdded.Set();
        }

        /// <summary>
        /// Used internally to insert an unformatted header line for a new incident log run
        /// </summary>
        private static void AddEntry(string theDescription)
        {
            // Severity Off makes ToString print the header text raw. This overload skips the level
            // filter, so a header is always queued.
            IncidentEntry entry = new IncidentEntry(null, theDescription, TraceLevel.Off, TimeSpan.MinValue);

            // Add entry to Incident Queue
            lock (mIncidentQueue)
            {
                mIncidentQueue.Enqueue(entry);
            }

            // Set the incident added event to trigger the incident processing
            mIncidentAdded.Set();
        }


        /// <summary>
        /// Incident processing callback for incident processing thread
        /// </summary>
        private static void IncidentProcessing()
        {
            // Run continuously until we are paused, ending, or there are no incidents to process
            Trace.AutoFlush = true;
            // This line is written directly, not queued, so it carries the wall-clock date and
            // ignores the level switch.
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:MM/dd/yyyy HH:mm:ss} INCIDENT LOG BEGIN =============================================", DateTime.Now));
            do
            {
                // Block until there is an incident to process
                mIncidentAdded.WaitOne();

                bool continueProcessing = true;

                while (mIncidentLogState != IncidentLogState.Paused && continueProcessing)
                {
                    // Find, dequeue, and log an incident
                    IncidentEntry entry = null;

                    lock (mIncidentQueue)
                    {
                        // The assignment records whether the queue held an entry. An empty queue
                        // ends the inner loop, and the thread goes back to waiting on the event.
                        if (continueProcessing = 0 < mIncidentQueue.Count)
                        {
                            // Get the oldest incident and log it to the trace listeners
                            entry = mIncidentQueue.Dequeue();
                        }
                    }

                    if (continueProcessing)
                    {
                        Trace.WriteLine(entry);
                    }
                }

                // If stopped mIncidentLogState will terminate the loop
            } while (mIncidentLogState != IncidentLogState.Stopped);

            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,  "{0:MM/dd/yyyy HH:mm:ss} INCIDENT LOG END =============================================", DateTime.Now));
            // Closing flushes and closes all trace listeners.
            Trace.Close();
        }

        #region private members and classes

        /// <summary>
        /// This is an immutable queued record, built on the caller's thread and formatted on the
        /// processor thread.
        /// </summary>
        private class IncidentEntry
        {
            public readonly string Source;
            public readonly string Description;
            public readonly TraceLevel Severity;
            public readonly TimeSpan TimeStamp;

            internal IncidentEntry(string theSource, string theDescription, TraceLevel theSeverity, TimeSpan theTimestamp)
            {
                Source = theSource;
                Description = theDescription;
                Severity = theSeverity;
                TimeStamp = theTimestamp;
            }

            /// <summary>
            /// Formatted string of an incident used for inserting in log file
            /// </summary>
            /// <returns>The formatted string</returns>
            public override string ToString()
            {
                if (Severity == TraceLevel.Off)
                {
                    return Description;
                }

                return string.Format(
                            CultureInfo.InvariantCulture, "{0:c}|{1}|{2}|{3}", 
                            TimeStamp,
                            Severity.ToString().Substring(0, 4).ToUpper(CultureInfo.InvariantCulture),
                            Source,
                            Description);
            }
        }

        private enum IncidentLogState
        {
            Stopped = 0,
            Running,
            Paused
        };

        /// <summary>
        /// The queue of incidents waiting to be logged
        /// </summary>
        private static readonly Queue<IncidentEntry> mIncidentQueue = new Queue<IncidentEntry>();

        /// <summary>
        /// Incident queue signal used to unblock waiting incident processing when an incident is added 
        /// </summary>
        private static AutoResetEvent mIncidentAdded = new AutoResetEvent(false);

        /// <summary>
        /// The Incident Processing Thread 
        /// </summary>
        private static Thread mIncidentProcessor = null;

        private static IncidentLogState mIncidentLogState = IncidentLogState.Stopped;

        private static readonly Stopwatch mStopWatch = new Stopwatch();
        /// <summary>
        /// This value is captured once, when the type is initialised, and carries no date.
        /// </summary>
        private static readonly TimeSpan mStartingTime = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

        private static readonly TraceSwitch mLevelSwitch = new TraceSwitch("LogLevel",
            "TraceSwitch to set logging level", "Verbose");
        #endregion
    }
}
