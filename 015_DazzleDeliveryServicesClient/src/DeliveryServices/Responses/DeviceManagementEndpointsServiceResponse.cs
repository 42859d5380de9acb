/*
 * Parses a successful device management endpoints reply as XML, keeps a re-serialised copy of it
 * in DocXmlString, and picks out four URLs. Each url element is checked against the id attribute
 * of its parent element, and its text goes to the property whose id matches. A failed request is
 * only logged.
 */
using System.IO;
using System.Xml;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    using Dazzle.Logger;

    public class DeviceManagementEndpointsServiceResponse : AbstractProcessedResponse
    {
        private const string DeviceManagementId = "DeviceManagement";
        private const string ApplicationDeregistrationId = "ApplicationDeregistration";
        private const string SignalRHubID = "SignalRHub";
        private const string AzureSignalRServiceID = "AzureSignalRService";
        /// <summary>
        /// Each URL property stays null when no url element has a parent with the matching id; if
        /// several match, the last one in document order wins.
        /// </summary>
        public string DeviceManagementUrl {get;set;}
        public string ApplicationDeregistrationUrl { get; set; }
        public string SignalRHubConnectionEndPoint { get; set; }
        public string AzureSignalRServiceEndPoint { get; set; }

        public string DocXmlString { get; private set; } 
        public DeviceManagementEndpointsServiceResponse(DSWebResponse response)
            : base(response)
        {
        }

        protected override void ProcessSuccessResponse()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(new MemoryStream(Response.Content));
            // Writing the loaded document back through an XmlTextWriter produces the XML text kept
            // in DocXmlString.
            var sw = new StringWriter();
            var xw = new XmlTextWriter(sw);
            xmlDoc.WriteTo(xw);
            DocXmlString = sw.ToString();

            XmlNodeList foundNodes = xmlDoc.GetElementsByTagName("url");
            for (int i = 0; i < foundNodes.Count; i++)
            {
                // A url whose parent carries an id other than the four constants is skipped.
                if (foundNodes[i].ParentNode.Attributes.GetNamedItem("id").Value == DeviceManagementId)
                {
                    DeviceManagementUrl = foundNodes[i].InnerText;
                }
                else if (foundNodes[i].ParentNode.Attributes.GetNamedItem("id").Value == ApplicationDeregistrationId)
                {
                    ApplicationDeregistrationUrl = foundNodes[i].InnerText;
                }
                else if (foundNodes[i].ParentNode.Attributes.GetNamedItem("id").Value == AzureSignalRServiceID)
                {
                    AzureSignalRServiceEndPoint = foundNodes[i].InnerText;
                }
                else if (foundNodes[i].ParentNode.Attributes.GetNamedItem("id").Value == SignalRHubID)
                {
                    SignalRHubConnectionEndPoint = foundNodes[i].InnerText;
                }
            }
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Device Mgmt endpointservice request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }
    }
}
