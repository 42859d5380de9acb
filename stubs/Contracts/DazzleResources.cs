// Stand-in for the store server's subscription contract: subscription updates, results and conflicts.
using System.Collections.Generic;
using System.Xml.Serialization;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects;

namespace Obrotro.DeliveryServices.DazzleResources.Contract
{
    public enum SubscriptionUpdateTypeDto
    {
        Add,
        Remove,
        UpdateData
    }

    public class SubscriptionPropertyDto
    {
        public SubscriptionPropertyDto()
        {
        }

        public SubscriptionPropertyDto(string propertyKey, List<string> values)
        {
            PropertyKey = propertyKey;
            Values = values;
        }

        [XmlAttribute("key")]
        public string PropertyKey { get; set; }

        [XmlElement("value")]
        public List<string> Values { get; set; }
    }

    public class SubscriptionPropertiesDto
    {
        [XmlElement("property")]
        public List<SubscriptionPropertyDto> Properties { get; set; }
    }

    [XmlRoot("subscriptionupdate")]
    public class SubscriptionUpdateDto
    {
        [XmlElement("updatetype")] public SubscriptionUpdateTypeDto UpdateType { get; set; }
        [XmlElement("clientname")] public string ClientName { get; set; }
        [XmlElement("clientaddress")] public string ClientAddress { get; set; }
        [XmlArray("properties"), XmlArrayItem("property")] public List<SubscriptionPropertyDto> Properties { get; set; }
    }

    [XmlRoot("subscriptionresult")]
    public class SubscriptionResultDto
    {
        [XmlElement("status")] public SubscriptionStatusDto? Status { get; set; }
        [XmlArray("properties"), XmlArrayItem("property")] public List<SubscriptionPropertyDto> Properties { get; set; }
    }

    [XmlRoot("subscriptionconflict")]
    public class SubscriptionConflictDto
    {
        [XmlElement("reason")] public string Reason { get; set; }
        [XmlArray("properties"), XmlArrayItem("property")] public List<SubscriptionPropertyDto> Properties { get; set; }
    }
}
