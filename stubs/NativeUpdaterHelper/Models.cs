// Stands in for the types the native updater helper exchanges with its callers: the auto-update state it reports,
// the policy owner, and one entry of its list of available updates.
using System;
using System.Runtime.InteropServices;

namespace UpdaterServiceUtility.Models
{
    public enum AUTOUPDATE_STATE
    {
        Unset = 0,
        Platform_Default = 1,
        IEU_ENABLED = 2,
        ALREADY_UP_TO_DATE = 3,
        AUTOUPDATE_ERROR = 4
    }

    public enum AUTOUPADTE_POLICY_OWNER
    {
        AUTOUPADTE_POLICY_OWNER_GPO,
        AUTOUPADTE_POLICY_OWNER_FILE,
        AUTOUPADTE_POLICY_OWNER_REGISTRY,
        AUTOUPADTE_POLICY_OWNER_USER_CONTROL,
        AUTOUPADTE_POLICY_OWNER_AIP
    }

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
