// Stands in for the types the native updater helper exchanges with its callers: the auto-update state it reports and
// the policy owner.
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
        AUTOUPDATE_ERROR = 4,
        AUTOUPDATE_DISABLED = 5
    }

    public enum AUTOUPADTE_POLICY_OWNER
    {
        AUTOUPADTE_POLICY_OWNER_GPO,
        AUTOUPADTE_POLICY_OWNER_FILE,
        AUTOUPADTE_POLICY_OWNER_REGISTRY,
        AUTOUPADTE_POLICY_OWNER_USER_CONTROL,
        AUTOUPADTE_POLICY_OWNER_AIP,
        AUTOUPADTE_POLICY_OWNER_USER
    }
}
