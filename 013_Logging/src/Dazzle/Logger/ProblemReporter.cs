using System;
using System.IO;

namespace Dazzle.Logger
{
    /// <summary>
    /// Collects the errors of one call (a refresh, a launch) on the calling thread and writes a
    /// line for the call to problem.txt when it completes.
    /// </summary>
    public static class ProblemReporter
    {
        [ThreadStatic]
        private static int errorCount;

        [ThreadStatic]
        private static int suppressCount;

        /// <summary>
        /// Notes that the current call met an error.
        /// </summary>
        public static void NoteError()
        {
            errorCount++;
        }

        /// <summary>
        /// Defers CallComplete until EnableCallComplete, so that inner calls don't end the outer one.
        /// </summary>
        public static void SuppressCallComplete()
        {
            suppressCount++;
        }

        public static void EnableCallComplete()
        {
            if (suppressCount > 0)
                suppressCount--;
        }

        /// <summary>
        /// Ends the current call: reports it when it noted errors (or always, with ReportAllLaunches).
        /// </summary>
        public static void CallComplete()
        {
            if (suppressCount > 0)
                return;
            int errors = errorCount;
            errorCount = 0;
            if (!TraceRegistry.EnableProblemReporter || (errors == 0 && !TraceRegistry.ReportAllLaunches))
                return;
            string directory = TraceModule.Directory;
            if (string.IsNullOrEmpty(directory))
                return;
            try
            {
                System.IO.Directory.CreateDirectory(directory);
                File.AppendAllText(Path.Combine(directory, "problem.txt"),
                    string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} call completed with {2} error(s){3}",
                        DateTime.Now, TraceModule.AppName, errors, Environment.NewLine));
            }
            catch (Exception)
            {
            }
        }
    }
}
