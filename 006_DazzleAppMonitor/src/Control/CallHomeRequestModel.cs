using Dazzle.BaseClassLibrary;
using Dazzle.Model;

namespace Dazzle.AppMonitor.Control
{
    /// <summary>
    /// The body of the lease call-home request (JSON): this device, its public key and the lease
    /// types it takes.
    /// </summary>
    public class CallHomeRequestModel
    {
        public JsonWebKey endpointDevicePublicKey { get; set; }
        public ConnectionLeaseTypes[] connectionLeaseTypes { get; set; }
        public string endpointDeviceClientName { get; set; }
        public string endpointDeviceId { get; set; }
        public string endpointDeviceAddress { get; set; }
        public string endpointDeviceClientType { get; set; }
        public string endpointDeviceOSType { get; set; }
        public string endpointDeviceOSVersion { get; set; }
        public string endpointClientVersion { get; set; }
        public string endpointClientType { get; set; }
        public bool endpointDeviceAppProtectionCapable { get; set; }
    }

    public class ConnectionLeaseTypes
    {
        public string leaseType { get; set; }
        public string leaseVersion { get; set; }
    }

    /// <summary>
    /// How often the lease workflow calls home and syncs. The store's lease properties carry no
    /// frequencies, so the defaults apply.
    /// </summary>
    public static class LeasePropertiesHelper
    {
        public static int GetCallHomeFrequencyInMinutes(LeasePropertiesResponseModel response, int defaultMinutes)
        {
            return defaultMinutes;
        }

        public static int GetCLSyncFrequencyInMinutes(LeasePropertiesResponseModel response, int defaultMinutes)
        {
            return defaultMinutes;
        }
    }
}
