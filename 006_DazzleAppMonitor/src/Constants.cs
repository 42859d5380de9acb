/*
 * Holds shared constants: command-line switch fragments that callers append values to, icon file
 * extensions, jump list category names, a packed HTTP header block and per-category item counts.
 */
namespace Dazzle.AppMonitor
{
    public class Constants
    {
        /// <summary>
        /// Used with LaunchCommandLinesuffix to wrap a value in double quotes; for a value X,
        /// prefix + X + suffix gives -qlaunch "X".
        /// </summary>
        public const string LaunchCommandLinePrefix = "-qlaunch \"";
        public const string LaunchCommandLinesuffix = "\"";
        public const string JumplistAppLaunch = "-jumplistapplaunch \"";
        public const string JumplistDesktopLaunch = "-jumplistdesktoplaunch \"";
        public const string ResourceId = "-id";
        public const string LaunchResource = "-launch";
        public const string APPS_DESKTOPS_ICON_EXT = ".png";
        /// <summary>
        /// StartMenuActions.GetIcon passes this to IconUtility.GetIcon when fetching the icon for
        /// an action's Start Menu shortcut.
        /// </summary>
        public const string ACTIONS_ICON_EXT = ".svg";
        public const string ICO = ".ico";
        public const string IMG = "img";
        public const string GET = "GET";
        public const string WHITE_WORKSPACE_ICON_ICO = "whiteWorkspaceIcon.ico";
        public const string WHITE_WORKSPACE_ICON = "whiteWorkspaceIcon";
        /// <summary>
        /// The header lines are separated by \n, and the string stops right after the
        /// transaction-id header name, so a transaction id must be appended to complete the last
        /// header.
        /// </summary>
        public const string PACKED_HEADER_PREFIX = "Accept:application/json, text/plain, */*\nX-Obrotro-IsUsingHTTPS:Yes\nX-Requested-With:XMLHttpRequest\nObrotro-TransactionId:";
        /// <summary>
        /// Each of these prefixes ends in "storeId " so that the store id can be appended directly,
        /// e.g. "-viewAllResources apps storeId 7".
        /// </summary>
        public const string CMDLINE_PREFIX_VIEW_ALL_APPS = "-viewAllResources apps storeId ";
        public const string CMDLINE_PREFIX_VIEW_ALL_DESKTOPS = "-viewAllResources desktops storeId ";
        public const string CMDLINE_PREFIX_VIEW_ALL_ACTIONS = "-viewAllResources actions storeId ";
        public const string STORE_ID = " storeId ";
        public const string CMD_LINE_OPEN_RECENT_FILE = "-openRecentFile url ";
        /// <summary>
        /// Evaluates to "-openRecentAction id "; StartMenuActions.CreateArguments builds the same
        /// text literally, then appends the id, the STORE_ID text and the current provider's ID.
        /// </summary>
        public const string CMD_LINE_OPEN_RECENT_ACTION = "-openRecentAction " + "id ";

        public const string APPS = "apps";
        public const string DESKTOPS = "desktops";
        public const string FILES = "files";
        public const string ACTIONS = "actions";
        public const string ICON_FOR_FILES ="JumplistFilesIcons";

        /// <summary>
        /// MAX_ACTIONS is zero, unlike the other counts.
        /// </summary>
        public const int MAX_DESKTOPS = 1;
        public const int MAX_FILES = 3;
        public const int MAX_APPS = 3;
        public const int MAX_ACTIONS = 0;
    }

}
