/*
 * Fields of the JSON parameters the page sends when asking to open the login window.
 */
namespace AuthmanLite
{
    public class LoginWindowParams
    {
        public string startUrl;
        public string referenceUri;
        public string webViewType;
        public string cookies;
        public string transactionId;
        public string exitMode;
        public string exitRedirectUri;
    }
}
