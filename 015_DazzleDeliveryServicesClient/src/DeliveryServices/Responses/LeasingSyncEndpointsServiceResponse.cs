/*
 * Parses a successful leasing sync endpoints reply as XML and fills three URLs, for root metadata,
 * a file and child metadata. Each url element's text is stored according to the id attribute of
 * its parent element. Other ids are ignored, and a property stays null when no element carries its
 * id. A failed request is only logged with its status and request URI.
 */
using System.IO;
using System.Xml;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    using Dazzle.Logger;

    public class LeasingSyncEndpointsServiceResponse : AbstractProcessedResponse
    {
        private const string GetRootMetadataId = "GetRootMetadata";
        private const string GetFileId = "GetFile";
        private const string GetChildrenMetadataId = "GetChildrenMetadata";
        public string LeaseSync_GetRootMetadataUrl { get; set; }
        public string LeaseSync_GetFileUrl { get; set; }
        public string LeaseSync_GetChildrenMetadataUrl { get; set; }

        public LeasingSyncEndpointsServiceResponse(DSWebResponse response)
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

            // Only the parent's id matters, not the parent's element name; e.g. <endpoint
            // id="GetFile"><url>x</url></endpoint> sets LeaseSync_GetFileUrl to x.
            for (int i = 0; i < foundNodes.Count; i++)
            {
               if (foundNodes[i].ParentNode.Attributes.GetNamedItem("id").Value == GetRootMetadataId)
                {
                    LeaseSync_GetRootMetadataUrl = foundNodes[i].InnerText;
                } 
               else if (foundNodes[i].ParentNode.Attributes.GetNamedItem("id").Value == GetFileId)
                {
                    LeaseSync_GetFileUrl = foundNodes[i].InnerText;
                } 
               else if (foundNodes[i].ParentNode.Attributes.GetNamedItem("id").Value == GetChildrenMetadataId)
                {
                    LeaseSync_GetChildrenMetadataUrl = foundNodes[i].InnerText;
                }
            }
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Leasing Sync Service enpoint service request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }
    }
}
