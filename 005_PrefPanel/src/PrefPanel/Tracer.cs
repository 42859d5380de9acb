namespace PrefPanel
{
    /// <summary>
    /// The panel's trace: one line per call to the trace listeners.
    /// </summary>
    internal static class Tracer
    {
        public static void WriteLine(string message)
        {
            System.Diagnostics.Trace.WriteLine("PrefPanel: " + message);
        }
    }
}
