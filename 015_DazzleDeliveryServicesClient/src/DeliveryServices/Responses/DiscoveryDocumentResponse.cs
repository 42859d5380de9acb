/*
 * Parses a successful discovery document reply as XML and extracts the service addresses that
 * later requests use. The document is kept as text in DocXmlString and logged in full when flow
 * tracing is on. The auth end point and the end point come from the first AuthEnd-point and
 * End-point elements. Each EndpointsService element is routed by its name attribute to one of six
 * properties. A failed request is only logged.
 */
using System.IO;
using System.Xml;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    using Dazzle.Logger;

    public class DiscoveryDocumentResponse : AbstractProcessedResponse
    {
        public string DocXmlString { get; private set; }
        public string EndpointUrl { get; private set; }
        public string AuthEndpointUrl { get; private set; }
        public string PushEventsEndpointsService { get; private set; }
        public string DeviceManagementEndpointsService { get; private set; }
        public string LeasingEndpointsService { get; private set; }
        public string LeasingSyncEndpointsService { get; private set; }
        public string MicroappsEndpointsService { get; private set; }
        public string ZTNAEndpointsService { get; private set; }

        public DiscoveryDocumentResponse(DSWebResponse response)
            : base(response)
        {
        }

        protected override void ProcessSuccessResponse()
        {
			XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(new MemoryStream(Response.Content));
            var sw = new StringWriter();
            var xw = new XmlTextWriter(sw);
            xmlDoc.WriteTo(xw);
            DocXmlString = sw.ToString();
            // The check keeps the whole document out of the log unless flow tracing is enabled.
            if (Tracer.DServices.IsEnabled(TraceKind.Flow))
            {
                Tracer.DServices.Trace("Discovery doc is:");
                Tracer.DServices.Trace(DocXmlString);
            }

            XmlNodeList foundNodes = xmlDoc.GetElementsByTagName("AuthEnd-point");
            // Only the first matching element is used; when there is none the property stays null.
            if(foundNodes.Count != 0) {
                AuthEndpointUrl = foundNodes[0].InnerText;
                Tracer.DServices.Trace("Auth End-point URL is: " + AuthEndpointUrl);
            }

            // GetElementsByTagName matches the exact element name, so this lookup does not return
            // AuthEnd-point elements.
            foundNodes = xmlDoc.GetElementsByTagName("End-point");
            if(foundNodes.Count != 0) {
                EndpointUrl = foundNodes[0].InnerText;
                Tracer.DServices.Trace("End-point URL is: " + EndpointUrl);
            }

            foundNodes = xmlDoc.GetElementsByTagName("EndpointsService");
            for (int i = 0; i < foundNodes.Count; i++)
            {
                // Names are compared with case; an unknown name sets no property, and a repeated
                // name lets the later element win.
                if (foundNodes[i].Attributes.GetNamedItem("name").Value.Equals("pushEvents"))
                {
                    PushEventsEndpointsService = foundNodes[i].InnerText;
                }
                else if (foundNodes[i].Attributes.GetNamedItem("name").Value.Equals("deviceRegistration")) 
                {
                    DeviceManagementEndpointsService = foundNodes[i].InnerText;
                } 
                else if (foundNodes[i].Attributes.GetNamedItem("name").Value.Equals("leasingService"))
                {
                    LeasingEndpointsService = foundNodes[i].InnerText;
                }
                else if (foundNodes[i].Attributes.GetNamedItem("name").Value.Equals("leasingSyncService"))
                {
                    LeasingSyncEndpointsService = foundNodes[i].InnerText;
                }
                else if (foundNodes[i].Attributes.GetNamedItem("name").Value.Equals("microApps"))
                {
                    MicroappsEndpointsService = foundNodes[i].InnerText;
                }
                else if (foundNodes[i].Attributes.GetNamedItem("name").Value.Equals("SecureAccessServicesEndpoint"))
                {
                    ZTNAEndpointsService = foundNodes[i].InnerText;
                }
            }
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Discovery Document request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }
	}
}
