/*
 * Parses a resource enumeration reply into Resource objects and an enumeration status. The body is
 * converted first when the request URI marks a V1 service, then loaded as XML. When a policy file
 * is present, each resource element whose title matches an entry in the CLMetaData config gets
 * missing metadata values filled in, or existing ones replaced when OverrideConfig is set. The
 * parsed DTOs are then paired by position with these XML elements to build each Resource. HTTP
 * failures and any parse error leave an empty Resources sequence and a Failed enumeration status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects;
using Obrotro.DeliveryServices.ResourcesHelpers;
using Dazzle.BaseClassLibrary.Xml;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Newtonsoft.Json.Linq;
using Dazzle.Logger;
using System.Xml;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class ResourceEnumerationResponse : AbstractProcessedResponse
    {
        public IEnumerable<Resource> Resources { get; private set; }
        public ResourceEnumerationStatus EnumerationStatus { get; private set; }

        public ResourceEnumerationResponse(DSWebResponse response)
            : base(response)
        {
        }

        protected override void ProcessFailureResponse()
        {
            SetFailureStatus();
        }

        protected override void ProcessSuccessResponse()
        {
            Tracer.ConnectionLeasing.Trace("ProcessSuccessResponse - Processing Success Response");

            try
            {                
                var content = Response.Content;
                var isV1Request = DeliveryServicesV1Handler.IsV1Request(Response.RequestUri);
                if (isV1Request)
                {
                    content = DeliveryServicesV1Handler.ConvertEnumerationResponse(content);
                }

                XmlDocument doc = new XmlDocument();
                MemoryStream ms = new MemoryStream(content);
                doc.Load(ms);

                var elementList = new List<XmlElement>();
                JObject jStoreObj = null;
                // The policy-wide metadata object is read once, and its per-resource entries are
                // keyed by resource title.
                if (ShieldConfig.IsPolicyFilePresent())
                {
                    jStoreObj = ShieldConfig.GetConfigValue<JObject>("CLMetaData");
                }
                string storeName = "clmetadata";

                // These are the metadata fields that may be filled from config; each is looked up
                // as a child element name under clmetadata and as a key under the resource's
                // config entry.
                string[] clParamList = { "resourcekey", "launchpreference", "leasesupported", "leasetype", "leaseversion" };
               
                // Every child of the document element is visited and added to elementList, whether
                // or not it was changed, so its index matches the resource's position in the
                // reply.
                foreach (XmlElement elem in doc.DocumentElement)
                {
                    if (ShieldConfig.IsPolicyFilePresent())
                    {
                        string appName  = Utils.GetChildByTagName(elem, "title").InnerText;
                        Tracer.ConnectionLeasing.Trace("Resource Name - {0}", appName);
                        if (jStoreObj != null && jStoreObj[appName] != null)
                        {
                            try
                            {
                                XmlElement LaucnhPrefNode = elem[storeName];
                                // Creates an empty clmetadata child when the reply has none, so
                                // the parameters below always have a parent to go under.
                                if (LaucnhPrefNode == null)
                                {
                                    string defaultStoreText = "<clmetadata></clmetadata>";
                                    XmlDocument xmlDoc = new XmlDocument();
                                    xmlDoc.LoadXml(defaultStoreText);
                                    elem.AppendChild(elem.OwnerDocument.ImportNode(xmlDoc.DocumentElement, true));
                                    LaucnhPrefNode = elem[storeName];
                                }

                                foreach (string Param in clParamList)
                                {
                                    Tracer.ConnectionLeasing.Trace("Processing CLParamer - {0}", Param);
                                    // A parameter missing from the reply is copied from config
                                    // when config has it. For example, config {"App1":
                                    // {"leasetype": "x"}} adds <leasetype>x</leasetype> under
                                    // clmetadata of the element titled App1.
                                    if (LaucnhPrefNode[Param] == null)
                                    {
                                        Tracer.ConnectionLeasing.Trace("CLParamer - {0} not present in Server Response, so fetching from config file", Param);

                                        if (jStoreObj[appName][Param] != null)
                                        {
                                            var lmPrefVal = jStoreObj[appName][Param].ToString();
                                            XmlDocument tempDoc = new XmlDocument();
                                            string conString = "<" + Param + "></" + Param + ">";
                                            Tracer.ConnectionLeasing.Trace("XML Doc to be added - {0}", conString);
                                            tempDoc.LoadXml(conString);
                                            tempDoc[Param].InnerText = lmPrefVal;
                                            elem[storeName].AppendChild(elem[storeName].OwnerDocument.ImportNode(tempDoc.DocumentElement, true));
                                        }
                                    }
                                    else if (ShieldConfig.GetConfigValue<bool>("OverrideConfig") && jStoreObj[appName][Param] != null)
                                    {
                                        Tracer.ConnectionLeasing.Trace("CLParamer - {0} present in Server Response, yet overriding from config file", Param);
                                        // A parameter already present in the reply is replaced by
                                        // the config value only when OverrideConfig is true and
                                        // the config has that parameter.
                                        var lmPrefVal = jStoreObj[appName][Param].ToString();
                                        elem[storeName][Param].InnerText = lmPrefVal;
                                    }
                                }
                            }
                            catch (Exception ex) 
                            { 
                                // A failure here is logged; the element keeps whatever was added
                                // before the failure and still goes into elementList.
                                Tracer.DServices.Error(ex, "Failied to append LaunchPreference");
                            }
                        }
                    }
                    elementList.Add(elem);
                }

                // Resources are parsed from the original bytes, not from the edited XmlDocument,
                // so the config values reach each Resource only through the matching element
                // passed to ToResource.
                ResourcesDto resourcesDto = ResourcesParser.ParseResources(new MemoryStream(content));
                var resourceList = new List<Resource>();
                // Assigned before filling; if anything below throws, the catch replaces it with an
                // empty sequence.
                Resources = resourceList;                
                int count = 0;
                foreach (var resourceDto in resourcesDto.Resources)
                {

                    Resource resource = ResourceDtoConverter.ToResource(resourceDto, isV1Request, elementList[count]);
                    // count advances even when ToResource returns null, which keeps each DTO
                    // aligned with the element at the same position.
                    count++;
                    if (resource != null)
                    {
                        resourceList.Add(resource);
                    }
                }
                   
                var enumerationStatus = resourcesDto.GetEnumerationResultType();
                EnumerationStatus = ConvertEnumerationStatus(enumerationStatus);
                // A missing, Failed or unknown enumeration result turns the HTTP success into
                // GeneralError while keeping any resources already built.
                if (EnumerationStatus == ResourceEnumerationStatus.Failed)
                {
                    Status = ResponseStatus.GeneralError;
                }
            }
            catch (Exception e)
            {
                Tracer.DServices.Error(e, "Failed to parse resources from service at {0}", Response.RequestUri);
                SetFailureStatus();
                // GeneralError is set explicitly because the base had already marked the HTTP
                // reply as successful.
                Status = ResponseStatus.GeneralError;
            }
        }

        private static ResourceEnumerationStatus ConvertEnumerationStatus(EnumerationResultTypeDto? type)
        {
            // A reply without an enumeration result is treated as Failed.
            if (!type.HasValue)
            {
                return ResourceEnumerationStatus.Failed;
            }

            switch (type.Value)
            {
                case EnumerationResultTypeDto.Partial:
                    return ResourceEnumerationStatus.Partial;
                case EnumerationResultTypeDto.Full:
                    return ResourceEnumerationStatus.Full;
                default:
                    return ResourceEnumerationStatus.Failed;
            }
        }

        private void SetFailureStatus()
        {
            Resources = Enumerable.Empty<Resource>();
            EnumerationStatus = ResourceEnumerationStatus.Failed;
        }
    }
}
