using System;

namespace Dazzle.BaseClassLibrary.SessionAnalyticsEvent
{
    /// <summary>
    /// Top-level envelope for one analytics event; the JSON sample above shows the nesting these
    /// properties map onto, with the payload fields grouped under identity, transaction and
    /// completion.
    /// </summary>
    public class CASEvent
    {
        //{
        //    "type": "com.testdomain.v0",
        //    "id": "12345",
        //    "schema": "com.testdomain.logonevent.v0",
        //    "tenant": {
        //        "id": "IntlPart2"
        //    },
        //    "payload": {
        //        "deviceId": "IntlPart2CPC2ADC04",
        //        "operatingSystem": "string",
        //        "component": "string",
        //        "identity" : {
        //            "accountName": "string"
        //        },
        //        "transaction": {
        //            "id": "string"
        //        },
        //        "completion": {
        //            "successOrFailure": "string"
        //        },
        //        "timestamp": "2021-05-13T17:08:28.757+05:30",
        //        "eventCode": 0,
        //        "eventType": "string",
        //        "message": "string",
        //        "resolution": "string"
        //    },
        //            "user": {
        //        "id": "string",
        //       "displayName": "string"
        //    }
        //}

        //type: An agreed upon schema to distinguish different vendors/events. Eg: com.acme.logonevent
        public string Type { get; set; }
        //id: ID of the analytics session or event ID
        public string Id { get; set; }

        //schema: Reference to where the schema definition
        public string Schema { get; set; }

        //tenant: Allow other businesses to use same analytics solution as ours
        public Tenant Tenant { get; set; }

        //payload: Main content of the analytics event
        public CASEventPayload Payload { get; set; }

        //user: This section might not be needed, but this specifies who the session is for. This will specify the user / device session for Analytics.
        public EventUserInfo User { get; set; }
    }

    public class CASEventPayload
    {
        /// <summary>
        /// reasonCode defaults to an empty string, so callers that have no reason pass only the
        /// event code.
        /// </summary>
        public CASEventPayload(CASEventCode eventCode, string reasonCode = "")
        {
            // Code, Type, Message and Resolution are fixed here from the event code and reason
            // code; they are read-only, so a payload cannot change its event kind after
            // construction.
            _casEventInfo = new CASEventInfo(eventCode, reasonCode);
        }

        /// <summary>
        /// Every derived property reads through this field, so it must be assigned before any of
        /// them is read, which the constructor always does.
        /// </summary>
        private CASEventInfo _casEventInfo;

        /// <summary>
        /// deviceId: device ID
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// operatingSystem: The OS that the device is operating in (this field might not be required, but something to consider)
        /// </summary>
        public string OS { get; set; }

        /// <summary>
        /// component: The app type / module within the device 
        /// </summary>
        public string Component { get; set; }

        /// <summary>
        /// identity->AccountName: The user ID SAMAccountName of the current user on this device station
        /// </summary>
        public string UserSAMAccountName { get; set; }

        /// <summary>
        /// transaction->id: Whenever a session starts, a session ID is generated, which will exist until the app is shutdown. This will act like the transaction ID for the analytics solution
        /// </summary>
        public string TransactionId { get; set; }

        /// <summary>
        /// completion->successOrFailure: For LogonStart event to use.  Enum type with either Start, Pass or Fail
        /// </summary>
        public string SuccessOrFailure { get; set; }

        /// <summary>
        /// timestamp: System time when the event is triggered
        /// </summary>
        public DateTime Time { get; set; }
        /// <summary>
        /// Timestamp is a separate string with no link to Time; setting one never updates the
        /// other, so callers set each one themselves.
        /// </summary>
        public string Timestamp { get; set; }


        /// <summary>
        /// EventCode: EventCode Enum type to refer to different types of events
        /// Eg: DeviceSetupEvent = 0,
        /// LogonEvent = 1,
        /// SessionActivity = 2,
        /// SessionEnd = 3,
        /// FileTransferCompleteEvent = 4,
        /// ScanFailedEvent = 5,
        /// BsaDeviceConnected = 6  
        /// </summary>
        public CASEventCode Code => _casEventInfo.Code;

        /// <summary>
        /// EventType: Some code will be given whenever the device is setup or launched (ie.can be stating whether it is a type B station, or type A station?)
        /// </summary>
        public string Type => _casEventInfo.Type;

        /// <summary>
        /// message: The messaging return for the event?
        /// </summary>
        public string Message => _casEventInfo.Message;

        /// <summary>
        /// resolution: The resolution steps for any error return of events
        /// </summary>
        public string Resolution => _casEventInfo.Resolution;
        /// <summary>
        /// These two members do not appear in the JSON sample above.
        /// </summary>
        public string UserId { get; set; }
        public string ResourceId { get; set; }
    }

    /// <summary>
    /// Holds only the tenant ID, matching the "tenant" object in the sample.
    /// </summary>
    public class Tenant
    {
        public string Id { get; set; }
    }

    /// <summary>
    /// The sample names these fields "id" and "displayName", so property names here differ from the
    /// JSON keys.
    /// </summary>
    public class EventUserInfo
    {
        public string UserId { get; set; }
        public string UserDisplayName { get; set; }
    }
}
