/*
 * Turns timestamped login events into timings in seconds and logs them to analytics as JSON
 * labels. ProcessEvent fills three maps: event name to time, URL to its navigation start and end,
 * and open navigation id to URL. When WorkspaceLoaded arrives, ProcessEvent calls the subclass's
 * SendGAPayload. FTUFlow reports one label shape; RTUFlow picks one of three shapes depending on
 * which events were recorded. Both send from a background task and clear the maps afterwards, so
 * the maps are touched by both the event thread and that task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Analytics;
using Newtonsoft.Json;

namespace Shared
{

    /// <summary>
    /// The public fields are serialised by name into the JSON label, so renaming one changes the
    /// reported payload.
    /// </summary>
    public class FTUActionLabel
    {
        public double timeToShowAddAccountWindow = 0;
        public double timeToLoginPage = 0;
        public double timeToFinishAuth = 0;
        public double estimatedIdleTime = 0;
        public double timeToUsableWorkspace = 0;

        public int numberOfUrlsNavigatedForAuth = 0;
        public int numberOfUrlsWithHighIdleTime = 0;
        public double totalTimeToWorkspace = 0;
    }

    public class RTULoginNeededActionLabel
    {
        public double timeToLoginPage = 0;
        public double timeToFinishAuth = 0;
        public double estimatedIdleTime = 0;
        public double timeToUsableWorkspace = 0;
        public int numberOfUrlsNavigatedForAuth = 0;
        public int numberOfUrlsWithHighIdleTime = 0;
        public double totalTimeToWorkspace = 0;
    }

    public class RTULoginNotNeededActionLabel
    {
        public double totalTimeToWorkspace = 0;
    }

    public class RTUTokenRefreshNeededActionLabel
    {
        public double timeToRefresh = 0;
        public double timeToWorkspace = 0;
        public double totalTimeToWorkspace = 0;
    }

    public abstract class BaseLoginFlow
    {
        /// <summary>
        /// Latest time per event name. Navigation starts are stored here too, under the URL
        /// followed by "UrlNavigationStarted".
        /// </summary>
        protected Dictionary<String, DateTime> _eventsMap;
        /// <summary>
        /// Start and end of each URL's navigation; a URL visited twice keeps only its last pair.
        /// </summary>
        protected Dictionary<String, Tuple<DateTime, DateTime>> _timeTakenToNavigateUrls;
        protected string _workspaceUrl;
        /// <summary>
        /// Navigations still open. An entry is removed when its finish arrives, or replaced when
        /// the same id starts another URL.
        /// </summary>
        protected Dictionary<ulong, string> _navigationIdToUrlMap;


        public BaseLoginFlow()
        {
            _eventsMap = new Dictionary<string, DateTime>();
            _timeTakenToNavigateUrls = new Dictionary<string, Tuple<DateTime, DateTime>>();
            _navigationIdToUrlMap = new Dictionary<ulong, string>();
        }

        /// <summary>
        /// Reached through PerformanceInstrumentation.ClearMaps after a payload is sent or a login
        /// fails.
        /// </summary>
        public void ClearMaps()
        {
            _eventsMap?.Clear();
            _timeTakenToNavigateUrls?.Clear();
            _navigationIdToUrlMap?.Clear();
        }

        public abstract void SendGAPayload();

        public virtual void ProcessEvent(BaseEventArgs e)
        {
            if (e is UrlNavigationStartedEventArgs)
            {
                UrlNavigationStartedEventArgs args = e as UrlNavigationStartedEventArgs;

                // A new start on an id that is still open closes the previous URL at this start
                // time. For example, id 7 starts a.com at 10:00:00 and then b.com at 10:00:02, so
                // a.com is recorded as (10:00:00, 10:00:02).
                if (_navigationIdToUrlMap.ContainsKey(args.NavigationId))
                {
                    String hostNameOfPreviousURL = _navigationIdToUrlMap[args.NavigationId];
                    if (_eventsMap.ContainsKey(hostNameOfPreviousURL + "UrlNavigationStarted"))
                    {
                        _timeTakenToNavigateUrls[hostNameOfPreviousURL] = Tuple.Create(_eventsMap[hostNameOfPreviousURL + "UrlNavigationStarted"], args.EventDateTime);
                    }
                }

                _eventsMap[args.Url + "UrlNavigationStarted"] = args.EventDateTime;
                _navigationIdToUrlMap[args.NavigationId] = args.Url;

                return;

            }
            else if (e is UrlNavigationFinishedEventArgs)
            {
                UrlNavigationFinishedEventArgs args = e as UrlNavigationFinishedEventArgs;
                // Counted only when the id is open and this URL's start was recorded. Removing the
                // id keeps a later start on the same id from closing this URL again.
                if (_navigationIdToUrlMap.ContainsKey(args.NavigationId) && _eventsMap.ContainsKey(args.Url + "UrlNavigationStarted"))
                {
                    _timeTakenToNavigateUrls[args.Url] = Tuple.Create(_eventsMap[args.Url + "UrlNavigationStarted"], args.EventDateTime);
                    _navigationIdToUrlMap.Remove(args.NavigationId);
                }
                return;

            }
            else if ((e is AddAccountFlowFinishedEventArgs) || (e is LoginPageLoadedEventArgs))
            {
                // AddAccountFlowFinished, LoginPageLoaded are fired once per flow. incase of Launch from App store / WSUI we wont send these events twice
                if (!(_eventsMap.ContainsKey("AddAccountFlowFinished") && _eventsMap.ContainsKey("LoginPageLoaded")))
                {
                    _eventsMap[e.EventName] = e.EventDateTime;
                }
                return;
            }
            else
            {
                // Every other event overwrites the last time stored for its name, including this
                // one before the branches below read it.
                _eventsMap[e.EventName] = e.EventDateTime;

                if (e is LoginStartedEventArgs)
                {
                    _workspaceUrl = (e as LoginStartedEventArgs).WorkspaceUrl;

                }
                else if (e is RefreshTokenFlowFinishedEventArgs)
                {
                    _workspaceUrl = (e as RefreshTokenFlowFinishedEventArgs).WorkspaceUrl;
                }
                else if (e is LoginFailedEventArgs)
                {
                    // Login Failed, we need to reset our PerformanceInstrumentation to ignore all the events until next AddAccount / RTU flow is started or till next AoA is received.
                    PerformanceInstrumentation.ClearMaps();
                    // Clears both flows' maps, including the time just stored, and sends later
                    // events to the RTU flow.
                    PerformanceInstrumentation.FTUFlowFinished();

                }
                else if (e is WorkspaceLoadedEventArgs)
                {
                    _workspaceUrl = (e as WorkspaceLoadedEventArgs).WorkspaceUrl;
                    // The WorkspaceLoaded time is already in the map from the assignment above, so
                    // the payload can use it.
                    SendGAPayload();
                }
            }
        }

        /// <summary>
        /// Sums every recorded navigation duration; URLs taking 1.5 s and 2.0 s give 3.5.
        /// </summary>
        public double CalculateTimeToFinishAuth()
        {
            double calculatedTimeInSeconds = 0;
            foreach (KeyValuePair<string, Tuple<DateTime, DateTime>> item in _timeTakenToNavigateUrls)
            {
                calculatedTimeInSeconds += (item.Value.Item2 - item.Value.Item1).TotalSeconds;
            }

            return calculatedTimeInSeconds;
        }

        /// <summary>
        /// Measures gaps between consecutive navigation pairs in the order the dictionary
        /// enumerates them. For pairs (0,2), (3,5) and (5.5,6) in seconds, the gaps are 1.0 and
        /// 0.5, giving a total of 1.5 and a count of 0, because a gap must exceed 1.0 to count.
        /// Fewer than two URLs gives (0, 0), and overlapping pairs subtract from the total.
        /// </summary>
        public (double, int) CalculateIdleTimeAndUrlsWithHighIdleTime()
        {

            List<Tuple<DateTime, DateTime>> l = new List<Tuple<DateTime, DateTime>>(_timeTakenToNavigateUrls.Values);
            double totalCalculatedTimeInSeconds = 0;
            int urlsWithHighIdleTime = 0;

            for (int i = 1; i < l.Count; i++)
            {
                totalCalculatedTimeInSeconds += (l[i].Item1 - l[i - 1].Item2).TotalSeconds;
                if ((l[i].Item1 - l[i - 1].Item2).TotalSeconds > 1.0)
                {
                    urlsWithHighIdleTime += 1;
                }
            }

            return (totalCalculatedTimeInSeconds, urlsWithHighIdleTime);
        }
    }

    public class FTUFlow : BaseLoginFlow
    {
        public override void SendGAPayload()
        {
            // Runs on the thread pool so the event sender is not blocked. A missing event name
            // makes the dictionary indexer throw; the catch then sends nothing, while finally
            // still ends the FTU flow and clears the maps.
            Task.Run(() =>
            {
                try
                {
                    (double idleTime, int numberOfUrlsWithHighIdletime) = CalculateIdleTimeAndUrlsWithHighIdleTime();

                    FTUActionLabel FTULabel = new FTUActionLabel
                    {
                        timeToShowAddAccountWindow = (_eventsMap["AddAccountWindowDisplayed"] - _eventsMap["OnApplicationStart"]).TotalSeconds,
                        timeToLoginPage = (_eventsMap["AddAccountFlowFinished"] - _eventsMap["AddAccountFlowStarted"]).TotalSeconds,
                        timeToFinishAuth = CalculateTimeToFinishAuth(),
                        estimatedIdleTime = idleTime,
                        timeToUsableWorkspace = (_eventsMap["WorkspaceLoaded"] - _eventsMap["WorkspaceLoadStarted"]).TotalSeconds,

                        numberOfUrlsNavigatedForAuth = _timeTakenToNavigateUrls.Count,
                        numberOfUrlsWithHighIdleTime = numberOfUrlsWithHighIdletime
                    };

                    // The total leaves out estimatedIdleTime.
                    FTULabel.totalTimeToWorkspace = FTULabel.timeToShowAddAccountWindow + FTULabel.timeToLoginPage + FTULabel.timeToFinishAuth + FTULabel.timeToUsableWorkspace;

                    // Attaches the workspace URL captured by ProcessEvent as a custom dimension.
                    AnalyticsProperty[] Properties = {
                        new AnalyticsProperty() { propertyName = CtxAnalyticsConst.CUSTOM_DIMENSION_WORKSPACE_URL, propertyValue = _workspaceUrl }
                        };

                    PerformanceInstrumentation._ctxAnalytics.LogEventWithProperties(CtxAnalyticsConst.CATEGORY_PERFORMANCE,
                        CtxAnalyticsConst.ACTION_GALRIZO_FTU, JsonConvert.SerializeObject(FTULabel), 1, Properties, Properties.Length, true);
                }
                catch (Exception)
                {
                    return;
                }
                finally
                {
                    // Routing switches back to RTUFlow for later events.
                    PerformanceInstrumentation.FTUFlowFinished();
                    PerformanceInstrumentation.ClearMaps();
                }
            });
        }

    }


    public class RTUFlow : BaseLoginFlow
    {
        /// <summary>
        /// Clears the maps afterwards but, unlike FTUFlow, leaves the routing flag alone.
        /// </summary>
        public override void SendGAPayload()
        {
            Task.Run(() =>
            {
                try
                {

                    AnalyticsProperty[] Properties = {
                        new AnalyticsProperty() { propertyName = CtxAnalyticsConst.CUSTOM_DIMENSION_WORKSPACE_URL, propertyValue = _workspaceUrl }
                        };

                    // Exactly two entries means no login, refresh or navigation event was recorded
                    // since application start. Navigation starts also land in _eventsMap, so any
                    // navigation rules this branch out.
                    if (_eventsMap.Count == 2 && _eventsMap.ContainsKey("OnApplicationStart") && _eventsMap.ContainsKey("WorkspaceLoaded"))
                    {
                        RTULoginNotNeededActionLabel RTU_NoLogin_Label = new RTULoginNotNeededActionLabel
                        {
                            totalTimeToWorkspace = (_eventsMap["WorkspaceLoaded"] - _eventsMap["OnApplicationStart"]).TotalSeconds
                        };

                        PerformanceInstrumentation._ctxAnalytics.LogEventWithProperties(CtxAnalyticsConst.CATEGORY_PERFORMANCE,
                            CtxAnalyticsConst.ACTION_GALRIZO_RTU_LOGIN_NOT_NEEDED, JsonConvert.SerializeObject(RTU_NoLogin_Label), 1, Properties, Properties.Length, true);

                    }
                    else if (_eventsMap.Count == 4 && _eventsMap.ContainsKey("RefreshTokenFlowFinished") && _eventsMap.ContainsKey("OnApplicationStart")
                        && _eventsMap.ContainsKey("WorkspaceLoadStarted") && _eventsMap.ContainsKey("WorkspaceLoaded"))
                    {

                        RTUTokenRefreshNeededActionLabel RTU_Token_Refresh_Label = new RTUTokenRefreshNeededActionLabel

                        {
                            timeToRefresh = (_eventsMap["RefreshTokenFlowFinished"] - _eventsMap["OnApplicationStart"]).TotalSeconds,
                            timeToWorkspace = (_eventsMap["WorkspaceLoaded"] - _eventsMap["WorkspaceLoadStarted"]).TotalSeconds
                        };

                        RTU_Token_Refresh_Label.totalTimeToWorkspace = RTU_Token_Refresh_Label.timeToRefresh + RTU_Token_Refresh_Label.timeToWorkspace;

                        PerformanceInstrumentation._ctxAnalytics.LogEventWithProperties(CtxAnalyticsConst.CATEGORY_PERFORMANCE,
                            CtxAnalyticsConst.ACTION_GALRIZO_RTU_TOKEN_REFRESH_NEEDED, JsonConvert.SerializeObject(RTU_Token_Refresh_Label), 1, Properties, Properties.Length, true);

                    }
                    else
                    {
                        (double idleTime, int numberOfUrlsWithHighIdletime) = CalculateIdleTimeAndUrlsWithHighIdleTime();


                        RTULoginNeededActionLabel RTU_Login_Label = new RTULoginNeededActionLabel
                        {
                            timeToLoginPage = (_eventsMap["LoginPageLoaded"] - _eventsMap["OnApplicationStart"]).TotalSeconds,
                            timeToFinishAuth = CalculateTimeToFinishAuth(),
                            estimatedIdleTime = idleTime,
                            timeToUsableWorkspace = (_eventsMap["WorkspaceLoaded"] - _eventsMap["WorkspaceLoadStarted"]).TotalSeconds,
                            numberOfUrlsNavigatedForAuth = _timeTakenToNavigateUrls.Count,
                            numberOfUrlsWithHighIdleTime = numberOfUrlsWithHighIdletime
                        };

                        RTU_Login_Label.totalTimeToWorkspace = RTU_Login_Label.timeToLoginPage + RTU_Login_Label.timeToFinishAuth + RTU_Login_Label.timeToUsableWorkspace;

                        PerformanceInstrumentation._ctxAnalytics.LogEventWithProperties(CtxAnalyticsConst.CATEGORY_PERFORMANCE,
                         CtxAnalyticsConst.ACTION_GALRIZO_RTU_LOGIN_NEEDED, JsonConvert.SerializeObject(RTU_Login_Label), 1, Properties, Properties.Length, true);
                    }

                }
                catch (Exception)
                {
                    return;
                }
                finally
                {
                    PerformanceInstrumentation.ClearMaps();
                }
            });
        }

    }
}
