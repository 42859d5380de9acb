/*
 * Bridges events between native code and the web UI. Outgoing events are serialized with
 * Newtonsoft and handed to the JavaScript function ctxs_dispatch_event through the
 * ICallsToJavascript given to the constructor. Incoming JSON strings are parsed, their type is
 * looked up in eventMap, and the matching handler is started asynchronously with BeginInvoke. The
 * handlers log feed-card results, launch the workspace browser, flag when actions finish loading,
 * and raise WorkspaceLoaded or WSUI_loaded through EventManager. The delegates, the ready flag and
 * ActionReadyEvent are static, so every EventBus instance shares them.
 */
using System;
using System.Collections.Generic;
using Dazzle.BrowserLauncher;
using Dazzle.AppMonitor.Control;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared;
using Dazzle.Logger;
using static Dazzle.BrowserLauncher.CtxBrowserHelper;
using Dazzle.Browsers;

namespace Dazzle.AppMonitor.WpfUi.Web
{
    public class EventBus
    {
        public delegate void EventCallBack(IAsyncResult result);

		private enum EventError
        {
            /// <summary>
            /// The web UI reports success with code 1, which FeedCardExecuted compares against
            /// payload.error.code.
            /// </summary>
            ERROR_SUCCESS = 1        
        }

	private ICallsToJavascript callsToJs;

        public static class EventTypeConstants
        {
            public const string IWS_INVOKE_ACTION = "action/iws/feedCard/action/execute";
            public const string VIEW_ACTION = "action/view";
            public const string NAVIGATE_EVENT = "action/platform/navigate";
            public const string LAUNCH_WORKSPACE_BROWSER = "action/platform/launch/workspaceBrowser";
            public const string ACTIONS_RECENTS_UPDATE = "action/platform/recents/update";
            public const string ACTIONS_ALLRECENTS_UPDATE = "actions/update";
            public const string ACTION_CLOSED = "actions/action/closed";
            public const string ACTIONS_HANDLER_STATE = "actions/handler/statechange";
            public const string PERFORMANCE_MARK = "platform/performance/mark";
            public const string WSUI_LOADED = "wsui/loaded";
        }
        public static event EventHandler ActionReadyEvent;

        public delegate void NativeEvent(JObject eventJson);
        public static NativeEvent recentsAvailable;
        public static NativeEvent updateAllActions;
        public static NativeEvent closeAction;
        public static bool IsActionsLoadingReady;

	public const string WSUIHomePageRenderedMark = "HomePage_Rendered";
	public const string WSUILoaded = "WSUI_Loaded";

        /// <summary>
        /// Maps an incoming event type string to its handler and an optional completion callback.
        /// Every entry added in PopulateEventMap has a null callback.
        /// </summary>
        public Dictionary<string, Tuple<NativeEvent, EventCallBack>> eventMap = new Dictionary<string, Tuple<NativeEvent, EventCallBack>>();
        public EventBus(ICallsToJavascript js)
        {
            callsToJs = js;
            PopulateEventMap();
        }

        private void PopulateEventMap()
        {
            eventMap.Add("iws/feedCard/executed", new Tuple<NativeEvent, EventCallBack>(FeedCardExecuted, null));
            // The static delegates recentsAvailable, updateAllActions and closeAction are read
            // when the map is built, so the tuple keeps whatever value each had at that moment.
            // Assigning a delegate after construction does not change the map.
            eventMap.Add(EventTypeConstants.ACTIONS_RECENTS_UPDATE, new Tuple<NativeEvent, EventCallBack>(recentsAvailable, null));
            eventMap.Add(EventTypeConstants.LAUNCH_WORKSPACE_BROWSER, new Tuple<NativeEvent, EventCallBack>(LaunchWorkspaceBrowser, null));
            eventMap.Add(EventTypeConstants.ACTIONS_ALLRECENTS_UPDATE, new Tuple<NativeEvent, EventCallBack>(updateAllActions, null));
            eventMap.Add(EventTypeConstants.ACTION_CLOSED, new Tuple<NativeEvent, EventCallBack>(closeAction, null));
            eventMap.Add(EventTypeConstants.ACTIONS_HANDLER_STATE, new Tuple<NativeEvent, EventCallBack>(ActionLoadingReady, null));
            eventMap.Add(EventTypeConstants.PERFORMANCE_MARK, new Tuple<NativeEvent, EventCallBack>(PerformanceMark, null));
            eventMap.Add(EventTypeConstants.WSUI_LOADED, new Tuple<NativeEvent, EventCallBack>(WsuiLoaded, null));

	    }


        public void DispathEventToWebUI(Event eventInfo)
        {
            string eventJsonString = SerializeJSON(eventInfo);

            // SerializeJSON returns an empty string when serialization fails. In that case nothing
            // is sent to JavaScript and only a trace is written.
            if (!String.IsNullOrWhiteSpace(eventJsonString))
            {
                callsToJs.invokeScript("ctxs_dispatch_event", new[]
                    {
                        eventJsonString,
                    });
            }
            else
            {
                Tracer.Web.Trace("Error while dispatching event to webUI : empty or null event JSON");
            }
        }

        public void DispatchEventToNative(string eventJsonString)
        {
            var eventJSON = DeserializeEventJSON(eventJsonString);
            var events = this.eventMap[eventJSON["type"].ToString()];
            // An unregistered type throws KeyNotFoundException, and a null handler throws
            // NullReferenceException, for example a static delegate that was unset at
            // construction. Neither is caught here.
            events.Item1.BeginInvoke(eventJSON, events.Item2 == null ? null : new AsyncCallback(events.Item2.Invoke), null);
        }

        public void DispatchEventToNative2(string eventJsonString)
        {
            try
            {
                var eventJSON = DeserializeEventJSON(eventJsonString);
                var events = this.eventMap[eventJSON["type"].ToString()];
                // Same lookup and asynchronous start as DispatchEventToNative. Here a null handler
                // is skipped, and any parse, lookup or invocation exception is traced instead of
                // thrown.
                events.Item1?.BeginInvoke(eventJSON, events.Item2 == null ? null : new AsyncCallback(events.Item2.Invoke), null);
            }
            catch(Exception e)
            {
                Tracer.Web.Trace("Exception while Dispatching event to Native using DispatchEventToNative2 : " + e.ToString());
            }
        }

        private JObject DeserializeEventJSON(string eventJsonString)
        {
            return JObject.Parse(eventJsonString);
        }

        private string SerializeJSON(Event eventInfo)
        {
            string serializedJsonString = "";

            if (eventInfo == null)
            {
                serializedJsonString = string.Empty;
            }

            try
            {
                // Properties that are null are omitted from the output JSON.
                serializedJsonString = JsonConvert.SerializeObject(eventInfo, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
            }
            catch (Exception e)
            {
                Tracer.Web.Trace("Exception while serializing event json : " + e.ToString());
                serializedJsonString = string.Empty;
            }

            return serializedJsonString;
        }

        private void FeedCardExecuted(JObject eventJson)
        {
            // Expects payload.error.code and payload.sourceEvent. A missing key throws inside the
            // asynchronously started handler.
            int errorCode = (int)eventJson["payload"]["error"]["code"];
            JToken originalEvent = eventJson["payload"]["sourceEvent"];

            if (errorCode == (int)EventError.ERROR_SUCCESS)
            {
                Tracer.Web.Trace("Success reported by WebUI trying to execute event");
            }
            else
            {
                Tracer.Web.Trace("Error reported by WebUI trying to execute event");
            }
            // Traces the type, sourceOrigin and action URL of the original event whether the
            // result was success or failure.
            Tracer.Web.Trace($"Event details - type : { originalEvent["type"] }, sourceOrigin : { originalEvent["payload"]["sourceOrigin"] }, "
                             + $"action url : { originalEvent["payload"]["action"]["url"] }");
        }

        private void LaunchWorkspaceBrowser(JObject eventJson)
        {
            // The event body is ignored; only its type triggers the launch, which is given the
            // controller's shared state.
            CtxBrowserHelper.WorkspaceBrowserInitialize(Controller.State, true);
        }


	public void ActionLoadingReady(JObject eventJSON)
	{
	    // Only a payload whose loading flag is false marks actions as ready and notifies
	    // ActionReadyEvent subscribers. Within this class the flag is only ever set to true.
	    if (!Convert.ToBoolean(eventJSON["payload"]["loading"].ToString()))
	    {
		IsActionsLoadingReady = true;
		ActionReadyEvent?.Invoke(this, EventArgs.Empty);
	    }
	}

        public void PerformanceMark(JObject eventJSON)
	{
            // Only the HomePage_Rendered mark is acted on; other performance marks are ignored.
            if (eventJSON["payload"]["name"].ToString().Equals(WSUIHomePageRenderedMark))
            {
                // payload.time is Unix epoch milliseconds. For example, 1500 means 1.5 seconds
                // after the epoch, read as UTC and then converted to local time.
                DateTime homePageEventTime = DateTimeOffset.FromUnixTimeMilliseconds((long)eventJSON["payload"]["time"]).UtcDateTime.ToLocalTime();
                // A store counts as NGS-configured when the current provider returns a non-null
                // NGS policy URL.
                bool isNGSConfiguredStore = (Controller.State.CurrentProvider?.GetNgsPolicyURL() != null) ? true : false;
                EventManager.SendEvent("WorkspaceLoaded", this, new WorkspaceLoadedEventArgs(Controller.State.CurrentProvider.ConfigURL, isNGSConfiguredStore, homePageEventTime));
                Tracer.Web.Trace($"{DateTime.UtcNow.ToString("HH:mm:ss:fff")}: WorkspaceLoaded event fired");
            }
	}

	public void WsuiLoaded(JObject eventJSON)
	{
            // The payload must carry a boolean WSUI_Loaded key. Unlike PerformanceMark, the
            // timestamp comes from the local clock when the handler runs, not from the payload.
            if ((bool)eventJSON["payload"][WSUILoaded])
 	    {
                bool isNGSConfiguredStore = (Controller.State.CurrentProvider?.GetNgsPolicyURL() != null) ? true : false;
                DateTime wsuiLoadedTime = DateTime.UtcNow.ToLocalTime();
                EventManager.SendEvent("WSUI_loaded", this, new WSUI_LoadedEventArgs(Controller.State.CurrentProvider.ConfigURL, isNGSConfiguredStore, wsuiLoadedTime));
                Tracer.Web.Trace($"{DateTime.UtcNow.ToString("HH:mm:ss:fff")}: WSUI_Loaded event fired");
	    }
	}

    }
}
