namespace Dazzle.BaseClassLibrary.SessionAnalyticsEvent
{
    /// <summary>
    /// The analytics-service events the client sends.
    /// </summary>
    public enum CASEventCode
    {
        UNDEFINED = -1,
        LOGON = 0,
        LAUNCH = 1,
        LAUNCH_FAILURE = 2,
        CANCEL_STARTING_HDX_SESSION = 3
    }

    /// <summary>
    /// The fixed part of an event: its code, its type (Success, Failure or Cancel), and a message
    /// and resolution that name the code and, when given, the reason.
    /// </summary>
    public class CASEventInfo
    {
        public CASEventInfo(CASEventCode code, string reasonCode = "")
        {
            Code = code;
            switch (code)
            {
                case CASEventCode.LOGON:
                case CASEventCode.LAUNCH:
                    Type = "Success";
                    break;
                case CASEventCode.LAUNCH_FAILURE:
                    Type = "Failure";
                    break;
                case CASEventCode.CANCEL_STARTING_HDX_SESSION:
                    Type = "Cancel";
                    break;
                default:
                    Type = string.Empty;
                    break;
            }
            Message = string.IsNullOrEmpty(reasonCode) ? code.ToString() : code + ":" + reasonCode;
            Resolution = Type == "Failure" ? reasonCode ?? string.Empty : string.Empty;
        }

        public CASEventCode Code { get; private set; }

        public string Type { get; private set; }

        public string Message { get; private set; }

        public string Resolution { get; private set; }
    }
}
