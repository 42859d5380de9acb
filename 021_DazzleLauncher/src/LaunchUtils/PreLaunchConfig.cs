using Dazzle;
using Microsoft.Win32;

namespace PreLaunch
{
    /// <summary>
    /// Pre-launch: resources started ahead of use, once a day. Which have run is kept as values
    /// "Prelaunch_&lt;resource id&gt;" under HKCU Software\Obrotro\Dazzle\PreLaunch.
    /// </summary>
    public static class PreLaunchConfig
    {
        private const string PreLaunchKey = @"Software\Obrotro\Dazzle\PreLaunch";

        // The pre-launch threads write the key at the same time, which Mono's registry cannot take.
        private static readonly object KeyLock = new object();

        public static bool PreLaunchIsEnabled
        {
            get { return Config.PreLaunchIsEnabled; }
        }

        public static void SetPreLaunchExecutedState(string name)
        {
            lock (KeyLock)
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(PreLaunchKey))
                {
                    key.SetValue(name, "1");
                }
            }
        }

        public static void ResetAllPreLaunchExecutedState()
        {
            lock (KeyLock)
            {
                Registry.CurrentUser.DeleteSubKeyTree(PreLaunchKey, false);
            }
        }

        /// <summary>
        /// Whether pre-launch runs; it starts at once (0 seconds from now).
        /// </summary>
        public static bool ProcessPreLaunchStuff(out double preLaunchStartTime)
        {
            preLaunchStartTime = 0;
            return PreLaunchIsEnabled;
        }
    }
}
