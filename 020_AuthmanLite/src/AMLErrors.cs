/*
 * Error codes for AuthmanLite results. The shown code uses only AML_REQUEST_ABORTED, which it
 * returns for aborted or shutdown-time requests.
 */
namespace AuthmanLite
{
    public class AMLErrors
    {       

        /// <summary>
        /// Codes reach callers as enum names through ToString(). For example, an aborted request
        /// carries ErrorCode "AML_REQUEST_ABORTED", not "-1".
        /// </summary>
        public enum AuthmanliteErrorCodes
        {
            //Browsercontrol Sdk operation error codes   

            AML_REQUEST_ABORTED = -1,

            //Authmanlite SDK auth errors
            AM_AUTH_RESULT_INTERACTION_NOT_ALLOWED = 6,
            AM_AUTH_RESULT_CANCELLED_BY_USER = 8,

            //Authmanlite SDK operation errors
            AML_START_URL_REQUEST_EXCEPTION = 40,
            AML_REQUEST_TOKEN_RESPONSE_PARSE_ERROR = 41,
            AML_SECONDARY_TOKEN_FETCH_FAIL = 42,
            AML_PRIMARY_TOKEN_FETCH_FAIL = 43,
            AML_INVALID_INPUT = 44,
            AML_INSUFFICIENT_STORAGE_SPACE = 45,
            AML_POSSIBLE_AUTH_DOMAIN_CHANGE = 46,
            AML_SILENT_LOGIN_FAILURE = 49,
            AML_HTTP_FETCH_EXCEPTION = 1000
        }    
    }
}
