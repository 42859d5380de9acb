/*
 * Answers local app discovery settings for the script host registry by reading static Config
 * properties and ConfigUtils helpers on each call, keeping no state of its own.
 */
namespace Dazzle.AppMonitor.WpfUi.Web
{
    /// <summary>
    /// Wpf UI implementation of IScriptHostRegistryConfig
    /// </summary>
    public class ScriptHostRegistryConfig : IScriptHostRegistryConfig
    {
        public bool IsLocalAppDiscoveryToggleOn()
        {
            // Discovery counts as on only when the config flag is set and StoreInstalled returns
            // false; the && short-circuits, so the store check runs only when the flag is true.
            return Config.EnableLocalAppDiscovery && !Dazzle.BaseClassLibrary.Utility.StoreIdentificationHelper.StoreInstalled();
        }

        public string GetLocalAppWhitelist()
        {
            return Config.LocalAppWhitelist;
        }
        public bool IsEnableUserManageLocalApps()
        {
            return Config.EnableUserManageLocalApps;
        }

        public string[] GetLocalAppDiscoveryIncludedFileNamePatterns()
        {
            return ConfigUtils.GetLocalAppDiscoveryIncludedFileNamePatterns();
        }

        public string[] GetLocalAppDiscoveryExcludedFileNamePatterns()
        {
            return ConfigUtils.GetLocalAppDiscoveryExcludedFileNamePatterns();
        }
    }
}
