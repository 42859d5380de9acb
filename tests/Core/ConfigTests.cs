using System.Collections.Generic;
using Dazzle;
using Microsoft.Win32;
using Xunit;

namespace Tests.Core
{
    [Collection("Config")]
    public class ConfigTests
    {
        [Fact]
        public void SettingsFollowTheirPriorityLists()
        {
            bool kiosk = Config.KioskMode, eager = Config.EagerFetchIcons, searchAll = Config.SearchAllFolderOnDesktop;
            try
            {
                using (var reg = new RegistryValues())
                {
                    reg.Set(Registry.LocalMachine, Config.PolicyGlobalRegKey, "KioskMode", 1);
                    reg.Set(Registry.CurrentUser, Config.AnthemGlobalRegKey, "KioskMode", 0);
                    reg.Set(Registry.LocalMachine, Config.PolicyGlobalRegKey, "EagerFetchIcons", "true");
                    reg.Set(Registry.CurrentUser, Config.AnthemGlobalRegKey, "eagerfetchicons", "false");
                    reg.Set(Registry.CurrentUser, Config.AnthemGlobalRegKey, "SearchAllFolderOnDesktop", "1");
                    Config.ReInit();

                    Assert.True(Config.KioskMode);                 // GlobalWins: the policy over the user
                    Assert.False(Config.EagerFetchIcons);          // LocalWins: the user over the policy
                    Assert.True(Config.SearchAllFolderOnDesktop);  // the user over the default
                }
            }
            finally
            {
                Config.KioskMode = kiosk;
                Config.EagerFetchIcons = eager;
                Config.SearchAllFolderOnDesktop = searchAll;
            }
        }

        [Fact]
        public void ReadersTakeTheFirstKeyHoldingTheValueAndSharedConfigFirst()
        {
            const string user = @"Software\Obrotro\TestConfigUtils";
            using (var reg = new RegistryValues())
            {
                reg.Set(Registry.CurrentUser, user, "Delay", "250");
                reg.Set(Registry.CurrentUser, user, "Empty", "");
                reg.Set(Registry.CurrentUser, user, "Path", "%TESTCFG%\\x");
                reg.Set(Registry.CurrentUser, @"Software\Obrotro\Settings\TestSdk", "Shared", "from-storage");
                System.Environment.SetEnvironmentVariable("TESTCFG", "/t");
                using (var key = new CachedRegistryKey(Registry.CurrentUser.OpenSubKey(user)))
                {
                    var keys = new CachedRegistryKey[] { null, key };
                    bool found, fromStorage, fromRegistry;

                    Assert.Equal(250, ConfigUtils.GetTimeSpanValueAsMs(keys, "delay", System.TimeSpan.Zero).TotalMilliseconds);
                    Assert.Equal(7, ConfigUtils.GetDwordValue(keys, "Missing", 7));
                    Assert.Equal("dflt", ConfigUtils.GetStringValue(keys, "Empty", "dflt", out found, true, false));
                    Assert.False(found);
                    Assert.Equal("/t\\x", ConfigUtils.GetStringValue(keys, "Path", null, out found, true, true));
                    Assert.True(found);
                    Assert.Equal("from-storage", ConfigUtils.GetStringValueWithSharedConfig(keys, new[] { "TestSdk" }, "Shared", "dflt", out fromStorage, out fromRegistry));
                    Assert.True(fromStorage);
                    Assert.Equal("250", ConfigUtils.GetStringValueWithSharedConfig(keys, new[] { "TestSdk" }, "Delay", "dflt", out fromStorage, out fromRegistry));
                    Assert.True(fromRegistry && !fromStorage);
                }
            }
        }

        [Fact]
        public void ShieldPolicyIsReadFromTheFileTheRegistryNames()
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "shield-" + System.Guid.NewGuid() + ".json");
            System.IO.File.WriteAllText(file, "{ \"syncFrequency\": 42, \"dsAuthToken\": \"token\" }");
            try
            {
                using (var reg = new RegistryValues())
                {
                    reg.Set(Registry.LocalMachine, Config.AnthemGlobalRegKey, "ShieldPolicyFile", file);
                    Assert.Equal(file, ShieldConfig.GetPolicyFile());
                    Assert.Equal(42, ShieldConfig.GetConfigValue<int>("SyncFrequency"));
                    Assert.Equal("token", ShieldConfig.GetConfigValue<string>("dsAuthToken"));
                    Assert.Null(ShieldConfig.GetConfigValue<string>("missing"));
                }
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        [Fact]
        public void UsageRecordTellsAFirstRunFromALaterOne()
        {
            using (var reg = new RegistryValues())
            {
                reg.Set(Registry.LocalMachine, Config.AnthemGlobalRegKey, "DateInstalled", "");
                reg.Set(Registry.CurrentUser, Config.AnthemGlobalRegKey, "DateInstalled", "2024-05-01");
                reg.Set(Registry.CurrentUser, Config.AnthemGlobalRegKey, "FirstRunInstalledDate", "");
                var record = new DazzleUsageRecord(Dazzle.BaseClassLibrary.Registry.LiveRegistry.Static);

                Assert.True(record.IsFirstRun);
                record.IsFirstRun = false;
                Assert.False(new DazzleUsageRecord(Dazzle.BaseClassLibrary.Registry.LiveRegistry.Static).IsFirstRun);
                // A new install date makes the next start a first run again.
                reg.Set(Registry.CurrentUser, Config.AnthemGlobalRegKey, "DateInstalled", "2024-06-01");
                Assert.True(record.IsFirstRun);
            }
        }
    }
}
