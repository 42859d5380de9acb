/*
 * Reads the browser's executable path, extra command-line arguments and connection timeout from a
 * fixed registry subkey. It looks under HKEY_LOCAL_MACHINE first, and under HKEY_CURRENT_USER only
 * when the machine hive lacks the subkey. Load is the only entry point: it sets the status and,
 * when that status is Enabled, the three values, which the getters return unchanged. Until Load
 * finds the subkey, the status keeps its default NotConfigured and the path and arguments stay
 * null. WorkspaceBrowserManager calls Load once per instance and reads the properties afterwards.
 */
using Dazzle.Logger;
using Microsoft.Win32;

namespace Dazzle.Launcher.WorkspaceBrowser
{
    /// <summary>
    /// Browser configuration values stored in registry
    /// </summary>
    internal class BrowserConfig
    {
        /// <summary>
        /// NotConfigured is the first member and so the zero value the status field starts with.
        /// LoadInternal relies on this to tell a missing subkey from a loaded one.
        /// </summary>
        enum BrowserStatus
        {
            NotConfigured,
            Enabled,
            Disabled
        };

        /// <summary>
        /// Path to the browser executable
        /// </summary>
        private string _browserExePath;

        /// <summary>
        /// Command line arguments to browser
        /// </summary>
        private string _browserCmdLineArgs;

        /// <summary>
        /// Maximum duration to wait till the browser understands standard input and output
        /// </summary>
        private int _connectionTimeoutSecs;

        /// <summary>
        /// The desired status of reading different browser values
        /// </summary>
        private BrowserStatus _browserStatus;

        /// <summary>
        /// Becomes true only after a Load that found the subkey, because GetBrowserStatus is the
        /// only place the status is set to Enabled.
        /// </summary>
        public bool IsBrowserEnabled()
        {
            return _browserStatus == BrowserStatus.Enabled;
        }

        /// <summary>
        /// Gets path to the browser executable
        /// </summary>
        public string BrowserExePath
        {
            get
            {
                return _browserExePath;
            }
        }

        /// <summary>
        /// Gets command line arguments to browser
        /// </summary>
        public string BrowserCmdLineArgs
        {
            get
            {
                return _browserCmdLineArgs;
            }
        }

        /// <summary>
        /// Gets maximum duration to wait till the browser understands standard input and output
        /// </summary>
        public int ConnectionTimeoutSecs
        {
            get
            {
                return _connectionTimeoutSecs;
            }
        }

        /// <summary>
        /// Default values for browser fields
        /// </summary>
        private readonly int DefaultConnectionTimeOutInSecs = 30;

        /// <summary>
        /// Gets the browser status; the browser is always treated as enabled
        /// </summary>
        /// <param name="key">handle to registry</param>
        /// <returns>Returns desired BrowserStatus</returns>
        private BrowserStatus GetBrowserStatus(RegistryKey key)
        {
            // The key is never read, so finding the subkey is by itself enough to make the status
            // Enabled.
            return BrowserStatus.Enabled;
        }

        /// <summary>
        /// Gets the path from registry
        /// </summary>
        /// <param name="key">handle to registry</param>
        /// <returns>Returns path to the browser executable</returns>
        private string GetBrowserPath(RegistryKey key)
        {
            // GetValue returns null when the value is missing. A value stored as a non-string
            // registry type makes the cast throw InvalidCastException, which Load catches and
            // logs.
            return (string)key.GetValue("ObrotroEnterpriseBrowserInstallPath");
        }

        /// <summary>
        /// Gets browser command line argument from registry
        /// </summary>
        /// <param name="key">handle to registry</param>
        /// <returns>Returns browser command line arguments</returns>
        private string GetBrowserCmdLineArgs(RegistryKey key)
        {
            // A missing value yields null. Both string concatenation and string.Format in the
            // manager treat null as empty, so the effect is no extra arguments.
            return (string)key.GetValue("ObrotroEnterpriseBrowserCmdLineArgs");
        }

        /// <summary>
        /// Gets the connection timeout in seconds
        /// </summary>
        /// <param name="key">handle to registry</param>
        /// <returns>Returns desired ConnectionTimeoutSecs</returns>
        private int GetConnectionTimeoutSecs(RegistryKey key)
        {
            // Starting from 30 seconds means an absent registry value still gives a usable
            // timeout.
            int connectionTimeoutSecs = DefaultConnectionTimeOutInSecs;

            object value = key.GetValue("ConnectionTimeoutSecs");
            if (value != null)
            {
                // Unboxing to int needs a DWORD value. A string value such as "45" throws
                // InvalidCastException here, and the exception propagates to the catch in Load.
                connectionTimeoutSecs = (int)value;
            }

            return connectionTimeoutSecs;
        }

        /// <summary>
        /// Loads the values from registry
        /// </summary>
        /// <param name="key">handle to registry</param>
        private void LoadValues(RegistryKey key)
        {
            // The status is stored first so LoadInternal can report it, even though the three
            // reads below happen only when it is Enabled.
            _browserStatus = GetBrowserStatus(key);
            if( _browserStatus == BrowserStatus.Enabled)
            {
                _browserExePath = GetBrowserPath(key);
                _browserCmdLineArgs = GetBrowserCmdLineArgs(key);
                _connectionTimeoutSecs = GetConnectionTimeoutSecs(key);
            }
        }

        /// <summary>
        /// Internal method to load Workspace Browser settings from the registry.
        /// </summary>
        /// <param name="key">(Sub) key of the registry where policy data is stored</param>
        /// <returns> True if WorkspaceBrowser is configured on current machine </returns>
        private bool LoadInternal(RegistryKey key)
        {
            // OpenSubKey returns null when the path does not exist, which leaves every field
            // unchanged. The using block disposes the subkey once its values have been copied into
            // fields.
            using (RegistryKey subKey = key.OpenSubKey(@"SOFTWARE\Obrotro\ObrotroEnterpriseBrowser"))
            {
                if (subKey != null)
                {
                    LoadValues(subKey);
                }
            }
            // Evaluated after the using block. If the subkey was missing, the status is still
            // NotConfigured, this returns false, and Load moves on to the user hive.
            return _browserStatus != BrowserStatus.NotConfigured;
        }

        /// <summary>
        /// Load Workspace Browser settings from the registry.
        /// </summary>
        public void Load()
        {
            try
            {
                // Machine-wide settings take precedence. The user hive is read only when the
                // machine hive has no subkey, and its return value is ignored because the status
                // field already records the result.
                if (!LoadInternal(Registry.LocalMachine))
                {
                    LoadInternal(Registry.CurrentUser);
                }
            }
            catch (System.Exception ex)
            {
                // Registry and cast errors are logged and not rethrown, so constructing the
                // manager does not fail on a bad registry value. IsBrowserEnabled then reports
                // whatever status was set before the error.
                Tracer.Launch.Error(ex, "exception caught while loading browser configuration");
            }
        }
    };
}
