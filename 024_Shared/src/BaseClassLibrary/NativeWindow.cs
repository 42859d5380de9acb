using System;
using System.Runtime.InteropServices;

namespace Dazzle.BaseClassLibrary
{
    /// <summary>
    /// A top-level window of another component (such as the sign-in dialog), known by its handle.
    /// </summary>
    public class NativeWindow
    {
        private readonly IntPtr handle;

        private NativeWindow(IntPtr handle)
        {
            this.handle = handle;
        }

        public static NativeWindow FromHandle(IntPtr handle)
        {
            return new NativeWindow(handle);
        }

        /// <summary>
        /// Brings the window to the front; false when Windows refuses.
        /// </summary>
        public bool SetForeground()
        {
            return SetForegroundWindow(handle);
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
