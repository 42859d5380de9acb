/*
 * Routes events to handlers by name. Register combines a handler into a per-name multicast
 * delegate, Unregister removes it and drops names left with no handlers, and SendEvent invokes one
 * name's handlers synchronously on the caller's thread. The map is a static Dictionary with no
 * locking.
 */
using System;
using System.Collections.Generic;

namespace Shared
{
    public static class EventManager
    {
        private static Dictionary<string, EventHandler> _NotifyListenersMap = new Dictionary<string, EventHandler>();

        public static void Register(List<string> eventNames, EventHandler eventHandler)
        {
            foreach (string eventName in eventNames)
            {
                // Registering the same handler twice adds it twice, so it runs twice per event.
                if (_NotifyListenersMap.ContainsKey(eventName))
                {
                    _NotifyListenersMap[eventName] = (EventHandler)Delegate.Combine(_NotifyListenersMap[eventName], eventHandler);
                }
                else
                {
                    _NotifyListenersMap.Add(eventName, eventHandler);
                }
            }
        }

        public static void Unregister(List<string> eventNames, EventHandler eventHandler)
        {
            foreach (string eventName in eventNames)
            {
                if (_NotifyListenersMap.ContainsKey(eventName))
                {
                    _NotifyListenersMap[eventName] = (EventHandler)Delegate.Remove(_NotifyListenersMap[eventName], eventHandler);
                    if (_NotifyListenersMap[eventName] == null)
                    {
                        _NotifyListenersMap.Remove(eventName);
                    }
                }
            }
        }

        /// <summary>
        /// Any exception from a handler is swallowed, and handlers after it in the invocation list
        /// do not run for that event.
        /// </summary>
        public static void SendEvent(string eventName, object sender, System.EventArgs args)
        {
            try
            {
                if (_NotifyListenersMap.ContainsKey(eventName))
                {
                    _NotifyListenersMap[eventName]?.Invoke(sender, args);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
