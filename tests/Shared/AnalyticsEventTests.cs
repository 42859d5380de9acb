/*
 * Checks how launch analytics events are built and sent. CASEventPayload derives its type, message
 * and resolution from an event code and a reason, while SessionLaunchEvent and CASEventService
 * pass events to an IGalretiaAnalytics sink. RecordingAnalytics replaces that sink and records the
 * category, action and label of every event, whichever log method is used, so the test can read
 * back the serialized event.
 */
using System.Collections.Generic;
using Analytics;
using Dazzle.BaseClassLibrary.SessionAnalyticsEvent;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Shared
{
    public class AnalyticsEventTests
    {
        private class RecordingAnalytics : IGalretiaAnalytics
        {
            public readonly List<string[]> Events = new List<string[]>();
            public bool Init(string path) => true;
            public void SetProperty(AnalyticsProperty[] analyticsProp, int arrayLength) { }
            public void SetCustomDimension(string name, string value) { }
            public int LogEvent(string category, string action, string label, int value) => LogEventSynchronous(category, action, label, value);
            /// <summary>
            /// Every logging path ends here. The value and properties are dropped, and 0 is
            /// returned.
            /// </summary>
            public int LogEventSynchronous(string category, string action, string label, int value) { Events.Add(new[] { category, action, label }); return 0; }
            public int LogEventWithProperties(string category, string action, string label, int value, AnalyticsProperty[] props, int length, bool async) => LogEventSynchronous(category, action, label, value);
        }

        [Fact]
        public void EventIsBuiltFromItsCodeAndReason()
        {
            // With a reason, the message is code:reason and the resolution is the reason. Without
            // one, the message is just the code and the resolution is empty. LAUNCH_FAILURE gives
            // type Failure and LAUNCH gives Success.
            var payload = new CASEventPayload(CASEventCode.LAUNCH_FAILURE, "FAILED_TO_START");
            Assert.Equal(CASEventCode.LAUNCH_FAILURE, payload.Code);
            Assert.Equal("Failure", payload.Type);
            Assert.Equal("LAUNCH_FAILURE:FAILED_TO_START", payload.Message);
            Assert.Equal("FAILED_TO_START", payload.Resolution);

            var launch = new CASEventPayload(CASEventCode.LAUNCH);
            Assert.Equal("Success", launch.Type);
            Assert.Equal("LAUNCH", launch.Message);
            Assert.Equal("", launch.Resolution);
        }

        [Fact]
        public void LaunchEventsGoToTheAnalyticsServiceOnlyForStoresWithAnalytics()
        {
            var analytics = new RecordingAnalytics();
            var properties = new SessionLaunchAnalyticsProperties { TransactionId = "t1", EventType = EventType.Failed, LaunchResult = LaunchResult.FAILED_TO_START };

            // The last constructor argument decides sending: with true the event is sent and true
            // is returned, with false nothing is sent and false is returned.
            Assert.True(new SessionLaunchEvent(analytics, "https://store.test/", "srid", "user", true).SendIcaDownloadStatusCasEvent(properties));
            Assert.False(new SessionLaunchEvent(analytics, "https://store.test/", "srid", "user", false).SendIcaDownloadStatusCasEvent(properties));
            // UNDEFINED is refused even with analytics on, so only the first call's event is
            // recorded.
            Assert.False(new CASEventService(analytics, "https://store.test/", "srid", "user", true).SendCASEvent(CASEventCode.UNDEFINED, "user", "t2", "app", "x"));

            string[] sent = Assert.Single(analytics.Events);
            Assert.Equal("LAUNCH_FAILURE", sent[1]);
            // The label holds the event as JSON: Type from the properties, tenant ID from the
            // third constructor argument, and a payload with the transaction ID and the
            // code:reason message.
            JObject casEvent = JObject.Parse(sent[2]);
            Assert.Equal("Failed", (string)casEvent["Type"]);
            Assert.Equal("srid", (string)casEvent["Tenant"]["Id"]);
            Assert.Equal("t1", (string)casEvent["Payload"]["TransactionId"]);
            Assert.Equal("LAUNCH_FAILURE:FAILED_TO_START", (string)casEvent["Payload"]["Message"]);
        }
    }
}
