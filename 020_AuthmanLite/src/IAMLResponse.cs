/*
 * Result fields the page returns for one request, including optional error details.
 */
namespace AuthmanLite
{
    public interface IAMLResponse
    {
        string Response { get; set; }
        string Token { get; set; }
        string ErrorCode { get; set; }
        string ErrorMsg { get; set; }
    }
}
