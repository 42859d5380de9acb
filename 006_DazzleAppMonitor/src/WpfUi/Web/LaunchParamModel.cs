using Dazzle.DeliveryServicesClient;

namespace Dazzle.AppMonitor.WpfUi.Web
{
    /// <summary>
    /// The launch parameters the store page sends with launchApp2: the resource as the page
    /// knows it, the lease-launch preference, the file-sync data and the workspace browser's id.
    /// </summary>
    public class LaunchParamModel
    {
        public ResourceModel ResourceData { get; set; }
        public bool PreferLeaseLaunch { get; set; }
        public string ShareFileData { get; set; }
        public string obrotroBrowserResourceID { get; set; }
    }
}
