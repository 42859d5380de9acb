/*
 * Holds the id read from the JSON body of a 201 device management reply.
 */
using Newtonsoft.Json;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class SuccessResponse
    {
        public string id { get; set; }
    }
}
