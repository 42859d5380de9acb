/*
 * Exercises the static EventManager, which routes events by name to registered handlers.
 * Registrations are process-wide, so each test uses a fresh GUID-based name that other tests
 * cannot send to.
 */
using System;
using System.Collections.Generic;
using Shared;
using Xunit;

namespace Tests.Shared
{
    public class EventManagerTests
    {
        [Fact]
        public void SentEventReachesRegisteredHandlerUntilUnregistered()
        {
            string name = "TestEvent-" + Guid.NewGuid();
            var received = new List<EventArgs>();
            EventHandler handler = (sender, e) => received.Add(e);
            var args = new EventArgs();

            EventManager.Register(new List<string> { name }, handler);
            EventManager.SendEvent(name, this, args);
            // An event under a different name must not reach the handler. After Unregister the
            // third send is dropped, so only args arrives.
            EventManager.SendEvent("Other-" + name, this, new EventArgs());
            EventManager.Unregister(new List<string> { name }, handler);
            EventManager.SendEvent(name, this, new EventArgs());

            Assert.Equal(new[] { args }, received);
        }

        [Fact]
        public void HandlerThatThrowsDoesNotReachTheSender()
        {
            string name = "TestEvent-" + Guid.NewGuid();
            EventHandler handler = (sender, e) => throw new InvalidOperationException();
            EventManager.Register(new List<string> { name }, handler);
            try
            {
                // The test passes only if SendEvent does not pass on the handler's exception. The
                // finally block keeps the throwing handler from staying registered.
                EventManager.SendEvent(name, this, EventArgs.Empty);
            }
            finally
            {
                EventManager.Unregister(new List<string> { name }, handler);
            }
        }
    }
}
