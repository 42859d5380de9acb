using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace Dazzle.Launcher.LaunchLib
{
    /// <summary>
    /// Helpers for other processes' windows.
    /// </summary>
    public class ProcessHelper
    {
        private const int SW_RESTORE = 9;

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Restores and activates the main window of the first running process of that name.
        /// </summary>
        /// <returns>false when no such process has a main window</returns>
        public bool BringWindowToForeground(string processName)
        {
            Process process = Process.GetProcessesByName(processName).FirstOrDefault(p => p.MainWindowHandle != IntPtr.Zero);
            if (process == null)
            {
                return false;
            }
            ShowWindow(process.MainWindowHandle, SW_RESTORE);
            return SetForegroundWindow(process.MainWindowHandle);
        }
    }
}
