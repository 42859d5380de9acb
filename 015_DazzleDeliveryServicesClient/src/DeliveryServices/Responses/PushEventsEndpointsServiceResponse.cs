/*
 * Parses a successful push events endpoints reply as XML, keeps the re-serialised text in
 * DocXmlString, and stores the registration and deregistration URLs. Each url element's text is
 * matched on its parent's id attribute. Unmatched ids are ignored, and a property stays null when
 * no element carries its id. A failed request is only logged.
 */
using System.IO;
using System.Xml;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    using Dazzle.Logger;

    public class PushEventsEndpointsServiceResponse : AbstractProcessedResponse
    {
        private const string PushEventsRegistrationId = "PushEventsRegistration";
        private const string PushEventsDeregistrationId = "PushEventsDeregistration";
        public string PushEventsRegistrationEndpoint {get;set;}
        public string PushEventsDeregistrationEndpoint {get;set;}
        public string DocXmlString { get; private set; } 
        public PushEventsEndpointsServiceResponse(DSWebResponse response)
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

            XmlNodeList foundNodes = xmlDoc.GetElementsByTagName("url"); 
            // With no url elements the loop is skipped and both endpoints stay null.
            if(foundNodes.Count != 0) {
                for (int i = 0; i < foundNodes.Count; i++)
                {
                    // If several url elements share an id, the last one in document order wins.
                    if (foundNodes[i].ParentNode.Attributes.GetNamedItem("id").Value == PushEventsRegistrationId)
                    {
                        PushEventsRegistrationEndpoint = foundNodes[i].InnerText;
                    }
                    else if (foundNodes[i].ParentNode.Attributes.GetNamedItem("id").Value == PushEventsDeregistrationId)
                    {
                        PushEventsDeregistrationEndpoint = foundNodes[i].InnerText;
                    }
                }
            }
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Push Events Endpoints request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }

    }
}
