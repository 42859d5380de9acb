/*
 * Holds the fixed strings used as the category, action, label and custom-dimension names of
 * analytics events. Each value is the exact text that ends up in a traced event. Because these are
 * const, other assemblies compile the value into their own code and keep the old text until they
 * are rebuilt.
 */
namespace Analytics
{
    /// <summary>
    /// Categories, actions, labels and custom dimensions of the analytics events.
    /// </summary>
    public static class CtxAnalyticsConst
    {
        /// <summary>
        /// Action names, passed as the second argument of LogEvent.
        /// </summary>
        public const string ACTION_CLSYNC_FAIL = "clsync_fail";
        public const string ACTION_GALRIZO_AUTO_ENROLL_USAGE = "galrizo_auto_enroll_usage";
        public const string ACTION_GALRIZO_FTU = "galrizo_ftu";
        public const string ACTION_GALRIZO_RTU_LOGIN_NEEDED = "galrizo_rtu_login_needed";
        public const string ACTION_GALRIZO_RTU_LOGIN_NOT_NEEDED = "galrizo_rtu_login_not_needed";
        public const string ACTION_GALRIZO_RTU_TOKEN_REFRESH_NEEDED = "galrizo_rtu_token_refresh_needed";
        public const string ACTION_JUMPLIST_APP_CLICK = "jumplist_app_click";
        public const string ACTION_JUMPLIST_DESKTOP_CLICK = "jumplist_desktop_click";
        public const string ACTION_JUMPLIST_FILE_CLICK = "jumplist_file_click";
        public const string ACTION_QUICK_LAUNCH = "quick_launch";
        public const string ACTION_STARTMENU_ACTION_CLICK = "startmenu_action_click";
        public const string ACTION_STOREBROWSE_CMD = "storebrowse_cmd";
        public const string ACTION_STOREBROWSE_LAUNCH_CMD = "storebrowse_launch_cmd";
        public const string ACTION_TERMINATION = "termination";
        /// <summary>
        /// Category names, passed first. CATEGORY_HDX_SESSION is used for the silent-launch event
        /// in GAEvents.
        /// </summary>
        public const string CATEGORY_CONNECTIONLEASE = "connectionlease";
        public const string CATEGORY_GALRIZO_USAGE = "galrizo_usage";
        public const string CATEGORY_HDX_SESSION = "hdx_session";
        public const string CATEGORY_JUMPLIST = "jumplist";
        public const string CATEGORY_PERFORMANCE = "performance";
        public const string CATEGORY_SESSION = "session";
        public const string CATEGORY_STARTMENU_ACTION = "startmenu_action";
        public const string CATEGORY_STOREBROWSE = "storebrowse";
        /// <summary>
        /// Custom-dimension and property names. CUSTOM_DIMENSION_CONFIG_URL is used both by
        /// SetCustomDimension and by the per-event properties in GAEvents and CASEventService.
        /// </summary>
        public const string CUSTOM_DIMENSION_AVG_CLSYNCAPI_RESPONSE_TIME = "avg_clsyncapi_response_time";
        public const string CUSTOM_DIMENSION_CLSYNC_FAILURE_REASON = "clsync_failure_reason";
        public const string CUSTOM_DIMENSION_CLSYNC_TIME = "clsync_time";
        public const string CUSTOM_DIMENSION_CONFIG_URL = "config_url";
        public const string CUSTOM_DIMENSION_ENDPOINT_DEVICE_ID = "endpoint_device_id";
        public const string CUSTOM_DIMENSION_NUMBER_OF_FILES_DOWNLOADED_PER_CLSYNCOP = "number_of_files_downloaded_per_clsyncop";
        public const string CUSTOM_DIMENSION_NUMBER_OF_FILES_FAILED_PER_CLSYNCOP = "number_of_files_failed_per_clsyncop";
        public const string CUSTOM_DIMENSION_NUMBER_OF_TOTAL_FILES_PER_CLSYNCOP = "number_of_total_files_per_clsyncop";
        public const string CUSTOM_DIMENSION_TRANSACTION_ID = "transaction_id";
        public const string CUSTOM_DIMENSION_WORKSPACE_URL = "workspace_url";
        /// <summary>
        /// Label values, passed as the third argument of LogEvent.
        /// </summary>
        public const string LABEL_ALL_APPS = "all_apps";
        public const string LABEL_ALL_DESKTOPS = "all_desktops";
        public const string LABEL_SILENT_SESSION_CONNECTED = "silent_session_connected";
        public const string LABEL_USER_CHOOSE_ENROLL = "user_choose_enroll";
    }
}
