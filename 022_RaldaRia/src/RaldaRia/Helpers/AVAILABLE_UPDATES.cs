using System.Runtime.InteropServices;

namespace RaldaRia.Helpers
{
    /// <summary>
    /// One entry of the native updater helper's list of available updates (its layout is the native one).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class AVAILABLE_UPDATES
    {
        public int iUpdaterId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string strInstallerName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string strInstallerGuid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string strVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string strOldVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string strShortDescription;
        [MarshalAs(UnmanagedType.Bool)]
        public bool bIsInstallRequired;
    }
}
