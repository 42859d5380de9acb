/*
 * Parses a reply describing one resource into Resource. The body is converted first for a V1
 * request URI, then both deserialized into ResourceDto and loaded as an XmlDocument. The
 * document's root element goes to ResourceDtoConverter along with the DTO. Any exception during
 * this is logged and turns the response into GeneralError with a null Resource.
 */
using System;
using System.Xml;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects;
using Obrotro.DeliveryServices.ResourcesHelpers;
using Dazzle.BaseClassLibrary.Xml;
using Dazzle.BaseClassLibrary.Xml.Serialization;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class SingleResourceResponse : AbstractProcessedResponse
    {
        public Resource Resource { get; private set; }

        public SingleResourceResponse(DSWebResponse response)
            : base(response)
        {
        }

        protected override void ProcessSuccessResponse()
        {
            Resource = ParseResourceAndSetStatus(Response);            
           
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Single resource request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }

        private Resource ParseResourceAndSetStatus(DSWebResponse response)
        {
            try
            {
                var content = response.Content;
                var isV1Request = DeliveryServicesV1Handler.IsV1Request(response.RequestUri);
                if (isV1Request)
                {
                    content = DeliveryServicesV1Handler.ConvertEnumerationResponse(content);
                }
                // The same content bytes are read twice, once by the serializer and once as a DOM,
                // so both see the converted V1 form.
                var resourceDto = XmlSerializerEx.Deserialize<ResourceDto>(content);

                MemoryStream ms = new MemoryStream(content);
                XmlDocument doc = new XmlDocument();
                doc.Load(ms);                
                var element = doc.DocumentElement;

                // The root element is the single node handed over here, matching what the
                // enumeration path passes for each resource.
                return ResourceDtoConverter.ToResource(resourceDto, isV1Request,element);

            }
            catch (Exception e)
            {
                Tracer.DServices.Error(e, "Failed to parse single resource response from service at {0}", response.RequestUri);
                // Overrides the success status set by the base class.
                Status = ResponseStatus.GeneralError;
                return null;
            }
        }
    }
}
