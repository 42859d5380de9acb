namespace Dazzle.Logger
{
    /// <summary>
    /// Switches that Config reads from the registry and hands to the logger.
    /// </summary>
    public static class TraceRegistry
    {
        /// <summary>
        /// When set, calls that noted an error are written to problem.txt in the trace folder.
        /// </summary>
        public static bool EnableProblemReporter;

        /// <summary>
        /// When set, every completed call is written to problem.txt, with or without an error.
        /// </summary>
        public static bool ReportAllLaunches;
    }
}
