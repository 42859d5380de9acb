/*
 * Parses a successful leasing endpoints reply as XML and takes two URLs from it. The text of each
 * url element whose parent has id CallHome or Properties goes to LeaseCallHomeUrl or
 * LeasePropertiesUrl. Unlike the other endpoint responses here, no XML text is kept. A failed
 * request is only logged.
 */
using System.IO;
using System.Xml;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    using Dazzle.Logger;

    public class LeasingEndpointsServiceResponse : AbstractProcessedResponse
    {
        private const string CallHomeId = "CallHome";
        private const string PropertiesId = "Properties";

        public string LeaseCallHomeUrl { get; set; }
        public string LeasePropertiesUrl { get; set; }

        public LeasingEndpointsServiceResponse(DSWebResponse response)
            : base(response)
        {
        }

        protected override void ProcessSuccessResponse()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(new MemoryStream(Response.Content));
            XmlTextWriter xw = new XmlTextWriter(new StringWriter());
            xmlDoc.WriteTo(xw);

            XmlNodeList foundNodes = xmlDoc.GetElementsByTagName("url");

            for (int i = 0; i < foundNodes.Count; i++)
            {
                // The two tests are separate ifs, so each url element is checked against both ids,
                // and a later match overwrites an earlier one.
                if (foundNodes[i].ParentNode.Attributes.GetNamedItem("id").Value == CallHomeId)
                {
                    LeaseCallHomeUrl = foundNodes[i].InnerText;
                }
                if (foundNodes[i].ParentNode.Attributes.GetNamedItem("id").Value == PropertiesId)
                {
                    LeasePropertiesUrl = foundNodes[i].InnerText;
                }

            }
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Leasing Service endpoint service request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }
        }
}
