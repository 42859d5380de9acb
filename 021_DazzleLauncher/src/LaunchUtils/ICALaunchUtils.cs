using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace Dazzle.LaunchUtils
{
    /// <summary>
    /// Reading and finishing the launch (.ica) files the store hands out.
    /// </summary>
    public static class ICALaunchUtils
    {
        /// <summary>
        /// Set while the reconnect of a store's open sessions runs, so that a second reconnect is not started.
        /// </summary>
        public static bool ReconnectionInProgress { get; set; }

        [DllImport("user32.dll")]
        private static extern bool AllowSetForegroundWindow(int dwProcessId);

        /// <summary>
        /// Adds "EndIFDCD=&lt;ms since 1970 UTC&gt;", the time the file finished downloading, after the
        /// StartIFDCD line the store wrote from the launch request; a file without one is left as it is.
        /// </summary>
        public static string GetChangedIcaFileWithEndIFDCD(string icaContent)
        {
            if (string.IsNullOrEmpty(icaContent))
                return icaContent;
            string[] lines = icaContent.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            int start = Array.FindIndex(lines, l => l.StartsWith("StartIFDCD=", StringComparison.OrdinalIgnoreCase));
            if (start < 0)
                return icaContent;
            string end = string.Format("EndIFDCD={0:0}", (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds);
            return string.Join("\r\n", lines.Where(l => !l.StartsWith("EndIFDCD=", StringComparison.OrdinalIgnoreCase)).Take(start + 1)
                .Concat(new[] { end }).Concat(lines.Skip(start + 1).Where(l => !l.StartsWith("EndIFDCD=", StringComparison.OrdinalIgnoreCase))));
        }

        /// <summary>
        /// The published name of the file's application: the first entry of [ApplicationServers].
        /// </summary>
        public static string GetInternalNameFromICAFileContent(string icaContent)
        {
            string[] lines = (icaContent ?? "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            int section = Array.FindIndex(lines, l => l.Trim().Equals("[ApplicationServers]", StringComparison.OrdinalIgnoreCase));
            string entry = section < 0 ? null : lines.Skip(section + 1).TakeWhile(l => !l.StartsWith("[")).FirstOrDefault(l => l.Contains("="));
            return entry == null ? null : entry.Substring(0, entry.IndexOf('='));
        }

        /// <summary>
        /// The title the user sees: the Title line of the application's section, else its published name.
        /// </summary>
        public static string GetResourceNameFromICAFileContent(string icaContent)
        {
            string name = GetInternalNameFromICAFileContent(icaContent);
            string[] lines = (icaContent ?? "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            int section = Array.FindIndex(lines, l => l.Trim() == "[" + name + "]");
            string title = section < 0 ? null : lines.Skip(section + 1).TakeWhile(l => !l.StartsWith("[")).FirstOrDefault(l => l.StartsWith("Title="));
            return title == null ? name : title.Substring("Title=".Length);
        }

        /// <summary>
        /// Lets the running session engine (wfcrun32) bring its window to the front.
        /// </summary>
        public static void AllowSetForegroundWindowToWfcrun32()
        {
            foreach (Process process in Process.GetProcessesByName("wfcrun32"))
            {
                AllowSetForegroundWindow(process.Id);
            }
        }
    }
}
