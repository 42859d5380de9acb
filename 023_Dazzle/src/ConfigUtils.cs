namespace Dazzle
{
    using Dazzle.Logger;
    using FeatureFlagDotNetHelper;
    using Microsoft.Win32;
    using Settings;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security.Principal;

    /// <summary>
    /// Typed readers over the registry priority lists of Config and over the shared-config storage,
    /// platform checks and lookups of stores by service-record id.
    /// </summary>
    public static class ConfigUtils
    {
        #region Registry readers
        /// <summary>
        /// The first key in the list that holds the value decides; null entries (no primary store)
        /// are skipped. Names match without regard to case.
        /// </summary>
        private static object GetValue(IList<CachedRegistryKey> keys, string name)
        {
            foreach (CachedRegistryKey key in keys)
            {
                object value = key?.GetValue(name, null);
                if (value != null)
                    return value;
            }
            return null;
        }

        /// <summary>
        /// A DWORD is true when not 0; text may be true/false or a number. Anything else is null.
        /// </summary>
        private static bool? ParseBool(object value)
        {
            if (value is int || value is long)
                return Convert.ToInt64(value) != 0;
            string text = (value as string)?.Trim();
            bool result;
            long number;
            if (bool.TryParse(text, out result))
                return result;
            if (long.TryParse(text, out number))
                return number != 0;
            return null;
        }

        private static long? ParseNumber(object value)
        {
            long number;
            if (value is int || value is long)
                return Convert.ToInt64(value);
            if (long.TryParse((value as string)?.Trim(), out number))
                return number;
            return null;
        }

        public static bool GetBoolValue(IList<CachedRegistryKey> keys, string name, bool defaultValue)
        {
            return ParseBool(GetValue(keys, name)) ?? defaultValue;
        }

        public static bool? GetOptionalBoolValue(IList<CachedRegistryKey> keys, string name, bool? defaultValue)
        {
            return ParseBool(GetValue(keys, name)) ?? defaultValue;
        }

        public static int GetDwordValue(IList<CachedRegistryKey> keys, string name, int defaultValue)
        {
            return (int?)ParseNumber(GetValue(keys, name)) ?? defaultValue;
        }

        /// <summary>
        /// The value is a number of milliseconds.
        /// </summary>
        public static TimeSpan GetTimeSpanValueAsMs(IList<CachedRegistryKey> keys, string name, TimeSpan defaultValue)
        {
            long? ms = ParseNumber(GetValue(keys, name));
            return ms.HasValue ? TimeSpan.FromMilliseconds(ms.Value) : defaultValue;
        }

        /// <summary>
        /// fromRegistry tells whether the value came from one of the keys rather than the default.
        /// A multi-string value is joined with ';'. Without allowEmpty an empty value counts as absent.
        /// </summary>
        public static string GetStringValue(IList<CachedRegistryKey> keys, string name, string defaultValue, out bool fromRegistry, bool expandEnvironmentVariables, bool allowEmpty)
        {
            fromRegistry = false;
            foreach (CachedRegistryKey key in keys)
            {
                object value = key?.GetValue(name, null);
                string text = value is string[] ? string.Join(";", (string[])value) : value?.ToString();
                if (text == null || (text.Length == 0 && !allowEmpty))
                    continue;
                fromRegistry = true;
                return expandEnvironmentVariables ? Utils.ExpandEnvironmentVariables(text) : text;
            }
            return defaultValue;
        }

        /// <summary>
        /// Writes a string value. True when it differs from what the key held; a missing key
        /// (null) changes nothing.
        /// </summary>
        public static bool SetConfigValue(RegistryKey key, string name, string value)
        {
            if (key == null || Equals(key.GetValue(name)?.ToString(), value))
                return false;
            key.SetValue(name, value, RegistryValueKind.String);
            return true;
        }
        #endregion

        #region Shared config
        // The shared-config storage is the settings library: paths are named like the legacy
        // policy keys, so the same value name is looked for under each sdk path.
        private static readonly uint StorageCategory = (uint)CtxSettings.Hive.Local;

        private static string GetStringFromStorage(IList<string> sdkKeys, string name)
        {
            try
            {
                var storage = new CtxSettingsStub();
                foreach (string path in sdkKeys)
                {
                    var (err, value) = storage.GetString(StorageCategory, path, name);
                    if (err == 0 && value != null)
                        return value;
                }
            }
            catch (Exception e)
            {
                Tracer.Misc.Error(e, "Shared config read of {0} failed", name);
            }
            return null;
        }

        /// <summary>
        /// fromPolicySetting tells whether the storage held the value.
        /// </summary>
        public static bool GetBoolValueFromStorage(IList<string> sdkKeys, string name, bool defaultValue, out bool fromPolicySetting)
        {
            bool? value = ParseBool(GetStringFromStorage(sdkKeys, name));
            fromPolicySetting = value.HasValue;
            return value ?? defaultValue;
        }

        /// <summary>
        /// A value in the shared-config storage wins (isAppConfigEnabled); else the registry keys
        /// are read in their order (isAdminPolicyEnabled when one held it).
        /// </summary>
        public static string GetStringValueWithSharedConfig(IList<CachedRegistryKey> regKeys, IList<string> sdkKeys, string name, string defaultValue, out bool isAppConfigEnabled, out bool isAdminPolicyEnabled, bool expandEnvironmentVariables = true, bool allowEmpty = true)
        {
            string value = GetStringFromStorage(sdkKeys, name);
            isAppConfigEnabled = value != null && (allowEmpty || value.Length > 0);
            if (isAppConfigEnabled)
            {
                isAdminPolicyEnabled = false;
                return expandEnvironmentVariables ? Utils.ExpandEnvironmentVariables(value) : value;
            }
            return GetStringValue(regKeys, name, defaultValue, out isAdminPolicyEnabled, expandEnvironmentVariables, allowEmpty);
        }

        public static string GetStringValueWithSharedConfigForLocalAppProtection(IList<CachedRegistryKey> regKeys, IList<string> sdkKeys, string name, string defaultValue, out bool isAppConfigEnabled, out bool isAdminPolicyEnabled, bool expandEnvironmentVariables = true, bool allowEmpty = true)
        {
            return GetStringValueWithSharedConfig(regKeys, sdkKeys, name, defaultValue, out isAppConfigEnabled, out isAdminPolicyEnabled, expandEnvironmentVariables, allowEmpty);
        }

        public static bool? GetOptionalBoolValueWithSharedConfig(IList<CachedRegistryKey> regKeys, IList<string> sdkKeys, string name, bool? defaultValue)
        {
            bool fromStorage;
            bool value = GetBoolValueFromStorage(sdkKeys, name, false, out fromStorage);
            return fromStorage ? value : GetOptionalBoolValue(regKeys, name, defaultValue);
        }

        public static bool GetBoolValueWithSharedConfig(IList<CachedRegistryKey> regKeys, IList<string> sdkKeys, string name, bool defaultValue)
        {
            return GetOptionalBoolValueWithSharedConfig(regKeys, sdkKeys, name, defaultValue).Value;
        }

        public static void GALRIZOShareConfigSdkInit(string path)
        {
            CtxSettings.GetSettings().Init(path);
        }

        /// <summary>
        /// The stores the app config service configured, name to "name;url;enabled;desc", as the
        /// storage keeps them under the policy Sites path (STORE0 to STORE9).
        /// </summary>
        public static Dictionary<string, string> GetSitesFromAppConfigSvc()
        {
            var sites = new Dictionary<string, string>();
            for (int index = 0; index <= 9; index++)
            {
                string value = GetStringFromStorage(new[] { Config.RegistryPolicySitesKey }, Config.RegistryStorePrefixValueName + index);
                var store = value == null ? null : new CommandLineStoreConfig(value);
                if (store != null && store.IsValid && !sites.ContainsKey(store.Name))
                    sites.Add(store.Name, value);
            }
            return sites;
        }

        /// <summary>
        /// True when an enabled app config store has the same scheme, host and port as storeUrl.
        /// </summary>
        public static bool IsActiveAppConfigStore(string storeUrl)
        {
            Uri wanted = new Uri(storeUrl);
            return GetSitesFromAppConfigSvc().Values.Select(v => new CommandLineStoreConfig(v)).Any(s =>
                s.Enabled && Uri.TryCreate(s.Url, UriKind.Absolute, out Uri url) &&
                Uri.Compare(url, wanted, UriComponents.SchemeAndServer, UriFormat.SafeUnescaped, StringComparison.OrdinalIgnoreCase) == 0);
        }

        public static void DeleteStoreFromStorage(string storeUrl)
        {
            new CtxSettingsStub().RemoveBlocks(StorageCategory, storeUrl);
        }

        /// <summary>
        /// Syncs with the config service and reports the config manager's status: 10 no config
        /// store, 11 one, 12 several. There is no service here, so the storage is what counts.
        /// </summary>
        public static int GALRIZOShareConfigForceSync()
        {
            int stores = GetSitesFromAppConfigSvc().Count;
            return stores == 0 ? 10 : stores == 1 ? 11 : 12;
        }

        /// <summary>
        /// The store properties go to the config service, which this build has none of.
        /// </summary>
        public static void GALRIZOShareConfigUpdateStoreProperties()
        {
            Tracer.Misc.Trace("No config service to update store properties on");
        }

        /// <summary>
        /// A client setting kept in the shared-config storage under the policy path. Config reads
        /// these while it holds its own registry keys open, which Mono's registry closes for every
        /// holder when one holder closes the same key.
        /// </summary>
        private static string GetSetting(string name)
        {
            return GetStringFromStorage(new[] { Config.PolicyGlobalRegKey }, name);
        }

        public static bool IsGALRIZOConfigManagerEnabled()
        {
            return ParseBool(GetSetting("GlobalAppConfigEnabled")) ?? Config.GlobalAppConfigEnabled;
        }

        /// <summary>
        /// True only when the policy key itself switches the config manager on.
        /// </summary>
        public static bool IsGALRIZOConfigManagerGPOEnabled()
        {
            using (var key = new CachedRegistryKey(Registry.LocalMachine.OpenSubKey(Config.PolicyGlobalRegKey)))
                return GetBoolValue(new[] { key }, "GlobalAppConfigEnabled", false);
        }

        public static bool IsGALRIZOConfigManagerAdsLdFeatureFlagEnabled()
        {
            FeatureFlagDotNetHelper.FEATURE_FLAG_STATUS status = default(FeatureFlagDotNetHelper.FEATURE_FLAG_STATUS);
            return FeatureFlagDotNetHelper.GetFeatureFlagHelper().isFeatureEnabled("configManagerEnabled", ref status);
        }

        public static bool IsAppConfigStagingEnabled()
        {
            return ParseBool(GetSetting("AppConfigStagingEnabled")) ?? Config.AppConfigStagingEnabled;
        }
        #endregion

        #region Settings read for Config
        public static bool IsObrotroReceiverWeb()
        {
            return ParseBool(GetSetting("IsRxWeb")) ?? Config.IsRxWeb;
        }

        public static bool HideAddAccountWindowOnRestart()
        {
            return ParseBool(GetSetting("HideAddAccountOnRestart")) ?? Config.HideAddAccountOnRestart;
        }

        public static int IsSuppressNetFailureMessage()
        {
            return (int?)ParseNumber(GetSetting("SuppressNetworkFailureMessage")) ?? Config.SuppressNetworkFailureMessage;
        }

        public static bool IsBrowserCachingEnabled()
        {
            return ParseBool(GetSetting("BrowserCachingEnabled")) ?? Config.bBrowserCachingEnabled;
        }

        public static bool IsMdmAutoEnrollToggleOn()
        {
            return ParseBool(GetSetting("MdmAutoEnroll")) ?? false;
        }

        public static AllowSavePassword GetAllowSavePasswordValue(IList<CachedRegistryKey> keys)
        {
            bool found;
            AllowSavePassword value;
            return Enum.TryParse(GetStringValue(keys, "AllowSavePassword", null, out found, false, false), true, out value) ? value : Config.AllowSavePassword;
        }

        public static AllowAddStore GetAllowAddStoreValue(IList<CachedRegistryKey> keys)
        {
            bool found;
            AllowAddStore value;
            return Enum.TryParse(GetStringValue(keys, "AllowAddStore", null, out found, false, false), true, out value) ? value : Config.AllowAddStore;
        }

        /// <summary>
        /// Stores on plain http may be added only when AllowAddStore is Always.
        /// </summary>
        public static bool IsHttpAllowed()
        {
            return Config.AllowAddStore == AllowAddStore.Always;
        }

        private static string[] GetPatterns(string name)
        {
            bool found;
            using (var rk = new Config.RegKeys())
                return GetStringValue(rk.GlobalWins, name, null, out found, true, false)?.Split(';');
        }

        public static string[] GetLocalAppDiscoveryIncludedFileNamePatterns()
        {
            return GetPatterns("LocalAppDiscoveryIncludedFileNamePatterns");
        }

        public static string[] GetLocalAppDiscoveryExcludedFileNamePatterns()
        {
            return GetPatterns("LocalAppDiscoveryExcludedFileNamePatterns");
        }

        /// <summary>
        /// The store values "name;url;enabled;desc" of the stores an administrator deployed: the
        /// policy one (GPO) and the one from the install command line.
        /// </summary>
        private static CommandLineStoreConfig ReadSiteStore(string keyPath, string valueName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                string value = key?.GetValue(valueName) as string;
                var store = value == null ? null : new CommandLineStoreConfig(value);
                return store != null && store.IsValid ? store : null;
            }
        }

        public static string GetAGAccountName()
        {
            return ReadSiteStore(Config.RegistryPolicySitesKey, "store1")?.Name ?? "";
        }

        public static string GetAGFriendlyName()
        {
            return ReadSiteStore(Config.RegistryPolicySitesKey, "store1")?.Description ?? "";
        }

        public static string GetAGAccountNameFromCLI()
        {
            return ReadSiteStore(Config.RegistrySitesKey, "store0")?.Name ?? "";
        }

        public static string GetAGFriendlyNameCLI()
        {
            return ReadSiteStore(Config.RegistrySitesKey, "store0")?.Description ?? "";
        }
        #endregion

        #region Platform
        public static bool Is64BitMachine()
        {
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// Without a manifest Windows reports at most 6.2, which is still Windows 8.
        /// </summary>
        public static bool IsWindows8OrLater
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(6, 2); }
        }

        private const string WindowsVersionKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        public static bool IsWindows10OrLater()
        {
            return Registry.GetValue(WindowsVersionKey, "CurrentMajorVersionNumber", null) is int major && major >= 10;
        }

        public static bool IsWindowsServer()
        {
            return (Registry.GetValue(WindowsVersionKey, "InstallationType", null) as string)?.StartsWith("Server") == true;
        }

        public static bool IsAdmin()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// True when the first display adapter runs on the basic display driver, which has no
        /// hardware rendering.
        /// </summary>
        public static bool DetectGraphicsCardAndEnableSoftwareRendering()
        {
            string adapter = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}\0000", "DriverDesc", null) as string;
            return adapter != null && adapter.IndexOf("Basic Display", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// WebView2 is installed when its EdgeUpdate client key carries a version.
        /// </summary>
        public static bool IsEdgeWebViewRuntimeInstalled(BaseClassLibrary.Registry.IRegistryKey root)
        {
            foreach (string clients in new[] { @"SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients", Config.RegistryEdgeClient })
            {
                using (BaseClassLibrary.Registry.IRegistryKey key = root.OpenSubKey(clients + @"\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}"))
                {
                    string version = key?.GetValue("pv", null) as string;
                    if (!string.IsNullOrEmpty(version) && version != "0.0.0.0")
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// AssemblyResolve handler: a request for another version of a loaded assembly gets the
        /// loaded one; else the assembly is looked for beside this one.
        /// </summary>
        public static Assembly Resolver(object sender, ResolveEventArgs args)
        {
            string name = new AssemblyName(args.Name).Name;
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
            if (loaded != null)
                return loaded;
            string path = Path.Combine(Path.GetDirectoryName(typeof(ConfigUtils).Assembly.Location), name + ".dll");
            return File.Exists(path) ? Assembly.LoadFrom(path) : null;
        }
        #endregion

        #region Folders and stores
        /// <summary>
        /// The client's install folder (with its trailing separator), or "" when not installed.
        /// </summary>
        public static string GetIcaClientInstallPath()
        {
            foreach (RegistryKey hive in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                using (RegistryKey key = hive.OpenSubKey(BrandingHelper.BrandingHelper.GALRIZORegistryLocation))
                {
                    if (key?.GetValue(BrandingHelper.BrandingHelper.GALRIZOLaunchLocation) is string path)
                        return path;
                }
            }
            return "";
        }

        /// <summary>
        /// The account configuration wizard of the installed client, or null.
        /// </summary>
        public static string GetConfigWizardDirectory()
        {
            string path = Path.Combine(GetIcaClientInstallPath(), @"Receiver\ConfigurationWizard.exe");
            return File.Exists(path) ? path : null;
        }

        public static string GetConnectionLeaseRootFolder()
        {
            return Path.Combine(Config.SelfServiceAppDataFolder, "ConnectionLeases");
        }

        /// <summary>
        /// The name itself when no store has it (ignoring case), else the name with the first free
        /// number after it, from 2.
        /// </summary>
        public static string EnsureStoreNameIsUnique(string name, IList<string> storeNames)
        {
            string unique = name;
            for (int index = 2; storeNames.Contains(unique, StringComparer.OrdinalIgnoreCase); index++)
                unique = name + " " + index;
            return unique;
        }

        /// <summary>
        /// A property of the store with that service-record id, from its Properties key; empty when
        /// there is none (callers lower-case it).
        /// </summary>
        public static string GetValueByStoreId(string storeId, string name)
        {
            if (string.IsNullOrEmpty(storeId))
                return string.Empty;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Config.RegistryReceiverStoreKey + storeId + @"\Properties"))
                return key?.GetValue(name) as string ?? string.Empty;
        }

        /// <summary>
        /// The LogonPoint of the store's gateway marked IsDefault, or null.
        /// </summary>
        public static string GetDefaultLogonPointBySrIdFromRegistry(string servicerecordid)
        {
            using (RegistryKey gateways = Registry.CurrentUser.OpenSubKey(Config.RegistryReceiverStoreKey + servicerecordid + @"\Gateways"))
            {
                foreach (string name in gateways?.GetSubKeyNames() ?? new string[0])
                {
                    using (RegistryKey gateway = gateways.OpenSubKey(name))
                    {
                        if (ParseBool(gateway?.GetValue(Config.gatewayIsDefault)) == true)
                            return gateway.GetValue(Config.gatewayLogonPoint) as string;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The first-time-use URL recorded for the service record, as it was given.
        /// </summary>
        public static string GetFullPathFtuUrlBySrIdFromRegistry(string servicerecordid)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Config.RegistryReceiverFtuUrlKey))
                return key?.GetValue(servicerecordid) as string;
        }

        /// <summary>
        /// The first-time-use URL cut to scheme, host and port (the whole text when it is no URL).
        /// </summary>
        public static string GetFtuUrlBySrIdFromRegistry(string servicerecordid)
        {
            string ftuUrl = GetFullPathFtuUrlBySrIdFromRegistry(servicerecordid);
            return Uri.TryCreate(ftuUrl, UriKind.Absolute, out Uri uri) ? uri.GetLeftPart(UriPartial.Authority) : ftuUrl;
        }
        #endregion
    }
}
