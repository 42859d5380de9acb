/*
 * Holds a proxy server address with basic-auth credentials. The constructor sets all three
 * together, and they are serialized as proxyServer, username and password. The initialize message
 * nests it under basicProxyAuthConfig.
 */
using Newtonsoft.Json;
namespace BrowserLauncher.WorkspaceBrowser
{
    public class BasicProxyAuthConfig
    {
        public BasicProxyAuthConfig(string proxyServer, string username, string password)
        {
            ProxyServer = proxyServer;
            Username = username;
            Password = password;
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "proxyServer")]
        public string ProxyServer { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "username")]
        public string Username { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "password")]
        public string Password { get; set; }
    }
}
