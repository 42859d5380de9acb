using System;
using Logging;

namespace LorleVio
{
    /// <summary>
    /// Native Win32 API wrapper methods.
    /// </summary>
    public class NativeMethods
    {
        // REF: https://msdn.microsoft.com/en-us/library/windows/desktop/aa365744(v=vs.85).aspx

        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
        static extern bool Wow64DisableWow64FsRedirection(
            ref IntPtr ptr
            );

        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
        static extern bool Wow64RevertWow64FsRedirection(
            IntPtr ptr
            );

        /// <summary>
        /// Switches Wow64 FileSystem Redirection OFF to access the native
        /// path (instead of SysWOW64).
        /// </summary>
        public static bool DisableWow64FsRedirection(ref IntPtr pWow64FsRedirection)
        {
            // Disable redirection immediately prior to the native API function call.
            bool rcdFsRedirection = Wow64DisableWow64FsRedirection(ref pWow64FsRedirection);
            // GetLastWin32Error is meaningful here only because the import sets SetLastError =
            // true.
            if (!rcdFsRedirection)
            {
                // ERROR
                IncidentLog.AddError(
                  "DisableWow64FsRedirection",
                  "WOW64 Fs Redirection Disable failed with error: {0}",
                  System.Runtime.InteropServices.Marshal.GetLastWin32Error()
                );
            }
            return rcdFsRedirection;
        }

        /// <summary>
        /// Switches Wow64 FileSystem Redirection back ON.
        /// </summary>
        public static bool EnableWow64FsRedirection(IntPtr pWow64FsRedirection)
        {
            // Re-enable redirection immediately after the native API function call.
            bool rcdRevertFsRedirection = Wow64RevertWow64FsRedirection(pWow64FsRedirection);
            if (!rcdRevertFsRedirection)
            {
                // ERROR
                IncidentLog.AddError(
                  "DisableWow64FsRedirection",
                  "WOW64 Fs Redirection Revert failed with error: {0}",
                  System.Runtime.InteropServices.Marshal.GetLastWin32Error()
                );
            }
            return rcdRevertFsRedirection;
        }
    }
}
