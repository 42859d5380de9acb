namespace Settings
{
    /// <summary>
    /// Names used with the settings store.
    /// </summary>
    public static class GalretiaSettingsConst
    {
        public static class Analytics
        {
            public const string PATH = "Analytics";
            public const string CRASH_REPORTING = "CrashReporting";
            public const string Sentry = "Sentry";
            public const string GoogleAnalytics = "GoogleAnalytics";
        }

        /// <summary>
        /// Which storage a read comes from.
        /// </summary>
        public static class SettingsFromStorage
        {
            public const uint APP_PREF_FILE = (uint)CtxSettings.Hive.Local;
        }

        /// <summary>
        /// Status codes of the settings calls.
        /// </summary>
        public const int SUCCESS = 0;
        public const int NOT_FOUND = 1;
        public const int FAILED = 2;
    }
}
