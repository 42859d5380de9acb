using System.Collections.Generic;

namespace Dazzle.AppMonitor.Control
{
    /// <summary>
    /// A store's resources as the store-browse switches write them (JSON).
    /// </summary>
    public class StoreResourceDetails
    {
        public string StoreUrl { get; set; }
        public List<ResourceDetails> resourceList { get; set; }
    }

    public class ResourceDetails
    {
        public string FriendlyName { get; set; }
        public string LaunchCommandLine { get; set; }
        public string RID { get; set; }
    }
}
