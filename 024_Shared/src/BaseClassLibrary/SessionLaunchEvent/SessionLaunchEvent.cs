using Analytics;
using Dazzle.BaseClassLibrary.SessionAnalyticsEvent;

namespace Dazzle.BaseClassLibrary.SessionLaunchEvent
{
    /// <summary>
    /// How a launch, or a step of it, ended.
    /// </summary>
    public enum LaunchResult
    {
        SUCCEEDED,
        CANCELLED,
        AUTH_PROTOCOL_ERROR,
        FAILED_TO_START,
        FAILED_APPURL_NOTFOUND,
        FAILED_CLIENT_NOT_FOUND,
        FAILED_CURRENTDESKTOP,
        FAILED_DESKTOPHASCHANGED,
        FAILED_DESKTOPNOTLICENSED,
        FAILED_NO_CREDENTIAL,
        FAILED_NO_VDA,
        FAILED_RESOURCE_NOT_FOUND,
        FAILED_SERVERDRAINED,
        FAILED_SERVERNOTAVAILABLE,
        FAILED_SERVERSESSIONLIMIT,
        FAILED_SUBSCRIPTION_INACTIVE,
        FAILED_X509_CERTIFICATE,
        IcaDownloadStarted,
        CannotMoveToCurrentSession,
        CouldNotContactStore,
        Unauthorized,
        MalformedDesktopFile,
        PolicyRestricted,
        StoreServerBusy,
        LossOfAuthentication
    }

    public enum EventType
    {
        Started,
        Succeeded,
        Failed
    }

    /// <summary>
    /// What a session-launch analytics event reports.
    /// </summary>
    public class SessionLaunchAnalyticsProperties
    {
        public string TransactionId { get; set; }
        public string UserSAMAccountName { get; set; }
        public string ResourceId { get; set; }
        public string ResourceName { get; set; }
        public string GalrizoVersion { get; set; }
        public string WindowsVersion { get; set; }
        public string UserId { get; set; }
        public string UserUPN { get; set; }
        public string UserSID { get; set; }
        public EventType EventType { get; set; }
        public LaunchResult LaunchResult { get; set; }
    }

    /// <summary>
    /// Sends the launch-file download events of a launch to the analytics service (CAS).
    /// </summary>
    public class SessionLaunchEvent
    {
        private readonly CASEventService _service;

        public SessionLaunchEvent(IGalretiaAnalytics analytics, string storeUrl, string serviceRecordId, string userName, bool isStoreCASEnabled)
        {
            _service = new CASEventService(analytics, storeUrl, serviceRecordId, userName, isStoreCASEnabled);
        }

        /// <summary>
        /// A launch event for a download that started or succeeded, a launch-failure event for
        /// one that failed; the launch result is the reason.
        /// </summary>
        public bool SendIcaDownloadStatusCasEvent(SessionLaunchAnalyticsProperties properties)
        {
            CASEventCode code = properties.EventType == EventType.Failed ? CASEventCode.LAUNCH_FAILURE : CASEventCode.LAUNCH;
            CASEvent casEvent = _service.CreateCASEvent(code, properties.UserSAMAccountName, properties.TransactionId, properties.ResourceName, properties.LaunchResult.ToString());
            casEvent.Type = properties.EventType.ToString();
            casEvent.Payload.UserId = properties.UserId;
            casEvent.Payload.ResourceId = properties.ResourceId;
            casEvent.Payload.OS = properties.WindowsVersion;
            return _service.Send(casEvent);
        }
    }
}
