/*
 * Data shapes for a sync status report and its per-run statistics. SyncStatistics uses public
 * fields rather than properties; Json.NET serializes both.
 */
using Newtonsoft.Json;

namespace Dazzle.AppMonitor.CLSync
{
    public class SyncStatus
    {
        public string customerId { get; set; }
        public string userId { get; set; }
        public string storeGuid { get; set; }
        public string syncCorrelationId { get; set; }
        public string syncStatus { get; set; }
        public string reason { get; set; }
        public long timestamp { get; set; }
        public SyncStatistics syncStats { get; set; }
    }

    public class SyncStatistics
    {
        public int totalNoOfFiles;
        public string[] filesDownloaded;
        public string[] filesFailedToDownload;
        public string[] filesDeleted;
        public double avgAPIResponseTime;
        public double syncTimeTaken;
    }
}
