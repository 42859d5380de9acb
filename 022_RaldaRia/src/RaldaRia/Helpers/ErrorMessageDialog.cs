/*
 * Declares update result codes and dialog button kinds, each with an explicit value; ERROR_TYPE
 * runs from -1 for a failed update check, through 0 for success, up to 6.
 */
using System.Windows.Forms;

namespace RaldaRia.Helpers
{
    public enum ERROR_TYPE
    {
        GALRETIA_ERROR_CHECKING_UPDATES = -1,
        GALRETIA_AUTOUPDATE_SUCCESS = 0,
        GALRETIA_AUTOUPDATE_FAILURE = 1,
        GALRETIA_UPDATER_SOFTWARE_UPTODATE = 2,
        GALRETIA_ERROR_CANNOT_CREATE_COMMANDLINE = 3,
        GALRETIA_SHOW_USING_STORE_FRONT_POLICY = 4,
        GALRETIA_ERROR_INSTALLATION_ALREADY_RUNNING = 5,
        GALRETIA_SERVER_NOT_REACHABLE = 6,
    }
    public enum ERROR_DIAG_BUTTON_TYPE
    {
        RETRY = 0,
        CANCEL = 1,
        OK = 2,
        ABORT = 3,
        YES = 4,
        NO = 5,
        NONE = 6, //When no button is to be rendered
        YES_FOLLOW_SF = 7
    }
}
