/*
 * JSON POST that sends a caller-built body to the device-management URL with customer, instance
 * and user ID headers. Its ToString describes it as registering or deregistering a device.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    using DeliveryServicesClient.DeliveryServices.Requests;
    using System;

    internal class DeviceManagementRequest : DSWebRequest
    {
        public DeviceManagementRequest(Uri DeviceManagementUrl,
                                 string customerId,
                                 string InstanceId,
                                 string UserId,
                                 string body) : base(DeviceManagementUrl)
        {
            Accept = (AcceptHeaderValue)ContentType.Json;
            ContentType = ContentType.Json;
            Headers.Add("Obrotro-CustomerId", customerId);
            Headers.Add("Obrotro-InstanceId", InstanceId);
            Headers.Add("Obrotro-UserId", UserId);
            Method = HttpMethod.POST;
            Content = body;
            // This repeats what the base constructor already set, so the final address is the
            // given URL unchanged.
            Uri = DeviceManagementUrl;
        }

        public override string ToString()
        {
            return string.Format("IWS Register/Deregister Device uri {0}", Uri);
        }
    }
}
