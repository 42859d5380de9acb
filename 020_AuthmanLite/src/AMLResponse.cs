/*
 * Plain holder for an AML reply: raw text, token, and error code and message.
 */
namespace AuthmanLite
{
    public class AMLResponse : IAMLResponse
    {
        public string Response { get; set; }
        public string Token { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMsg { get; set; }
    }
}
