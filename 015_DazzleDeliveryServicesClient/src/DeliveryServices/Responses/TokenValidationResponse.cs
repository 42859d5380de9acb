/*
 * Reads the token owner's identity from the validation reply. On success the body is loaded as
 * XML, and each property takes the text of the matching child of the root element. On failure the
 * status and address are traced and every property stays null.
 */
using System.Xml;
using Dazzle.Logger;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    /// The token validation answer: an XML element whose children name the token owner
    /// (DisplayName, EmailAddress, UserName, UserOid, UserGuid, UserUPN, UserSID, DeviceId).
    /// </summary>
    public class TokenValidationResponse : AbstractProcessedResponse, ITokenValidationResponse
    {
        public string DisplayName { get; private set; }
        public string EmailAddress { get; private set; }
        public string UserName { get; private set; }
        public string UserOid { get; private set; }
        public string UserGuid { get; private set; }
        public string UserUPN { get; private set; }
        public string UserSID { get; private set; }
        public string DeviceId { get; private set; }

        public TokenValidationResponse(DSWebResponse response) : base(response)
        {
        }

        protected override void ProcessSuccessResponse()
        {
            XmlDocument doc = new XmlDocument();
            // The whole body is parsed in memory from the response bytes.
            doc.Load(new System.IO.MemoryStream(Response.Content));
            XmlElement root = doc.DocumentElement;
            // A missing child leaves its property null instead of throwing. Only direct children
            // of the root are looked at, matched by exact, case-sensitive name; when a name
            // repeats, the first element wins.
            DisplayName = root["DisplayName"]?.InnerText;
            EmailAddress = root["EmailAddress"]?.InnerText;
            UserName = root["UserName"]?.InnerText;
            UserOid = root["UserOid"]?.InnerText;
            UserGuid = root["UserGuid"]?.InnerText;
            UserUPN = root["UserUPN"]?.InnerText;
            UserSID = root["UserSID"]?.InnerText;
            DeviceId = root["DeviceId"]?.InnerText;
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Token validation failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }
    }
}
