/*
 * Keeps one process-wide analytics object that collects custom dimensions and writes each event to
 * the trace. Every LogEvent variant ends in LogEventWithProperties. That method checks the
 * analytics setting again on each call and returns early when analytics is off. Otherwise it joins
 * the stored dimensions and the per-event properties into one "name=value;..." string and traces
 * it. Custom dimensions are shared by all callers and stay for the life of the process, so one
 * SetCustomDimension affects every later event. The result is always 0, which callers read as
 * "accepted".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dazzle.Logger;

namespace Analytics
{
    /// <summary>
    /// The analytics service. There is no collector to send to: an event is written to the trace
    /// when the setting Analytics\GoogleAnalytics turns analytics on, and dropped otherwise.
    /// </summary>
    public sealed class CtxAnalytics : IGalretiaAnalytics
    {
        private static CtxAnalytics _instance;

        /// <summary>
        /// Holds name/value pairs that are appended to every later event. Setting a name again
        /// overwrites its value. The dictionary itself is the lock object for every read and write.
        /// </summary>
        private readonly Dictionary<string, string> _customDimensions = new Dictionary<string, string>();

        private CtxAnalytics()
        {
        }

        public static CtxAnalytics GetAnalytics()
        {
            if (_instance == null)
            {
                _instance = new CtxAnalytics();
            }
            return _instance;
        }

        /// <summary>
        /// Read from the settings on each access, so a settings change applies to the next event.
        /// </summary>
        private static bool Enabled
        {
            get { return Settings.CtxSettings.GetSettings().IsAnalyticsEnabled(Settings.GalretiaSettingsConst.Analytics.GoogleAnalytics); }
        }

        public bool Init(String path)
        {
            return Settings.CtxSettings.GetSettings().Init(path);
        }

        public void SetProperty(AnalyticsProperty[] analyticsProp, int arrayLength)
        {
            // arrayLength must not exceed the array's length, or indexing throws. Passing a null
            // array with length 0 does nothing.
            for (int i = 0; i < arrayLength; i++)
            {
                SetCustomDimension(analyticsProp[i].propertyName, analyticsProp[i].propertyValue);
            }
        }

        public void SetCustomDimension(string CustomDimensionName, string CustomDimensionValue)
        {
            lock (_customDimensions)
            {
                _customDimensions[CustomDimensionName] = CustomDimensionValue;
            }
        }

        public int LogEvent(String category, String action, String label, int value)
        {
            return LogEventWithProperties(category, action, label, value, null, 0, true);
        }

        public int LogEventSynchronous(String category, String action, String label, int value)
        {
            return LogEventWithProperties(category, action, label, value, null, 0, false);
        }

        public int LogEventWithProperties(String category, String action, String label, int value, AnalyticsProperty[] propertyArray, int arrayLength, Boolean is_event_async)
        {
            if (!Enabled)
            {
                return 0;
            }
            string properties;
            lock (_customDimensions)
            {
                // Dimensions come first, then at most arrayLength properties. With the dimension
                // config_url=s and the property a=b, the result is "config_url=s;a=b". A property
                // with the same name as a dimension is listed twice, not merged.
                properties = string.Join(";", _customDimensions.Select(p => p.Key + "=" + p.Value)
                    .Concat((propertyArray ?? new AnalyticsProperty[0]).Take(arrayLength).Select(p => p.propertyName + "=" + p.propertyValue)));
            }
            Tracer.Misc.Trace("Analytics event {0}/{1} label={2} value={3} properties={4}", category, action, label, value, properties);
            // Returns 0 on this path as well as on the disabled path, so the return value never
            // signals failure.
            return 0;
        }
    }
}
