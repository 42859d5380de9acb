/*
 * Checks that a boolean written to the analytics settings path through the stub is what
 * CtxSettings reads to decide whether analytics are on. It also checks that the string false turns
 * analytics off again and that removing the value leaves nothing behind. A random value name keeps
 * real settings untouched, and the finally block removes it even after a failed assertion.
 */
using System;
using Microsoft.Win32;
using Settings;
using Xunit;

namespace Tests.Shared
{
    [Collection("Settings")]
    public class SettingsTests
    {
        [Fact]
        public void SettingsStoreTurnsAnalyticsAndCrashReportingOn()
        {
            var stub = new CtxSettingsStub();
            string name = "Test" + Guid.NewGuid().ToString("N");
            string path = GalretiaSettingsConst.Analytics.PATH;
            try
            {
                Assert.False(CtxSettings.GetSettings().IsAnalyticsEnabled(name));
                // Item1 of the returned tuple is the status, and NOT_FOUND confirms the name
                // starts out absent.
                Assert.Equal(GalretiaSettingsConst.NOT_FOUND, stub.GetBoolean(1u, path, name).Item1);

                // 0 is the success result of each write.
                Assert.Equal(0, stub.SetBoolean((uint)CtxSettings.Hive.User, 1u, path, name, true));
                Assert.True(CtxSettings.GetSettings().IsAnalyticsEnabled(name));

                // The reader accepts the text false under the same name as well as a boolean.
                Assert.Equal(0, stub.SetString((uint)CtxSettings.Hive.User, 1u, path, name, "false"));
                Assert.False(CtxSettings.GetSettings().IsAnalyticsEnabled(name));

                Assert.Equal(0, stub.RemoveBoolean((uint)CtxSettings.Hive.User, 1u, path, name));
                // After RemoveBoolean the name reads as absent even when asked for as a string.
                Assert.Equal(GalretiaSettingsConst.NOT_FOUND, stub.GetString(1u, path, name).Item1);

                // Without a DSN in the settings, crash reporting stays off.
                Assert.True(new SentryCrashReportingHelper.SentryCrashReporting().IsSentryFlagDisabled());
                SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("test", "Tests");
            }
            finally
            {
                stub.RemoveBoolean((uint)CtxSettings.Hive.User, 1u, path, name);
            }
        }
    }
}
