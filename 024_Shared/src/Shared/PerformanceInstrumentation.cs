/*
 * Listens for login-related events when a feature flag enables it and sends each event to either
 * FTUFlow or RTUFlow. OnApplicationStart creates both flows and records the start time in both.
 * AddAccountFlowStarted or AddAccountWindowDisplayed routes events to FTUFlow until
 * FTUFlowFinished resets the flag. All state lives in one lazily created instance reached through
 * static members.
 */
using FeatureFlagDotNetHelper;
using System;
using System.Collections.Generic;

namespace Shared
{
    public class PerformanceInstrumentation
    {
        private PerformanceInstrumentation()
        {
            
        }

        /// <summary>
        /// Requires RegisterForEvents to have created the instance while the flag was enabled.
        /// </summary>
        public static void FTUFlowFinished()
        {
            _instance.isFTUFlow = false;
        }

        public static FeatureFlagDotNetHelper.FeatureFlagDotNetHelper ldFeatureFlagHelper = FeatureFlagDotNetHelper.FeatureFlagDotNetHelper.GetFeatureFlagHelper();

        private static bool IsPerformanceInstrumentationEnabled = false;

       

        public static void RegisterForEvents()
        {
            // The flag is read on each registration; when it is off, no instance is created and no
            // handler is registered.
            ldFeatureFlagHelper.Init("");
            IsPerformanceInstrumentationEnabled = ldFeatureFlagHelper.isPerformanceInstrumentationEnabled();
            if (IsPerformanceInstrumentationEnabled)
            {
                if (_instance == null)
                {
                    _instance = new PerformanceInstrumentation();
                }
                // Calling this twice registers the handler twice, so each event would be processed
                // twice.
                EventManager.Register(_eventsOfInterest, _instance.OnEventReceived);

            }
        }

        public static void UnregisterForEvents()
        {
            if (_instance != null)
            {
                EventManager.Unregister(_eventsOfInterest, _instance.OnEventReceived);
            }
        }

        /// <summary>
        /// Clears both flows' maps; flows not yet created are skipped.
        /// </summary>
        public static void ClearMaps()
        {
            _instance?._FTUFlow?.ClearMaps();
            _instance?._RTUFlow?.ClearMaps();
        }

        private static List<string> _eventsOfInterest = new List<string>()
            { "OnApplicationStart", "AddAccountWindowDisplayed", "AddAccountFlowStarted", "AddAccountFlowFinished",
                "LoginPageLoadStarted", "LoginPageLoaded", "LoginStarted", "LoginFinished", "WorkspaceLoadStarted",
                "WorkspaceLoaded", "UrlNavigationStarted", "UrlNavigationFinished", "LoginFailed", "RefreshTokenFlowFinished" };

        private FTUFlow _FTUFlow;

        private RTUFlow _RTUFlow;

        private static PerformanceInstrumentation _instance;

        public static Analytics.IGalretiaAnalytics _ctxAnalytics = Analytics.CtxAnalytics.GetAnalytics();

        private bool isFTUFlow; // true if we receive AddAccountWindowDisplayed / AddAccountFlowStarted

        public void OnEventReceived(object sender, System.EventArgs e)
        {
            if (e is OnApplicationStartEventArgs)
            {
                // Existing flows are kept, so a repeated start only overwrites the stored start
                // time.
                _instance._FTUFlow = _instance._FTUFlow ?? new FTUFlow();
                _instance._RTUFlow = _instance._RTUFlow ?? new RTUFlow();
                _instance._FTUFlow.ProcessEvent(e as BaseEventArgs);
                _instance._RTUFlow.ProcessEvent(e as BaseEventArgs);
                return;
            }
            else if (e is AddAccountFlowStartedEventArgs || e is AddAccountWindowDisplayedEventArgs)
            {
                _instance.isFTUFlow = true;
            }
            
            // OnApplicationStart must arrive first, since the flows are null until then. An
            // earlier event throws here, and SendEvent swallows the exception.
            if (_instance.isFTUFlow)
            {
                _instance._FTUFlow.ProcessEvent(e as BaseEventArgs);
            }
            else
            {
                _instance._RTUFlow.ProcessEvent(e as BaseEventArgs);
            }
        }
    }
}
