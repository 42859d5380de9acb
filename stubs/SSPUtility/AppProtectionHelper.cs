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
    }
}
