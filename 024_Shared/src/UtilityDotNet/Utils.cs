using System;
using System.Diagnostics;

namespace UtilityDotNet
{
    public static class Utils
    {
        /// <summary>
        /// How long this process has been running, for timing traces.
        /// </summary>
        public static string GetLog()
        {
            return (DateTime.Now - Process.GetCurrentProcess().StartTime).TotalMilliseconds + " ms since start";
        }
    }
}
