namespace Settings
{
    /// <summary>
    /// Platform switches of the client that the settings dialogs follow.
    /// </summary>
    public static class GALRIZOPlatformHelper
    {
        /// <summary>
        /// The configuration manager's feature flag (configManagerEnabled): when on, settings are also kept in the settings store.
        /// </summary>
        public static bool IsEnabledLdFeatureConfigManager()
        {
            FeatureFlagDotNetHelper.FeatureFlagDotNetHelper.FEATURE_FLAG_STATUS status = default(FeatureFlagDotNetHelper.FeatureFlagDotNetHelper.FEATURE_FLAG_STATUS);
            return FeatureFlagDotNetHelper.FeatureFlagDotNetHelper.GetFeatureFlagHelper().isFeatureEnabled("configManagerEnabled", ref status);
        }

        /// <summary>
        /// The settings-store number ICA Client\autoUpdate\channelsConfig: 0 (or none) hides the update channels.
        /// </summary>
        public static int GetAutoUpdateChannelsConfig()
        {
            var (result, value) = new CtxSettingsStub().GetString(1u, "ICA Client\\autoUpdate", "channelsConfig");
            int config;
            return result == GalretiaSettingsConst.SUCCESS && int.TryParse(value, out config) ? config : 0;
        }
    }
}
