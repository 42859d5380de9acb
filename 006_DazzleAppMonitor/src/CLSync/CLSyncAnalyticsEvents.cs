/*
 * Builds one analytics event from a finished sync report. The sync's counts, timings, correlation
 * id, endpoint device id and config URL become named properties, and the event is logged under the
 * connection-lease category with the report's status as the action.
 */
using Analytics;
using Dazzle.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;

namespace Dazzle.AppMonitor.CLSync
{
    public class CLSyncAnalyticsEvents
    {
        public static void LogClSyncStatsGAEvent(SyncStatus status, Analytics.IGalretiaAnalytics instance, string endPointDeviceId, string configUrl)
        {
            SyncStatistics clSyncStats = status.syncStats;
            string action = status.syncStatus;

            var pairs = new Dictionary<string, string>()
            {
                { CtxAnalyticsConst.CUSTOM_DIMENSION_ENDPOINT_DEVICE_ID, endPointDeviceId},
                { CtxAnalyticsConst.CUSTOM_DIMENSION_NUMBER_OF_FILES_DOWNLOADED_PER_CLSYNCOP, (clSyncStats.filesDownloaded.Length).ToString()},
                { CtxAnalyticsConst.CUSTOM_DIMENSION_NUMBER_OF_FILES_FAILED_PER_CLSYNCOP, (clSyncStats.filesFailedToDownload.Length).ToString()},
                { CtxAnalyticsConst.CUSTOM_DIMENSION_NUMBER_OF_TOTAL_FILES_PER_CLSYNCOP, (clSyncStats.totalNoOfFiles).ToString()},
                { CtxAnalyticsConst.CUSTOM_DIMENSION_AVG_CLSYNCAPI_RESPONSE_TIME, Convert.ToInt32(clSyncStats.avgAPIResponseTime).ToString() + " ms"},
                { CtxAnalyticsConst.CUSTOM_DIMENSION_CLSYNC_TIME, (Convert.ToInt32(clSyncStats.syncTimeTaken) / 1000).ToString() + " sec"},
                { CtxAnalyticsConst.CUSTOM_DIMENSION_TRANSACTION_ID, status.syncCorrelationId },
                { CtxAnalyticsConst.CUSTOM_DIMENSION_CONFIG_URL, configUrl },
            };

            // Only a failed sync carries a reason. Other reports send no failure-reason property
            // at all.
            if (status.syncStatus == CtxAnalyticsConst.ACTION_CLSYNC_FAIL)
            {
                pairs[CtxAnalyticsConst.CUSTOM_DIMENSION_CLSYNC_FAILURE_REASON] = status.reason;
            }

            AnalyticsProperty[] analyticsProperties = pairs.Select(pair => new AnalyticsProperty
            {
                propertyName = pair.Key,
                propertyValue = pair.Value
            })
                .ToArray<AnalyticsProperty>();

            // The event value is fixed at 1. The array length is passed alongside the array.
            instance.LogEventWithProperties(CtxAnalyticsConst.CATEGORY_CONNECTIONLEASE, action,
                string.Empty, 1, analyticsProperties, analyticsProperties.Length, true);
        }
    }
}
