// Stand-in for SSPUtility.AppProtectionHelper, the App Protection service controller. No App
// Protection service is installed on this machine, so starting it fails.
namespace SSPUtility
{
    public static class AppProtectionHelper
    {
        /// <summary>
        /// Error code of the service start: 0 when it runs; here the service does not exist.
        /// </summary>
        public const int ServiceDoesNotExist = 1060;

        public static int StartAppProtectionSrv()
        {
            return ServiceDoesNotExist;
        }

        public enum EntryProtectAction
        {
            Enable,
            Disable
        }

        /// <summary>
        /// The app filtering the service was last asked for; cleared with the local policies.
        /// </summary>
        public static EntryProtectAction AppFiltering { get; private set; } = EntryProtectAction.Disable;

        public static void ConfigureAppFiltering(EntryProtectAction action)
        {
            AppFiltering = action;
        }

        public static void ClearLocalAppProtectionPolicies()
        {
            AppFiltering = EntryProtectAction.Disable;
        }

        /// <summary>
        /// Applies the stores' App Protection policies by starting the service; the error code of
        /// the start is returned.
        /// </summary>
        public static int Configure()
        {
            return StartAppProtectionSrv();
        }
    }
}
