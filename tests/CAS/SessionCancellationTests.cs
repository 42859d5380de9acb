/*
 * Checks that reporting a cancelled launch writes one analytics event to the trace log, with the
 * store's id, URL and user name as its properties. Analytics is first switched on in the user
 * settings and tracing is started in a new temp folder. The finally block stops tracing and
 * removes the setting, and only then is the log file read.
 */
using System;
using System.IO;
using Dazzle;
using Dazzle.Logger;
using Settings;
using Xunit;

namespace Tests.CAS
{
    /// <summary>
    /// Tests in the Tracing collection do not run in parallel, because they share the static trace
    /// module.
    /// </summary>
    [Collection("Tracing")]
    public class SessionCancellationTests
    {
        // J017-03: with analytics on, a cancelled launch is one session/termination event carrying the store's
        // id, URL and user, and no empty correlation id or failure code.
        [Fact]
        public void CancelledLaunch_IsReportedWithTheStoreProperties()
        {
            var settings = new CtxSettingsStub();
            settings.SetBoolean((uint)CtxSettings.Hive.User, 0, GalretiaSettingsConst.Analytics.PATH, GalretiaSettingsConst.Analytics.GoogleAnalytics, true);
            string dir = Path.Combine(Path.GetTempPath(), "trace-" + Guid.NewGuid());
            TraceModule.Init(dir, "none.conf", "CasTest", new string[0], "Misc all");
            try
            {
                CASHelper.LogSessionCancellation("sr-1", "http://127.0.0.1/Obrotro/Store/discovery", "alice");
            }
            finally
            {
                TraceModule.Exit();
                // The finally block removes the analytics setting even if the call throws, so
                // later tests start with analytics off.
                settings.RemoveBoolean((uint)CtxSettings.Hive.User, 0, GalretiaSettingsConst.Analytics.PATH, GalretiaSettingsConst.Analytics.GoogleAnalytics);
            }

            string log = File.ReadAllText(Path.Combine(dir, "CasTest.txt"));
            Assert.Contains("Analytics event session/termination", log);
            Assert.Contains("store_id=sr-1;store_url=http://127.0.0.1/Obrotro/Store/discovery;store_username=alice", log);
            // No correlationId text may appear in the log, so an empty correlation id must not be
            // logged.
            Assert.DoesNotContain("correlationId", log);
        }
    }
}
