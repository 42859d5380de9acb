/*
 * Token fields filled by deserializing a successful ticket response node.
 */
namespace Dazzle
{
    public class TokenInfo
    {
        public string eventHubToken { get; set; }
        public string eventHubEndpoint { get; set; }
        public string expiry { get; set; }
    }
}
