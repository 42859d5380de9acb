using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace Dazzle.BaseClassLibrary.Utility
{
    public class ProcessHelper
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Brings the main window of the first running process of that name to the front; false
        /// when there is none.
        /// </summary>
        public bool BringWindowToForeground(string processName)
        {
            Process process = Process.GetProcessesByName(processName).FirstOrDefault(p => p.MainWindowHandle != IntPtr.Zero);
            try
            {
                return process != null && SetForegroundWindow(process.MainWindowHandle);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
