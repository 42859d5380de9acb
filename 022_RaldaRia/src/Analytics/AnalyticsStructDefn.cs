using System;
using System.Runtime.InteropServices;

namespace Analytics
{
    /// <summary>
    /// Both strings are marshalled as ANSI char pointers, so characters outside the system code
    /// page are not carried as-is across the native boundary.
    /// </summary>
    public struct AnalyticsProperty
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public String propertyName;
        [MarshalAs(UnmanagedType.LPStr)]
        public String propertyValue;
    }

    /// <summary>
    /// Return codes of the logging calls are plain ints; their meaning is not defined by this
    /// interface.
    /// </summary>
    public interface IGalretiaAnalytics
    {
        bool Init(String path);

        /// <summary>
        /// arrayLength is passed separately from the array, so callers must keep it no larger than
        /// analyticsProp.Length.
        /// </summary>
        void SetProperty(AnalyticsProperty[] analyticsProp, int arrayLength);

        void SetCustomDimension(string CustomDimensionName, string CustomDimensionValue);

        int LogEvent(String category, String action, String label, int value);

        /// <summary>
        /// Synchronous counterpart of LogEvent with the same arguments.
        /// </summary>
        int LogEventSynchronous(String category, String action, String label, int value);

        /// <summary>
        /// If is_event_async is not set to true it will lead to NO guarantee on the order of flush of events and properties to DB
        /// Ideal usage of this function is to keep this as sync event by setting is_event_async to false
        /// This API supercedes the older ones
        /// The propertArray is a thread of AnalyticsProperty and arrayLength states the no. of elements in the same
        /// </summary>
        /// <param name="category"></param>
        /// <param name="action"></param>
        /// <param name="label"></param>
        /// <param name="value"></param>
        /// <param name="propertyArray"></param>
        /// <param name="arrayLength"></param>
        /// <returns></returns>
        int LogEventWithProperties(String category, String action, String label, int value, AnalyticsProperty[] propertyArray, int arrayLength, Boolean is_event_async);
    }
}
