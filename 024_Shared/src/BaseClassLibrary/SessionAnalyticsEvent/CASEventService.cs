/*
 * Builds and sends analytics-service events for one store, tenant and user. CreateCASEvent fills
 * an event from the code, status and names, falling back to the constructor's user name. Send
 * drops the event when the analytics host is off or the code is UNDEFINED. Otherwise it serializes
 * the whole event to JSON as the label of a "cas" event, with the store URL as the config_url
 * property. The result is true only when the analytics service returns 0.
 */
using System;
using Analytics;
using Newtonsoft.Json;

namespace Dazzle.BaseClassLibrary.SessionAnalyticsEvent
{
    /// <summary>
    /// Sends analytics-service (CAS) events for one store and user through the analytics service,
    /// as JSON in the label of a CAS event. Nothing is sent for a store without an analytics host.
    /// </summary>
    public class CASEventService
    {
        public const string CATEGORY_CAS = "cas";

        private readonly IGalretiaAnalytics _analytics;
        private readonly string _storeUrl;
        private readonly string _serviceRecordId;
        private readonly string _userName;
        /// <summary>
        /// When this is false, every Send returns false without logging anything.
        /// </summary>
        private readonly bool _useAnalyticsHost;

        public CASEventService(IGalretiaAnalytics analytics, string storeUrl, string serviceRecordId, string userName, bool useAnalyticsHost)
        {
            _analytics = analytics;
            _storeUrl = storeUrl;
            _serviceRecordId = serviceRecordId;
            _userName = userName;
            _useAnalyticsHost = useAnalyticsHost;
        }

        /// <summary>
        /// The event for the code, with the status as its reason and outcome.
        /// </summary>
        public CASEvent CreateCASEvent(CASEventCode code, string userName, string transactionId, string resourceName, string status)
        {
            // Read once, so Time and Timestamp describe the same moment. The value is local time,
            // and "o" writes it as ISO 8601 round-trip text with its offset.
            DateTime now = DateTime.Now;
            return new CASEvent
            {
                Id = Guid.NewGuid().ToString(),
                Tenant = new Tenant { Id = _serviceRecordId },
                User = new EventUserInfo { UserId = userName ?? _userName, UserDisplayName = userName ?? _userName },
                Payload = new CASEventPayload(code, status)
                {
                    DeviceId = Environment.MachineName,
                    OS = Environment.OSVersion.VersionString,
                    Component = resourceName,
                    UserSAMAccountName = userName ?? _userName,
                    TransactionId = transactionId,
                    SuccessOrFailure = status,
                    Time = now,
                    Timestamp = now.ToString("o"),
                    UserId = userName ?? _userName,
                    ResourceId = resourceName
                }
            };
        }

        public bool SendCASEvent(CASEventCode code, string userName, string transactionId, string resourceName, string status)
        {
            return Send(CreateCASEvent(code, userName, transactionId, resourceName, status));
        }

        internal bool Send(CASEvent casEvent)
        {
            if (!_useAnalyticsHost || casEvent.Payload.Code == CASEventCode.UNDEFINED)
            {
                return false;
            }
            var properties = new[] { new AnalyticsProperty { propertyName = CtxAnalyticsConst.CUSTOM_DIMENSION_CONFIG_URL, propertyValue = _storeUrl } };
            // The action is the code's name, so LOGON is logged as the action "LOGON". The whole
            // event is serialized into the label.
            return _analytics.LogEventWithProperties(CATEGORY_CAS, casEvent.Payload.Code.ToString(), JsonConvert.SerializeObject(casEvent), 1, properties, properties.Length, true) == 0;
        }
    }
}
