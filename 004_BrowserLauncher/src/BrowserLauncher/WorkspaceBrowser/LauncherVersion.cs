/*
 * Holds the launcher's version as three static fields, currently 1.0.0, which are read without
 * creating an instance.
 */
namespace BrowserLauncher.WorkspaceBrowser
{
    class LauncherVersion
    {
        public LauncherVersion()
        {
        }
        public static int MajorVersion = 1;
        public static int MinorVersion = 0;
        public static int PatchVersion = 0;
    }
}
