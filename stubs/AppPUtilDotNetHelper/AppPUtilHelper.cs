// Stands in for the App Protection SDK's managed helper (AppPUtilDotNetHelper.AppPUtilHelper).
// There is no App Protection component on this machine: the helper loads, and reports that
// App Protection is not running.
namespace AppPUtilDotNetHelper
{
    public class AppPUtilHelper
    {
        private static AppPUtilHelper _instance;

        private bool _initialized;

        public static AppPUtilHelper GetAppPUtilHelper()
        {
            if (_instance == null)
            {
                _instance = new AppPUtilHelper();
            }
            return _instance;
        }

        public bool Init(string path)
        {
            _initialized = true;
            return _initialized;
        }

        public bool AppPSdkIsAppProtectionRunning()
        {
            return false;
        }
    }
}
