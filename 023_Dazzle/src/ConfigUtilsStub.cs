using System.Collections.Generic;

namespace Dazzle
{
    /// <summary>
    /// Instance wrapper over the static ConfigUtils members, so callers can depend on
    /// IConfigUtilsStub and substitute a fake in tests; it adds no logic of its own.
    /// </summary>
    public class ConfigUtilsStub : IConfigUtilsStub
    {
        public Dictionary<string, string> GetSitesFromAppConfigSvc()
        {
            // Returns whatever dictionary ConfigUtils produces; this wrapper neither copies nor
            // filters it.
            return ConfigUtils.GetSitesFromAppConfigSvc();
        }

        /// <summary>
        /// Read value from multiple registry keys and legacy-named sdk keys with fallback support.
        /// </summary>
        public bool GetBoolValueWithSharedConfig(IList<CachedRegistryKey> regKeys, IList<string> sdkKeys, string name, bool defaultValue)
        {
            return ConfigUtils.GetBoolValueWithSharedConfig(regKeys, sdkKeys, name, defaultValue);
        }

        /// <summary>
        /// Unlike GetBoolValueWithSharedConfig, the result may be null, letting callers tell an
        /// unset value apart from an explicit false when defaultValue is null.
        /// </summary>
        public bool? GetOptionalBoolValueWithSharedConfig(IList<CachedRegistryKey> regKeys, IList<string> sdkKeys, string name, bool? defaultValue)
        {
            return ConfigUtils.GetOptionalBoolValueWithSharedConfig(regKeys, sdkKeys, name, defaultValue);
        }

        /// <summary>
        /// Read string value from multiple registry keys and legacy-named sdk keys with fallback support.
        /// </summary>
        public string GetStringValueWithSharedConfig(IList<CachedRegistryKey> regKeys, IList<string> sdkKeys, string name, string defaultValue, out bool isAppConfigEnabled, out bool isAdminPolicyEnabled, bool expandEnvironmentVariables = true, bool allowEmpty = true)
        {
            // Both out flags are assigned by ConfigUtils, so their meaning and any defaulting come
            // entirely from that call; this wrapper passes them through untouched.
            return ConfigUtils.GetStringValueWithSharedConfig(regKeys, sdkKeys, name, defaultValue, out isAppConfigEnabled, out isAdminPolicyEnabled, expandEnvironmentVariables, allowEmpty);
        }

        /// <summary>
        /// Checks whether a App Configuration SDK store is currently active.
        /// </summary>
        /// <param name="storeUrl">Store URL</param>
        public bool IsActiveAppConfigStore(string storeUrl)
        {
            return ConfigUtils.IsActiveAppConfigStore(storeUrl);
        }

        /// <summary>
        /// Deletes an App Configuration SDK store.
        /// </summary>
        /// <param name="storeUrl">Store URL</param>
        public void DeleteStoreFromStorage(string storeUrl)
        {
            ConfigUtils.DeleteStoreFromStorage(storeUrl);
        }

        /// <summary>
        /// Get FTU URL Path from Service Record Registry Key
        /// </summary>
        /// <param name="servicerecordid">Service Record GUID</param>
        public string GetFtuUrlBySrIdFromRegistry(string servicerecordid)
        {
            return ConfigUtils.GetFtuUrlBySrIdFromRegistry(servicerecordid);
        }

        /// <summary>
        /// Forwards unchanged to ConfigUtils; behaviour for an unknown or malformed servicerecordid
        /// is decided there.
        /// </summary>
        public string GetDefaultLogonPointBySrIdFromRegistry(string servicerecordid)
        {
            return ConfigUtils.GetDefaultLogonPointBySrIdFromRegistry(servicerecordid);
        }
    }
}
