// Stand-in for the receiver shim library's lease-sync task context: what the connection-lease sync
// needs to run for one store and user (ids, device, token support, endpoints, timings), sent as JSON.
namespace Dazzle.BaseClassLibrary.Shims
{
    public class LeaseSyncEndpoints
    {
        public string getFile { get; set; }
        public string getRootMetadata { get; set; }
        public string getChildrenMetadata { get; set; }
    }

    public class CLSyncTaskContext
    {
        public string customerId { get; set; }
        public string storeGuid { get; set; }
        public string userId { get; set; }
        public string deviceId { get; set; }
        public bool longLivedTokenSupport { get; set; }
        public long syncFrequency { get; set; }
        public long initialSyncDelay { get; set; }
        public LeaseSyncEndpoints endpoints { get; set; }

        /// <summary>A sync can run only with a store, a user and the three lease-sync endpoints.</summary>
        public bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(storeGuid) && !string.IsNullOrWhiteSpace(userId) && endpoints != null
                && !string.IsNullOrWhiteSpace(endpoints.getFile) && !string.IsNullOrWhiteSpace(endpoints.getRootMetadata)
                && !string.IsNullOrWhiteSpace(endpoints.getChildrenMetadata);
        }
    }
}
