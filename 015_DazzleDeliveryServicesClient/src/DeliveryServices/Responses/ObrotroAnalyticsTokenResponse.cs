/*
 * Keeps the XML body of a successful analytics token request as text in DocXmlString without
 * reading any element from it; a failed request is only logged.
 */
using System.IO;
using System.Xml;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    using Dazzle.Logger;

    public class ObrotroAnalyticsTokenResponse : AbstractProcessedResponse
    {
        public string DocXmlString { get; private set; }

        public ObrotroAnalyticsTokenResponse(DSWebResponse response) : base(response)
        {
         }

        protected override void ProcessSuccessResponse()
        {
            XmlDocument xmlDoc = new XmlDocument();
            // Load throws if the body is not well-formed XML.
            xmlDoc.Load(new MemoryStream(Response.Content));
            var sw = new StringWriter();
            var xw = new XmlTextWriter(sw);
            xmlDoc.WriteTo(xw);
            DocXmlString = sw.ToString();
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Obrotro Analytics token request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }
	}
}
