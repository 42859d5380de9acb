/*
 * Declares the P/Invoke entry points into TorteZoHelper.dll that the service uses: a signature
 * check on a file path, an installer download into a folder, and reads of the auto-update policy
 * state and the selected channel.
 */
using UpdaterServiceUtility.Models;
using System;
using System.Runtime.InteropServices;

namespace UpdaterService.Apis
{
    internal static class UpdateApis
    {
        /// <summary>
        /// The first two entry points use Cdecl and the last two use StdCall; each declared
        /// convention has to match its native export.
        /// </summary>
        [DllImport("TorteZoHelper.dll", EntryPoint = "ValidateSignature", CharSet = CharSet.Unicode,
            CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool ValidateSignature(string filePath);

        [DllImport("TorteZoHelper.dll", EntryPoint = "DownloadRTME", CharSet = CharSet.Unicode,
            CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool DownloadRTME(string folderPath, string rtmeMsiPath);

        [DllImport("TorteZoHelper.dll", EntryPoint = "GetAutoUpdateState", CharSet = CharSet.Unicode,
        CallingConvention = CallingConvention.StdCall)]
        public static extern AUTOUPDATE_STATE GetAutoUpdateState(IntPtr policyinfo);

        /// <summary>
        /// Returns a raw unmanaged pointer instead of a string, so callers marshal it themselves;
        /// UpdateValidator turns an exception here into IntPtr.Zero.
        /// </summary>
        [DllImport("TorteZoHelper.dll", EntryPoint = "GetSelectedUpdaterChannel", CharSet = CharSet.Ansi,
        CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetSelectedUpdaterChannel();
    }
}
