// Stand-in for the store server's service contract: the list of named endpoints.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Obrotro.DeliveryServices.Mvc.Contract
{
    [XmlRoot("endpoints")]
    public class EndpointsDto
    {
        [XmlElement("endpoint")]
        public List<EndpointDto> Endpoints { get; set; }
    }

    public class EndpointDto
    {
        [XmlAttribute("id")] public string Id { get; set; }
        [XmlElement("url")] public string Url { get; set; }
    }
}
