/*
 * Holds fixed text for finding single sign-on and server-info endpoints. It has URL patterns whose
 * {0} takes a host or base address, a header template, an XPath over the server-info reply, and a
 * status message.
 */
namespace Dazzle.DeliveryServicesClient
{
    public static class Constants
    {
        public const string ZTNAServiceSSOUrlPattern = "{0}/cgi/login";
        public const string SSOAddressUrlPattern = "https://{0}:8443/Obrotro/Workspace/v1/Mode";
        public const string AuthDomainHeaderPattern = "X-Obrotro-Athena-Auth-Domain:{0}";
        public const string DSAuthNotAvailable = "DSAuth Token is not available at this time";
        public const string ServerInfoUriPattern = "https://{0}/zdm/cxf/public/getserverinfo";
        /// <summary>
        /// Selects the value element that follows the label whose text is exactly
        /// athena.auth.domain, at any depth under clientProperty.
        /// </summary>
        public const string AuthDomainXPath = "/result/result/serverInfo/clientPropertiesList/clientProperty//label[text() = 'athena.auth.domain']/following-sibling::value";
        public const string ObrotroBrowserResourceID = "00000000-0000-0000-0000-9.Workspace.Browser";
    }
}
