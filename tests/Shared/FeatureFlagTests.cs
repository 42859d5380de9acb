/*
 * Writes values straight into the feature registry key and checks how the feature-flag helper
 * reads them. A DWORD of 1 or the string true reads as enabled, and false reads as disabled. Other
 * text reads as a read error, and a missing name reads as not found. All names share a random
 * prefix so that cleanup deletes only these, and the FeatureFlags collection keeps other users of
 * the key from running alongside.
 */
using System;
using Microsoft.Win32;
using Xunit;
using Helper = FeatureFlagDotNetHelper.FeatureFlagDotNetHelper;

namespace Tests.Shared
{
    [Collection("FeatureFlags")]
    public class FeatureFlagTests
    {
        [Fact]
        public void FlagsAreReadFromTheKeyTheFetcherWrites()
        {
            string prefix = "Test" + Guid.NewGuid().ToString("N");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Helper.REGKEY_FEATURE))
            {
                key.SetValue(prefix + "Dword", 1, RegistryValueKind.DWord);
                key.SetValue(prefix + "True", "true", RegistryValueKind.String);
                key.SetValue(prefix + "False", "false", RegistryValueKind.String);
                key.SetValue(prefix + "Text", "green", RegistryValueKind.String);
            }
            try
            {
                Helper helper = Helper.GetFeatureFlagHelper();
                // Init runs after the values are written, so the helper sees them.
                Assert.True(helper.Init(""));
                var status = Helper.FEATURE_FLAG_STATUS.FLAG_NOT_FOUND;
                Assert.True(helper.isFeatureEnabled(prefix + "Dword", ref status));
                Assert.Equal(Helper.FEATURE_FLAG_STATUS.FLAG_FOUND, status);
                Assert.True(helper.isFeatureEnabled(prefix + "True", ref status));
                Assert.False(helper.isFeatureEnabled(prefix + "False", ref status));
                // status is overwritten by every call, so the checks after green and after Missing
                // reflect only that value.
                Assert.False(helper.isFeatureEnabled(prefix + "Text", ref status));
                Assert.Equal(Helper.FEATURE_FLAG_STATUS.FLAG_READ_ERROR, status);
                Assert.False(helper.isFeatureEnabled(prefix + "Missing", ref status));
                Assert.Equal(Helper.FEATURE_FLAG_STATUS.FLAG_NOT_FOUND, status);
            }
            finally
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Helper.REGKEY_FEATURE, true))
                {
                    foreach (string name in key.GetValueNames())
                    {
                        if (name.StartsWith(prefix))
                        {
                            key.DeleteValue(name);
                        }
                    }
                }
                // Init is called again once the test values are gone, so the helper is left
                // matching the cleaned key.
                Helper.GetFeatureFlagHelper().Init("");
            }
        }
    }
}
