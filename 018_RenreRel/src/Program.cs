namespace RenreRel
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using LaunchDarkly.Client;
    using LaunchDarkly.Xamarin;
    using Microsoft.Win32;

    /// <summary>
    /// The entrypoint to the executable.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// The sdk environment key for test environment
        /// </summary>
        private const string LDSdk_Key_Env_Test = "YOUR_LAUNCHDARKLY_TEST_MOBILE_KEY"; // Testing LDSdk Key for Windows

        /// <summary>
        /// The sdk environment key for production environment
        /// </summary>
        private const string LDSdk_Key_Env_Prod = "YOUR_LAUNCHDARKLY_PRODUCTION_MOBILE_KEY"; // Production LDSdk Key for Windows

        /// <summary>
        /// The Registry path for feature key
        /// </summary>
        private const string REGKEY_FEATURE = @"SOFTWARE\Obrotro\Receiver\Feature";

        /// <summary>
        /// The Registry name for user key
        /// </summary>
        private const string REGVAL_USER = @"UserKey";

        /// <summary>
        /// The Registry path for stores key
        /// </summary>
        private const string REGKEY_STORE_SITES = @"Software\Obrotro\Dazzle\Sites";

        /// <summary>
        /// The Registry name for store service configuration url key
        /// </summary>
        private const string REGVAL_CONFIG_URL = @"configUrl";

        /// <summary>
        /// The flag to identify store url
        /// </summary>
        private const string LD_CUSTOM_KEY = @"CtxStoreHostName";

        /// <summary>
        /// The Registry path for Obrotro root key
        /// </summary>
        private const string REGKEY_OBROTRO_ROOT = @"Software\Obrotro";

        /// <summary>
        /// The registry name to enable/disable test environment feature flags
        /// </summary>
        private const string REGVAL_FF_TEST_ENV = @"EnableFeatureFlagTestEnv";

        /// <summary>
        /// The main entry point for the executable program.
        /// </summary>
        /// <param name="args">Program arguments.</param>
        private static void Main(string[] args)
        {
            Mutex mutex = null;

            try
            {
                bool nNewmutexCreated = false;

                using (mutex = new Mutex(true, @"Local\ObrotroFFUpdater", out nNewmutexCreated))
                {
                    // Local\ scopes the mutex to the current session, so one instance runs per
                    // session. Only the creating process owns it (initiallyOwned is true), so only
                    // that process updates flags and releases.
                    if (nNewmutexCreated)
                    {
                        UpdateFeatureFlag();
                        mutex.ReleaseMutex();
                    }

                    // we always need to dispose the mutex
                    mutex.Dispose();
                }
            }
            catch (Exception)
            {
                if (mutex != null)
                {
                    mutex.ReleaseMutex();
                    mutex.Dispose();
                }
            }

            return;
        }

        /// <summary>
        /// updates feature flags from launch darkly
        /// </summary>
        private static void UpdateFeatureFlag()
        {
            try
            {
                string sdk_Key_ToUse = LDSdk_Key_Env_Prod;
                // The environment switch is per machine (HKLM), while the user key and store hosts
                // are per user (HKCU).
                if (IsTestEnvironmentEnabled())
                {
                    sdk_Key_ToUse = LDSdk_Key_Env_Test;
                }

                List<string> storeUrlInfo = GetStoreURLInfo();
                // Every host is followed by ';', so "a.example" and "b.example" give
                // "a.example;b.example;". With no stores the attribute is "".
                string storeURL = "";

                // Concatenate store URLs, separating them by ';'
                foreach (string item in storeUrlInfo)
                {
                    storeURL += item.ToString();
                    storeURL += ";";
                }

                User user = User.Builder(GetUserKey())
                                .Custom(LD_CUSTOM_KEY, storeURL)
                                .Build();

                TimeSpan storeInitTimeout = TimeSpan.FromSeconds(10);

                // Streaming is off, so the client does a polling fetch, which suits a process that
                // exits right after writing. Init waits up to the timeout for flag values.
                LdClient client = LdClient.Init(Configuration.Builder(sdk_Key_ToUse).IsStreamingEnabled(false).Build(), user, storeInitTimeout);

                client.IdentifyAsync(user);

                using (RegistryKey regAccess = Registry.CurrentUser.CreateSubKey(REGKEY_FEATURE))
                {
                    if (regAccess != null)
                    {
                        // Fetch all flag metadata.
                        var allFlags = client.AllFlags();

                        // An empty flag set leaves every existing registry value untouched.
                        if (allFlags.Count > 0)
                        {
                            // Overwrite all the values from the code/registry
                            foreach (KeyValuePair<String, LaunchDarkly.Client.LdValue> entry in allFlags)
                            {
                                // An existing value is removed first so a flag whose type changed
                                // is not left with its old kind. Flags of an unhandled type
                                // (default branch) end up deleted and not rewritten.
                                if (regAccess.GetValue(entry.Key) != null)
                                {
                                    regAccess.DeleteValue(entry.Key);
                                }

                                switch (entry.Value.Type)
                                {
                                    case LdValueType.Number:
                                        // Numbers are stored as DWORD. A value that isn't a whole
                                        // Int32 makes Parse throw, which ends the loop and the
                                        // method through the outer catch, leaving the remaining
                                        // flags unwritten.
                                        regAccess.SetValue(entry.Key, Int32.Parse(entry.Value.ToString()), RegistryValueKind.DWord);
                                        break;
                                    case LdValueType.Bool:
                                    case LdValueType.String:
                                        // Bool and String flags are both stored as REG_SZ holding
                                        // the value's text.
                                        regAccess.SetValue(entry.Key, entry.Value.ToString(), RegistryValueKind.String);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }

                        regAccess.Close();
                    }
                }

                // Flush sends queued analytics events before the client is disposed.
                client.Flush();
                client.Dispose();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Get the user key from registry.
        /// </summary>
        /// <returns>The user key.</returns>
        private static string GetUserKey()
        {
            // If the registry access throws, the caller gets "" as the user key.
            String userKey = "";

            try
            {
                // CreateSubKey creates the root key if it is absent, so a generated key can be
                // persisted. That lets the same user key be reused on later runs, which keeps flag
                // evaluation stable for the user.
                using (RegistryKey regAccess = Registry.CurrentUser.CreateSubKey(REGKEY_OBROTRO_ROOT))
                {
                    if (regAccess != null)
                    {
                        userKey = (string)regAccess.GetValue(REGVAL_USER);
                        if (string.IsNullOrEmpty(userKey))
                        {
                            userKey = Guid.NewGuid().ToString();
                            regAccess.SetValue(REGVAL_USER, userKey, RegistryValueKind.String);
                        }

                        regAccess.Close();
                    }
                    else
                    {
                        // Without a writable key a fresh GUID is used just for this run.
                        userKey = Guid.NewGuid().ToString();
                    }
                }
            }
            catch (Exception)
            {
            }

            return userKey;
        }

        /// <summary>
        /// Gets the host names of the configured stores from the registry.
        /// </summary>
        /// <returns>The list of store host names.</returns>
        private static List<string> GetStoreURLInfo()
        {
            List<string> storeurlList = new List<string>();

            try
            {
                using (RegistryKey regAccess = Registry.CurrentUser.OpenSubKey(REGKEY_STORE_SITES, false))
                {
                    if (regAccess != null)
                    {
                        foreach (string subKeyName in regAccess.GetSubKeyNames())
                        {
                            // A subkey without configUrl makes the Uri constructor throw. That
                            // ends collection, but hosts gathered before it are still returned.
                            using (RegistryKey subKey = regAccess.OpenSubKey(subKeyName))
                            {
                                // get host part of Obrotro Store Service configuration URL
                                Uri toUri = new Uri((string)subKey.GetValue(REGVAL_CONFIG_URL, null));
                                // Only the host part is kept, so different paths on one store host
                                // give the same entry.
                                storeurlList.Add(toUri.Host);
                            }
                        }

                        regAccess.Close();
                    }
                }
            }
            catch (Exception)
            {
            }

            return storeurlList;
        }

        /// <summary>
        /// Determines if test environment is enabled by reading a registry values.
        /// </summary>
        /// <returns>true if enabled; false otherwise.</returns>
        private static bool IsTestEnvironmentEnabled()
        {
            bool isFlagEnabled = false;
            try
            {
                using (RegistryKey regAccess = Registry.LocalMachine.OpenSubKey(REGKEY_OBROTRO_ROOT, false))
                {
                    if (regAccess != null)
                    {
                        string ffTestEnvEnabled = (string)regAccess.GetValue(REGVAL_FF_TEST_ENV);
                        // A missing value makes ToLower throw, and the catch yields false. The
                        // comparison ignores case, so "TRUE" also enables the test key.
                        if (string.Equals("true", ffTestEnvEnabled.ToLower()))
                        {
                            isFlagEnabled = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return isFlagEnabled;
        }
    }
}
