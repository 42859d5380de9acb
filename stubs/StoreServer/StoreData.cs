// Stand-in for the store server: the data file (store.xml) it serves from.
using System.Xml.Serialization;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects;

namespace StoreServer
{
    [XmlRoot("store")]
    public class StoreData
    {
        [XmlAttribute("srid")] public string Srid { get; set; }
        [XmlAttribute("name")] public string Name { get; set; }

        /// <summary>Server address written into launch files.</summary>
        [XmlAttribute("icaaddress")] public string IcaAddress { get; set; }

        /// <summary>Most sessions the user may hold at once.</summary>
        [XmlAttribute("maxsessions")] public int MaxSessions { get; set; }

        /// <summary>Seconds a desktop takes to power on after its first launch request.</summary>
        [XmlAttribute("desktoppoweron")] public int DesktopPowerOn { get; set; }

        /// <summary>A cloud store: its endpoint list names the store instance (header X-StoreFront-InstanceId).</summary>
        [XmlAttribute("cloud")] public bool Cloud { get; set; }

        [XmlElement("user")] public UserData User { get; set; }
        [XmlElement("lease")] public LeaseData Lease { get; set; }
        [XmlElement("resources")] public ResourcesDto Resources { get; set; }
    }

    /// <summary>
    /// The signed-in user; also the token validation answer.
    /// </summary>
    [XmlRoot("tokenvalidation")]
    public class UserData
    {
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
        public string UserName { get; set; }
        public string UserOid { get; set; }
        public string UserGuid { get; set; }
        public string UserUPN { get; set; }
        public string UserSID { get; set; }
    }

    /// <summary>
    /// Connection-leasing properties, served as the JSON "properties" object under these names.
    /// </summary>
    public class LeaseData
    {
        [XmlAttribute] public bool alwaysBypassAuthForCachedResources { get; set; }
        [XmlAttribute] public bool bypassAuthForCachedResources { get; set; }
        [XmlAttribute] public bool resourceLeasingEnabled { get; set; }
        [XmlAttribute] public bool deleteResourceLeasesOnLogOff { get; set; }
        [XmlAttribute] public int resourceLeaseValidityPeriodInDays { get; set; }
        [XmlAttribute] public bool telemetryHeadlessLaunchEnabled { get; set; }
        [XmlAttribute] public int telemetryLaunchShadowDelayMins { get; set; }
        [XmlAttribute] public int telemetryLaunchMinTimeIntervalMins { get; set; }
    }
}
