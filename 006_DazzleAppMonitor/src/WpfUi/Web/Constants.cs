/*
 * String constants for the web layer: three URNs built on one shared prefix, resource-category and
 * action keys, and a provider key.
 */
using System.Security.Principal;

namespace Dazzle.AppMonitor.WpfUi.Web
{
    public class Constants
    {
        /// <summary>
        /// Every URN below must keep this prefix. For example, FILE_URN is
        /// "urn:obrotro:workspace:file".
        /// </summary>
        public const string URN_PREFIX = "urn:obrotro:workspace:";
        /// <summary>
        /// These values are joined at compile time. Changing URN_PREFIX changes every URN below it.
        /// </summary>
        public const string FEEDCARD_URN = URN_PREFIX + "feedCard";
        public const string FILE_URN = URN_PREFIX + "file";
        public const string ACTION_URN = URN_PREFIX + "action";

        public const string MICRO_APPS = "MICRO_APPS";

        public const string OPEN_RECENT_ACTION = "openRecentAction";
        public const string OPEN_RECENT_FILE = "openRecentFile";
        public const string VIEW_ALL_RESOURCES = "viewAllResources";

        public const string APPS = "apps";
        public const string DESKTOPS = "desktops";
        public const string ACTIONS = "actions";
        public const string ALL_APPS = "allApps";
        public const string ALL_DESKTOPS = "allDesktops";
        public const string ALL_ACTIONS = "allActions";
        public const string PROVIDER = "provider";
    }
}
