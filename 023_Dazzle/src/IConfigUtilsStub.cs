/*
 * Declares, as an interface that tests can replace, the configuration lookups used for stores.
 * Boolean, optional boolean and string values are read from a list of registry keys and a list of
 * shared-config keys, with a default from the caller. The string lookup also reports two flags
 * through out parameters, and its last two options default to true. The remaining members take
 * either a store URL or a service record id.
 */
using System.Collections.Generic;

namespace Dazzle
{
    /// <summary>
    /// The ConfigUtils calls the store dialogs make, as an interface they can replace in tests.
    /// </summary>
    public interface IConfigUtilsStub
    {
        Dictionary<string, string> GetSitesFromAppConfigSvc();

        bool GetBoolValueWithSharedConfig(IList<CachedRegistryKey> regKeys, IList<string> sdkKeys, string name, bool defaultValue);

        bool? GetOptionalBoolValueWithSharedConfig(IList<CachedRegistryKey> regKeys, IList<string> sdkKeys, string name, bool? defaultValue);

        string GetStringValueWithSharedConfig(IList<CachedRegistryKey> regKeys, IList<string> sdkKeys, string name, string defaultValue, out bool isAppConfigEnabled, out bool isAdminPolicyEnabled, bool expandEnvironmentVariables = true, bool allowEmpty = true);

        bool IsActiveAppConfigStore(string storeUrl);

        void DeleteStoreFromStorage(string storeUrl);

        string GetFtuUrlBySrIdFromRegistry(string servicerecordid);

        string GetDefaultLogonPointBySrIdFromRegistry(string servicerecordid);
    }
}
