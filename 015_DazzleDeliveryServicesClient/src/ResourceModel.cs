namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// A resource as the store's web page hands it over (JSON) when it asks for a launch.
    /// </summary>
    public class ResourceModel
    {
        public string id { get; set; }
        public string iconurl { get; set; }
        public string obrotroBrowserResourceID { get; set; }
        public ClMetadataModel clmetadata { get; set; }
    }

    /// <summary>
    /// The connection-leasing part of a page resource.
    /// </summary>
    public class ClMetadataModel
    {
        public string launchpreference { get; set; }
    }
}
