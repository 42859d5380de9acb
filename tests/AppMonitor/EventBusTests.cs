using System.Collections.Generic;
using System.Threading;
using Dazzle.AppMonitor.WpfUi.Web;
using Dazzle.Browsers;
using Moq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.AppMonitor
{
    /// <summary>
    /// The page-to-native event bus of the store page's bridge (its window needs WPF; the bus does not).
    /// </summary>
    public class EventBusTests
    {
        // J006-56: an event the page dispatches reaches the native handler of its type.
        [Fact]
        public void PageEventReachesTheHandlerOfItsType()
        {
            JObject received = null;
            var done = new ManualResetEventSlim();
            EventBus.updateAllActions = e => { received = e; done.Set(); };
            try
            {
                new EventBus(Mock.Of<ICallsToJavascript>()).DispatchEventToNative("{\"type\":\"actions/update\",\"payload\":{\"count\":2}}");

                Assert.True(done.Wait(5000));
                Assert.Equal(2, (int)received["payload"]["count"]);
            }
            finally
            {
                EventBus.updateAllActions = null;
            }
        }

        // An event of a type no handler is kept for is refused; the tolerant dispatch only traces it.
        [Fact]
        public void UnknownEventTypeIsRefusedByTheStrictDispatchOnly()
        {
            var bus = new EventBus(Mock.Of<ICallsToJavascript>());

            Assert.Throws<KeyNotFoundException>(() => bus.DispatchEventToNative("{\"type\":\"no/such/event\"}"));
            bus.DispatchEventToNative2("{\"type\":\"no/such/event\"}");
        }
    }
}
