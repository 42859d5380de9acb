/*
 * Arms a one-shot, delayed background lease launch after an ICA launch and records telemetry
 * outcomes under the store's key in HKEY_CURRENT_USER. DoTelemetryLaunch first checks that no
 * timer is pending, then fetches lease properties from the store. It requires telemetry to be
 * enabled with positive delays, enough time since the last telemetry and lease launches, and a
 * completed CL sync cycle. SetTelemetryLaunchTimer then starts the shared static timer with the
 * caller's launch arguments. When the timer elapses, OnTelemetryTimerEvent stops it and calls
 * LaunchViaConnectionLease with those captured arguments.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Dazzle.BaseClassLibrary.ConnectionLease;
using Dazzle.LaunchUtils;
using Dazzle.Logger;
using Dazzle.Model;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dazzle.Launcher
{
    public class TelemetryLaunch
    {
        /// <summary>
        /// Static, so every instance shares one timer. Its Enabled flag is what DoTelemetryLaunch
        /// checks to avoid arming a second telemetry launch.
        /// </summary>
        private static Timer telemetryLaunchTimer = new Timer();
        /// <summary>
        /// Kept so the previous closure can be unsubscribed before a new one is attached. Otherwise
        /// handlers holding older arguments would pile up on the timer.
        /// </summary>
        private static ElapsedEventHandler telemetryTimerHandler;

        private bool IsTelemetryLaunchTimerRunning()
        {
            if (telemetryLaunchTimer.Enabled)
                Tracer.ConnectionLeasing.Trace(TraceKind.Info, "Telemetry launch timer is running.");

            return telemetryLaunchTimer.Enabled;
        }

        public void OnSuccessfulTelemetryLaunch(object sender, EventArgs e, IProvider store)
        {
            // The time is stored as local DateTime.Now text, in the format of the current culture.
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Obrotro\Dazzle\Sites\"+store.ID, "LastSuccessfulTelemetryLaunchTime", DateTime.Now.ToString());
        }
        public void OnFailedTelemetryLaunch(object sender, EventArgs e, IProvider store)
        {
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Obrotro\Dazzle\Sites\" + store.ID, "LastFailedTelemetryLaunchTime", DateTime.Now.ToString());
        }

        private void OnTelemetryTimerEvent(Object sender, EventArgs e, IProvider store, ILaunchMode mode, string obrotroId, Dictionary<string, string> launchArgs, IResource optResource)
        {
            // Checking Enabled and then calling Stop makes the launch run once per arming, even
            // though a System.Timers.Timer repeats by default. The call runs on a thread-pool
            // thread and passes null state, a null progress UI and launch id 0.
            if(IsTelemetryLaunchTimerRunning())
            {
                telemetryLaunchTimer.Stop();
                Tracer.ConnectionLeasing.Trace(TraceKind.Info, "Telemetry launch Triggered for resource key:{0} with correlationid:{1}.",
                    launchArgs["CL_RESOURCEKEY"], launchArgs["CL_CORRELATIONID"]);
                var result = mode.LaunchViaConnectionLease(store, obrotroId, launchArgs, null, null, 0, optResource);
            }
        }


        private bool IsTelemetryLaunchFeasible(LeasePropertiesResponseModel model)
        {
            // A null model or properties, a disabled flag, or either delay at zero or below makes
            // the launch infeasible.
            if (null != model?.properties && true == model?.properties.telemetryHeadlessLaunchEnabled
                && 0 < model?.properties.telemetryLaunchShadowDelayMins
                && 0 < model?.properties.telemetryLaunchMinTimeIntervalMins)
            {
                Tracer.ConnectionLeasing.Trace(TraceKind.Info, "Telemetry launch feasible.");
                return true;
            }
            return false;
        }

        private DateTime GetLastTelemetryOrLeaseLaunchTime(string storeId, string launchTime)
        {
            string value = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Obrotro\Dazzle\Sites\" + storeId, launchTime, null);
            // A missing or empty value leaves the minimum DateTime. The elapsed interval then
            // becomes very large, so a missing value never blocks the trigger.
            DateTime lastLaunchTime = new DateTime();
            if (!string.IsNullOrEmpty(value))
                lastLaunchTime = Convert.ToDateTime(value);

            return lastLaunchTime;
        }
        private bool IsItTimeToTriggerTelemetryLaunch(string storeId, LeasePropertiesResponseModel model) 
        {
            double lastTelemetaryLaunchInterval = (DateTime.Now - GetLastTelemetryOrLeaseLaunchTime(storeId, "LastTelemetryLaunchTriggeredTime")).TotalMinutes;
            double lastLeaseLaunchInterval = (DateTime.Now - GetLastTelemetryOrLeaseLaunchTime(storeId, "LastLeaseLaunchTriggeredTime")).TotalMinutes;
            // Both intervals must exceed the minimum. With a 60-minute minimum, a lease launch 45
            // minutes ago blocks the trigger even if the last telemetry launch was a day ago.
            if (lastTelemetaryLaunchInterval > model.properties.telemetryLaunchMinTimeIntervalMins && lastLeaseLaunchInterval > model.properties.telemetryLaunchMinTimeIntervalMins)
            {
                Tracer.ConnectionLeasing.Trace(TraceKind.Info, "Time to trigger Telemetry launch.");
                return true;
            }
            return false;
        }
        private string GetTelemetryLaunchData(LeasePropertiesResponseModel model)
        {
            if (null != model?.properties)
            {
                // Produces {"telemetryData":{...}} holding the three lease properties that drive
                // telemetry.
                return JsonConvert.SerializeObject(new JObject(new JProperty("telemetryData", new JObject
                {
                    new JProperty("telemetryHeadlessLaunchEnabled",model.properties.telemetryHeadlessLaunchEnabled),
                    new JProperty("telemetryLaunchShadowDelayMins",model.properties.telemetryLaunchShadowDelayMins),
                    new JProperty("telemetryLaunchMinTimeIntervalMins",model.properties.telemetryLaunchMinTimeIntervalMins),

                })));
            }
            return string.Empty;    
        }

        private void SetTelemetryLaunchTimer(IProvider store, LeasePropertiesResponseModel model, ILaunchMode mode, string obrotroId, Dictionary<string, string> launchArgs, IResource optResource)
        {
            string telemetryData = GetTelemetryLaunchData(model);

            // Setting Enabled starts the timer, and setting Interval while it is enabled restarts
            // the count. A 5-minute shadow delay gives 5 * 60 * 1000 = 300000 ms.
            telemetryLaunchTimer.Enabled = true;
            telemetryLaunchTimer.Interval = model.properties.telemetryLaunchShadowDelayMins * 60 * 1000; // coverted in milliseconds
            // Changes the caller's dictionary, which the timer handler later sends with the lease
            // launch.
            launchArgs["CL_TELEMETRY_LAUNCH"] = telemetryData;

            Tracer.ConnectionLeasing.Trace(TraceKind.Info, "Set Timer with interval {0} ms for Telemetry launch.", telemetryLaunchTimer.Interval.ToString());

            if (telemetryTimerHandler != null)
                telemetryLaunchTimer.Elapsed -= telemetryTimerHandler;
            telemetryTimerHandler = (sender, e) => OnTelemetryTimerEvent(sender, e, store, mode, obrotroId, launchArgs, optResource);
            telemetryLaunchTimer.Elapsed += telemetryTimerHandler;
        }

        private bool IsClSyncCycleCompleted(IProvider store)
        {
            bool res = false;
            var value = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Obrotro\Dazzle\Sites\" + store.ID, "LastClSyncCycleCompletedStatus", null);
            // Any non-empty value other than "Failed" counts as completed; a missing value does
            // not.
            if(!string.IsNullOrEmpty(value) && value != "Failed")
                res = true;

            return res;
        }
        public bool DoTelemetryLaunch(IProvider store, ILaunchMode mode, string obrotroId, Dictionary<string, string> launchArgs, IResource optResource)
        {
            bool res = false;           
            if (!IsTelemetryLaunchTimerRunning())
            {
                // Lease properties are fetched only when no telemetry timer is pending.
                var connectionLeasePropertiesModel = store.GetLeasePropertiesResponse(false, 0, true);
                if(IsTelemetryLaunchFeasible(connectionLeasePropertiesModel) 
                    && IsItTimeToTriggerTelemetryLaunch(store.ID, connectionLeasePropertiesModel) && IsClSyncCycleCompleted(store))
                {
                    SetTelemetryLaunchTimer(store, connectionLeasePropertiesModel, mode, obrotroId, launchArgs, optResource);
                    res = true;
                }
            }
            return res;
        }
    }
}
